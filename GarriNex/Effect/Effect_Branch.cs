/*
 * Prunes an effect's optional child variants according to the branch numbers and turn data of an
 * attack. Effect_BasicParam.ApplyBranchInfo calls ApplyBranch during spawn, and the component then
 * disables itself.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.Scene;

namespace GarriNex.Effect{
	public class Effect_Branch : MonoBehaviour {
		public enum Branch_RefData {
			None = 0,
			Battle_Turn = 1,
			Skill_End_Turn,
		}
		
		public enum Branch_Type {
			None = 0,
			Increse_Turn = 1,
			ComeUp_Turn = 2,
		}
		
		
		public Transform attr_1;
		public Transform attr_2;
		public Transform attr_3;
		public Transform attr_4;
		/// <summary>
		/// Branch 2 being present removes branch 1's object even when branch 1 is present.
		/// </summary>
		public bool discard_1_if_2;

		public Branch_Type extra_condition_type;
		public int[] extra_condition_value;
		public Transform[] extra_attr;
		
	
		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		
		}
		
		public void ApplyBranch(HashSet<int> branch_info, Dictionary<Branch_RefData, int> branch_extra) {
			if (attr_1 != null) {
				// Deactivated before Destroy, which only takes effect at frame end, so active-only
				// searches made later in the same frame skip it.
				if (!branch_info.Contains(1) || (discard_1_if_2 && branch_info.Contains(2))) {
					attr_1.gameObject.SetActive(false);
					Destroy(attr_1.gameObject);
					attr_1 = null;
				}
			}
			
			if (attr_2 != null && !branch_info.Contains(2)) {
				attr_2.gameObject.SetActive(false);
				Destroy(attr_2.gameObject);
				attr_2 = null;
			}
			
			if (attr_3 != null && !branch_info.Contains(3)) {
				attr_3.gameObject.SetActive(false);
				Destroy(attr_3.gameObject);
				attr_3 = null;
			}
			
			if (attr_4 != null && !branch_info.Contains(4)) {
				attr_4.gameObject.SetActive(false);
				Destroy(attr_4.gameObject);
				attr_4 = null;
			}
			
			if (extra_condition_type == Branch_Type.Increse_Turn) {
				int i_curturn = branch_extra[Branch_RefData.Battle_Turn];
				
				bool exist_a_chosen = false;
				
				// Scanning from the last index down, keeps only the first entry whose threshold
				// the battle turn has reached and destroys every other one. For example,
				// thresholds {1, 3, 5} at turn 4 keep index 1 only.
				for (int i = extra_condition_value.Length -1 ; i >= 0; i--) {
					if (i_curturn >= extra_condition_value[i] && !exist_a_chosen) {
						exist_a_chosen = true;
					}
					else {
						extra_attr[i].gameObject.SetActive(false);
						Destroy(extra_attr[i].gameObject);
						extra_attr[i] = null;
					}
				}
			}
			else if (extra_condition_type == Branch_Type.ComeUp_Turn) {
				int i_skill_turn = branch_extra[Branch_RefData.Skill_End_Turn];

				// Only toggles visibility: entries whose value is at least the skill end turn are
				// shown. For example, end turn 2 with values {1, 3} hides index 0 and shows index
				// 1.
				for (int i = 0; i < extra_condition_value.Length; i++) {
					if (i_skill_turn <= extra_condition_value[i]) {
						if (extra_attr[i] != null)
							extra_attr[i].gameObject.SetActive(true);
					}
					else {
						if (extra_attr[i] != null)
							extra_attr[i].gameObject.SetActive(false);
					}
				}
			}
			
			enabled = false;
		}
	}
}

/*
 * Holds the player's active skills keyed by skill_id and answers queries over them, such as the
 * learned skills, the default skill and the points spent. Parse rebuilds the map with skills tied
 * to owner, so owner must be set first. Update re-parses only skills already in the map.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using UnityEngine;
using System.Linq;

namespace GarriNex.SandBox
{
	public class PcSkillActive : BoxedObject
	{
        public PlayerCharacter owner;
		Dictionary<int, SkillActive> skill_active = new Dictionary<int, SkillActive>();

		public PcSkillActive()
		{

		}

		public void Clear()
		{
			skill_active.Clear();
		}

		public SkillActive FindSkill(int original_id)
		{
			if (skill_active.ContainsKey(original_id)) {
				return skill_active[original_id];
			} else {
				return null;
			}
		}

		public SkillActive[] GetSkills()
		{
			List<SkillActive> skill_list = new List<SkillActive>();

			foreach(SkillActive sk in skill_active.Values) {
				skill_list.Add(sk);
			}

			return skill_list.ToArray();
		}

		public SkillActive[] GetAvailableSkills(bool exclude_buff_skills)
		{
			List<SkillActive> skill_list = new List<SkillActive>();

			foreach(SkillActive sk in skill_active.Values) {
				// Skills with a level of 0 or less count as not learned and are left out. With
				// exclude_buff_skills set, skills whose GetSkillType2 is 3 are left out too.
				if (exclude_buff_skills && sk.GetSkillType2() == 3) {
					continue;
				}
				if ( sk.GetLevel() <= 0 )
					continue;
				skill_list.Add(sk);
			}
			
			return skill_list.ToArray();
		}

		public SkillActive GetDefaultSkill()
		{
			foreach(SkillActive sk in skill_active.Values) {
				if ( sk.IsDefaultSkill() ) {
					return sk;
				}
			}

			return null;
		}

		/// <summary>
		/// Sums picked points over learned skills only, meaning those with a level above 0.
		/// </summary>
		public int GetUsedSkillPoint()
		{
			int used_point = 0;
			
			foreach(SkillActive sk in skill_active.Values) {
				if ( sk.GetLevel() <= 0 )
					continue;
				
				used_point += sk.GetPicked_Point();
			}

			return used_point;
		}
		
		public int GetPickSkillMaxCount()
		{
			// Uses integer division: with 5 selected skills this gives 3 + 2 = 5. Because
			// GetSelectedSkillCount returns 0, the result is 3.
			return 3 + GetSelectedSkillCount() / 2;
		}

		public int GetSelectedSkillCount()
		{
			return 0;
		}
	
		public SkillActive[] PickSkills (List<SkillActive> new_skills, bool exclude_buff_skills)
		{
			return null;
		}

		public void Parse(List<object> pc_skill_active)
		{
			skill_active.Clear ();
			foreach (object i in pc_skill_active) {
                JsonDic json_i = (JsonDic)i;

                int skill_id = json_i.GetInt("skill_id");

                SkillActive sk = new SkillActive(owner);
                sk.Parse(json_i);
                // A repeated skill_id throws, because Dictionary.Add rejects duplicate keys.
                skill_active.Add(skill_id, sk);
            }
			revision++;
		}

        public void Update(List<object> pc_skill_active)
        {
            foreach (object i in pc_skill_active) {
                JsonDic json_i = (JsonDic)i;

                int skill_id = json_i.GetInt("skill_id");

                SkillActive sk;
                // Skill ids not already in the map are ignored, and this method does not bump
                // revision.
                if (skill_active.TryGetValue(skill_id, out sk))
                {
                    sk.Parse(json_i);
                }
            }
        }

		/// <summary>
		/// Returns the live map rather than a copy.
		/// </summary>
		public Dictionary<int, SkillActive> GetSkillDictionary()
		{
			return skill_active;
		}
	}
}

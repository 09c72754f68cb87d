using System.Collections.Generic;
using UnityEngine;

using TelteLor.MiniJSON;

/// <summary>
/// パラメータ記録する場所
/// セーブデータに保存しない
/// </summary>
#if BATTLE_TEST
namespace GarriNex.Battle2
#else
namespace GarriNex.SandBox
#endif
{
	public class PcSkillSelected : BoxedObject
	{
#region params
        private Dictionary<int, List<long>> skill_selected = new Dictionary<int, List<long>>();
#endregion
        public PcSkillSelected(){
        }

#region functions
        public void Clear()
        {
            skill_selected.Clear();
        }

        public void CreateForBattleTest()
        {
            skill_selected.Add(1, new List<long>(new long[8]));
        }

        public void Parse (List<object> skill_selected_data)
        {
            skill_selected.Clear();
            foreach (object arr_obj in skill_selected_data) { 
				JsonDic dic = (JsonDic)arr_obj;
                int slot_set_id = dic.GetInt("slot_set_id");
                int slot_id = dic.GetInt("slot_id");
                long skill_id = dic.GetLong("skill_id");
                List<long> skill_selected_array = null;
                if(!skill_selected.TryGetValue(slot_set_id, out skill_selected_array)){
                    long[] skill_selected_array_default = new long[8];
                    skill_selected_array = new List<long>(skill_selected_array_default);
                    skill_selected.Add(slot_set_id, skill_selected_array);
                }
                skill_selected_array[slot_id] = skill_id;
            }
            revision++;
        }

        /// <summary >
        /// 配列で入っているのでidを指定して渡す
        /// </summary >
        public void SetSelectedId (int slot_id, long skill_id)
        {
			List<long> skill_selected_array = null;
            if(!skill_selected.TryGetValue(1, out skill_selected_array)){
                Debug.LogError("invalid skill deck data");
                return;
            }
            skill_selected_array[slot_id] = skill_id;
			revision++;
        }

        public List<long> GetDeck ()
        {
            List<long> skill_selected_array = null;
            if(!skill_selected.TryGetValue(1, out skill_selected_array)){
                Debug.LogError("invalid skill deck data");
                return null;
            }
            return skill_selected_array;
        }

        public List<long> GetDeck (int deck_set_type)
        {
            List<long> skill_selected_array = null;
            if(!skill_selected.TryGetValue(deck_set_type, out skill_selected_array)){
                return null;
            }
            return skill_selected_array;
        }

        public void SetSelectedId (int deck_set_type, int slot_id, long skill_id)
        {
            List<long> skill_selected_array = null;
            if(!skill_selected.TryGetValue (deck_set_type, out skill_selected_array)){
                List<long> skill_selected_array_new = new List<long>();
                skill_selected_array_new.AddRange(new long[8]);
                skill_selected_array_new[slot_id] = skill_id;
                skill_selected.Add(deck_set_type, skill_selected_array_new);
                return;
            }
            skill_selected_array[slot_id] = skill_id;
			revision++;
        }
        
		public List<int> GetSkills()
		{
            List<long> deck = GetDeck();
            List<int> skills = new List<int>();
            if(deck != null){
                for(int i = 1; i < 4; i++){
                    skills.Add((int)deck[i]);
                }
            }
			return skills;
		}

		public List<long> GetGuardians()
		{
			List<long> deck = GetDeck();
			List<long> guardians = new List<long>();
            if(deck != null){
                for(int i = 4; i < 8; i++){
                    guardians.Add(deck[i]);
                }
			}
			return guardians;
		}

		/// <summary>
		/// リーダー守護騎士idを取得（formation_skillに入っているリーダー）
		/// </summary>
		/// <returns></returns>
		public long GetLeaderGuardianUid()
		{
            return GetDeck()[4];
		}

		/// <summary>
		/// リーダー守護騎士を取得（formation_skillに入っているリーダー）
		/// </summary>
		/// <returns></returns>
		public Guardian GetLeaderGuardian()
		{
			return UserGuardianSlot.instance.FindByUid(GetDeck()[4]);
		}

		/// <summary>
		/// サブ守護騎士を取得（formation_guardianに入っている騎士）
		/// </summary>
		/// <returns></returns>
		public Guardian GetSubGuardian1()
		{
			return UserGuardianSlot.instance.FindByUid(GetDeck()[5]);
		}

		/// <summary>
		/// サブ守護騎士を取得（formation_guardianに入っている騎士）
		/// </summary>
		/// <returns></returns>
		public Guardian GetSubGuardian2()
		{
			return UserGuardianSlot.instance.FindByUid(GetDeck()[6]);
		}

		public int GetValidGuardianCount()
		{
			int count = 0;

			List<long> t = GetDeck();
			for (int i = 4; i < 8; i++) {
				Guardian g = UserGuardianSlot.instance.FindByUid(t[i]);
				if (g != null) {
					count++;	
				}
			}
			return count;
		}
		
		public int GetValidSkillCount()
		{
			int count = 0;
			
			List<long> t = GetDeck();
			for (int i = 1; i < 4; i++) {
				if (t[i] != 0) {
					count++;	
				}
			}
			return count;
		}
		
		public bool IsSelectedSkillId(long skill_ref_id)
		{
			List<long> t = GetDeck();
            if(t == null){
                return false;
            }
            foreach(long id in t){
                if(id == skill_ref_id){
                    return true;
                }
            }
			return false;
		}
#endregion
	}
}

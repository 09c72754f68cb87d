using System.Text;
using System.Collections.Generic;
using UnityEngine;

using TelteLor.MiniJSON;

#if BATTLE_TEST
namespace GarriNex.Battle2
#else
namespace GarriNex.SandBox
#endif
{
	public class PcSkillTrainingDummy : BoxedObject
    {
#region params
		private Dictionary<byte, SkillTrainingDummy> skill_training_dummy = new Dictionary<byte, SkillTrainingDummy>();
#endregion

#region constructor
		public PcSkillTrainingDummy ()
        {}
#endregion

#region functions
        public SkillTrainingDummy GetEmptySlot ()
        {
			foreach (SkillTrainingDummy dummy in skill_training_dummy.Values) {
				if (dummy.IsLearnable ()) {
					return dummy;
				}
			}
            return null;
        }

		public bool CanBuyMoreSlot()
		{
			foreach (SkillTrainingDummy dummy in skill_training_dummy.Values) {
				if (dummy.IsLocked ()) {
					return true;
				}
			}
			return false;
		}

		public SkillTrainingDummy GetTrainingDummy(byte slot)
		{
			if (skill_training_dummy.ContainsKey (slot))
				return skill_training_dummy[slot];
			return null;
		}

		public SkillTrainingDummy GetTrainingDummy_By_Skill(int skill_id)
		{
			foreach (SkillTrainingDummy dummy in skill_training_dummy.Values) {
				if (dummy.learning_skill_id == skill_id)
					return dummy;
			}
			return null;
		}

        /// <summary >
        /// @param0:skill_training_dummy,@param1:pc_skill_active
        /// </summary >
        public void Parse (List<object> training_dummy_array, List<object> pc_skill_active)
        {
			skill_training_dummy.Clear ();
			foreach (object arr_obj in training_dummy_array) {
				JsonDic dic = (JsonDic)arr_obj;
				byte slot_id = (byte)dic.GetInt ("slot_id");
				string last_start_training_time = dic.GetString("last_start_training_time");
				int learning_skill_id = dic.GetInt ("learning_skill_id");
				foreach (object iarr_obj in pc_skill_active) {
					JsonDic idic = (JsonDic)iarr_obj;
					int skill_id = idic.GetInt ("skill_id");
					if (learning_skill_id == skill_id || 0 >= learning_skill_id) {
						short level = (short)idic.GetInt ("level");
						SkillTrainingDummy skill_dummy = new SkillTrainingDummy ();
						skill_dummy.Parse (slot_id, last_start_training_time, learning_skill_id, level);
						skill_training_dummy.Add (slot_id, skill_dummy);
						break;
					}
				}
			}
        }

        public void Update (List<object> training_dummy_array, List<object> pc_skill_active)
        {
            foreach (object arr_obj in training_dummy_array) {
                JsonDic dic = (JsonDic)arr_obj;
                foreach (object iarr_obj in pc_skill_active) {
                    JsonDic idic = (JsonDic)iarr_obj;
                    byte slot_id = (byte)dic.GetInt("slot_id");
                    string last_start_training_time = dic.GetString("last_start_training_time");
                    int learning_skill_id = dic.GetInt("learning_skill_id");
                    int skill_id = idic.GetInt("skill_id");
                    if (learning_skill_id == skill_id || 0 >= learning_skill_id) {
                        short level = (short)idic.GetInt("level");
                        SkillTrainingDummy skill_dummy = null;
                        if (!skill_training_dummy.TryGetValue(slot_id, out skill_dummy))
                        {
                            UnityEngine.Debug.LogError("invalid slot id, slot_id : " + slot_id);
                            return;
                        }
                        skill_dummy.Parse(slot_id, last_start_training_time, learning_skill_id, level);
                        break;
                    }
                }
            }
        }

        public SkillTrainingDummy GetSkillTrainingDummyData(byte slot_id)
        {
            SkillTrainingDummy skill_training_dummy_data = null;
            if (!skill_training_dummy.TryGetValue(slot_id, out skill_training_dummy_data))
            {
                return null;
            }
            else
            {
                return skill_training_dummy_data;
            }
        }
#endregion
    }
}

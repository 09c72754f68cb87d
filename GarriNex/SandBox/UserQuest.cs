/*
 * Keeps the player's current quests, one per list slot (1 for key quests, 2 and 3 for other quest
 * types), and decides when to ask the server for a new one. Parse and OnUserQuestCompleteMain
 * apply server JSON to the slots and then only raise a flag. Update, called once per frame, turns
 * each raised flag into a coroutine on GarriNexSandBox.instance. That coroutine picks a reference
 * quest from QuestManager and sends UserQuestReadyReq for it. The static Check_n_Complete passes
 * game events to every quest that is performing and not yet completed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor;
using TelteLor.MiniJSON;


namespace GarriNex.SandBox
{
    public class UserQuest : BoxedObject
    {
        // Slot of the daily quests in the quest list (see GetQuestTypeInList).
        public const int QUEST_DAILY = 3;
        public enum ID { Q460_First_Summon_Guardian = 460 }

        // Singleton
        private static UserQuest instance;
        /// <summary>
        /// The constructor overwrites the static instance, so GetInstance returns the most recently
        /// constructed object, or null before any is built.
        /// </summary>
        public UserQuest()
        {
            instance = this;
        }
		/// <summary>
		/// Keyed by the slot from GetQuestTypeInList, not by the raw quest_type, so each slot holds
		/// at most one quest; a later quest in the same slot is parsed into the existing object.
		/// </summary>
		private Dictionary<byte, QuestMainData> user_quest_list = new Dictionary<byte, QuestMainData>();
        /// <summary>
        /// Set by RenewPerformableQuests_Key and consumed by Update; renewing_key stays true while
        /// the key coroutine runs, so two key renewals never overlap.
        /// </summary>
        private bool need_renew_key;
        private bool renewing_key;

        /// <summary>
        /// Same pair of flags as the key ones, for the daily slot.
        /// </summary>
        private bool need_renew_daily;
        private bool renewing_daily;

        public static UserQuest GetInstance()
        {
            return instance;
        }

        public void Clear()
        {
            user_quest_list.Clear();
        }

		/// <summary>
		/// Maps a quest_type to its slot: 10 gives 1, 20, 21 and 30 give 2, and 41 to 47 give 3.
		/// Any other value logs an error and returns the initial value 1, the key quest slot.
		/// </summary>
		private int GetQuestTypeInList(byte quest_type)
		{
			//Dictionary의 KEY가 전부 다른 두개의 Quest가 존재해서는 안됌.
			//새로운 quest종류가 생기면 번호를 추가할것 		
			int questTypeInList = 1;
			switch(quest_type)
			{
			case 10:
				questTypeInList = 1;
				break;
			case 20:
			case 21:
			case 30:
				questTypeInList = 2;
				break;
			case 41:
			case 42:
			case 43:
			case 44:
			case 45:
			case 46:
			case 47:
				questTypeInList = 3;
				break;
			default:
				Debug.LogError("invalid quest type!! : " + quest_type);
				break;
			}
			return questTypeInList;
		}

        /// <summary>
        /// Bumps revision, then parses each entry into the object already in its slot, creating it
        /// when the slot is empty. Example: quest_type 43 maps to slot 3, so it updates the daily
        /// quest. A null array parses nothing, but key renewal is still scheduled.
        /// </summary>
        public void Parse(List<object> user_quest_array)
        {
            ++revision;

            if (user_quest_array != null)
            {
                foreach (object o in user_quest_array)
                {
                    JsonDic dic = (JsonDic)o;
					byte quest_type_in_list = 0;
					byte quest_type = (byte)dic.GetInt("quest_type");
					quest_type_in_list = (byte)GetQuestTypeInList(quest_type);					

                    QuestMainData qd = null;
                    if (user_quest_list.TryGetValue(quest_type_in_list, out qd) == false)
                    {
                        Debug.Log("user quest list added - quest_type_in_list : " + quest_type_in_list + ", quest_type : " + quest_type);
                        qd = new QuestMainData();
                        user_quest_list.Add(quest_type_in_list, qd);
                    }
                    qd.Parse(dic);
                }
            }

            RenewPerformableQuests_Key();
        }

        /// <summary>
        /// For each completed entry whose slot is filled, the quest already in the slot decides
        /// what happens. A key quest, or a daily repeat quest from Sunday to Saturday, is
        /// re-parsed. Any other quest is removed from the list. Entries for empty slots are
        /// ignored. Every element must be a JsonDic, or the foreach cast throws.
        /// </summary>
        public void OnUserQuestCompleteMain(List<object> user_quest_array)
        {
            ++revision;

			foreach (JsonDic dic in user_quest_array)
			{
				byte quest_type = (byte)dic.GetInt("quest_type");
				byte quest_type_in_list = (byte)GetQuestTypeInList(quest_type);
				QuestMainData qd = null;
				if (user_quest_list.TryGetValue(quest_type_in_list, out qd) == true)
				{
					if (qd._ref_quest_main.quest_type == (byte)QuestManager.QuestType.KEY_QUEST
					    || ((byte)QuestManager.QuestType.DAILY_REPEAT_SUNDAY <= qd._ref_quest_main.quest_type && qd._ref_quest_main.quest_type <= (byte)QuestManager.QuestType._DAILY_REPEAT_SATURDAY))
					{
						qd.Parse(dic);
					}
					else
					{
						user_quest_list.Remove(quest_type_in_list);
					}
				}				
			}

            RenewPerformableQuests_Key();
        }

        /// <summary>
        /// Only raises the flag; the coroutine starts on the next Update call.
        /// </summary>
        public void RenewPerformableQuests_Key()
        {
            need_renew_key = true;
        }

        /// <summary>
        /// Only raises the flag; the daily coroutine starts on the next Update call.
        /// </summary>
        public void RenewPerformableQuests_Daily()
        {
            need_renew_daily = true;
        }

		//이 작업은 1frame에 한번씩만 하면 된다.
        public void Update()
        {
            // StartCoroutine runs the coroutine up to its first yield, so renewing_key is already
            // true when the flag is cleared. A request raised while a renewal is running keeps its
            // flag set and starts on the first Update after renewing_key goes back to false.
            if (need_renew_key == true && renewing_key == false)
            {
                GarriNexSandBox.instance.StartCoroutine(_RenewPerformableQuests_key());
                need_renew_key = false;
            }

            if (need_renew_daily == true && renewing_daily == false)
            {
                GarriNexSandBox.instance.StartCoroutine(_RenewPerformableQuests_daily());
                need_renew_daily = false;
            }
        }

        /// <summary>
        /// Renews the key quest when slot 1 is empty or its quest is closed, and waits for
        /// RenewQuest_Key to finish before clearing renewing_key.
        /// </summary>
        IEnumerator _RenewPerformableQuests_key()
        {
            renewing_key = true;
            //user key quest가 없으면 처음퀘스트부터 시작.
            if (!user_quest_list.ContainsKey((byte)1))
            {
                yield return GarriNexSandBox.instance.StartCoroutine(RenewQuest_Key());
            }
            else
            {
                QuestMainData key_quest_data = user_quest_list[(byte)1];

                // completed -> true if closed
                if (key_quest_data.IsClosed())
                {
                    yield return GarriNexSandBox.instance.StartCoroutine(RenewQuest_Key());
                }
            }
            renewing_key = false;
        }

        /// <summary>
        /// Renews when slot 3 is empty. Otherwise it renews only when the quest does not match
        /// today's weekday and is either closed or not performing. Example: a quest for Monday,
        /// checked on a Tuesday, is replaced if closed, but kept while it is performing and not
        /// closed.
        /// </summary>
        IEnumerator _RenewPerformableQuests_daily()
        {
            renewing_daily = true;

            if (user_quest_list.ContainsKey((byte)QUEST_DAILY) == false)
            {
                yield return GarriNexSandBox.instance.StartCoroutine(RenewQuest_Daily());
            }
            else
            {
                QuestMainData qmd = user_quest_list[(byte)QUEST_DAILY];
                // DayOfWeek uses local time and runs from Sunday as 0 to Saturday as 6.
                bool day_matched = qmd._ref_quest_main._DayMatched((int)System.DateTime.Now.DayOfWeek);
                bool bRenew = false;
                if (qmd.IsClosed() == true && day_matched == false)
                {
                    bRenew = true;
                }
                else if (qmd.IsPerforming() == false && day_matched == false)
                {
                    bRenew = true;
                }
                if (bRenew)
                {
                    yield return GarriNexSandBox.instance.StartCoroutine(RenewQuest_Daily());
                }
            }
            renewing_daily = false;
        }

		//퀘스트 초기화.(key quest)
		//보유퀘스트가 없다면 처음부터 시작 
		//퀘스트 완료, 종료 후에 작업을 합니다.
        public IEnumerator RenewQuest_Key()
        {
            // Waits for the end of the frame. It then picks the first key quest when slot 1 is
            // empty, or otherwise the current quest's _next_quest. It stops without a request when
            // there is no such quest, or when the highest character level is below the quest's
            // pc_level_activate. Example: level 9 against pc_level_activate 10 sends nothing.
            yield return new WaitForEndOfFrame();

            int char_level = GarriNexSandBox.instance.GetGameUserInfo().GetMaxLevelOfAllCharacters();

            RefQuestMain.RefQuestMain_Record ref_quest = null;

            if (!user_quest_list.ContainsKey((byte)1))
            {
                ref_quest = QuestManager.GetInstance().GetKeyFirstQuest();
                if (ref_quest == null)
                {
                    Debug.LogError("can't find first key quest");
                    yield break;
                }

                Debug.Log("pick first ket quest : " + ref_quest.quest_ref_id);
            }
            else
            {
                QuestMainData key_quest_data = user_quest_list[(byte)1];
                ref_quest = key_quest_data._ref_quest_main._next_quest;
                if (ref_quest == null)
                {
                    yield break;
                }
            }

            if (char_level < ref_quest.pc_level_activate)
            {
                yield break;
            }

            JsonDic result = new JsonDic();

            yield return GarriNexSandBox.instance.UserQuestReadyReq(ref_quest.quest_ref_id, result);
        }


		//랜덤퀘스트 설정.
        public IEnumerator RenewQuest_Random()
        {
            // Picks a quest by the highest character level and sends the ready request; nothing is
            // sent when QuestManager returns none.
            yield return new WaitForEndOfFrame();

            int char_level = GarriNexSandBox.instance.GetGameUserInfo().GetMaxLevelOfAllCharacters();

            RefQuestMain.RefQuestMain_Record ref_quest = QuestManager.GetInstance().GetRandomQuest(char_level);
            if (ref_quest != null)
            {
                JsonDic result = new JsonDic();

                yield return GarriNexSandBox.instance.UserQuestReadyReq(ref_quest.quest_ref_id, result);


                Debug.Log("user_quest_list.Count : " + user_quest_list.Count);
                Debug.Log("renew random quest : " + ref_quest.quest_ref_id);
            }
            else
            {
                Debug.LogWarning("renew random quest fail : level[" + char_level + "]");
            }
        }

		//daily quest 설정.
        public IEnumerator RenewQuest_Daily()
        {
            // Picks the daily quest for the local weekday and the highest character level; nothing
            // is sent when QuestManager returns none.
            yield return new WaitForEndOfFrame();

            int day = (int)System.DateTime.Now.DayOfWeek;
            int char_level = GarriNexSandBox.instance.GetGameUserInfo().GetMaxLevelOfAllCharacters();

            RefQuestMain.RefQuestMain_Record ref_quest = QuestManager.GetInstance().GetDailyQuest(day, char_level);
            if (ref_quest != null )
            {
                JsonDic result = new JsonDic();

                yield return GarriNexSandBox.instance.UserQuestReadyReq(ref_quest.quest_ref_id, result);

                Debug.Log("renew daily quest : " + ref_quest.quest_ref_id);
            }
            else
            {
                Debug.LogWarning("renew daily quest fail : day[" + day + "]level[" + char_level + "]");
            }
        }
        /// <summary>
        /// Applies only the first entry: after one successful parse the loop breaks. If that
        /// entry's slot is empty, it logs and returns. An empty list does nothing.
        /// </summary>
        public void Update(List<object> user_quest_array)
        {
            foreach (object o in user_quest_array)
            {
                JsonDic dic = (JsonDic)o;

                byte quest_type = (byte)dic.GetInt("quest_type");
                byte quest_type_in_list = (byte)GetQuestTypeInList(quest_type);

                QuestMainData q = null;
                if (user_quest_list.TryGetValue(quest_type_in_list, out q) == false)
                {
                    Debug.LogError("invalid quest type! (user quest), type : " + quest_type);
                    return;
                }
                q.Parse(dic);
                break;
            }

        }

        /// <summary>
        /// Returns false when slot 1 is empty, or when it holds the first key quest and that quest
        /// is not performing. It returns true for any later key quest, whatever its state.
        /// </summary>
        public bool IsPerformFirstKeyQuest()
        {
            QuestMainData qmd = GetQuestMainData((byte)1);
            if (qmd == null)
            {
                return false;
            }

            if ((qmd._ref_quest_main == QuestManager.GetInstance().GetKeyFirstQuest()
                && qmd.IsPerforming() == false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes a slot number, not a raw quest_type; for example, pass QUEST_DAILY (3) for the
        /// daily quest. Returns null for an empty slot.
        /// </summary>
        public QuestMainData GetQuestMainData(byte quest_type)
        {
            QuestMainData qmd = null;
            if (user_quest_list.TryGetValue(quest_type, out qmd) == false)
            {
                return null;
            }
            return qmd;
        }

		//퀘스트 체크하는 함수 
        public static void Check_n_Complete(int complete_type, int assoc_map_ref_id = 0, int target_ref_id = 0)
        {
            // Does nothing until an instance has been constructed, so callers can report events at
            // any time.
            if(instance == null)
            {
                return;
            }

            instance._Check_n_Complete(complete_type, assoc_map_ref_id, target_ref_id);
        }

        /// <summary>
        /// Quests that are not performing, or are already completed, are skipped; each remaining
        /// quest checks the event itself.
        /// </summary>
        public void _Check_n_Complete(int complete_type, int assoc_map_ref_id, int target_ref_id)
        {
            foreach(QuestMainData qmd in user_quest_list.Values)
            {
                if(qmd.IsPerforming() == false)
                    continue;

                if (qmd.IsCompleted() == true)
                    continue;

                qmd.Check_n_Complete(complete_type, assoc_map_ref_id, target_ref_id);
            }
        }
    }
}

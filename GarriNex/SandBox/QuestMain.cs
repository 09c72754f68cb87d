/*
 * Holds the client-side quest state and the reference indexes used to pick quests. QuestMainData
 * groups the QuestSubData steps of one main quest by sequence, routes each server JSON row to its
 * step and resolves the main reference record; its status checks combine the steps' finished
 * values. QuestSubData reads one step, matches game events against its reference record and, on a
 * match, sends a completion request to the server. QuestManager is a shared instance filled from
 * reference rows: key quests by id, random quests as weighted lists per activation level, and
 * daily quests in seven slots.
 */
using System;
using System.Collections.Generic;
using TelteLor;
using UnityEngine;
using MiniJSON = TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	/// <summary>
	/// Aggregates the steps of one main quest; the text and type getters read _ref_quest_main, so
	/// Parse must have found the quest id first.
	/// </summary>
	public class QuestMainData : BoxedObject
	{
		/// <summary>
		/// Reference record for the current quest id, replaced at the end of each Parse;
		/// TryGetValue sets it to null when the id is not in the table.
		/// </summary>
		public RefQuestMain.RefQuestMain_Record _ref_quest_main;
		// key = ( sequence )
		Dictionary<int, QuestSubData> user_quest_sub_list = new Dictionary<int, QuestSubData>();
		
		public QuestMainData()
		{
			
		}
		
		/// <summary>
		/// Applies one server row describing a single step. A row whose quest_ref_id differs from
		/// the current record discards all known steps. Example: steps 1 and 2 of quest 500 are
		/// stored, then a row for quest 501 sequence 1 leaves only that new step.
		/// </summary>
		public void Parse(MiniJSON.JsonDic quest_data)
		{
			revision++;

			int sequence = quest_data.GetInt("sequence");
			int quest_ref_id = quest_data.GetInt("quest_ref_id");
			
			if(_ref_quest_main != null && quest_ref_id != _ref_quest_main.quest_ref_id)
			{
				Debug.Log("renew quest main data : " + _ref_quest_main.quest_ref_id + "->" + quest_ref_id);
				user_quest_sub_list.Clear();
			}
			
			bool newMission = false;
			QuestSubData sub_data = null;
			
			// An unseen sequence gets a new step owned by this quest; newMission keeps the
			// completion popup from firing for a step that has just appeared.
			if(user_quest_sub_list.TryGetValue(sequence, out sub_data) == false) 
			{
				newMission = true;
				sub_data = new QuestSubData(this);
				user_quest_sub_list.Add(sequence, sub_data);
				
				Debug.Log("parse quest : " + quest_ref_id+":"+sequence);
			}
			
			sub_data.Parse(quest_data);

			// The popup shows only when an already known step was updated and every step is now
			// complete.
			if (revision > 0 && newMission == false && IsCompleted())
			{
				MainUI.UI_Achievement_Completed.instance.Show(this);
			}
			
			// The record is looked up after the steps are updated, so the id comparison above uses
			// the record from the previous Parse.
			RefQuestMain quest_main_table = (RefQuestMain)RefData.GetInstance().GetRefTableData("ref_quest_main");
			
			// 적합성 체크.
			if(quest_main_table._table_data.TryGetValue(quest_ref_id, out _ref_quest_main) == false)
			{
				Debug.LogError("reference data is invalid! : quest_ref_id - " + quest_ref_id);
				return;
			}
		}
		
		public QuestSubData GetQuestSubData(int sequence)
		{
			QuestSubData data = null;
			
			if(user_quest_sub_list.TryGetValue(sequence, out data) == true)
			{
				return data; 
			}

			return null;
		}
				
		public void Check_n_Complete(int complete_type, int assoc_map_ref_id, int target_ref_id)
		{
			foreach (QuestSubData sub_data in user_quest_sub_list.Values)
			{
				sub_data.Check_n_Complete(complete_type, assoc_map_ref_id, target_ref_id);
			}
		}
		
		public QuestSubData FindAssocSub(int complete_type, int assoc_map_ref_id, int target_ref_id)
		{
			foreach (QuestSubData sub_data in user_quest_sub_list.Values)
			{
				if (sub_data.IsAssoc(complete_type, assoc_map_ref_id, target_ref_id))
					return sub_data;
			}
			return null;
		}
		
		/// <summary>
		/// True unless some step has finished == -1; with no steps it returns true.
		/// </summary>
		public bool IsPerforming()
		{
			foreach (QuestSubData sub_data in user_quest_sub_list.Values)
			{
				if(sub_data.finished == -1)
				{
					return false;
				}	
			}
			return true;
		}
		
		/// <summary>
		/// True only when there is at least one step and every step has finished == 1; an empty
		/// quest counts as not complete.
		/// </summary>
		public bool IsCompleted()
		{
			if (user_quest_sub_list.Count > 0)
			{
				foreach (QuestSubData sub_data in user_quest_sub_list.Values)
				{
					if (!sub_data.IsCompleted()) return false;
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Same rule as IsCompleted but for finished == 2.
		/// </summary>
		public bool IsClosed()
		{
			if (user_quest_sub_list.Count > 0)
			{
				foreach (QuestSubData sub_data in user_quest_sub_list.Values)
				{
					if (!sub_data.IsClosed()) return false;
				}
				return true;
			}
			return false;
		}
		
		public bool IsKeyQuest()
		{
			return _ref_quest_main.quest_type == (int)QuestManager.QuestType.KEY_QUEST;
		}
		
		/// <summary>
		/// Daily quest types form the inclusive range 41 to 47.
		/// </summary>
		public bool IsDailyQuest()
		{
			return (_ref_quest_main.quest_type >= (int)QuestManager.QuestType.DAILY_REPEAT_SUNDAY && _ref_quest_main.quest_type <= (int)QuestManager.QuestType._DAILY_REPEAT_SATURDAY);
		}
		
		/// <summary>
		/// Key and daily quests are hidden once all their steps are closed; any other quest type
		/// stays visible.
		/// </summary>
		public bool IsVisible()
		{
			if (IsKeyQuest() && IsClosed())
				return false;
			
			if (IsDailyQuest() && IsClosed())
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Status passed to the reference text is 3 when complete, else 2 while performing, else 1;
		/// GetNpcMessage uses the same mapping.
		/// </summary>
		public TelteLor.UI.TextLabel.TextBlock[] GetDesc()
		{
			int status = 1;
			if (IsCompleted())
				status = 3;
			else if (IsPerforming())
				status = 2;
			
			return _ref_quest_main._GetDesc(status);
		}
		
		public string[] GetNpcMessage()
		{
			int status = 1;
			if (IsCompleted())
				status = 3;
			else if (IsPerforming())
				status = 2;
			
			return _ref_quest_main._GetNpcMessage(status);
		}
		
		public string GetNpcName()
		{
			return RefGameText.GetName(_ref_quest_main.npc_script_text_ref_id);
		}
		
		public string GetName()
		{
			return RefGameText.GetName(_ref_quest_main.script_text_ref_id1);
		}
		
		public string GetName_en()
		{
			return RefGameText.GetName_en(_ref_quest_main.script_text_ref_id1);
		}
	}

	/// <summary>
	/// Shared index of quest reference records, filled through the Insert methods and queried when
	/// a quest has to be chosen.
	/// </summary>
	public class QuestManager
	{
		public enum QuestType { KEY_QUEST = 10, RANDOM_QUEST = 20, TARGETING_QUEST = 21, DAILY_REPEAT_SUNDAY = 41, _DAILY_REPEAT_SATURDAY = 47 }
		public enum RewardType { COIN = 10, EXP = 20, CASH = 30, ITEM_SELECTABLE_WEAPON = 60, ITEM_SELECTABLE_ARMOR }
		public enum ScriptType { BEGIN_AND_ACCEPT, COMPLETION }

		/// <summary>
		/// Created eagerly, so GetInstance never returns null.
		/// </summary>
		private static QuestManager _instance = new QuestManager();
		
		private Dictionary<int, RefQuestMain.RefQuestMain_Record> key_quest = new Dictionary<int, RefQuestMain.RefQuestMain_Record>();
		/// <summary>
		/// Random quests of one activation level with running weight totals used for weighted
		/// selection.
		/// </summary>
		protected class RandomQuestListWithSameLevel
		{
			public class RandomQuestLookupElement
			{
				public RefQuestMain.RefQuestMain_Record rqm;
				/// <summary>
				/// Sum of the weights of this record and every record inserted before it at the
				/// same level.
				/// </summary>
				public Int64 accumulated;
				
				public RandomQuestLookupElement(RefQuestMain.RefQuestMain_Record _rqm, Int64 _accumulated)
				{
					rqm = _rqm;
					accumulated = _accumulated;
				}
			}
			
			public Int64 random_quest_accumulated = 0;
			public List<RandomQuestLookupElement> random_quest_lookup = new List<RandomQuestLookupElement>();
		} 
		/// <summary>
		/// Cache for GetKeyFirstQuest, set on its first successful search.
		/// </summary>
		private RefQuestMain.RefQuestMain_Record first_key_quest = null;
		private Dictionary<int, RandomQuestListWithSameLevel> random_quest_by_level = new Dictionary<int, RandomQuestListWithSameLevel>();
		/// <summary>
		/// Seven slots indexed as computed in InsertDailyQuest; a slot stays null until a quest is
		/// inserted into it.
		/// </summary>
		private List<RefQuestMain.RefQuestMain_Record>[] daily_quest = new List<RefQuestMain.RefQuestMain_Record>[7];
		private Dictionary<int, int> special_open = new Dictionary<int, int>();
		
		public QuestManager() {}
		public static QuestManager GetInstance()
		{
			return _instance;
		}
		
		/// <summary>
		/// The daily slot lists are emptied in place rather than removed.
		/// </summary>
		public void Clear()
		{
			key_quest.Clear();
			
			random_quest_by_level.Clear();
			
			foreach (List<RefQuestMain.RefQuestMain_Record> daily in daily_quest)
			{
				if (daily != null)
					daily.Clear();
			}
		}
		public void InsertKeyQuest(RefQuestMain.RefQuestMain_Record rqm)
		{
			// Dictionary.Add throws on a second record with the same quest_ref_id.
			key_quest.Add(rqm.quest_ref_id, rqm);
		}
		/// <summary>
		/// Appends to the level's list and adds the weight to its running total. Example: weights
		/// 3, 5 and 2 at one level store accumulated values 3, 8 and 10.
		/// </summary>
		public void InsertRandomQuest(RefQuestMain.RefQuestMain_Record rqm)
		{
			RandomQuestListWithSameLevel list = null;
			
			if(random_quest_by_level.TryGetValue(rqm.pc_level_activate, out list) == false)
			{
				list = new RandomQuestListWithSameLevel();
				
				random_quest_by_level.Add(rqm.pc_level_activate, list);
			}
			
			list.random_quest_accumulated += rqm.weighted_value;
			list.random_quest_lookup.Add(
				new RandomQuestListWithSameLevel.RandomQuestLookupElement(rqm, list.random_quest_accumulated)
				);
		}
		public void InsertDailyQuest(RefQuestMain.RefQuestMain_Record rqm)
		{
			// Quest types 41 to 46 map to slots 1 to 6, and type 47 (or anything giving 7 or more)
			// to slot 0. Example: 47 - 40 = 7, which becomes 0.
			int opt = rqm.quest_type - 40;
			if (opt >= 7) opt = 0;
			
			if (daily_quest[opt] == null)
			{
				daily_quest[opt] = new List<RefQuestMain.RefQuestMain_Record>();
			}
			daily_quest[opt].Add(rqm);
			
			// Re-sorts the slot by ascending activation level after every insert, so GetDailyQuest
			// scans from the lowest level.
			daily_quest[opt].Sort(
					delegate(RefQuestMain.RefQuestMain_Record p1, RefQuestMain.RefQuestMain_Record p2)
					{
						return p1.pc_level_activate > p2.pc_level_activate ? 1:-1;
					}
			);
		}
		
		public RefQuestMain.RefQuestMain_Record GetKeyFirstQuest()
		{
			if (first_key_quest != null)
				return first_key_quest;
			
			// The first key quest is one with no previous quest; if several have none, dictionary
			// enumeration order decides.
			foreach (RefQuestMain.RefQuestMain_Record rqm in key_quest.Values)
			{
				if (rqm._prev_quest == null)
				{
					first_key_quest = rqm;
					return rqm;
				}
			}
			
			return null;
		}
		
		public RefQuestMain.RefQuestMain_Record GetDailyQuest(int day_of_the_week, int pc_level)
		{
			// Returns the first quest in ascending level order that the character has reached.
			// Example: activation levels 1, 10 and 20 with pc_level 15 return the level 1 quest.
			foreach (RefQuestMain.RefQuestMain_Record quest in daily_quest[day_of_the_week])
			{
				if (pc_level >= quest.pc_level_activate)
				{
					return quest;
				}
			}
			return null;
		}
		
		public RefQuestMain.RefQuestMain_Record GetRandomQuest(int pc_level)
		{
			RandomQuestListWithSameLevel level_with_quest_list = null;
			
			// Steps down from pc_level to the nearest level that has random quests, checking down
			// to level 0; the out value stays null if none is found. Example: lists at levels 5
			// and 10 with pc_level 7 select level 5.
			for(int find_level = pc_level; random_quest_by_level.TryGetValue(find_level, out level_with_quest_list) == false; find_level--)
			{
				if(find_level <= 0)
				{
					// NOT FOUND.
					break;
				}
			}
			
			if(level_with_quest_list == null) return null;
			
			// Draws n against the level's total weight and returns the first record whose running
			// total is at least n. Example: totals 3, 8, 10 and n = 4 select the second record.
			int n = TelteLor.Util.IntRandom(0, (int)level_with_quest_list.random_quest_accumulated);
			
			for(int i = 0; i < level_with_quest_list.random_quest_lookup.Count; i++)
			{
				if (n <= level_with_quest_list.random_quest_lookup[i].accumulated)
				{
					return level_with_quest_list.random_quest_lookup[i].rqm;
				}
			}
			
			Debug.Log("there is no quest - r : " + n + ", accumulated : " + level_with_quest_list.random_quest_accumulated);
			
			return null;
		}
		
		/// <summary>
		/// A missing id reads as 0, so only ids stored with a nonzero value count as cleared.
		/// </summary>
		public bool IsCleared(int refid)
		{
			int quest_cleared;
			special_open.TryGetValue(refid, out quest_cleared);
			return !(quest_cleared == 0);
		}
	}

	/// <summary>
	/// One step of a main quest, filled from a server row and linked to its owner, whose status is
	/// used when picking text.
	/// </summary>
	public class QuestSubData : BoxedObject
	{
		public sec_byte quest_type;
		public sec_int quest_ref_id;
		public sec_int sequence;
		/// <summary>
		/// 1 means completed and 2 closed; -1 makes the owner report not performing.
		/// </summary>
		public sec_int finished;
		public sec_int repeated_count;
		public sec_DateTime issued_time;
		
		public RefQuestMain.RefQuestMain_Record _ref_quest_main;
		public RefQuestSub.RefQuestSub_Record _ref_quest_sub;
		public RefMap.RefMap_Record _ref_map;
		
		public QuestMainData owner;

		public QuestSubData(QuestMainData o)
		{
			owner = o;
		}
		
		/// <summary>
		/// The sub record is keyed by "quest_ref_id:sequence", e.g. "500:2". A failed lookup nulls
		/// that record and returns before the later ones, so _ref_map is not refreshed.
		/// </summary>
		public void Parse(MiniJSON.JsonDic quest_data)
		{
			revision++;
			
			quest_type = (byte)quest_data.GetInt("quest_type");
			quest_ref_id = quest_data.GetInt("quest_ref_id");
			sequence = quest_data.GetInt("sequence");
			finished = quest_data.GetInt("finished");
			repeated_count = quest_data.GetInt("repeated_count");
			// DateTime.Parse throws if issued_time is missing or not a date.
			issued_time = DateTime.Parse(quest_data.GetString("issued_time"));
			
			// reference data.
			RefQuestMain quest_main_table = (RefQuestMain)RefData.GetInstance().GetRefTableData("ref_quest_main");
			
			if(quest_main_table._table_data.TryGetValue(quest_ref_id, out _ref_quest_main) == false)
			{
				Debug.LogError("reference data is invalid! : quest_ref_id - " + quest_ref_id);
				return;
			}
			
			RefQuestSub quest_sub_table = (RefQuestSub)RefData.GetInstance().GetRefTableData("ref_quest_sub");
			
			if(quest_sub_table._table_data.TryGetValue(quest_ref_id + ":" + sequence, out _ref_quest_sub) == false)
			{
				Debug.LogError("reference data is invalid! : quest_ref_id - " + quest_ref_id + ":" + sequence);
				return;
			}
			
			_ref_map = RefMap.GetInstance().GetMap(_ref_quest_sub.assoc_map_ref_id);
		}
		
		/// <summary>
		/// Sends a completion request when an event matches: the event type must equal the record's
		/// complete_type and the step must be neither completed nor closed. Types 100, 102 and 103
		/// also need a map match and the same target, 101 only the map, and any other matching type
		/// goes straight to the request. The local finished value is not changed here.
		/// </summary>
		public void Check_n_Complete(int complete_type, int assoc_map_ref_id, int target_ref_id) 
		{
			/*	quest_type
			 * 		- 100. for MapClear
			 * 		- 101. for Story
			 */
			
			// Check type
			if (complete_type != _ref_quest_sub.complete_type) return;
			
			// Check status
			if (IsCompleted() || IsClosed()) return;
			
			switch (complete_type)
			{
				case 100: // for Attack Map
					if (CheckAssocMap(assoc_map_ref_id) == false) return;
					if (target_ref_id != _ref_quest_sub.target_ref_id) return;
					break;
				case 102: // for Attack Map/Raid Map
					if (CheckAssocMap_Normal(assoc_map_ref_id) == false) return;
					if (target_ref_id != _ref_quest_sub.target_ref_id) return;
					break;
				case 103: // for Attack Map/Event
					if (CheckAssocMap_Event(assoc_map_ref_id) == false) return;
					if (target_ref_id != _ref_quest_sub.target_ref_id) return;
					break;
				case 101: // for Talk
					if (CheckAssocMap(assoc_map_ref_id) == false) return;
					break;
			}
			
			Debug.Log(
				"complete sub quest : " + _ref_quest_sub.quest_ref_id + 
				" seg : " + _ref_quest_sub.sequence
			);
			
			// An empty parameter dictionary is sent with the request.
			MiniJSON.JsonDic jsonDic = new MiniJSON.JsonDic();
			
			GarriNexSandBox.instance.UserQuestCompleteSubReq(
				_ref_quest_sub.quest_ref_id, _ref_quest_sub.sequence, jsonDic
			);
			
			PerformTutorialTrigger(complete_type, assoc_map_ref_id, target_ref_id);
		}
		
		/// <summary>
		/// Same map and target tests as Check_n_Complete, but without comparing complete_type to
		/// the record or checking status; unknown types return false.
		/// </summary>
		public bool IsAssoc(int complete_type, int assoc_map_ref_id, int target_ref_id) 
		{
			/*	quest_type
			 * 		100 : for MapClear
			 * 		101 : for Story
			 */
			switch (complete_type)
			{
				case 100: // for Attack Map
					if (CheckAssocMap(assoc_map_ref_id) == false) return false;
					if (target_ref_id != _ref_quest_sub.target_ref_id) return false;
					break;
				case 101: // for Talk
					if (CheckAssocMap(assoc_map_ref_id) == false) return false;
					break;
				case 102: // for Attack Map/Raid Map
					if (CheckAssocMap_Normal(assoc_map_ref_id) == false) return false;
					if (target_ref_id != _ref_quest_sub.target_ref_id) return false;
					break;
				case 103: // for Attack Map/Event
					if (CheckAssocMap_Event(assoc_map_ref_id) == false) return false;
					if (target_ref_id != _ref_quest_sub.target_ref_id) return false;
					break;
				default:
					return false;// complete_type 확인되지 않음.
			}
			return true;
		}
		
		/// <summary>
		/// A record map id of 0 accepts any map; otherwise the ids must be equal.
		/// </summary>
		public bool CheckAssocMap(int assoc_map_ref_id)
		{
			if (_ref_quest_sub.assoc_map_ref_id == 0) return true;
			return (assoc_map_ref_id == _ref_quest_sub.assoc_map_ref_id);
		}
		
		/// <summary>
		/// Besides the id test, the event's map must exist and be a Dungeon or Arena3Vs3 map; with
		/// a record map id of 0 any such map passes.
		/// </summary>
		public bool CheckAssocMap_Normal(int assoc_map_ref_id)
		{
			if (CheckAssocMap(assoc_map_ref_id) == false) return false;
			
			RefMap.RefMap_Record rm = RefMap.GetInstance().GetMap(assoc_map_ref_id);
			if (rm == null) return false;
			
			return (rm.map_type == (int)RefMap.Type.Dungeon || rm.map_type == (int)RefMap.Type.Arena3Vs3);
		}
		
		/// <summary>
		/// As CheckAssocMap_Normal, but the map must be of Event type.
		/// </summary>
		public bool CheckAssocMap_Event(int assoc_map_ref_id)
		{
			if (CheckAssocMap(assoc_map_ref_id) == false) return false;
			
			RefMap.RefMap_Record rm = RefMap.GetInstance().GetMap(assoc_map_ref_id);
			if (rm == null) return false;
			
			return (rm.map_type == (int)RefMap.Type.Event);
		}
		
		public bool IsCompleted()
		{
			return (finished == 1);
		}
		
		public bool IsClosed()
		{
			return (finished == 2);
		}
		
		/// <summary>
		/// Status follows QuestMainData.GetDesc except that completion is this step's own; sequence
		/// becomes a zero-based index, so sequence 1 reads entry 0.
		/// </summary>
		public TelteLor.UI.TextLabel.TextBlock[] GetDesc()
		{
			int status = 1;
			if (IsCompleted())
				status = 3;
			else if (owner.IsPerforming())
				status = 2;
			
			return _ref_quest_main._GetSubDesc(status, (int)sequence-1);
		}
		
		public void PerformTutorialTrigger(int complete_type, int assoc_map_ref_id, int target_ref_id)
		{
		}
		
		/// <summary>
		/// Any type other than 0 or 1, or a script id of 0, gives null. The text is split on "##"
		/// with empty pieces dropped, so "A##B##" yields two lines.
		/// </summary>
		public string[] GetMonsterSpeech(int type)
		{
			int script_ref_id = 0;
			
			// type == 0 입장시, type == 1 처치시
			if (type == 0) script_ref_id = _ref_quest_sub.boss_script_enter_ref_id;
			else if (type == 1) script_ref_id = _ref_quest_sub.boss_script_dead_ref_id;
			if (script_ref_id == 0) return null;
			
			string found = RefGameText.GetDesc(script_ref_id);
			if (string.IsNullOrEmpty(found)) return null;
			
			return found.Split(new string [] {"##"}, StringSplitOptions.RemoveEmptyEntries);
		}
	};
}

/*
 * Holds the main quest rows, keyed by integer id, and links each row to its sub-objectives,
 * rewards, scripts and neighbouring quests. Loading runs in a fixed order. StartParse empties the
 * table and the QuestManager lists, and MakeNewRecord adds one record per key. Each record's Parse
 * or ParseSlim then registers it with QuestManager by quest_type. Last, PostLinkDatas calls
 * _PostLink on every record, which needs the sub, reward and script tables already filled. The
 * _Get methods build UI text from the linked data afterwards.
 */
using System;
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using static TelteLor.UI.TextLabel;
using UnityEngine;


namespace GarriNex.SandBox
{
	public class RefQuestMain : RefDataTable
	{
		public Dictionary<int, RefQuestMain_Record>		_table_data		= new Dictionary<int, RefQuestMain_Record>();

		public RefQuestMain()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();

			// QuestManager is cleared along with the table because BuildData inserts every parsed
			// record again, so a reload would otherwise register quests twice.
			QuestManager.GetInstance().Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			// int.Parse throws on a non-numeric key, and Dictionary.Add throws if two rows share
			// an id.
			int id = int.Parse(key);

			RefQuestMain_Record new_record = new RefQuestMain_Record();
			_table_data.Add( id, new_record );
			return new_record;
		}

		public override void PostLinkDatas()
		{
			// Runs only after every record exists, so a next_quest_ref_id can resolve to a quest
			// parsed later.
			foreach ( var pair in _table_data )
			{
				pair.Value._PostLink();
			}
		}

		public static RefQuestMain GetInstance()
		{
			return (RefQuestMain)RefData.GetInstance().GetRefTableData( "ref_quest_main" );
		}

		public static RefQuestMain_Record GetRandom()
		{
			RefQuestMain_Record[] rrs = new RefQuestMain_Record[GetInstance()._table_data.Count];
			GetInstance()._table_data.Values.CopyTo( rrs, 0 );

			return Util.RandomSelect( rrs );
		}

		public static RefQuestMain_Record GetQuest( int ref_id )
		{
			RefQuestMain_Record rr = null;
			// A missing id gives null, which is how _PostLink leaves _next_quest empty for an
			// unmatched next_quest_ref_id.
			if ( GetInstance()._table_data.TryGetValue( ref_id, out rr ) == false )
				return null;

			return rr;
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class RefQuestMain_Record : RefDataRecord	
		{								
			public int		quest_ref_id;
			public int		quest_type;
			public int		next_quest_ref_id;
			public int		weighted_value;
			public int		pc_level_activate;
			public int		pc_level_deactivate;
			public int		limit_time;
			public string	npc_icon;
			public string	npc_icon_mini;
			public int		npc_script_text_ref_id;
			public int		script_text_ref_id1;
			public int		script_text_ref_id2;
			public int		script_text_ref_id3;

			/// <summary>
			/// The fields from here to _scripts are filled by _PostLink, not by parsing, and stay
			/// null until PostLinkDatas has run.
			/// </summary>
			public RefQuestSub.RefQuestSub_Record[]			_sub_list;
			public RefQuestReward.RefQuestReward_Record		_reward_coin;
			public RefQuestReward.RefQuestReward_Record		_reward_cash;
			public RefQuestReward.RefQuestReward_Record		_reward_exp;
			public RefQuestReward.RefQuestReward_Record		_reward_energy;
			public RefQuestReward.RefQuestReward_Record[]	_reward_item_list;

			public RefQuestMain_Record						_next_quest;
			public RefQuestMain_Record						_prev_quest;

			public bool										_reward_item_selectable = false;

			public RefQuestScript.RefQuestScript_Record[]	_scripts;

			public RefQuestMain_Record()
			{
			}

			public override void ParseSlim( List<object> ref_data_row )
			{
				base.ParseSlim( ref_data_row );

				BuildData( this );
			}

			public override void Parse( JsonDic ref_data_row )
			{
				base.Parse( ref_data_row );

				BuildData( this );
			}

			/// <summary>
			/// Key quests, random or targeting quests, and types from DAILY_REPEAT_SUNDAY to
			/// _DAILY_REPEAT_SATURDAY inclusive each go to their own QuestManager list. Any other
			/// type is not registered. Both callers pass this, so the checked record and the
			/// inserted record are the same.
			/// </summary>
			public void BuildData( RefQuestMain_Record record )
			{
				if ( record.quest_type == (byte)QuestManager.QuestType.KEY_QUEST )
					QuestManager.GetInstance().InsertKeyQuest( this );

				if ( record.quest_type == (byte)QuestManager.QuestType.RANDOM_QUEST
					 || record.quest_type == (byte)QuestManager.QuestType.TARGETING_QUEST )
					QuestManager.GetInstance().InsertRandomQuest( this );

				if ( record.quest_type >= (byte)QuestManager.QuestType.DAILY_REPEAT_SUNDAY
					 && record.quest_type <= (byte)QuestManager.QuestType._DAILY_REPEAT_SATURDAY )
					QuestManager.GetInstance().InsertDailyQuest( this );
			}

			/// <summary>
			/// Only equipment rewards can narrow the result. For a sorceress, an item with
			/// available_class 4 qualifies; for a warrior or archer, an item whose available_class
			/// equals the class qualifies. A qualifying item replaces the result with a one-element
			/// array. Later matches overwrite earlier ones, so the last match wins. With no match,
			/// the full list is returned.
			/// </summary>
			public RefQuestReward.RefQuestReward_Record[] _GetRewardItemList( byte char_class )
			{
				if ( _reward_item_list.Length <= 0 )
					return _reward_item_list;

				RefQuestReward.RefQuestReward_Record[] rr_list = _reward_item_list;

				foreach ( RefQuestReward.RefQuestReward_Record ir in _reward_item_list )
				{
					RefItems.RefItems_Record fri = RefItems.GetRefItem( ir.reward_ref_id );

					if ( fri != null && GameItem.GetDescType( fri.type ) == E_INVEN_ITEMDESC.I_EQUIPMENT_TYPE ) // 장비이면
					{
						// intro드래곤은 무기착용가능
						if ( char_class == (byte)ClassType.SORCERESS && fri.available_class == 4 )
						{
							rr_list = new RefQuestReward.RefQuestReward_Record[] { ir };
						}
						else if ( char_class == (byte)ClassType.WARRIOR || char_class == (byte)ClassType.ARCHER )
						{
							if ( fri.available_class == char_class )
								rr_list = new RefQuestReward.RefQuestReward_Record[] { ir };
						}
					}
				}

				return rr_list;
			}

			public void _PostLink()
			{
				_sub_list = RefQuestSub.GetSubs( this.quest_ref_id );

				// reward list
				RefQuestReward.RefQuestReward_Record[] reward_list = RefQuestReward.GetRewards( this.quest_ref_id );

				List<RefQuestReward.RefQuestReward_Record> item_list = new List<RefQuestReward.RefQuestReward_Record>();

				foreach ( RefQuestReward.RefQuestReward_Record rr in reward_list )
				{
					// Coin, exp, cash and type 40 each fill a single slot, so a second row of the
					// same type overwrites the first. Every other type goes to the item list.
					switch ( rr.reward_type )
					{
						case (byte)QuestManager.RewardType.COIN:
							this._reward_coin = rr;
							break;

						case (byte)QuestManager.RewardType.EXP:
							this._reward_exp = rr;
							break;

						case (byte)QuestManager.RewardType.CASH:
							this._reward_cash = rr;
							break;

						case 40:
							this._reward_energy = rr;
							break;

						default:
							if ( rr.reward_type == (byte)QuestManager.RewardType.ITEM_SELECTABLE_WEAPON
								 || rr.reward_type == (byte)QuestManager.RewardType.ITEM_SELECTABLE_ARMOR )
							{
								// Selectable weapon or armor rows mark the quest as selectable but
								// are still added to the item list.
								this._reward_item_selectable = true;
							}
							item_list.Add( rr );
							break;
					}
				}

				this._reward_item_list = item_list.ToArray();

				// next quest
				this._next_quest = RefQuestMain.GetQuest( this.next_quest_ref_id );
				// If several quests name the same next quest, the last one linked becomes its
				// _prev_quest.
				if ( this._next_quest != null )
					this._next_quest._prev_quest = this;

				// scripts
				this._scripts = RefQuestScript.GetScript( this.quest_ref_id );
			}

			static string[]		s_split_sep			= new string[] { "##" };


			/// <summary>
			/// Picks one of three texts by p (1 to 3), strips every "##" so the text reads as one
			/// block, and renders it with the fixed text colour, green highlight and the parameter
			/// list. Any other p renders an empty string.
			/// </summary>
			public TextBlock[] _GetDesc( int p )
			{
				TextBlock[] tbs = null;

				string trim_str = String.Empty;

				switch ( p )
				{
					case 1:
						trim_str = RefGameText.GetDesc( this.script_text_ref_id1 );
						break;
					case 2:
						trim_str = RefGameText.GetDesc( this.script_text_ref_id2 );
						break;
					case 3:
						trim_str = RefGameText.GetDesc( this.script_text_ref_id3 );
						break;
				}

				trim_str = trim_str.Replace( "##", String.Empty );
				tbs = RefGameText.GetDesc_TextBlock( trim_str, new Color( 46f/255f, 35f/255f, 31f/255f ), Color.green, _GetDescParamList() );

				return tbs;
			}

			/// <summary>
			/// Gives the same text split at each "##" with empty pieces dropped, so "Hi##Go##"
			/// becomes ["Hi", "Go"]. A p outside 1 to 3 yields an empty array.
			/// </summary>
			public string[] _GetNpcMessage( int p )
			{
				string script = String.Empty;

				switch ( p )
				{
					case 1:
						script = RefGameText.GetDesc( this.script_text_ref_id1 );
						break;
					case 2:
						script = RefGameText.GetDesc( this.script_text_ref_id2 );
						break;
					case 3:
						script = RefGameText.GetDesc( this.script_text_ref_id3 );
						break;
				}

				return script.Split( s_split_sep, StringSplitOptions.RemoveEmptyEntries );
			}

			public TextBlock[] _GetSubDesc( int p, int index )
			{
				if ( index >= this._sub_list.Length )
					return null;


				TextBlock[] tbs = null;

				switch ( p )
				{
					case 1:
						tbs = RefGameText.GetDesc_TextBlock( this._sub_list[index].script_text_ref_id1, null, Color.white, Color.green, _GetDescParamList() );
						break;
					case 2:
						tbs = RefGameText.GetDesc_TextBlock( this._sub_list[index].script_text_ref_id2, null, Color.white, Color.green, _GetDescParamList() );
						break;
					case 3:
						tbs = RefGameText.GetDesc_TextBlock( this._sub_list[index].script_text_ref_id3, null, Color.white, Color.green, _GetDescParamList() );
						break;
				}

				return tbs;
			}

			/// <summary>
			/// For count 3 and target_count 10 the label is " 3/10". Null is returned past the end
			/// of _sub_list, or when target_count is 1 or less.
			/// </summary>
			public TextBlock _GetSubStatus( int index, int count )
			{
				if ( index >= this._sub_list.Length )
					return null;

				/*
					UK 퀘스트는 몬스터 종류마다 카운팅을 해야 한다. 하지만, UI 그룹별로 퀘스트를 다시 만드려면 쓸데없는 작업이 많이 생긴다.
					우선 쓸데는 없더라도, UI에서 그룹액션에서는 카운팅을 안나오게 하는 것이 좋겠다.
				*/
				if ( this._sub_list[index].target_count <= 1 )
					return null;

				return new TextBlock( Color.white, " " + count + "/" + this._sub_list[index].target_count );
			}

			/// <summary>
			/// For each of the first three sub-objectives i, slot 2i holds the target name (empty
			/// unless target_ref_id is positive), slot 2i+1 its count, and slot 7+i its map name.
			/// Slot 6 holds the coin reward with group separators. Needs _sub_list from _PostLink.
			/// </summary>
			public string[] _GetDescParamList()
			{
				string[] sarg = new string[10];
				for ( int i = 0; i < 10; i++ )
					sarg[i] = String.Empty;

				for ( int i = 0; i < 3 && i < _sub_list.Length; i++ )
				{
					if ( this._sub_list[i].target_ref_id > 0 )
						sarg[i * 2] = RefGameText.GetName( this._sub_list[i].target_ref_id );
					sarg[i * 2 + 1] = this._sub_list[i].target_count.ToString();
					sarg[7 + i] = RefGameText.GetName( this._sub_list[i].assoc_map_ref_id );
				}

				if ( this._reward_coin != null )
				{
					sarg[6] = this._reward_coin.reward_count.ToString("N0");
				}

				return sarg;
			}

			/// <summary>
			/// Subtracts 40 and folds 7 or more to 0, so quest_type 41 gives 1 and 47 or above
			/// gives 0. The result is compared directly with day_of_week.
			/// </summary>
			public bool _DayMatched( int day_of_week )
			{
				int quest_day = this.quest_type - 40;
				if ( quest_day >= 7 )
					quest_day = 0;

				return quest_day == day_of_week;
			}
		}
	}
}

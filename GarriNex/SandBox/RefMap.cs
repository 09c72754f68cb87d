/*
 * Holds the parsed map table and, once loaded, arranges its records into seasons, floors and
 * stages for stage navigation and display. StartParse empties the tables and MakeNewRecord
 * registers one record per row key. PostLinkDatas2 then builds the hierarchy from what _table_data
 * holds: it sorts each record by map_type into normal seasons, event seasons or one infinite
 * season, orders and links floors and stages, and numbers floors. Seasons, floors and records
 * point at each other through owner, _floor and prev/next, so their arrays and links exist only
 * after PostLinkDatas2. Records also read monster data from RefMonster and drop lists from
 * RefItems.
 */
using System.Collections.Generic;
using System.Collections;
using TelteLor.MiniJSON;
using TelteLor;
using UnityEngine;

namespace GarriNex.SandBox
{
	public class RefMap : RefDataTable
	{
		// map_type: 2 and 3 normal stages, 12 and 121 event maps.
		public enum Type { Raid = 0, Challenge = 1, Dungeon = 2, Arena3Vs3 = 3, Event = 12, EventDungeon = 121 }
		public static class MapType { public const byte NEW_CHALLENGE_MODE = (byte)Type.Challenge; }
		public enum TYPE { FIELD_BATTLE, CONDITION, INBOX }
		public enum STAGE { SPECIAL }
		// top_item_type 0 is none.
		public enum TOP_ITEM_TYPE { GATE = 1, Skill }

		/// <summary>
		/// A group of floors sharing one season_id. Normal seasons and event-dungeon seasons are
		/// also chained to neighbouring seasons in season order.
		/// </summary>
		public class RefMap_Season
		{
			public int season = -1;
			/// <summary>
			/// Keyed by floor number and filled by AddMap. The sorted floors array stays null until
			/// PostLinkDatas runs.
			/// </summary>
			public Dictionary<int,RefMap_Floor> dic_floor=new Dictionary<int, RefMap_Floor>();
			public RefMap_Floor[] floors;
			/// <summary>
			/// Becomes true as soon as any added map has map_type 12, and it never resets.
			/// </summary>
			public bool is_event=false;
			public RefMap_Season prev=null;
			public RefMap_Season next=null;

			public RefMap_Season(int s)
			{
				season=s;
			}

			/// <summary>
			/// Creates the floor on first use of its number, then files the record under its stage.
			/// A second record with the same floor and stage makes Dictionary.Add throw.
			/// </summary>
			public void AddMap(RefMap_Record map)
			{
				RefMap_Floor floor=null;
				if(dic_floor.TryGetValue(map.floor, out floor)==false)
				{
					floor=new RefMap_Floor(map.floor);
					floor.owner=this;
					dic_floor.Add(map.floor, floor);
				}
				map._floor=floor;
				floor.dic_map.Add(map.stage, map);

				if(map.map_type==(int)Type.Event) is_event=true;
			}

			public RefMap_Floor GetFloor(int f)
			{
				RefMap_Floor floor=null;
				if(dic_floor.TryGetValue(f, out floor))
				{
					return floor;
				}
				return null;
			}

			public int GetFloorCount()
			{
				return dic_floor.Count;
			}

			/// <summary>
			/// Sorts floors by floor number and links each one to its neighbours. The first floor's
			/// prev and the last floor's next stay null. The floors' own PostLinkDatas is called
			/// separately by RefMap.PostLinkDatas2.
			/// </summary>
			public void PostLinkDatas()
			{
				List<RefMap_Floor> array=new List<RefMap_Floor>();

				foreach(RefMap_Floor v in dic_floor.Values)
				{
					array.Add(v);
				}

				array.Sort(new Sort_By_Floor());
				floors=array.ToArray();

				for(int i=0;i<floors.Length;i++)
				{
					RefMap_Floor cur=floors[i];
					cur.prev=null;
					cur.next=null;

					if(i<(floors.Length-1)) cur.next=floors[i+1];
					if(i>0)	cur.prev=floors[i-1];
				}
			}

			/// <summary>
			/// Reads the sorted array, so it fails if PostLinkDatas has not run or the season has
			/// no floors.
			/// </summary>
			public RefMap_Floor GetFirstFloor()
			{
				return floors[0];
			}

			public RefMap_Floor GetEndFloor()
			{
				return floors[floors.Length-1];
			}
		}

		public class RefMap_Floor
		{
			public int floor;
			public int season;
			/// <summary>
			/// Global running number assigned by RefMap.PostLinkDatas2. Infinite-season floors get
			/// their own numbering starting at 1.
			/// </summary>
			public int floor_index = 0;
			public RefMap_Season owner;
			public Dictionary<int,RefMap_Record> dic_map=new Dictionary<int, RefMap_Record>();
			public RefMap_Record[] maps;
			public RefMap_Floor prev=null;
			public RefMap_Floor next=null;
			public RefMap_Floor event_prev=null;
			public RefMap_Floor event_next=null;

			/// <summary>
			/// Set only for infinite-season floors, to ten times the floor's position. For example,
			/// the third floor gets 20.
			/// </summary>
			public int stage_index_offset = 0;

			public RefMap_Floor(int f)
			{
				floor=f;
			}

			/// <summary>
			/// Sorts stages in ascending order and takes the season from the first record. Floors
			/// are created only through AddMap, so maps is never empty here.
			/// </summary>
			public void PostLinkDatas()
			{
				List<RefMap_Record> array=new List<RefMap_Record>();

				foreach(RefMap_Record v in dic_map.Values)
				{
					array.Add(v);
				}

				array.Sort(new Sort_By_Stage());
				maps=array.ToArray();

				season=maps[0].season_id;
			}

			public RefMap_Record GetFirstMap()
			{
				return maps[0];
			}

			public RefMap_Record GetEndMap()
			{
				return maps[maps.Length-1];
			}
		}

		public class RefMap_Record: RefDataRecord
		{
			public int ref_id;
			public int season_id;
			public int floor;
			public int stage;
			public byte map_type;
			public int deck_group_id;
			public int required_map_ref_id;
			public int drop_id;
			public int stone_drop_id;
			public int custom_drop_id;
			public short playable_pc_level;
			public int clear_count_limit;
			public int revive_count_limit;
			public int monster_ref_id;
			public string res_image;
			public string res_image_floor;
			public string res_obj;
			public string res_stage_icon;
			public string res_stage_icon_boss;
			public string res_image_path;
			public int top_item_grade;
			public int top_item_type;
			public int loot_count;
			public byte play_energy;
			public byte play_rp;
			public int play_cooltime;
			public int gain_exp;
			public int gain_gold_min;
			public int gain_gold_max;
			public int battle_group1;
			public int mlv1;
			public int mlv1perf;
			public int battle_group2;
			public int mlv2;
			public int mlv2perf;
			public int battle_group3;
			public int mlv3;
			public int mlv3perf;
			public int battle_group4;
			public int mlv4;
			public int mlv4perf;
			public int battle_group5;
			public int mlv5;
			public int mlv5perf;
			public int battle_group6;
			public int mlv6;
			public int battle_group7;
			public int mlv7;
			public int battle_group8;
			public int mlv8;
			public int battle_group9;
			public int mlv9;
			public int battle_group10;
			public int mlv10;

			//after postlinkdatas
			public List<RefItems.RefItems_Record> _ref_items=null;
			public RefMap_Floor _floor=null;

			/// <summary>
			/// Indexes maps by stage number, which relies on the floor's stages running 1..n
			/// without gaps. Stage 3 returns maps[1], the stage-2 record.
			/// </summary>
			public RefMap_Record _GetPrevStage()
			{
				if(_floor==null) return null;
				if(stage<=1) return null;

				return _floor.maps[stage-1-1];
			}

			/// <summary>
			/// Returns null on the floor's last stage. Otherwise returns maps[stage]; in a
			/// five-stage floor, stage 3 yields the stage-4 record.
			/// </summary>
			public RefMap_Record _GetNextStage()
			{
				if(_floor==null) return null;
				if(stage>=_floor.maps.Length) return null;

				return _floor.maps[stage-1+1];
			}

			/// <summary>
			/// Returns the highest battle_group slot that is non-zero, not the number of filled
			/// slots. With group1 and group3 set and group2 zero, the result is 3. An empty record
			/// gives 0.
			/// </summary>
			public  int GetSequenceCount()
			{
				if(battle_group10!=0) return 10;
				else if(battle_group9!=0) return 9;
				else if(battle_group8!=0) return 8;
				else if(battle_group7!=0) return 7;
				else if(battle_group6!=0) return 6;
				else if(battle_group5!=0) return 5;
				else if(battle_group4!=0) return 4;
				else if(battle_group3!=0) return 3;
				else if(battle_group2!=0) return 2;
				else if(battle_group1!=0) return 1;

				return 0;
			}


			/// <summary>
			/// Valid for sequences 1 to 10. Any other value logs an error and returns -1.
			/// </summary>
			public int GetMonsterLevelInSequence(int sequence_id)
			{
				switch(sequence_id)
				{
					case 1: return mlv1;
					case 2: return mlv2;
					case 3: return mlv3;
					case 4: return mlv4;
					case 5: return mlv5;
					case 6: return mlv6;
					case 7: return mlv7;
					case 8: return mlv8;
					case 9: return mlv9;
					case 10: return mlv10;
					default:
						Debug.LogError("invalid sequence number");
						break;
				}
				
				return -1;
			}
			
			/// <summary>
			/// Only sequences 1 to 5 have a perf level. Sequences 6 to 10 log an error and return
			/// -1, the same as out-of-range input.
			/// </summary>
			public int GetMonsterLevelPerfInSequence(int sequence_id)
			{
				switch(sequence_id)
				{
					case 1: return mlv1perf;
					case 2: return mlv2perf;
					case 3: return mlv3perf;
					case 4: return mlv4perf;
					case 5: return mlv5perf;
					default:
						Debug.LogError("invalid sequence number");
						break;
				}
				
				return -1;
			}

			/// <summary>
			/// Returns a new array on each call, or null when PostLinkDatas2 assigned no items
			/// because the top item type or grade was zero.
			/// </summary>
			public RefItems.RefItems_Record[] _GetDropItems()
			{
				if(_ref_items==null) return null;
				return _ref_items.ToArray();
			}

			public RefMonster.RefMonster_Record _GetRefMonster()
			{
				return RefMonster.GetMonster(monster_ref_id);
			}

			public string _GetRefMonsterImagePath()
			{
				var monster=_GetRefMonster();
				if(monster==null) return null;
				return monster._GetTitleImagePath();
			}

			public string _GetRefMonsterAttrImage()
			{
				var monster=_GetRefMonster();
				if(monster==null) return null;
				return monster._GetAttrImageName();
			}

			/// <summary>
			/// Unlisted item types fall through to image_itembox. Type 10 depends on the record's
			/// season: 100200 picks randombox_season2, and any other unlisted season picks
			/// image_itembox.
			/// </summary>
			public string _GetItemTypeTexture(int item_type)
			{
				string path="image_itembox";
				switch(item_type)
				{
					case 1:
						path="smithy_image_weapon01";
						break;
					case 2:
						path="smithy_image_weapon02";
						break;
					case 3:
						path="smithy_image_head";
						break;
					case 4:
						path="smithy_image_shoulder";
						break;
					case 5:
						path="smithy_image_body";
						break;
					case 6:
						path="smithy_image_hand";
						break;
					case 7:
						path="smithy_image_leg";
						break;
					case 8:
						path="smithy_image_accessory02";
						break;
					case 9:
						path="smithy_image_accessory01";
						break;

					case 10:
						if(this.season_id==100100) path="randombox_season1";
						else if(this.season_id==100200) path="randombox_season2";
						else if(this.season_id==100300) path="randombox_season3";
						else path="image_itembox";
						break;

					case 11:
						path="image_itembox";
						break;

					case 13:
						path="image_itembox";
						break;

					case 15:
						path="image_itembox";
						break;					

					case 12:
					case 14:
						path="image_itembox";
						break;	

					case 16:
					case 17:
					case 19:
						path="image_guardianstone";
						break;

					case 18:
					case 20:
					case 21:
					case 26:
					case 27:
						path="guardian_stone_a1";
						break;

				}

				return path;
			}

			/// <summary>
			/// A top_item_type of 0 means no top item: the method returns false with icon empty and
			/// grade null. Otherwise both outputs are filled.
			/// </summary>
			public bool _GetTopItemInfo(out string icon,out string grade)
			{
				if(this.top_item_type==0)
				{
					icon=string.Empty;
					grade=null;
					return false;
				}

				grade=GameItem.GetGradeTexture_Board(top_item_grade);
				icon=_GetItemTypeTexture(this.top_item_type);
				return true;
			}

			/// <summary>
			/// Fills the localized STAGE_DESC format with four highlighted values: play energy,
			/// sequence count, loot count and the gold range. Each value is wrapped in the ^3 code
			/// and followed by ^0. Gold uses N0, so a min of 1500 and a max of 3000 reads "1,500 ~
			/// 3,000" under an English culture.
			/// </summary>
			public TelteLor.UI.TextLabel.TextBlock[] _GetDesc()
			{
				string yellow="^0";
				string color_point="^3";
				string desc=yellow+ TelteLor.UI.MultiLangTable.GetString("STAGE_DESC");
				string[] array=new string[]{
						color_point+this.play_energy+yellow,
						color_point+GetSequenceCount()+yellow,
						color_point+this.loot_count+yellow,
						color_point+this.gain_gold_min.ToString("N0")+yellow+" ~ "+color_point+this.gain_gold_max.ToString("N0")+yellow,
					};
				string ft=string.Format(desc, array);

				TelteLor.UI.TextLabel.TextBlock[] ret=TelteLor.UI.TextLabel.MakeTextBlocks(ft);

				// Any block that MakeTextBlocks colours red is repainted green.
				foreach(var b in ret)
				{
					if(b.color==Color.red)
						b.color=Color.green;
				}

				return ret;
			}

			/// <summary>
			/// Any record with a monster_ref_id counts as a boss, whether or not RefMonster holds
			/// that monster.
			/// </summary>
			public bool _IsBoss()
			{
				return this.monster_ref_id!=0;
			}

			/// <summary>
			/// Falls back to stage_type01 when no icon is set, including an empty string.
			/// </summary>
			public string _GetStageIcon()
			{
				if(string.IsNullOrEmpty(this.res_stage_icon)) return "stage_type01";
				return this.res_stage_icon;
			}
		}

		public class Sort_By_Season:IComparer<RefMap_Season>
		{
			public int Compare(RefMap_Season a,RefMap_Season b)
			{
				if(a.season<b.season) return -1;
				if(a.season>b.season) return 1;

				return 0;
			}
		}

		public class Sort_By_Stage:IComparer<RefMap_Record>
		{
			public int Compare(RefMap_Record a,RefMap_Record b)
			{
				if(a.stage<b.stage) return -1;
				if(a.stage>b.stage) return 1;
				
				return 0;
			}
		}

		public class Sort_By_Floor:IComparer<RefMap_Floor>
		{
			public int Compare(RefMap_Floor a,RefMap_Floor b)
			{
				if(a.floor<b.floor) return -1;
				if(a.floor>b.floor) return 1;
				
				return 0;
			}
		}

		/// <summary>
		/// Cached on first request from the shared RefData table named ref_map. Later calls return
		/// the same object without asking RefData again.
		/// </summary>
		private static RefMap instance=null;
		public static RefMap GetInstance()
		{
			if(instance==null)
			{
				instance=(RefMap)RefData.GetInstance().GetRefTableData("ref_map");
			}

			return instance;
		}

		/// <summary>
		/// Every parsed record, keyed by the numeric row key.
		/// </summary>
		public Dictionary<int,RefMap_Record> _table_data=new Dictionary<int, RefMap_Record>();
		/// <summary>
		/// Seasons built from map types 2 and 3. GetMap and GetFloor search only this table.
		/// </summary>
		public Dictionary<int,RefMap_Season> _table_season=new Dictionary<int, RefMap_Season>();
		/// <summary>
		/// Seasons built from map types 12, 31, 101, 111, 112, 113 and 121.
		/// </summary>
		public Dictionary<int,RefMap_Season> _table_season_event=new Dictionary<int, RefMap_Season>();
		/// <summary>
		/// A single season that collects every type-21 record. It keeps the season_id of whichever
		/// type-21 record it meets first.
		/// </summary>
		public RefMap_Season _infinite_season=null;

		public RefMap()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
			_table_season.Clear();
			_table_season_event.Clear();
		}
		
		/// <summary>
		/// The key must parse as an int. A duplicate key makes Dictionary.Add throw.
		/// </summary>
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefMap_Record record=new RefMap_Record();
			_table_data.Add(int.Parse(key), record);
			
			return record;
		}

		/// <summary>
		/// Returns -1 for an unknown id, which keeps it apart from a known map with no battle
		/// groups (0).
		/// </summary>
		public int GetSequenceCount(int map_ref_id)
		{
			RefMap_Record rec=null;
			if(_table_data.TryGetValue(map_ref_id, out rec)==false) return -1;
			return rec.GetSequenceCount();
		}

		public RefMap_Record GetMap(int map_ref_id)
		{
			RefMap_Record rec=null;
			if(_table_data.TryGetValue(map_ref_id, out rec)==false) return null;
			return rec;
		}

		/// <summary>
		/// Uses the dictionary indexer, so it throws KeyNotFoundException if season 100100 was
		/// never built.
		/// </summary>
		public RefMap_Season GetFirstSeason()
		{
			return _table_season[100100]; //season1, floor1, stage1 
		}

		/// <summary>
		/// Scans the floor's sorted maps for a matching stage number and returns null at the first
		/// missing level.
		/// </summary>
		public RefMap_Record GetMap(int season, int floor, int stage)
		{
			RefMap_Season ss=null;
			if (_table_season.TryGetValue(season, out ss) == false) return null;			

			var ff=ss.GetFloor(floor);
			if(ff==null) return null;

			foreach(var v in ff.maps)
			{
				if(v.stage==stage) return v;
			}

			return null;
		}

		public RefMap_Floor GetFloor(int season, int floor)
		{
			RefMap_Season ss=null;
			if (_table_season.TryGetValue(season, out ss) == false) return null;			
			
			var ff=ss.GetFloor(floor);
			if(ff==null) return null;
			return ff;
		}

		public RefMap_Floor GetFloorEvent(int season, int floor)
		{
			RefMap_Season ss=null;
			if (_table_season_event.TryGetValue(season, out ss) == false) return null;			
			
			var ff=ss.GetFloor(floor);
			if(ff==null) return null;
			return ff;
		}

		/// <summary>
		/// Rebuilds every season from _table_data on each call, so it can be run again after a
		/// reparse. Each record is handled by at most one branch; map types outside the listed
		/// values are left out of every season.
		/// </summary>
		public override void PostLinkDatas2()
		{
			_table_season.Clear();
			_table_season_event.Clear();
			this._infinite_season=null;

			List<RefMap_Season> event_season=new List<RefMap_Season>();

			foreach(var map in _table_data.Values)
			{
				// Drop items are looked up only when both the top item type and the grade are
				// non-zero.
				if((map.top_item_type != 0)&&(map.top_item_grade != 0))
				{
					map._ref_items=RefItems.GetRefItems(map.season_id, map.floor, map.top_item_type, map.top_item_grade);
				}

				if((map.map_type==(int)Type.Dungeon)||(map.map_type==(int)Type.Arena3Vs3))
				{
					RefMap_Season season=null;
					if(_table_season.TryGetValue(map.season_id, out season)==false)
					{
						season=new RefMap_Season(map.season_id);
						_table_season.Add(map.season_id, season);
					}

					season.AddMap(map);
				}
				else if(map.map_type==(int)Type.EventDungeon)
				{
					RefMap_Season eseason=null;
					if(_table_season_event.TryGetValue(map.season_id, out eseason)==false)
					{
						eseason=new RefMap_Season(map.season_id);
						_table_season_event.Add(map.season_id, eseason);
						// Only event-dungeon seasons enter event_season. That list alone gets
						// season links and floor numbers ahead of the other event seasons.
						event_season.Add(eseason);
					}
					
					eseason.AddMap(map);
				}
				else if((map.map_type==(int)Type.Event)||(map.map_type==31)||(map.map_type==101)||(map.map_type==111)||(map.map_type==112)||(map.map_type==113))
				{
					RefMap_Season eseason=null;
					if(_table_season_event.TryGetValue(map.season_id, out eseason)==false)
					{
						eseason=new RefMap_Season(map.season_id);
						_table_season_event.Add(map.season_id, eseason);
					}
					
					eseason.AddMap(map);
				}
				else if(map.map_type==21)
				{
					if(this._infinite_season==null)
					{
						this._infinite_season=new RefMap_Season(map.season_id);
					}

					this._infinite_season.AddMap(map);
				}
			}


			//==normal maps
			List<RefMap_Season> season_array=new List<RefMap_Season>();

			// Floors must be sorted before their season, because season linking and numbering read
			// each floor's maps and the season's floors array.
			foreach(var va in _table_season.Values)
			{
				season_array.Add(va);

				foreach(var vf in va.dic_floor.Values)
				{
					vf.PostLinkDatas();
				}

				va.PostLinkDatas();
			}

			foreach(var va in _table_season_event.Values)
			{
				foreach(var vf in va.dic_floor.Values)
				{
					vf.PostLinkDatas();
				}
				
				va.PostLinkDatas();
			}

			if(this._infinite_season!=null)
			{
				foreach(var vf in _infinite_season.dic_floor.Values)
				{
					vf.PostLinkDatas();
				}
				this._infinite_season.PostLinkDatas();

				// Infinite floors are numbered 1, 2, 3 in floor order, with stage offsets 0, 10,
				// 20.
				for(int i=0;i<this._infinite_season.floors.Length;i++)
				{
					this._infinite_season.floors[i].floor_index=i+1;
					this._infinite_season.floors[i].stage_index_offset=i*10;
				}
			}

			// Numbering runs in one sequence: normal seasons in season order, then event-dungeon
			// seasons, then the remaining event seasons. With two normal seasons of three floors
			// each, the first event-dungeon floor gets floor_index 7.
			season_array.Sort(new Sort_By_Season());

			int floor_index=1;
			RefMap_Season[] ary=season_array.ToArray();
			for(int i=0;i<ary.Length;i++)
			{
				RefMap_Season curSeason=ary[i];
				if(i>0) curSeason.prev=ary[i-1];
				if(i<(ary.Length-1)) curSeason.next=ary[i+1];

				for(int ff=0;ff<curSeason.floors.Length;ff++)
				{
					curSeason.floors[ff].floor_index=floor_index;
					floor_index++;
				}
			}

			event_season.Sort(new Sort_By_Season());
			ary=event_season.ToArray();
			for(int i=0;i<ary.Length;i++)
			{
				RefMap_Season curSeason=ary[i];
				if(i>0) curSeason.prev=ary[i-1];
				if(i<(ary.Length-1)) curSeason.next=ary[i+1];

				for(int ff=0;ff<curSeason.floors.Length;ff++)
				{
					curSeason.floors[ff].floor_index=floor_index;
					floor_index++;
				}
			}

			// These seasons are numbered in dictionary enumeration order and get no prev/next
			// links.
			foreach (RefMap_Season v in _table_season_event.Values)
			{
				if(event_season.Contains(v)) continue;
				for(int ff=0;ff<v.floors.Length;ff++)
				{
					v.floors[ff].floor_index=floor_index;
					floor_index++;
				}
			}
		}

		/// <summary>
		/// Filters _table_data directly instead of the season tables, so it also finds event and
		/// infinite maps. The result is sorted by stage, and an empty array is returned when
		/// nothing matches.
		/// </summary>
		public RefMap_Record[] GetFloorMaps(int season,int floor)
		{
			List<RefMap_Record> array=new List<RefMap_Record>();
			foreach(RefMap_Record map in _table_data.Values)
			{
				if(map.season_id!=season) continue;
				if(map.floor!=floor) continue;

				array.Add(map);
			}

			array.Sort(new Sort_By_Stage());

			return array.ToArray();
		}

		/// <summary>
		/// Returns every record whose map_type is 3 (Arena3Vs3), in dictionary order.
		/// </summary>
		public RefMap_Record[] GetRaidModeMaps(int map_ref_id)
		{
			List<RefMap_Record> array=new List<RefMap_Record>();
			foreach(RefMap_Record map in _table_data.Values)
			{
				if(map.map_type!=3) continue;

				array.Add(map);
			}
			return array.ToArray();
		}

		/// <summary>
		/// Floors 1 to 3 all map to stored floor 7, so floor 2 returns the season's floor-7
		/// records. Any other floor value looks for floor 0.
		/// </summary>
		public RefMap_Record[] GetRaidModeMaps(int seson_id, int floor)
		{
			List<RefMap_Record> array = new List<RefMap_Record>();
			foreach (RefMap_Record map in _table_data.Values)	
			{
				if (map.season_id != seson_id) continue;			

				int floorValue = 0;
				switch (floor) 
				{
					case 1:
					case 2:
					case 3:
						floorValue = 7;
						break;
				}

				if (map.floor != floorValue) continue;
							
				array.Add(map);
			}
			return array.ToArray();
		}
	}
}

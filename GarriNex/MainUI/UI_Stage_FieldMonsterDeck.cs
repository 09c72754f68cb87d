/*
 * Builds the horizontal strip of monster cards for a stage. MakeItem walks the three battle-select
 * entries of each selected group and collects the monsters they list. It drops summon-stone types,
 * and it drops any monster that is not a challenge boss and whose five weighted values are all
 * zero. It keeps one entry per monster id and level pair, then spawns pooled copies of the hidden
 * boss or normal card templates under scroll_root. Boss cards go at the front, and the array is
 * handed to the base board before PostBuildItemList. Each card's Setup reads the monster record to
 * fill its icon, attribute frame, level text and skill list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace GarriNex.MainUI
{
	public class UI_Stage_FieldMonsterDeck : TelteLor.UI.ScrollBoardControlH
	{

		/// <summary>
		/// Orders records by type, then level. Equal types sort by ascending level, a type 11
		/// record comes before any other type, and other mixed types fall back to level. Example: a
		/// boss at level 9 against a normal monster at level 2 returns -1, so the boss sorts first
		/// despite its higher level.
		/// </summary>
		class CompairMobDeck : IComparer<SandBox.RefMonster.RefMonster_Record>
		{
			public int Compare(SandBox.RefMonster.RefMonster_Record a, SandBox.RefMonster.RefMonster_Record b)
			{
				if (a.type == b.type)
				{
					return a.level - b.level;
				}

				if (a.type == mob_type_boss) return -1;
				if (b.type == mob_type_boss) return 1;

				return a.level - b.level;
			}
		}

		public UI_Stage_FieldMonsterDeck_Item_Boss boss_item_source;
		public UI_Stage_FieldMonsterDeck_Item monster_source;
		public const int Challenge_boss_type = 51;
		public const int SummonStone_monster1_type = 91;
		public const int SummonStone_monster2_type = 92;
		public const int SummonStone_monster3_type = 93;
		public const int mob_type_boss = 11;



		/// <summary>
		/// Hides both templates so that only spawned clones are visible; each clone is switched
		/// back on right after Pool.Spawn.
		/// </summary>
		private void Awake()
		{
			boss_item_source.gameObject.SetActive(false);
			monster_source.gameObject.SetActive(false);
		}



		private UI_Stage_FieldMonsterDeck_Item[] _items;
		/// <summary>
		/// Removes the previous cards first, so a second call replaces the strip instead of
		/// appending to it. A boss_refid of 0 means no dedicated boss card is built.
		/// </summary>
		public UI_Stage_FieldMonsterDeck_Item[] MakeItem(UI_Stage_Deck_Select.DeckGroupInfo[] battle_select_ids, int boss_refid)
		{
			RemoveAllItems();

			Dictionary<string, DeckMobInfo> mob_ref_ids = new Dictionary<string, DeckMobInfo>();
			DeckMobInfo boss = null;
			if (boss_refid != 0)
			{
				boss = new DeckMobInfo();
				boss.ref_id = boss_refid;
				boss.record = SandBox.RefMonster.GetMonster(boss_refid);
			}
			foreach (var sel in battle_select_ids)
			{
				// Each group is looked up with indices 1 to 3; an index with no entry returns null
				// and is skipped.
				for (int i = 1; i < 4; ++i)
				{
					SandBox.RefBattleSelect.RefBattleSelect_Record battle = SandBox.RefBattleSelect.Get(sel.group_id, i);
					if (battle != null)
					{
						List<int> mob_ref_id_list = battle.GetMonsterRefIdList();

						foreach (int mob_ref_id in mob_ref_id_list)
						{
							// The given boss is kept out of the normal monster set. Its card takes
							// the level of the group that lists it, and if several groups list it,
							// the last one wins.
							if (mob_ref_id == boss_refid)
							{
								boss.level = sel.level;
							}
							else
							{
								var mob_record = SandBox.RefMonster.GetMonster(mob_ref_id);

								// Summon-stone types 91 to 93 are always skipped. Other monsters
								// are skipped when all five weighted values are 0, except
								// challenge bosses (type 51), which are kept regardless.
								if (mob_record.type == SummonStone_monster1_type ||
									mob_record.type == SummonStone_monster2_type ||
									mob_record.type == SummonStone_monster3_type ||
									(
										mob_record.type != Challenge_boss_type &&
										mob_record.weighted_value1 == 0 &&
										mob_record.weighted_value2 == 0 &&
										mob_record.weighted_value3 == 0 &&
										mob_record.weighted_value4 == 0 &&
										mob_record.weighted_value5 == 0
									)
								)
									continue;

								// Joins id and level with a colon, e.g. id 1203 at level 5 gives
								// "1203:5". The same monster at two levels therefore yields two
								// cards.
								string key = DeckMobInfo.GetKey(mob_ref_id, sel.level);

								// 몬스터는 무조건 한번만 나오도록 
								if (!mob_ref_ids.ContainsKey(key))
								{
									var info = new DeckMobInfo();
									info.level = sel.level;
									info.ref_id = mob_ref_id;
									info.record = mob_record;
									mob_ref_ids.Add(key, info);

								}
							}
						}
					}
				}
			}




			List<UI_Stage_FieldMonsterDeck_Item> item_list = new List<UI_Stage_FieldMonsterDeck_Item>();
			if (boss != null)
			{
				// The dedicated boss card is added first, so it heads the list before any normal
				// monsters.
				GameObject boss_item_clone = TelteLor.Scene.Pool.Spawn(boss_item_source.transform).gameObject;
				boss_item_clone.gameObject.SetActive(true);
				TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, boss_item_clone);
				UI_Stage_FieldMonsterDeck_Item_Boss board = boss_item_clone.GetComponent<UI_Stage_FieldMonsterDeck_Item_Boss>();
				board.owner = this;
				board.Setup(boss.record, boss.level);
				item_list.Add(board);
			}

			foreach (var deck_mob_info in mob_ref_ids.Values)
			{
				UI_Stage_FieldMonsterDeck_Item board = null;
				if (deck_mob_info.record.type == Challenge_boss_type)
				{
					GameObject boss_item_clone = TelteLor.Scene.Pool.Spawn(boss_item_source.transform).gameObject;
					boss_item_clone.gameObject.SetActive(true);
					TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, boss_item_clone);
					board = boss_item_clone.GetComponent<UI_Stage_FieldMonsterDeck_Item_Boss>();

					// Each challenge boss is inserted at index 0, which places it ahead of the
					// dedicated boss card and of any challenge boss inserted before it.
					item_list.Insert(0, board);
				}
				else
				{
					GameObject monster_item_clone = TelteLor.Scene.Pool.Spawn(monster_source.transform).gameObject;
					monster_item_clone.gameObject.SetActive(true);
					TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, monster_item_clone);
					board = monster_item_clone.GetComponent<UI_Stage_FieldMonsterDeck_Item>();

					item_list.Add(board);
				}
				// Owner is assigned before Setup, and the same Setup call fills both card kinds.
				board.owner = this;
				board.Setup(deck_mob_info.record, deck_mob_info.level);
			}


			// _items keeps a private array for FindSeariesMonster, while items feeds the base
			// scroll board. Both are built from the same list, so they hold the same cards in the
			// same order.
			_items = item_list.ToArray();

			items = item_list.ToArray();
			PostBuildItemList();
			return _items;
		}

		/// <summary>
		/// Holds a monster id, its level and its looked-up record while MakeItem collects monsters.
		/// </summary>
		private class DeckMobInfo
		{
			public int ref_id;
			public int level;
			public SandBox.RefMonster.RefMonster_Record record;


			public string GetKey()
			{
				return GetKey(ref_id, level);
			}

			public static string GetKey(int ref_id, int level)
			{
				return ref_id + ":" + level;
			}
		}

		/// <summary>
		/// Returns the first card in display order whose monster attribute equals type, or null if
		/// none does. It reads the array built by the last MakeItem call.
		/// </summary>
		public UI_Stage_FieldMonsterDeck_Item FindSeariesMonster(int type)
		{
			foreach (var item in _items)
			{
				if (item.Searies == type) return item;
			}

			return null;
		}
	}

	public class UI_Stage_FieldMonsterDeck_Item : TelteLor.UI.ScrollBoardItemH
	{
		public TelteLor.UI.MeshSprite icon;
		public TelteLor.UI.MeshSprite series_type;
		public TelteLor.UI.TextLabel level;

		protected int mob_searies;
		public int Searies { get { return mob_searies; } }
		protected SandBox.SkillActive[] cur_skills;
		protected SandBox.RefMonster.RefMonster_Record ref_monster_data;

		/// <summary>
		/// Skill ids of 0 count as empty and are skipped, so cur_skills holds only the nonzero ids
		/// among skill_id1 to skill_id5, in that order, at most five.
		/// </summary>
		public virtual void Setup(SandBox.RefMonster.RefMonster_Record ref_mob_data, int lv)
		{
			ref_monster_data = ref_mob_data;
			icon.SetTexture(ref_monster_data.resource_title_image, TelteLor.Scene.AssetType.scene);
			// The record's attribute is stored as the series, and it also picks the frame texture
			// shown in series_type.
			mob_searies = ref_monster_data.attribute;
			series_type.SetTexture(SandBox.Guardian.GetGuardianTypeFrame(mob_searies), TelteLor.Scene.AssetType.scene);

			level.SetText(string.Format("Level {0}", lv));

			List<int> skill_active_ids = new List<int>();
			if (ref_monster_data.skill_id1 != 0)
			{
				skill_active_ids.Add(ref_monster_data.skill_id1);
			}
			if (ref_monster_data.skill_id2 != 0)
			{
				skill_active_ids.Add(ref_monster_data.skill_id2);
			}
			if (ref_monster_data.skill_id3 != 0)
			{
				skill_active_ids.Add(ref_monster_data.skill_id3);
			}
			if (ref_monster_data.skill_id4 != 0)
			{
				skill_active_ids.Add(ref_monster_data.skill_id4);
			}
			if (ref_monster_data.skill_id5 != 0)
			{
				skill_active_ids.Add(ref_monster_data.skill_id5);
			}


			// 스킬 리스트를 구축한다
			List<SandBox.SkillActive> _skill_list = new List<SandBox.SkillActive>();

			foreach (int skill_id in skill_active_ids)
			{
				// Each skill is constructed with null and then filled from its id by MakeMobSkill.
				SandBox.SkillActive skill = new SandBox.SkillActive(null);
				skill.MakeMobSkill(skill_id);
				_skill_list.Add(skill);
			}


			cur_skills = _skill_list.ToArray();
		}



		/// <summary>
		/// Runs Process_Input every frame after the base update. The base version does nothing, and
		/// the boss card overrides it for tooltips.
		/// </summary>
		public override void Update()
		{
			base.Update();
			Process_Input();
		}

		public virtual void Process_Input()
		{
		}
	}
}

/*
 * Shows the description panel for either a guardian or a guardian stone taken from a
 * UI_Guardian_Item, with desc_type (set through SetDescType before Setup) deciding which buttons
 * appear. Setup picks the guardian when there is one, and the chosen Setup overload clears the
 * other target, so RefreshData and the per-frame Check_n_Refresh only ever work on one of them.
 * The guardian path lays out as many as four skill icons, moves them down for long descriptions,
 * grows the board and computes total_height, which GetHeight returns. Update handles taps on skill
 * icons to open or close a skill tooltip. The register callback writes the deck choices into the
 * character's skill selection, saves it with a server request and refreshes the UI on an "ok"
 * result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;
using GarriNex.Popup;
using TelteLor.MiniJSON;
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_Guardian_Desc_list_type : AlphaFader
	{
		/// <summary>
		/// Inventory, Guardian and Default each show or hide the register button, and
		/// OnBtnSelectRegister only acts for Inventory and Guardian.
		/// </summary>
		public enum GuardianDescType
		{
			Default,
			Inventory,
			Book,
			Guardian
		}

		public GameObject default_board;
		public GameObject item_info_board;
		public FrameBoard board;
		public FrameBoard skill_tooltip_board;
		public TextLabel guardian_name;
		public TextLabel guardian_level;
		public GameObject guardian_skill_info;
		public TextLabel evolution_gold;
		public TextLabel guardian_stone_name;
		public TextLabel guardian_stone_desc;
		public TextLabel guardian_season_info;
		public ButtonControl btn_select_enchant;
		public ButtonControl btn_select_register;
		public ButtonControl btn_sell_guardian;
		public TextLabel txt_select_register;
		public FrameBoard frame_btn_register;
		public MeshSprite ms_icon_leader;
		public MeshSprite ms_guardian_type;
		public MeshSpriteArray ms_icon_star;
		public UI_Equip_Guardian_Skill[] equip_guardian_skill;
		public TextLabel[] txt_guardian_skill_desc;
		public TextLabel txt_attack;
		public TextLabel txt_shield;
		public TextLabel txt_exp;
		public TextLabel txt_register;
		public TextLabel txt_cost;

		public TextLabel txt_grade;
		public TextLabel txt_guardian_type;
		public TextLabel txt_enchant_level;

		public SpriteGauge exp_gauge;

		public UI_ItemSlot[] mat_slot_evolution;
		public UI_ItemSlot mat_slot_exceed;
		public TextLabel[] mat_count;
		public TextLabel mat_count_exceed;

		/// <summary>
		/// base_height and total_height are always set together: from ref_base_height[0] for
		/// guardians, from ref_base_height[1] for a parent item with no guardian, plus the skill
		/// and line extras added in Setup(Guardian).
		/// </summary>
		public float base_height;
		public float line_height;
		public float board_base_y;

		public float[] ref_base_height;
		public float[] ref_desc_y_pos;
		public float[] ref_desc_y_size;

		public GameObject skill_icon_root;
		public Vector3[] skill_icon_pos;
		public GameObject root_tooltip;
		public GameObject select_arrow;
		public UnityEngine.Vector3 pos_arrow = new UnityEngine.Vector3();
		public TextLabel skill_name;
		public TextLabel cool_turn;
		public TextLabel skill_desc;

		private PlayerCharacter cur_character;
		private Guardian guardian;
		private GameItem guardian_stone;
		private UI_Guardian_Item parent_item;
		private UI_Equip_Guardian_Skill cur_icon;
		private UI_Equip_Guardian_Skill down_icon;
		/// <summary>
		/// RefreshData copies the target's revision into these fields, and Check_n_Refresh
		/// re-renders whenever the target's revision no longer matches.
		/// </summary>
		private int guardian_revision_id = -1;
		private int item_revision_id = -1;
		private float next_update_time;
		private float total_height;

		private GuardianDescType desc_type;
		public UI_Guardian_Item result_evolution_slot;
		/// <summary>
		/// These are the icon positions and board size captured once in Awake. Every layout pass
		/// offsets from them, so repeated Setup calls do not add their offsets on top of each
		/// other.
		/// </summary>
		private Vector3[] init_pos;
		private Vector2 init_pos_board;

		public override void Awake()
		{
			base.Awake();
			if(btn_select_enchant != null )
			{
				// Callbacks are bound by method name, so renaming OnBtnSelectEnchant,
				// OnBtnSelectRegister or OnBtnSellGuardian silently unbinds the button.
				btn_select_enchant.SetCallback(gameObject, "OnBtnSelectEnchant");
			}
			if(btn_select_register != null)
			{
				btn_select_register.SetCallback(gameObject, "OnBtnSelectRegister");
			}
			if(btn_sell_guardian != null)
			{
				btn_sell_guardian.SetCallback(gameObject, "OnBtnSellGuardian");
			}
			if(root_tooltip != null)
			{
				root_tooltip.gameObject.SetActive(false);
				select_arrow.gameObject.SetActive(false);
			}
			init_pos = new UnityEngine.Vector3[equip_guardian_skill.Length];
			for (int i = 0; i < equip_guardian_skill.Length; ++i)
			{
				init_pos[i].x = equip_guardian_skill[i].transform.localPosition.x;
				init_pos[i].y = equip_guardian_skill[i].transform.localPosition.y;
				init_pos[i].z = equip_guardian_skill[i].transform.localPosition.z;
			}
			init_pos_board = new UnityEngine.Vector2();
			// This is the board size at start-up; Setup(Guardian) adds the skill height to its y.
			init_pos_board.x = board.size.x;
			init_pos_board.y = board.size.y;
		}

		public void SetDescType(GuardianDescType d_type)
		{
			desc_type = d_type;
		}

		public void Setup(UI_Guardian_Item item)
		{
			parent_item = item;

			// A guardian takes precedence over a stone when the item has both.
			if (item.GetGuardian() != null)
			{
				Setup(item.GetGuardian());
			}
			else if (item.GetGuardianStone() != null)
			{
				Setup(item.GetGuardianStone());
			}

			if (desc_type == GuardianDescType.Inventory)
			{
				PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;

				if (pc == null)
				{
					return;
				}
			}
			else if (desc_type == GuardianDescType.Guardian)
			{
				if (item.GetGuardian() != null)
				{
					PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;
					List<Int64> all_guardians_uid = pc.GetSkillSelected().GetGuardians();

					// The enable state and the shader are reset before the checks because the same
					// panel is reused for different items.
					btn_select_register.btn_enable = true;
					frame_btn_register.SetShader(Shader.Find("DSCommon/UI/Basic"));

					// A guardian already in the selected list offers disarm on a red frame;
					// otherwise the button offers equip.
					if (all_guardians_uid.Contains(item.GetGuardian().GuardianUid))
					{
						txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_GUARDIAN_DISARMED"));
						frame_btn_register.SetTexture(UI_GuardianBox.instance.frame_btn_red);
					}
					else
					{
						txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_ITEM_INFO_EQUIP"));
						frame_btn_register.SetTexture(UI_GuardianBox.instance.frame_btn_normal);

						UserGuardianSlot uGuardians = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
						foreach (Int64 uniqueId in all_guardians_uid)
						{
							Guardian g = uGuardians.FindByUid(uniqueId);
							// Equip is blocked, and the button greyed, when another selected
							// guardian has the same RefId, so two guardians of the same kind
							// cannot be registered together.
							if (g != null && g.RefId == item.GetGuardian().RefId)
							{
								btn_select_register.btn_enable = false;
								frame_btn_register.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
							}
						}
					}
				}
			}
		}

		public void SetShowType()
		{
			if (MainControl.instance != null)
			{
				cur_character = MainControl.instance.GetCharModel().char_data;
			}
			// The enchant button is hidden for every desc type; the type then only decides whether
			// the register button is visible, and each branch ends in SetDefaultState.
			if (btn_select_enchant != null)
			{
				btn_select_enchant.gameObject.SetActive(false);
			}
			if (desc_type == GuardianDescType.Inventory)
			{
				btn_select_register.gameObject.SetActive(true);
				SetDefaultState();
			}
			else if (desc_type == GuardianDescType.Book)
			{
				if (btn_select_register != null)
				{
					btn_select_register.gameObject.SetActive(false);
				}
				SetDefaultState();
			}
			else if (desc_type == GuardianDescType.Guardian)
			{
				if (btn_select_register != null)
				{
					btn_select_register.gameObject.SetActive(true);
				}
				SetDefaultState();
			}
			else
			{
				if (btn_select_register)
				{
					btn_select_register.gameObject.SetActive(false);
				}

				SetDefaultState();
			}
		}

		public void Setup(Guardian g)
		{
			guardian = g;
			guardian_stone = null;

			default_board.gameObject.SetActive(true);
			if (item_info_board != null)
			{
				item_info_board.gameObject.SetActive(false);
			}

			// With a GuardianUid of 0 this call is skipped, leaving button visibility and the
			// default board height as they were.
			if (guardian.GuardianUid != 0)
			{
				SetShowType();
			}

			byte equip_skill_num = 0;

			// All four icons are hidden first, so icons left over from a guardian with more skills
			// do not stay on screen.
			for (byte i = 0; i < 4; ++i)
			{
				equip_guardian_skill[i].gameObject.SetActive(false);
			}

			int additional_line_count = 0;

			// Skills are packed into icons in slot order: if slot 2 is empty, slot 3's skill goes
			// into icon 1, and equip_skill_num ends up as the number of skills found.
			for (byte slot = 1; slot <= 4; ++slot)
			{
				SkillActive skill = g.GetSkill(slot);

				// Only slot 1 drives the leader icon, which is shown when that slot has a skill.
				if (slot == 1)
				{
					if (skill != null)
					{
						ms_icon_leader.gameObject.SetActive(true);
					}
					else
					{
						ms_icon_leader.gameObject.SetActive(false);
					}
				}

				if (skill != null)	// 스킬이 있으면
				{
					equip_guardian_skill[equip_skill_num].gameObject.SetActive(true);
					equip_guardian_skill[equip_skill_num].Setup(skill);

					MeshSprite ms_icon = equip_guardian_skill[equip_skill_num].GetComponent<MeshSprite>();
					ms_icon.SetTexture(skill.GetIconTexturePath(), AssetType.etc);

					TextLabel.TextBlock[] skill_desc = skill.GetSkillSelectDesc();
					if (!skill.IsPassive())
					{
						// Active skills get their cooldown in turns added as a yellow line;
						// passive skills show only their description.
						string cool_turn = string.Format("\n{0}", MultiLangTable.GetString("INVENTORY_ITEM_INFO_COOLTURN", skill.GetCoolTimeTurn().ToString()));
						skill_desc = TextLabel.AddTail(skill_desc, cool_turn, Color.yellow);
					}

					txt_guardian_skill_desc[equip_skill_num].SetTextBlocks(skill_desc);
					txt_guardian_skill_desc[equip_skill_num].MakeLetters();

					// A description longer than 4 lines adds its extra lines to
					// additional_line_count. The count carries across skills, so a later icon is
					// also pushed down by the overflow of earlier ones.
					if (TextLabel.CalcTextBlockLineCounts(skill_desc) > 4)
					{
						additional_line_count += TextLabel.CalcTextBlockLineCounts(skill_desc) - 4;
					}

					if (additional_line_count > 0)
					{
						// Each extra line moves the icon down 0.04 from its captured position;
						// e.g. a count of 2 gives y - 0.08.
						Vector3 pos = new Vector3();
						pos.x = init_pos[equip_skill_num].x;
						pos.y = init_pos[equip_skill_num].y - (0.04f * additional_line_count);
						pos.z = init_pos[equip_skill_num].z;
						equip_guardian_skill[equip_skill_num].transform.localPosition = pos;
					}
					else
					{
						equip_guardian_skill[equip_skill_num].transform.localPosition = init_pos[equip_skill_num];
					}

					if (TextLabel.CalcTextBlockLineCounts(skill_desc) > 4)
					{
						additional_line_count += TextLabel.CalcTextBlockLineCounts(skill_desc) - 4;
					}

					equip_skill_num++;
				}
			}

			// skill_icon_pos is indexed by the skill count, 0 to 4, so it needs five entries.
			skill_icon_root.transform.localPosition = skill_icon_pos[equip_skill_num];

			// The board grows 1.3 per skill and 0.13 per extra line; e.g. 2 skills with 3 extra
			// lines add 2.6 + 0.39 = 2.99 to the start-up height. This SetSize runs after
			// SetShowType's SetDefaultState, so it overrides the board height set there.
			float height_origin = equip_skill_num * 1.3f;
			height_origin += additional_line_count * 0.13f;

			Vector2 board_size = new Vector2();
			board_size.x = init_pos_board.x;
			board_size.y = init_pos_board.y + height_origin;
			board.SetSize(board_size);

			float total_height = 0;

			if (0 < ref_base_height.Length)
			{
				total_height = ref_base_height[0];
			}
			// The reported height uses smaller steps: with a base of 3, 2 skills and 3 extra lines
			// give 3 + 0.66 + 0.105 = 3.765.
			total_height += (0.33f * equip_skill_num);
			total_height += (0.035f * additional_line_count);
			this.total_height = this.base_height = total_height;

			RefreshData();

			// The tooltip and arrow are hidden because the icon they pointed at may now hold a
			// different skill.
			root_tooltip.SetActive(false);
			select_arrow.gameObject.SetActive(false);
		}

		public void Setup(GameItem i)
		{
			guardian_stone = i;
			guardian = null;
			default_board.gameObject.SetActive(false);
			item_info_board.gameObject.SetActive(true);

			// SetShowType runs while guardian is null, so SetDefaultState gives the board its 4.96
			// default and, for a parent with no guardian, uses ref_base_height[1].
			SetShowType();
			RefreshData();
		}

		public override void Update()
		{
			base.Update();

			// Input is handled before the revision check, so a tap and a data change in the same
			// frame are both processed.
			ProcessInput();
			Check_n_Refresh();
		}

		void ProcessInput()
		{

			// Only the first icon under a touch-down is kept, until a touch-up clears it.
			TouchData ctd = InputModule.SingleTouchDown();
			if(ctd != null)
			{
				Collider col = InputModule.HitCollider(ctd.pos);
				if (col != null)
				{
					// CAUTION: 여길 호출 안하면 발동이 Skill1에서 해동이 안됨
					if (this.down_icon == null)
					{
						this.down_icon = FindIcon(col);
					}
				}
			}

			TouchData ctu = InputModule.SingleTouchUp();
			if (ctu != null)
			{
				Collider col = InputModule.HitCollider(ctu.pos);
				if (this.down_icon != null)
				{
					// The tooltip toggles only when the touch ends on the same icon collider it
					// started on; a release anywhere else just drops the pending icon.
					if (col != null && this.down_icon.col == col)
					{
						// Tapping the icon whose tooltip is already open closes it; tapping any
						// other icon moves the tooltip to that icon.
						if (this.root_tooltip.activeSelf && this.cur_icon == this.down_icon)
						{
							this.root_tooltip.SetActive(false);
							this.select_arrow.gameObject.SetActive(false);
						}
						else
						{
							this.cur_icon = this.down_icon;
							RefreshSkillTooltip();
							this.select_arrow.gameObject.SetActive(true);
						}
					}
					this.down_icon = null;
				}
			}
		}

		UI_Equip_Guardian_Skill FindIcon(Collider col)
		{
			// Null entries are skipped; the result is null when the collider belongs to no skill
			// icon.
			foreach (UI_Equip_Guardian_Skill icon in this.equip_guardian_skill)
			{
				if(icon != null && icon.col == col)
				{
					return icon;
				}
			}
			return null;
		}

		public void Check_n_Refresh()
		{
			// Only one target is non-null after Setup, and the guardian branch is checked first.
			if (guardian != null && guardian_revision_id != guardian.revision)
			{
				RefreshData();
			}
			else if (guardian_stone != null && item_revision_id != guardian_stone.revision)
			{
				RefreshData();
			}
		}

		public void RefreshData()
		{
			if (guardian != null)
			{
				guardian_revision_id = guardian.revision;
				guardian_name.SetText(guardian.GetName());
				// The enchant label appears only for enchant levels above 0, and the grade text is
				// hidden because guardians show stars instead.
				guardian_level.SetText(string.Format("Level {0}/{1}", guardian.Level, guardian.MaxLevel));
				if (guardian.EnchantedLevel > 0)
				{
					txt_enchant_level.gameObject.SetActive(true);
					txt_enchant_level.SetText(string.Format("+ {0}", guardian.EnchantedLevel));
				}
				else
				{
					txt_enchant_level.gameObject.SetActive(false);
				}

				if (txt_grade != null)
				{
					txt_grade.gameObject.SetActive(false);
				}
				if (ms_icon_star != null)
				{
					ms_icon_star.Setup(guardian.GetGrade());
				}

				txt_guardian_type.SetText(Guardian.GetGuardianTypeName(guardian.GetGuardianType()));
				ms_guardian_type.SetTexture(Guardian.GetGuardianTypeFrame(guardian.GetGuardianType()), AssetType.etc);

				txt_attack.SetText(guardian.GetGuardianAttack().ToString());
				txt_shield.SetText(guardian.GetGuardianShield().ToString());
				txt_cost.SetText(guardian.GetCost().ToString());

				if (exp_gauge != null)
				{
					// Curve rows are keyed "type:level". For example, with require_exp of 1000 at
					// "2:5", 1600 at "2:6" and Exp 1300, the gauge is 300 / 600 = 0.5. At max
					// level the gauge is full and the next row is never looked up.
					int type = (int)RefGuardian.GetInstance()._table_data[guardian.RefId].garrinex_type;
					if (guardian.MaxLevel > guardian.Level)
					{
						string current_key = String.Format("{0}:{1}", type, guardian.Level);
						string next_key = String.Format("{0}:{1}", type, guardian.Level + 1);

						Int64 cur_level = RefGuardianGarrinexCurve.GetInstance()._table_data[current_key].require_exp;
						Int64 next_level = RefGuardianGarrinexCurve.GetInstance()._table_data[next_key].require_exp;
						next_level -= cur_level;
						cur_level = guardian.Exp - cur_level;
						float level_ratio = (float)cur_level / (float)next_level;
						exp_gauge.SetGauge(level_ratio);
					}
					else
					{
						exp_gauge.SetGauge(1f);
					}
					txt_exp.SetText(String.Format("MAX Level: {0}", guardian.MaxLevel));
				}
			}
			else if (guardian_stone != null)
			{
				item_revision_id = guardian_stone.revision;
				guardian_stone_name.SetText(guardian_stone.GetName());
				guardian_stone_desc.SetText(guardian_stone.GetDesc());

				if (ms_icon_star != null)
				{
					// Stones clear the star list and show a grade name instead.
					ms_icon_star.ClearList();
				}

				txt_grade.gameObject.SetActive(true);
				txt_grade.SetText(guardian_stone.GetItemGradeName());
				// The season line appears only for the suit part, frame, special part and cell
				// types and for guardian stones.
				if (guardian_stone.GetItemType() == StaticDataType.ItemType.SUIT_BASIC_PARTS
					|| guardian_stone.GetItemType() == StaticDataType.ItemType.SUIT_BASIC_FRAME
					|| guardian_stone.GetItemType() == StaticDataType.ItemType.SUIT_BASIC_SPECIAL_PARTS
					|| guardian_stone.GetItemType() == StaticDataType.ItemType.SUIT_BASIC_CELL
					|| guardian_stone.GetItemType() == StaticDataType.ItemType.GUARDIAN_STONE)
				{
					this.guardian_season_info.gameObject.SetActive(true);
					this.guardian_season_info.SetText(String.Format("{0} - {1}", RefGameText.GetName(guardian_stone.GetSeasonId()), guardian_stone.GetItemGradeName()));
				}
				else
				{
					this.guardian_season_info.gameObject.SetActive(false);
				}
			}
		}

		public float GetHeight()
		{
			// This returns the height from the most recent Setup(Guardian) or SetDefaultState.
			return total_height;
		}

		#region Delegate Routines
		/// <summary>
		/// Runs as a coroutine through the name-bound callback and returns without doing anything
		/// for the Book and Default types.
		/// </summary>
		IEnumerator OnBtnSelectRegister()
		{
			if (this.desc_type == GuardianDescType.Inventory)
			{
				UI_Equip.instance.SendMessage("OnSelectedGuardianSlot", this.parent_item);
				UI_Inventory.instance.guardian_board.RefreshLocalRegisteredState();

				// The deck is saved only while the equip UI is active; otherwise the flow goes
				// straight to resetting the window state.
				if (UI_Equip.instance != null && UI_Equip.instance.gameObject.activeSelf)
				{
					// Selected ids 1 and 2 take skill ids from deck slots 0 and 1, id 3 is forced
					// to 0, and ids 4 to 6 take guardian uids from deck slots 2 to 4, with 0
					// marking an empty slot.
					cur_character.GetSkillSelected().SetSelectedId(1, UI_Equip.instance.deck_slots[0].GetSkillActive() != null ? UI_Equip.instance.deck_slots[0].GetSkillActive().GetSkillID() : 0);
					cur_character.GetSkillSelected().SetSelectedId(2, UI_Equip.instance.deck_slots[1].GetSkillActive() != null ? UI_Equip.instance.deck_slots[1].GetSkillActive().GetSkillID() : 0);
					cur_character.GetSkillSelected().SetSelectedId(3, 0);   // Empty , Reserved for[PVP] 장착 슬롯임으로 리얼타임 등록을 시켜야 함. 
					cur_character.GetSkillSelected().SetSelectedId(4, UI_Equip.instance.deck_slots[2].GetGuardian() != null ? UI_Equip.instance.deck_slots[2].GetGuardian().GuardianUid : 0);
					cur_character.GetSkillSelected().SetSelectedId(5, UI_Equip.instance.deck_slots[3].GetGuardian() != null ? UI_Equip.instance.deck_slots[3].GetGuardian().GuardianUid : 0);
					cur_character.GetSkillSelected().SetSelectedId(6, UI_Equip.instance.deck_slots[4].GetGuardian() != null ? UI_Equip.instance.deck_slots[4].GetGuardian().GuardianUid : 0);

					JsonDic result = new JsonDic();
					yield return GarriNexSandBox.instance.SavePcSkillSelectedReq(1, cur_character.GetSkillSelected().GetDeck(), result);  // : 1~5 참조 SkillSelected ServerMysql.cs

					if (result.GetString("result") == "ok")
					{
						UI_Equip.instance.RefreshMiniStat();
						UI_Inventory.instance.guardian_board.RefreshRegisteredState();
					}
					else
					{
						UI_Popup.Spawn_CommonAlert(result.GetString("result"));
						// On failure the alert replaces the rest of the flow, so the window-state
						// reset below is skipped.
						yield break;
					}
				}

				// Set default window state
				UI_Inventory.instance.guardian_board.OnSameSlotSelClicked();
			}
			else if(this.desc_type == GuardianDescType.Guardian)
			{
				UI_GuardianBox.instance.SendMessage("OnRegisterGuardianSlot", this.parent_item);

				// Only guardian ids 4 to 6 are rewritten here, from the three guardian deck slots;
				// ids 1 to 3 keep their current values.
				cur_character.GetSkillSelected().SetSelectedId(4, UI_GuardianBox.instance.deck_slot_guardians[0].GetGuardian() != null ? UI_GuardianBox.instance.deck_slot_guardians[0].GetGuardian().GuardianUid : 0);
				cur_character.GetSkillSelected().SetSelectedId(5, UI_GuardianBox.instance.deck_slot_guardians[1].GetGuardian() != null ? UI_GuardianBox.instance.deck_slot_guardians[1].GetGuardian().GuardianUid : 0);
				cur_character.GetSkillSelected().SetSelectedId(6, UI_GuardianBox.instance.deck_slot_guardians[2].GetGuardian() != null ? UI_GuardianBox.instance.deck_slot_guardians[2].GetGuardian().GuardianUid : 0);

				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.SavePcSkillSelectedReq(1, cur_character.GetSkillSelected().GetDeck(), result); // : 1~5 참조 SkillSelected ServerMysql.cs

				if (result.GetString("result") == "ok")
				{
					// Running Setup again re-checks the selected list, so the button switches
					// between equip and disarm.
					Setup(parent_item);
					UI_GuardianBox.instance.SetRegistedGuardian(false);
					UI_GuardianBox.instance.guardian.RefreshRegisteredState();
				}
				else
				{
					UI_Popup.Spawn_CommonAlert(result.GetString("result"));
					yield break;
				}
			}
		}
		public void OnBtnSelectEnchant()
		{
			// Both material lists are prepared before the box is told about the selection.
			UI_GuardianEnchant.instance.SetReadyMaterial();
			UI_GuardianFusion.instance.SetReadyMaterial();
			UI_GuardianBox.instance.SendMessage("OnSelectedGuardianSlot", this.parent_item);
		}
		void OnBtnSellGuardian()
		{
			Guardian select_guardian = parent_item.GetGuardian();
			if (select_guardian == null)
			{
				return;
			}

			PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;
			// A guardian whose uid is in the current skill selection opens
			// UI_Popup.Spawn_EquipGuardian instead of the sell popup.
			if (pc.GetSkillSelected().IsSelectedSkillId(select_guardian.GuardianUid))
			{
				UI_Popup.Spawn_EquipGuardian();
			}
			else
			{
				UI_Popup_Buy.Spawn_SellGuardian(parent_item.GetGuardian());
			}
		}

		#endregion

		public void SetDefaultState()
		{
			if (this.parent_item != null)
			{
				// A parent item with no guardian (a stone) takes its height from
				// ref_base_height[1] and asks the guardian list to rearrange for the new height.
				if (this.parent_item.GetGuardian() == null)
				{
					float total_height = this.ref_base_height[1];
					this.total_height = this.base_height = total_height;

					UI_GuardianBox.instance.guardian.MarkRearrange();
				}
			}

			// Only the board's y changes and its width is kept: guardians use ref_desc_y_size[0]
			// when it exists, and everything else uses 4.96.
			float y_size = 4.96f;
			if (this.guardian != null)
			{
				if (this.ref_desc_y_size.Length > 0)
				{
					y_size = this.ref_desc_y_size[0];
				}

				float total_height = 0;

				if (0 < ref_base_height.Length)
				{
					total_height = this.ref_base_height[0];
				}

				if (0 < this.ref_base_height.Length)
				{
					this.total_height = this.base_height = total_height;
				}
			}

			UnityEngine.Vector2 v2 = this.board.size;
			v2.y = y_size;
			this.board.SetSize(v2);
		}

		public void RefreshSkillTooltip()
		{
			root_tooltip.SetActive(true);
			this.select_arrow.gameObject.SetActive(true);
			// The arrow is re-parented to the tapped icon and placed at pos_arrow in that icon's
			// local space, so it follows the icon.
			this.select_arrow.transform.parent = this.cur_icon.transform;
			this.select_arrow.transform.localPosition = this.pos_arrow;

			this.skill_name.SetText(this.cur_icon.GetSkillActive().GetName());
			if (this.cur_icon.GetSkillActive().IsPassive())
			{
				cool_turn.SetText(MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_PASSIVE"));
			}
			else
			{
				cool_turn.SetText(string.Format(MultiLangTable.GetString("INVENTORY_ITEM_INFO_COOLTURN"), cur_icon.GetSkillActive().GetCoolTimeTurn()));
			}
			TextLabel.TextBlock[] desc_blocks = cur_icon.GetSkillActive().GetSkillSelectDesc();
			this.skill_desc.SetTextBlocks(desc_blocks);
			this.skill_desc.MakeLetters();

			int line_counts = this.skill_desc.GetTextBlockLineCounts();

			Vector2 size = skill_tooltip_board.size;
			if (line_counts > 0)
			{
				// The tooltip is 1.1 tall for one line or none and grows 0.198 per extra line;
				// e.g. 4 lines give 1.1 + 0.594 = 1.694.
				size.y = 1.1f + 0.198f * (line_counts - 1);
			}
			else
			{
				size.y = 1.1f;
			}
			skill_tooltip_board.SetSize(size);

			this.skill_desc.SetTextBlocks(desc_blocks);
		}
	}
}

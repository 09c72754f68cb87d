/*
 * Shows one active skill's name, level, cooldown and level description, with buttons to spend a
 * point on it and to put it into or take it out of a deck, arranged per SkillDescType. SetDescType
 * has to be called before Setup, because Setup and the register handler branch on desc_type. Setup
 * binds the skill, sets button states from the character's points and deck, clears the revision
 * markers and calls RefreshData, which Update then calls every frame. RefreshData redraws text and
 * resizes the board only when the skill's revision changes. The register coroutine copies deck
 * slots into the character's selection and saves it through a request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex
{
	namespace MainUI
	{
		public class UI_Training_Skill_Desc : AlphaFader
		{
			/// <summary>
			/// Selects which button layout Setup builds and which screen OnBtnRegister updates;
			/// Default gets no register handling, and GarriNex only changes the level text.
			/// </summary>
			public enum SkillDescType
			{
				Default = 0,
				Inventory = 1,
				Skill = 2,
				PvP = 3,
				GarriNex = 4,
			}
			public GameObject prev_board;
			public GameObject next_board;
			public FrameBoard board;
			public TextLabel prev_name;
			public TextLabel prev_level;
			public TextLabel prev_desc;

			public TextLabel cool_turn;
			public TextLabel activate_desc;
			public TextLabel txt_btn_add_point;
			public TextLabel txt_btn_add_point2;

			public Transform root_equip_enchance_op;
			public ButtonControl btn_register;
			public ButtonControl btn_add_point;
			public ButtonControl btn_add_point2;

			public FrameBoard frame_btn_register;
			public FrameBoard frame_add_point;
			public FrameBoard frame_add_point2;
			public TextLabel txt_select_register;

			/// <summary>
			/// Layout constants: base_height and line_height feed GetHeight, and board_base_y and
			/// line_size_y size the background board, with each description line past four adding
			/// one step.
			/// </summary>
			public float base_height;
			public float line_height;
			public float board_base_y;
			public float line_size_y;

			/// <summary>
			/// Last revisions drawn; -1 marks that nothing has been drawn yet, so Setup resets both
			/// to make the next RefreshData redraw everything.
			/// </summary>
			int active_revision_id = -1;
			int training_revision_id = -1;

			PlayerCharacter cur_character;

			SkillActive skill_active;
			SkillTrainingDummy skill_training_dummy;
			/// <summary>
			/// Time.time after which the training-dummy check in RefreshData may run again; Setup
			/// sets it to 0 so the check runs on the first call.
			/// </summary>
			float next_update_time;
			/// <summary>
			/// Height reported to the row through GetHeight; Setup resets it to base_height and
			/// RefreshData raises it for long descriptions.
			/// </summary>
			float total_height;
			SkillDescType desc_type;

			public override void Awake ()
			{
				base.Awake();

				// Both add-point buttons share one handler, since either opens the same training
				// prompt for the current skill.
				if (btn_add_point != null) {
					btn_add_point.SetCallback(gameObject, "OnBtnAddPoint");
				}
				if (btn_add_point2 != null) {
					btn_add_point2.SetCallback(gameObject, "OnBtnAddPoint");
				}
				if (btn_register != null)
				{
					btn_register.SetCallback(gameObject, "OnBtnRegister");
				}

			}

			public void SetDescType(SkillDescType d_type)
			{
				desc_type = d_type;
			}

			public void Setup(UI_Training_Skill_Item item)
			{
				Setup(item.GetSkillActive());
				// Besides binding the item's skill, the enchant option root is hidden when the
				// renewal_guardian_ui patch flag is applied and shown otherwise.
				if (VersionConfig.IsPatchApplied("renewal_guardian_ui")) {
					root_equip_enchance_op.gameObject.SetActive(false);
				} else {
					root_equip_enchance_op.gameObject.SetActive(true);
				}
			}

			public void Setup(SkillActive s)
			{
				// If the character model has no data, the method returns before touching any
				// field, so the previously bound skill stays shown.
				cur_character = MainControl.instance.GetCharModel().char_data;
				if (cur_character == null)
					return ;

				skill_active = s;
				if (skill_active != null)
				{
					if (skill_training_dummy != null)
					{
						skill_training_dummy = cur_character.GetSkillTrainingDummy().GetTrainingDummy_By_Skill(skill_active.GetSkillID());
					}
				}
				else
				{
					skill_training_dummy = null;
				}

				// Inventory and PvP show the register button only while a skill is bound; the
				// register block further down may hide it again for default or already registered
				// skills.
				if (desc_type == SkillDescType.Inventory || desc_type == SkillDescType.PvP) {
					if (skill_active != null) {
						btn_register.gameObject.SetActive(true);
					} else {
						btn_register.gameObject.SetActive(false);
					}
				}

				// Unlock rule: the skill opens once the character's used skill points reach the
				// skill's learnable_picked_point. For example, with a threshold of 10, 12 used
				// points unlocks it, while 7 used points shows the unlock text with 10 filled in.
				if (activate_desc != null && skill_active != null) {
					// skill_active is dereferenced here, so this block only runs when a skill is
					// set.
					if (cur_character.GetSkillActive().GetUsedSkillPoint() >= RefSkillActive.GetInstance().FindSkill(skill_active.GetSkillID()).learnable_picked_point) {
						btn_add_point2.gameObject.SetActive(true);
						// Unlocked and with a passive skill point left, both add-point buttons
						// work with normal shading; the second button reads enchant if the skill
						// already has a level and learn if it is at level 0.
						if (cur_character.PassiveSkillPoint > 0) {
							btn_add_point.btn_enable = true;
							btn_add_point2.btn_enable = true;
                            btn_add_point2.gameObject.SetActive(true);
							if (frame_add_point != null) {
								frame_add_point.SetShader(Shader.Find ("DSCommon/UI/Basic"));
							}
							if (frame_add_point2 != null) {
								frame_add_point2.SetShader(Shader.Find ("DSCommon/UI/Basic"));
							}
							activate_desc.gameObject.SetActive(false);
							if (skill_active.GetLevel() > 0) {
								txt_btn_add_point2.SetText(MultiLangTable.GetString("SKILL_TRAINING_ENCHANT_BUTTON"));
							} else {
								txt_btn_add_point2.SetText(MultiLangTable.GetString("SKILL_TRAINING_LEARN_BUTTON"));
							}
						} else {
							// Unlocked but out of points: both buttons are disabled and grayed,
							// the second one hidden, and the not-enough-point text shown in its
							// place.
							btn_add_point.btn_enable = false;
							btn_add_point2.btn_enable = false;
							if (frame_add_point != null) {
								frame_add_point.SetShader(Shader.Find ("DSCommon/UI/Grayscale"));
							}
							if (frame_add_point2 != null) {
								frame_add_point2.SetShader(Shader.Find ("DSCommon/UI/Grayscale"));
							}

							activate_desc.gameObject.SetActive(true);
							activate_desc.SetText(MultiLangTable.GetString("SKILL_TRAINING_NOT_ENOUGH_POINT_DESC"));
							btn_add_point2.gameObject.SetActive(false);
						}

						// set color
						UI_SkillBox.instance.used_point.SetColor(new Color(0.8431f, 0.8039f, 0.8039f));
					} else {
						// Still locked: the first button is disabled and grayed, the second
						// hidden, and the used-point counter in UI_SkillBox turns red.
						btn_add_point.btn_enable = false;
                        if (frame_add_point != null) {
                            frame_add_point.SetShader(Shader.Find ("DSCommon/UI/Grayscale"));
                        }
                        btn_add_point2.gameObject.SetActive(false);
						activate_desc.gameObject.SetActive(true);
						int c = RefSkillActive.GetInstance().FindSkill(skill_active.GetSkillID()).learnable_picked_point;
						activate_desc.SetText(string.Format(MultiLangTable.GetString("SKILL_TRAINING_UNLOCK_DESC"), c));
                        UI_SkillBox.instance.used_point.SetColor(Color.red);
					}
				}
				if (btn_register != null && skill_active != null)
				{
					// Inventory: the button is hidden when the skill is already in the equip
					// screen's local setting or is a default skill.
					if (desc_type == SkillDescType.Inventory) {
						List<long> localSkillEquipSetting = 
							UI_Equip.instance.GetSkillLocalSetting() ; 
						if (localSkillEquipSetting.Contains(skill_active.GetSkillID()) || skill_active.IsDefaultSkill()) {
							btn_register.gameObject.SetActive(false);
						} else {
							btn_register.gameObject.SetActive(true);
						}
					} else if (desc_type == SkillDescType.Skill) {
						// Skill screen: the button stays visible but is disabled and grayed for
						// default skills and for skills at level 0 or below.
						if (s.IsDefaultSkill () || s.GetLevel () <= 0) {
							// default skill, shouldn't be un-equiped
							frame_btn_register.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
							btn_register.btn_enable = false;
						} else {
							frame_btn_register.SetShader(Shader.Find("DSCommon/UI/Basic"));
							btn_register.btn_enable = true;
						}

						// Label and frame texture follow deck membership: a skill already in the
						// deck offers unuse with frame 2, otherwise use with frame 0.
						List<long> deck = cur_character.GetSkillSelected ().GetDeck ();
						if (deck.Contains (s.GetSkillID())) {
							txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_SKILL_INFO_UNUSE"));
							frame_btn_register.SetTexture(UI_SkillBox.instance.btn_frame[2]);
						} else {
							txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_SKILL_INFO_USE"));
							frame_btn_register.SetTexture(UI_SkillBox.instance.btn_frame[0]);
						}
					} else if (desc_type == SkillDescType.PvP) {
						// PvP: as in Inventory, default skills get no register button; the label
						// follows deck membership as in the Skill branch.
						if (skill_active.IsDefaultSkill ()) {
							// default skill, shouldn't be un-equiped
							btn_register.gameObject.SetActive(false);
						} else {
							btn_register.gameObject.SetActive(true);
						}
						List<long> deck = cur_character.GetSkillSelected ().GetDeck ();
						if (deck.Contains (s.GetSkillID())) {
							txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_SKILL_INFO_UNUSE"));
							frame_btn_register.SetTexture(UI_SkillBox.instance.btn_frame[2]);
						} else {
							txt_select_register.SetText(MultiLangTable.GetString("INVENTORY_SKILL_INFO_USE"));
							frame_btn_register.SetTexture(UI_SkillBox.instance.btn_frame[0]);
						}
					}
				}

				// Resetting the markers and the timer makes the RefreshData call below redraw
				// every text and rerun the training check, even when the same skill is bound
				// again.
				active_revision_id = -1; // force refresh
				training_revision_id = -1; // force refresh
				next_update_time = 0.0f;
				total_height = base_height;
				RefreshData();
			}

			public override void Update()
			{
				base.Update();

				if (skill_active == null)
					return ;

				// Polling each frame stays cheap because RefreshData redraws only when a revision
				// changes or the one-second timer runs out.
				RefreshData();
			}

			public void RefreshData()
			{
				if (skill_active == null)
					return ;

				// A new skill revision refetches the training dummy and redraws all texts;
				// training_revision_id is reset so the training check below reruns too.
				if (active_revision_id != skill_active.revision)
				{
					skill_training_dummy = cur_character.GetSkillTrainingDummy().GetTrainingDummy_By_Skill(skill_active.GetSkillID());
					active_revision_id = skill_active.revision;
					training_revision_id = -1;


					prev_name.SetText(skill_active.GetName());

					// The GarriNex layout formats the raw level number into its own string; the
					// other layouts use the skill's level text.
					if (desc_type == SkillDescType.GarriNex) {
						prev_level.SetText(string.Format (MultiLangTable.GetString("GUARDIAN_DESC_ICON_LEVEL"), skill_active.GetLevel()));
					} else {
						prev_level.SetText(skill_active.GetLevelText());
					}

					// At max level the add-point button is disabled, labelled max and the second
					// button hidden; otherwise only the frame texture and label are restored, and
					// enabling is left to Setup.
					if (btn_add_point != null) {
						if (skill_active.IsMaxLevel()) {
							prev_level.SetColor(new Color(0.8235f, 0.5568f, 0.0980f));
							if (frame_add_point != null) {
								frame_add_point.SetTexture(UI_SkillBox.instance.btn_frame[1]);
								frame_add_point.SetShader(Shader.Find ("DSCommon/UI/Basic"));
							}
							btn_add_point.btn_enable = false;
							txt_btn_add_point.SetText(MultiLangTable.GetString("SKILL_TRAINING_ENCHANT_MAX"));
							txt_btn_add_point.SetColor(new Color(0.6196f, 0.5843f, 0.5843f));
							btn_add_point2.gameObject.SetActive(false);
						} else {
							prev_level.SetColor(new Color(0.3215f, 0.9960f, 0.0392f));
							if (frame_add_point != null) {
								frame_add_point.SetTexture(UI_SkillBox.instance.btn_frame[0]);
							}

							txt_btn_add_point.SetText(MultiLangTable.GetString("SKILL_TRAINING_ENCHANT_BUTTON"));
							txt_btn_add_point.SetColor(Color.white);
						}
					}

					cool_turn.SetText(string.Format(MultiLangTable.GetString("INVENTORY_ITEM_INFO_COOLTURN"), skill_active.GetCoolTimeTurn()));

					// The text is laid out with MakeLetters before the line count below is read
					// from it.
					TextLabel.TextBlock[] tb = skill_active.GetLevelDesc("^G", "^F");
					prev_desc.SetTextBlocks(tb);
					prev_desc.MakeLetters();

					int lines = prev_desc.GetTextBlockLineCounts();

					// fixed to 4 lines
					if(lines > 4)
					{
						// Each line past four adds one step to both heights. For example, 6 lines
						// give total_height = base_height + 2 * line_height and a board height of
						// board_base_y + 2 * line_size_y.
						total_height = base_height + (line_height*(lines-4));
						Vector2 new_size = board.size;
						new_size.y = board_base_y + (line_size_y*(lines-4));
						board.SetSize(new_size);
					}
					else
					{
						Vector2 new_size = board.size;
						new_size.y = board_base_y ;
						board.SetSize(new_size);
					}
				}


				if (skill_training_dummy != null)
				{
					// Runs when the dummy's revision changes or a second has passed, then moves
					// the next time one second ahead and records the revision, so without a
					// revision change it runs at most once per second.
					if (training_revision_id != skill_training_dummy.revision || Time.time >= next_update_time)
					{
						next_update_time = Time.time + 1.0f;
						training_revision_id = skill_training_dummy.revision;
					}
				}
				else if (training_revision_id == -1)
				{
					// With no dummy, the -1 marker is replaced by 0 once, so this branch does not
					// repeat until a new skill revision resets it.
					training_revision_id = 0; // force refresh
				}
			}

			void OnBtnAddPoint(ButtonControl b)
			{
				// open traning prompt
				UI_SkillBox.instance.traning_confirm.Show();
				UI_SkillBox.instance.traning_confirm.Setup(skill_active);
			}

			/// <summary>
			/// Coroutine per desc_type: it updates the target screen's slot, raises the input layer
			/// around the save request, and lowers it again on each exit path of each branch,
			/// failures included.
			/// </summary>
			System.Collections.IEnumerator OnBtnRegister(ButtonControl b)
			{
				if (desc_type == SkillDescType.Inventory)
				{
					UI_Equip.instance.gameObject.SendMessage("OnSelectedSkillSlot", skill_active);

					TelteLor.InputModule.LayerUp();

					UI_Inventory.instance.skill_board.RefreshLocalRegisteredState();
					if (UI_Equip.instance != null && UI_Equip.instance.gameObject.activeSelf) 
					{
						// Selection ids 1 and 2 take the skills in deck slots 0 and 1, id 3 is
						// cleared, and ids 4 to 6 take guardian uids from slots 2 to 4; an empty
						// slot writes 0.
						cur_character.GetSkillSelected().SetSelectedId(1,UI_Equip.instance.deck_slots[0].GetSkillActive()!=null? UI_Equip.instance.deck_slots[0].GetSkillActive().GetSkillID() :0);
						cur_character.GetSkillSelected().SetSelectedId(2,UI_Equip.instance.deck_slots[1].GetSkillActive()!=null? UI_Equip.instance.deck_slots[1].GetSkillActive().GetSkillID() :0);
						cur_character.GetSkillSelected().SetSelectedId(3,0);
						cur_character.GetSkillSelected().SetSelectedId(4,UI_Equip.instance.deck_slots[2].GetGuardian()!=null? UI_Equip.instance.deck_slots[2].GetGuardian().GuardianUid :0);
						cur_character.GetSkillSelected().SetSelectedId(5,UI_Equip.instance.deck_slots[3].GetGuardian()!=null? UI_Equip.instance.deck_slots[3].GetGuardian().GuardianUid :0);
						cur_character.GetSkillSelected().SetSelectedId(6,UI_Equip.instance.deck_slots[4].GetGuardian()!=null? UI_Equip.instance.deck_slots[4].GetGuardian().GuardianUid :0);
						TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic () ;
						// The request fills result; anything but ok lowers the input layer, shows
						// the error popup and stops before OnSameSlotSelClicked.
						yield return GarriNexSandBox.instance.SavePcSkillSelectedReq (1, cur_character.GetSkillSelected ().GetDeck (), result);

						if (result.GetString ("result") != "ok") {
							TelteLor.InputModule.LayerDown();
							UI_Popup.Spawn_CommonSendReqError (result.GetString ("result"));
							yield break;
						}
					}


					// Reached on success, or when the equip screen is hidden, in which case
					// nothing is saved.
					TelteLor.InputModule.LayerDown();

					UI_Inventory.instance.skill_board.OnSameSlotSelClicked();
				}
				else if (desc_type == SkillDescType.Skill)
				{
					UI_SkillBox.instance.gameObject.SendMessage("OnRegisterSkillSlot", skill_active);
					TelteLor.InputModule.LayerUp();

					// The skill screen writes only selection ids 1 to 3, leaving the guardian ids
					// as they were.
					cur_character.GetSkillSelected().SetSelectedId(1,(long)(UI_SkillBox.instance.deck_skill_slots[0].GetSkillActive()!=null? UI_SkillBox.instance.deck_skill_slots[0].GetSkillActive().GetSkillID() :0));
					cur_character.GetSkillSelected().SetSelectedId(2,(long)(UI_SkillBox.instance.deck_skill_slots[1].GetSkillActive()!=null? UI_SkillBox.instance.deck_skill_slots[1].GetSkillActive().GetSkillID() :0));
					cur_character.GetSkillSelected().SetSelectedId(3,0);

					TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic () ;
					yield return GarriNexSandBox.instance.SavePcSkillSelectedReq (1, cur_character.GetSkillSelected ().GetDeck (), result);
					if (result.GetString ("result") == "ok") {
						
						UI_SkillBox.instance.skill.RefreshSkills();
						
					} else {
						
						TelteLor.InputModule.LayerDown();
						
						UI_Popup.Spawn_CommonAlert(result.GetString("result"));
						yield break;
					}

					TelteLor.InputModule.LayerDown();
				}
				else if (desc_type == SkillDescType.PvP)
				{
					UI_PvP.instance.gameObject.SendMessage("OnSelectedSkillSlot", skill_active);
					
					TelteLor.InputModule.LayerUp();
					
					UI_PvP.instance.skill_board.RefreshLocalRegisteredStateForPvP();
					if (UI_PvP.instance != null && UI_PvP.instance.gameObject.activeSelf) 
					{
						cur_character.GetSkillSelected().SetSelectedId(1,UI_PvP.instance.pvp_deck_slots[0].GetSkillActive()!=null? UI_PvP.instance.pvp_deck_slots[0].GetSkillActive().GetSkillID() :0);
						cur_character.GetSkillSelected().SetSelectedId(2,UI_PvP.instance.pvp_deck_slots[1].GetSkillActive()!=null? UI_PvP.instance.pvp_deck_slots[1].GetSkillActive().GetSkillID() :0);
						cur_character.GetSkillSelected().SetSelectedId(3,0);
						cur_character.GetSkillSelected().SetSelectedId(4,UI_PvP.instance.pvp_deck_slots[2].GetGuardian()!=null? UI_PvP.instance.pvp_deck_slots[2].GetGuardian().GuardianUid :0);
						cur_character.GetSkillSelected().SetSelectedId(5,UI_PvP.instance.pvp_deck_slots[3].GetGuardian()!=null? UI_PvP.instance.pvp_deck_slots[3].GetGuardian().GuardianUid :0);
						cur_character.GetSkillSelected().SetSelectedId(6,UI_PvP.instance.pvp_deck_slots[4].GetGuardian()!=null? UI_PvP.instance.pvp_deck_slots[4].GetGuardian().GuardianUid :0);
						TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic () ;
						yield return GarriNexSandBox.instance.SavePcSkillSelectedReq (1, cur_character.GetSkillSelected ().GetDeck (), result);

						// The empty-slot state is set before the result is checked, so it also
						// runs when the save fails.
						UI_PvP.instance.SetSkillEmptySlot(true);

						if (result.GetString ("result") != "ok") {
							TelteLor.InputModule.LayerDown();
							UI_Popup.Spawn_CommonSendReqError (result.GetString ("result"));
							yield break;
						}
					}
					
					
					TelteLor.InputModule.LayerDown();

					UI_PvP.instance.skill_board.OnSameSlotSelClicked();
				}
			}

			/// <summary>
			/// Read by UI_Training_Skill_Row.AttachDesc to size the row; it holds a valid value
			/// once Setup has run RefreshData.
			/// </summary>
			public float GetHeight()
			{
				return total_height;
			}
			
			/// <summary>
			/// Looks the training dummy up again and caches it, returning its time_to_learn, or -1
			/// when no skill is bound or no dummy exists for it.
			/// </summary>
			public int GetSelectSkillLearnTime() {
				if (skill_active != null) {
					skill_training_dummy = cur_character.GetSkillTrainingDummy().GetTrainingDummy_By_Skill(skill_active.GetSkillID());
					if (skill_training_dummy != null) {
						return skill_training_dummy._ref_skill_active_training_data.time_to_learn;
					} else {
						return -1;
					}
				}
				else {
					return -1;
				}
			}
		}
	}
}

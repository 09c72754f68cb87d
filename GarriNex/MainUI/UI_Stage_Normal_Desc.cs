/*
 * Stage description panel. Setup reads the selected stage item's map record and fills in
 * experience, a gold range, descriptions, entry conditions and a reward preview. It picks a layout
 * for field battle, condition or other maps, and at the end decides whether the panel shows and
 * starts its fade-in. While the panel is active, Update opens an item detail popup when an item
 * slot is touched and closes it on any touch release. Hide closes that popup and fades the panel
 * out, and OnFadeEnd deactivates the panel after a fade-out.
 */
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_Stage_Normal_Desc : AlphaFader
	{
		public TextLabel exp_value;
		public TextLabel coin_value;
		public UI_ItemSlot item_slot;

		public TextLabel	stage_name;
		public TextLabel	stage_name2;
		public TextLabel[]	event_condition;

		public TextLabel	class_name;
		public TextLabel	item_part;
		public TextLabel	param1;
		public TextLabel	param1_value;
		public TextLabel	param2;
		public TextLabel	param2_value;
		public TextLabel	param3;
		public TextLabel	param3_value;
		public TextLabel	txt_reward_type;
		public TextLabel	txt_reward_type_2;
		public TextLabel	event_desc;
		public TextLabel	event_desc_type_2;

		public Transform	root_item_info;
		public Transform	root_reward_info;
		public Transform	root_event_info;
		public Transform	root_reward_type_1;
		public Transform	root_reward_type_2;
		public UI_ItemSlot	reward_slot1;
		public UI_Guardian_Item	reward_slot2;
		public TextLabel event_condition_type2;
		public Transform root_train_reward;
		public MeshSprite train_reward_icon;
		public TextLabel train_reward_count;
		public MeshSprite icon_get_reward;


		public Texture[] tex_train_reward;


		public Collider col_desc_base;
		public UI_ItemGrid_Desc_Base[] descs;

		/// <summary>
		/// Detail popup opened by the last touch on a slot, or null. Update and Hide close it.
		/// </summary>
		UI_ItemGrid_Desc_Base cur_desc;

		public UI_ItemGrid_Desc_Base Current_Desc {
			get { return cur_desc; }
		}

		public override void Update()
		{
			base.Update();		// FADE

			//==========================================================
			// TOUCH START
			TouchData td = InputModule.SingleTouchDown();
			if (td != null) {
				// item_slot is tested first, so when both colliders contain the touch, the item
				// slot's popup opens.
				if (InputModule.HitCollider(item_slot.col, td.pos)) {
					// The popup is chosen by indexing descs with the item's desc type, so descs
					// needs an entry for every type an item can report.
					cur_desc = descs[item_slot.game_item.GetDescType()];
					cur_desc.Setup(item_slot);
					cur_desc.gameObject.SetActive(true);
					// Forcing the faded-out state before FadeIn makes the popup fade in from
					// transparent each time, even if it was last left visible.
					cur_desc.SetFadeOut();
					cur_desc.FadeIn();
				}
				else if(InputModule.HitCollider(reward_slot1.col, td.pos)) {
					cur_desc = descs[reward_slot1.game_item.GetDescType()];
					cur_desc.Setup(reward_slot1);
					cur_desc.gameObject.SetActive(true);
					cur_desc.SetFadeOut();
					cur_desc.FadeIn();
				}
			}

			//==========================================================
			// TOUCH END
			td = InputModule.SingleTouchUp();
			// A release anywhere closes the popup, not only a release over the slot that opened
			// it.
			if (td != null) {
				if (cur_desc != null) {
					cur_desc.gameObject.SetActive(false);
				}
				cur_desc = null;
			}
		}

		public void Setup(UI_Stage_Normal_ItemBase ui_item) {
			GarriNex.SandBox.RefMap.RefMap_Record	m = ui_item.ref_map;
			exp_value.SetText(m.gain_exp.ToString("N0"));
			// Both ends are formatted with N0, which groups digits for the current culture. For
			// example, 1000 and 2500 become "1,000 ~ 2,500" under an English culture.
			coin_value.SetText(string.Format("{0} ~ {1}", m.gain_gold_min.ToString("N0"), m.gain_gold_max.ToString("N0")));

			event_desc.SetText(GarriNex.SandBox.RefGameText.GetDesc(m.ref_id));
			event_desc_type_2.SetText(GarriNex.SandBox.RefGameText.GetDesc(m.ref_id));

			// Both condition labels are reset so that text from a previously shown stage does not
			// carry over. Later branches may fill them again.
			event_condition[0].SetText(string.Empty);
			event_condition[1].SetText(string.Empty);




			RefConditionReward.RefConditionReward_Record condition_reward = null;

			GarriNex.SandBox.RefItems.RefItems_Record[]	item_list = m._GetDropItems();

			// The current character is used below to drop equipment it cannot equip from the
			// preview.
			PlayerCharacter	pc = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();

			// TRAIN
			if (UI_Stage_Normal.instance.IsEventMode()) {
				// event_condition[0] is shown only in event mode when event info exists and has a
				// condition; every other path hides it. The INBOX branch further down can still
				// override this.
				if (UI_Stage_Normal.instance.GetEventInfo() != null) {
					if (UI_Stage_Normal.instance.GetEventInfo().HasCondition()) {
						event_condition[0].gameObject.SetActive(true);
						event_condition[0].SetText(UI_Stage_Normal.instance.GetEventInfo().GetConditionText(0));
					}
					else {
						event_condition[0].gameObject.SetActive(false);
					}
				}
				else {
					event_condition[0].gameObject.SetActive(false);
				}
			}
			else {
				event_condition[0].gameObject.SetActive(false);
			}

			// Field battles use reward layout 1 and preview the train reward record fetched with
			// second argument 1 instead of the drop list.
			if (m.map_type == (int)RefMap.TYPE.FIELD_BATTLE) {
				root_reward_type_1.gameObject.SetActive(true);
				root_reward_type_2.gameObject.SetActive(false);
				event_condition[1].gameObject.SetActive(false);

				stage_name.SetText(MultiLangTable.GetString("STAGE_DESC_TITLE", (ui_item.item_index + 1).ToString()));

				RefTrainReward.RefTrainReward_Record	train_reward = RefTrainReward.GetInstance().GetTrainRewardData(m.ref_id, 1);
				if(train_reward != null) {
					// Per the case comments: exp, gold and DP show an icon from tex_train_reward
					// (index 1, 0 and 2) with a count, while item fills item_slot. A missing
					// record or any other reward_type leaves these objects in whatever state they
					// were in.
					switch(train_reward.reward_type) {
					case 10:	// exp
					{
						train_reward_icon.SetTexture(tex_train_reward[1]);
						train_reward_count.SetText(train_reward.reward_param1.ToString("N0"));
						root_train_reward.gameObject.SetActive(true);
						item_slot.gameObject.SetActive(false);
						txt_reward_type_2.SetText(MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));
					}
						break;
					case 30:	// gold
					{
						train_reward_icon.SetTexture(tex_train_reward[0]);
						train_reward_count.SetText(train_reward.reward_param1.ToString("N0"));
						root_train_reward.gameObject.SetActive(true);
						item_slot.gameObject.SetActive(false);
						txt_reward_type_2.SetText(MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));
					}
						break;
					case 50:	// item
					{
						GameItem	gi = new GameItem();
						gi.Parse((int)train_reward.reward_param1, (int)train_reward.reward_param2);
						gi.ConfirmedItem = true;
						item_slot.Setup(gi);
						txt_reward_type.SetText(MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));
						root_train_reward.gameObject.SetActive(false);
						item_slot.gameObject.SetActive(true);
					}
						break;
					case 70:	// DP
					{
						train_reward_icon.SetTexture(tex_train_reward[2]);
						train_reward_count.SetText(train_reward.reward_param1.ToString("N0"));
						root_train_reward.gameObject.SetActive(true);
						item_slot.gameObject.SetActive(false);
						txt_reward_type_2.SetText(MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));
					}
						break;
					}
				}
			}
			else {
				// All remaining map types hide the train reward and the guardian reward, then
				// split into condition maps and everything else.
				root_train_reward.gameObject.SetActive(false);
				reward_slot2.gameObject.SetActive(false);
				event_condition[1].gameObject.SetActive(false);

				stage_name.SetText(MultiLangTable.GetString("STAGE_DESC_TITLE", (ui_item.item_index + 1).ToString()));


				// Condition maps dereference the event info without a null check, so one must be
				// set on UI_Stage_Normal before Setup runs for such a map.
				if(m.map_type == (int)RefMap.TYPE.CONDITION) {
					EventInfo	ute = UI_Stage_Normal.instance.GetEventInfo();
					System.Collections.Generic.List<RefEventScheduledCondition.RefEventScheduledCondition_Record>	c_list =
						RefEventScheduledCondition.GetInstance().GetCondition(ute.event_ref_id);

					stage_name2.SetText(MultiLangTable.GetString("STAGE_DESC_TITLE", (ui_item.item_index+1).ToString()));

					// ガーディアン条件クリア報酬
					condition_reward = RefConditionReward.GetConditionReward(ui_item.ref_map.ref_id);
					// A guardian reward is shown as a temporary guardian built from the record.
					// The got-reward icon appears when the map is already cleared.
					if(condition_reward != null) {
						Guardian	rg = new Guardian();
						rg.MakeForTemp((int)condition_reward.guardian_ref_id, 1, 20, 0);
						reward_slot2.Setup(rg);
						reward_slot2.gameObject.SetActive(true);

						if(GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().IsCleared(ui_item.ref_map.ref_id) == true) {
							icon_get_reward.gameObject.SetActive(true);
						}
						else {
							icon_get_reward.gameObject.SetActive(false);
						}
					}

					UI_ItemSlot reward_item_slot = null;
					TextLabel	txt_event_condition = null;

					// A drop list, even an empty one, or a guardian reward selects layout 2, which
					// uses reward_slot1 and event_condition_type2. Otherwise layout 1 uses
					// item_slot and event_condition[0]. The rest of this branch writes only
					// through these two chosen references.
					if(item_list != null || condition_reward != null) {
						root_reward_type_1.gameObject.SetActive(false);
						root_reward_type_2.gameObject.SetActive(true);
						reward_item_slot = reward_slot1;
						txt_event_condition = event_condition_type2;
					}
					else {
						root_reward_type_1.gameObject.SetActive(true);
						root_reward_type_2.gameObject.SetActive(false);
						reward_item_slot = item_slot;
						txt_event_condition = event_condition[0];
					}

					reward_item_slot.gameObject.SetActive(false);
					root_item_info.gameObject.SetActive(false);

					// The loop keeps the equippable gear with the highest ref_id seen so far, and
					// stops at the first non-equip drop, showing it. Gear found before that stop
					// still overwrites the slot afterward. Example: [gear 120, material 5, gear
					// 300] shows material 5 briefly, then gear 120; gear 300 is never reached.
					if(item_list != null  &&  item_list.Length > 0) {
						int	max_item_reward_ref_id = 0;
						GameItem	max_item_reward = null;

						foreach(GarriNex.SandBox.RefItems.RefItems_Record r in item_list) {
							GameItem	gi = new GameItem();
							gi.Parse(r.ref_id, 1);
							gi.ConfirmedItem = true;

							if(gi.GetDescType() == (int)UI_Base.ITEM_TYPE.EQUIP) {
								if(pc.CanEquip(gi) == false) {
									continue;
								}
							}

							if(gi.GetDescType() == (int)UI_Base.ITEM_TYPE.EQUIP) {
								if(max_item_reward_ref_id < r.ref_id) {
									max_item_reward_ref_id = r.ref_id;
									max_item_reward = gi;
								}
							}
							else {
								reward_item_slot.gameObject.SetActive(true);
								reward_item_slot.Setup(gi);
								break;
							}
						}

						// A ref_id of 0 means no equippable gear was picked. When gear was picked,
						// its class, part and up to three default stats are listed.
						if(max_item_reward_ref_id > 0) {
							reward_item_slot.gameObject.SetActive(true);
							reward_item_slot.Setup(max_item_reward);

							class_name.SetText(GameItem.GetEquipClassName(max_item_reward.GetRefItem().available_class));
							item_part.SetText(GameItem.GetEquipCategoryName(max_item_reward.GetRefItem().type));

							string[] name = new string[3];
							string[] param = new string[3];
							max_item_reward.GetDefaultParam(name, param);

							param1.SetText(name[0]);
							param1_value.SetText(string.Format(" +{0}", param[0]));

							// Stats two and three are blanked when GetDefaultParam left their
							// names empty, so a shorter stat list does not show leftovers from an
							// earlier item.
							if(name[1].Length > 0) {
								param2.SetText(name[1]);
								param2_value.SetText(string.Format(" +{0}", param[1]));
							}
							else {
								param2.SetText(string.Empty);
								param2_value.SetText(string.Empty);
							}

							if(name[2].Length > 0) {
								param3.SetText(name[2]);
								param3_value.SetText(string.Format(" +{0}", param[2]));
							}
							else {
								param3.SetText(string.Empty);
								param3_value.SetText(string.Empty);
							}
						}
					}
					else if(ui_item.ref_map.top_item_type == (int)GarriNex.SandBox.RefMap.TOP_ITEM_TYPE.GATE) {
						// With no drops, a gate map previews the fixed gate item in the chosen
						// slot.
						GameItem	gi = new GameItem();
						gi.Parse(69, 1);
						gi.ConfirmedItem = true;

						reward_item_slot.gameObject.SetActive(true);
						reward_item_slot.Setup(gi);

						root_reward_info.gameObject.SetActive(true);
						root_event_info.gameObject.SetActive(false);
					}
					else {
						reward_item_slot.gameObject.SetActive(false);
					}

					// このテキストは差し替える
					txt_event_condition.gameObject.SetActive(false);
					// The condition label starts hidden and is filled by every recognised
					// condition record. With several records, the last recognised one wins, and
					// unrecognised kinds leave it untouched.
					if(c_list != null) {
						foreach(GarriNex.SandBox.RefEventScheduledCondition.RefEventScheduledCondition_Record r in c_list) {
							switch(r.condition_info) {
							case (int)RefConditionReward.DIVISION.PARTY_WITH_GUARDIAN_IN:
							{
								string	detail = string.Empty;
								// Guardian types 1 to 3 map to their own text. Any other param
								// leaves the detail empty, but the sentence is still shown.
								switch(r.condition_param) {
								case 1:	detail = MultiLangTable.GetString("GUARDIAN_INFO_TYPE_1");	break;
								case 2:	detail = MultiLangTable.GetString("GUARDIAN_INFO_TYPE_2");	break;
								case 3:	detail = MultiLangTable.GetString("GUARDIAN_INFO_TYPE_3");	break;
								}
								txt_event_condition.SetText(MultiLangTable.GetString("STAGE_EVENT_ENTER_GUARDIAN_TYPE", detail));
								txt_event_condition.gameObject.SetActive(true);
							}
								break;
							case (int)RefConditionReward.DIVISION.PARTY_PARAM_COST:
							{
								txt_event_condition.SetText(MultiLangTable.GetString("STAGE_EVENT_ENTER_CONDITION_MAX_COST", r.condition_param.ToString()));
								txt_event_condition.gameObject.SetActive(true);
							}
								break;
							case (int)RefConditionReward.DIVISION.PARTY_GUARDIAN_IN_NUM:
							{
								txt_event_condition.SetText(MultiLangTable.GetString("STAGE_EVENT_ENTER_CONDITION_GUARDIAN_COUNT", r.condition_param.ToString()));
								txt_event_condition.gameObject.SetActive(true);
							}
								break;
							case (int)RefConditionReward.DIVISION.PARTY_JOIN_GUARDIAN_RANK:
							{
								txt_event_condition.SetText(MultiLangTable.GetString("STAGE_EVENT_ENTER_CONDITION_GRARDIAN_GRADE", r.condition_param.ToString()));
								txt_event_condition.gameObject.SetActive(true);
							}
								break;
							}
						}
					}


					// 特殊ステージだった場合はクリアしていないと入れない旨を表示する

					if(ui_item.ref_map.stage == (int)GarriNex.SandBox.RefMap.STAGE.SPECIAL) {
						// For special stages, the first map on the event floor names a required
						// map. If it is non-zero, that map's season name and its floor's first-map
						// name fill the entry requirement in event_condition[1].
						GarriNex.SandBox.RefMap.RefMap_Floor	rmf_e = RefMap.GetInstance().GetFloorEvent(ui_item.ref_map.season_id, ui_item.ref_map.floor);	// 通常階層
						GarriNex.SandBox.RefMap.RefMap_Record	rmf_r = rmf_e.GetFirstMap();
						if(rmf_r.required_map_ref_id != 0) {
							GarriNex.SandBox.RefMap.RefMap_Record	rmr = RefMap.GetInstance().GetMap(rmf_r.required_map_ref_id);
							string	season_name = GarriNex.SandBox.RefGameText.GetName(rmr.season_id);
							GarriNex.SandBox.RefMap.RefMap_Floor		rmf = RefMap.GetInstance().GetFloor(rmr.season_id, rmr.floor);
							string	semi_name = GarriNex.SandBox.RefGameText.GetName(rmf.GetFirstMap().ref_id);
							
							event_condition[1].SetText(string.Format(MultiLangTable.GetString("STAGE_EVENT_ENTER_CONDITION_STAGE"), season_name, semi_name));
							event_condition[1].gameObject.SetActive(true);
						}
					}
				}
				else {
					// Other map types always use layout 1 and preview through item_slot.
					root_reward_type_1.gameObject.SetActive(true);
					root_reward_type_2.gameObject.SetActive(false);

					if(item_list != null  &&  item_list.Length > 0) {
						int	max_item_reward_ref_id = 0;
						GameItem	max_item_reward = null;

						// Only equippable gear of quality 6 is taken, and it ends the search.
						// Other equippable gear is passed over, and the first non-equip drop also
						// ends the search. Example: [gear q5, gear q6] shows the q6 gear;
						// [material, gear q6] shows the material.
						foreach(GarriNex.SandBox.RefItems.RefItems_Record r in item_list) {
							GameItem	gi = new GameItem();
							gi.Parse(r.ref_id, 1);
							gi.ConfirmedItem = true;

							if(gi.GetDescType() == (int)UI_Base.ITEM_TYPE.EQUIP) {
								if(pc.CanEquip(gi) == false) {
									continue;
								}
							}

							if(gi.GetDescType() == (int)UI_Base.ITEM_TYPE.EQUIP) {
								if(r.quality == 6) {	// 最優先
									max_item_reward_ref_id = r.ref_id;
									max_item_reward = gi;
									break;
								}
							}
							else {
								item_slot.gameObject.SetActive(true);
								item_slot.Setup(gi);
								root_item_info.gameObject.SetActive(false);
								root_reward_info.gameObject.SetActive(true);
								root_event_info.gameObject.SetActive(false);
								break;
							}
						}

						// Selected gear switches the panel to the item info section and lists its
						// class, part and stats, as in the condition branch.
						if(max_item_reward_ref_id > 0) {
							item_slot.gameObject.SetActive(true);
							item_slot.Setup(max_item_reward);
							root_item_info.gameObject.SetActive(true);
							root_reward_info.gameObject.SetActive(false);
							root_event_info.gameObject.SetActive(false);

							class_name.SetText(GameItem.GetEquipClassName(max_item_reward.GetRefItem().available_class));
							item_part.SetText(GameItem.GetEquipCategoryName(max_item_reward.GetRefItem().type));

							string[] name = new string[3];
							string[] param = new string[3];
							max_item_reward.GetDefaultParam(name, param);

							param1.SetText(name[0]);
							param1_value.SetText(string.Format(" +{0}", param[0]));

							if(name[1].Length > 0) {
								param2.SetText(name[1]);
								param2_value.SetText(string.Format(" +{0}", param[1]));
							}
							else {
								param2.SetText(string.Empty);
								param2_value.SetText(string.Empty);
							}

							if(name[2].Length > 0) {
								param3.SetText(name[2]);
								param3_value.SetText(string.Format(" +{0}", param[2]));
							}
							else {
								param3.SetText(string.Empty);
								param3_value.SetText(string.Empty);
							}
						}
					}
					else {
						// Without drops, the item info section is hidden, and item_slot shows only
						// for gate maps.
						root_item_info.gameObject.SetActive(false);

						// ゲートでは TOPイベントアイテムにゲートイベントが配置される。
						if(m.top_item_type == (int)GarriNex.SandBox.RefMap.TOP_ITEM_TYPE.GATE) {
							GameItem	gi = new GameItem();
							gi.Parse(69, 1);
							gi.ConfirmedItem = true;
							item_slot.gameObject.SetActive(true);
							item_slot.Setup(gi);

							root_reward_info.gameObject.SetActive(true);
							root_event_info.gameObject.SetActive(false);
						}
						else {
							item_slot.gameObject.SetActive(false);
						}
					}

					// INBOX
					event_condition[0].gameObject.SetActive(false);

					// 特殊ステージだった場合はクリアしていないと入れない旨を表示する
					if(m.map_type == (int)GarriNex.SandBox.RefMap.TYPE.INBOX) {
						// This runs after event_condition[0] was hidden above, so for INBOX
						// special stages the entry requirement replaces any event condition text
						// set at the top of Setup.
						if(ui_item.ref_map.stage == (int)GarriNex.SandBox.RefMap.STAGE.SPECIAL) {
							GarriNex.SandBox.RefMap.RefMap_Floor	rmf_e = RefMap.GetInstance().GetFloorEvent(ui_item.ref_map.season_id, ui_item.ref_map.floor);	// 通常階層
							GarriNex.SandBox.RefMap.RefMap_Record	rmf_r = rmf_e.GetFirstMap();
							if(rmf_r.required_map_ref_id != 0) {
								GarriNex.SandBox.RefMap.RefMap_Record	rmr = RefMap.GetInstance().GetMap(rmf_r.required_map_ref_id);
								string	season_name = GarriNex.SandBox.RefGameText.GetName(rmr.season_id);
								GarriNex.SandBox.RefMap.RefMap_Floor		rmf = RefMap.GetInstance().GetFloor(rmr.season_id, rmr.floor);
								string	semi_name = GarriNex.SandBox.RefGameText.GetName(rmf.GetFirstMap().ref_id);
								
								event_condition[0].SetText(string.Format(MultiLangTable.GetString("STAGE_EVENT_ENTER_CONDITION_STAGE"), season_name, semi_name));
								event_condition[0].gameObject.SetActive(true);
							}
						}
					}


					// 報酬欄が二つあるが、クリア済みの場合は一つ目のテキストをベストリワードにし、
					// 二つめは使用しないものにする。
					if(GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().IsCleared(ui_item.ref_map.ref_id) == false) {
						// The first reward caption reads as the confirmed reward until the map is
						// cleared, then as the best reward. The second caption always reads as the
						// best reward.
						txt_reward_type.SetText(MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));
					}
					else {
						txt_reward_type.SetText(MultiLangTable.GetString("STAGE_BEST_REWARD"));
					}
					txt_reward_type_2.SetText(MultiLangTable.GetString("STAGE_BEST_REWARD"));
				}
			}



			
			// Every detail popup is hidden on each Setup, so none stays open over the new stage.
			foreach(UI_ItemGrid_Desc_Base d in descs) {
				d.gameObject.SetActive(false);
			}

			if(UI_Stage_Normal.instance.IsEventMode() == false) {
				// Outside event mode the panel appears only when there are drops or the map is a
				// gate. Otherwise it is deactivated without starting a fade.
				if((item_list != null && item_list.Length > 0) || m.top_item_type == (int)GarriNex.SandBox.RefMap.TOP_ITEM_TYPE.GATE) {
					gameObject.SetActive(true);		// とりあえず表示すること。 非表示は後だし
					FadeIn();
				}
				else {
					gameObject.SetActive(false);
				}
			}
			else {
				// In event mode the panel is hidden only when there is no drop list and no
				// guardian reward, and all four labels hold a single space. FadeIn is then called
				// in both cases.
				if(item_list == null  &&  
					condition_reward == null  &&
					event_condition[0].text == " " && 
					event_condition[1].text == " " && 
					event_desc.text == " " && 
					event_desc_type_2.text == " ") {
					gameObject.SetActive(false);
				}
				else {
					gameObject.SetActive(true);		// とりあえず表示すること。 非表示は後だし

					root_reward_info.gameObject.SetActive(false);

					// Without drops the event info section replaces item info, and INBOX maps
					// always show event info, whatever was chosen earlier.
					if(item_list == null  ||  item_list.Length == 0) {
						root_item_info.gameObject.SetActive(false);
						root_event_info.gameObject.SetActive(true);
					}
					if(ui_item.ref_map.map_type == (int)GarriNex.SandBox.RefMap.TYPE.INBOX) {
						root_event_info.gameObject.SetActive(true);
					}
				}
				FadeIn();
			}

		}


		/// <summary>
		/// Closes any open detail popup immediately, then fades the panel out. OnFadeEnd
		/// deactivates the panel when that fade-out finishes.
		/// </summary>
		public void Hide()
		{
			if(cur_desc != null) {
				cur_desc.gameObject.SetActive(false);
				cur_desc = null;
			}
			FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out) {
				gameObject.SetActive(false);
			}
		}
	}
}

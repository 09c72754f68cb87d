/*
 * Drives an equipment popup that shows a character's equipped items in item slots and, without the
 * renewal_guardian_ui patch, a five-slot deck of two skills and three guardians. Update reads the
 * first touch each frame, treats a press and release on the same collider as a tap, and opens,
 * swaps or closes the matching description panel. Check_n_Refresh compares the equip set's
 * revision with the last one seen and rebuilds the slots only when it changes. Deck edits stay in
 * the on-screen slots until read back through the GetGuardianLocalSetting and GetSkillLocalSetting
 * methods. Show must run before RefreshMiniStat, because it sets cur_character through
 * Check_n_Refresh.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;	// PopupPanel
using GarriNex;
using GarriNex.SandBox;
using GarriNex.Popup;
using TelteLor.Scene;

namespace GarriNex.MainUI {

public class UI_Equip : PopupPanel {

	public Transform		root_slot;
	/// <summary>
	/// Slot set used without the patch; with it, equip_only_slots is used instead. In both sets the
	/// last slot is the stat toggle, and with the patch the second-to-last is the move-to-guardian
	/// button.
	/// </summary>
	public UI_ItemSlot[]	slots_with_deck;

	public Transform		root_slot_equip_only;
	public UI_ItemSlot[]	equip_only_slots;

	/// <summary>
	/// Description positions by deck index: entries 0 and 1 for the skill slots, entry 3 for any
	/// guardian slot.
	/// </summary>
	public Vector3[]		desc_pos;
	public Vector3[]		equip_only_desc_poses;

	public UI_Equip_ItemDesc	item_desc;
	public UI_Equip_StatDesc	stat_desc;
	public UI_Equip_GuardianDesc	guardian_skill_desc;
	public UI_Equip_SkillDesc	char_skill_desc;
	public ButtonControl	btn_unequip;
	/// <summary>
	/// Indices 0 and 1 hold skills and 2 to 4 hold guardians; txt_leader is shown only while index
	/// 2 has no guardian.
	/// </summary>
	public UI_Select_Skill_Item[]    deck_slots;

	public TextLabel    txt_stat_shield;
	public TextLabel    txt_stat_hp;
	public TextLabel    txt_stat_cost;
	public TextLabel    txt_leader;

	public ButtonControl btn_move_to_guardian;

	/// <summary>
	/// down_slot is the slot pressed and not yet released; cur_slot is the one whose description is
	/// open.
	/// </summary>
	UI_Equip_ItemSlot	down_slot	= null;
	UI_Equip_ItemSlot	cur_slot	= null;
	UI_Select_Skill_Item down_skill_slot = null;
	UI_Select_Skill_Item cur_skill_slot = null;
	/// <summary>
	/// Index into deck_slots that the next skill or guardian choice goes to; -1 means none.
	/// </summary>
	int 				selected_skill_slot = -1;

	PlayerCharacter cur_character = null;
	PcEquipSlot cur_equips = null;
	/// <summary>
	/// Revision of cur_equips last drawn; -1 forces a redraw.
	/// </summary>
	int revision_id = 0;

	public UI_ItemSlot[] slots {
		get {
			if(VersionConfig.IsPatchApplied("renewal_guardian_ui")) {return equip_only_slots;}
			return slots_with_deck;
		}
	}

	public override void Update () {
		base.Update();

		ProcessInput();

		Check_n_Refresh();
	}

	void ProcessInput () {
		// Input is ignored while any of these popups is open, so taps don't reach slots hidden
		// behind them.
		if (UI_Popup.instance.gameObject.activeSelf) { return; }
		if (UI_Popup_Buy.instance.gameObject.activeSelf) { return; }
		if (UI_OpenChest.instance.gameObject.activeSelf) { return; }
		if (UI_Popup_StackCount.instance.gameObject.activeSelf) { return; }

		// 1st touch의 입력만을 처리한다
		TouchData	d;

		// down
		d	= InputModule.SingleTouchDown();
		if (d != null) {
			Collider	c	= InputModule.HitCollider(d.pos);
			if (c != null) {
				down_slot = FindSlot(c);
				if(down_slot != null) {
					down_slot.OnDown();
				} else {
					down_skill_slot = FindSkillslot(c);
					if(down_skill_slot != null) { down_skill_slot.OnDown(); }
				}
			}
		}

		// up
		d	= InputModule.SingleTouchUp();
		if (d != null) {
			Collider	c	= InputModule.HitCollider(d.pos);

			if(down_slot != null) {
				// down 시점과 up 시점의 콜라이더가 동일하면 탭으로 간주
				if (c != null && down_slot.col == c) {

					// A normal item slot switches the inventory to tab 0.
					if(down_slot.IsNormal()) { UI_Inventory.instance.SetTab(0); }

					if (down_slot != cur_slot) {
						stat_desc.gameObject.SetActive(false);
						item_desc.gameObject.SetActive(false);
						guardian_skill_desc.gameObject.SetActive(false);
						char_skill_desc.gameObject.SetActive(false);

						// The previous slot is restored: a stat slot flips back to open, a normal
						// slot loses its highlight.
						if(cur_slot != null) {
							if(cur_slot.IsStatClose()) {
								cur_slot.MakeStatOpen();
							} else if(cur_slot.IsNormal()) {
								cur_slot.OnDeselected();
							}
						}

						if(VersionConfig.IsPatchApplied("renewal_guardian_ui")) {
							item_desc.transform.localPosition = equip_only_desc_poses[0];
						}

						// The slot's mode picks the action: a normal slot shows its item
						// description, an open stat slot shows stats and becomes closed, and the
						// move-to-guardian slot leaves this screen.
						if(down_slot.IsNormal()) {
							item_desc.Setup(down_slot);
							item_desc.gameObject.SetActive(true);
							item_desc.SetFadeOut();
							item_desc.FadeIn();
							down_slot.OnSelected();
						} else if(down_slot.IsStatOpen()) {
							stat_desc.gameObject.SetActive(true);
							stat_desc.Setup();
							stat_desc.SetFadeOut();
							stat_desc.FadeIn();
							down_slot.MakeStatClose();
						} else if(down_slot.IsMoveToGuardian()) {
							MoveToGuardian();
						}
						cur_slot = down_slot;
					} else if (down_slot != null) {
						if (cur_slot.IsNormal() == true) {
							cur_slot.OnDeselected();
							item_desc.FadeOut();
							cur_slot = null;
						} else if (cur_slot.IsStatClose() == true) {
							cur_slot.MakeStatOpen();
							stat_desc.FadeOut();
							cur_slot = null;
						}
					}
				}
				down_slot.OnUp();
				down_slot = null;
			} else if(down_skill_slot != null) {
				if(cur_slot != null) {
					cur_slot.OnDeselected();
				}

				if (c != null && down_skill_slot.col == c) {
					if(down_skill_slot != cur_skill_slot) {
						stat_desc.gameObject.SetActive(false);
						item_desc.gameObject.SetActive(false);
						guardian_skill_desc.gameObject.SetActive(false);
						char_skill_desc.gameObject.SetActive(false);

						foreach(UI_Select_Skill_Item slot in deck_slots) {slot.OnDeselected();}

						down_skill_slot.OnSelected();
						cur_skill_slot = down_skill_slot;
						// Finds the tapped slot's index. Indices above 1 are guardian slots (tab
						// 1, panel at desc_pos[3]); 0 and 1 are skill slots (tab 2, panel at
						// desc_pos[index]).
						for(int i=0; i<deck_slots.Length; ++i) {
							if(cur_skill_slot == deck_slots[i]) {

								selected_skill_slot = i;
								if(selected_skill_slot > 1) {
									UI_Inventory.instance.SetTab(1);
									if(cur_skill_slot.GetGuardian() != null) {
										guardian_skill_desc.gameObject.SetActive(true);
										guardian_skill_desc.Setup(cur_skill_slot.GetGuardian());
										guardian_skill_desc.transform.localPosition = desc_pos[3];
										if(cur_slot != null && cur_slot.IsStatClose()) {
											cur_slot.MakeStatOpen();
											stat_desc.FadeOut();
											cur_slot = null;
										}
										cur_skill_slot.OnSelected();
										break;
									}
								} else {
									UI_Inventory.instance.SetTab(2);
									if(cur_skill_slot.GetSkillActive() != null) {
										char_skill_desc.Setup(cur_skill_slot.GetSkillActive());
										char_skill_desc.transform.localPosition = desc_pos[selected_skill_slot];
									}
								}
							}
						}
					} else if (down_skill_slot != null) {
						guardian_skill_desc.gameObject.SetActive(false);
						char_skill_desc.gameObject.SetActive(false);
						if(UI_Inventory.instance.GetSelectedTabIndex() == 0) {cur_skill_slot.OnDeselected();}
						cur_skill_slot = null;
					}
				}
				down_skill_slot.OnUp();
				down_skill_slot = null;
			}
		}
	}

	/// <summary>
	/// Returns the first slot in the active set whose collider is col, or null.
	/// </summary>
	UI_Equip_ItemSlot FindSlot (Collider col) {
		foreach (UI_Equip_ItemSlot slot in slots) {
			if (slot != null && slot.col == col) {
				return slot;
			}
		}

		return null;
	}

	UI_Select_Skill_Item FindSkillslot (Collider col) {
		foreach (UI_Select_Skill_Item slot in deck_slots) {
			if (slot != null && slot.col == col) {
				return slot;
			}
		}

		return null;
	}

	/// <summary>
	/// Coroutine bound to btn_unequip in InitSingleton. It sends the selected slot index to the
	/// server and changes the local model only after an "ok" reply.
	/// </summary>
	IEnumerator OnBtnUnequip (ButtonControl b) {
		item_desc.FadeOut();

		if (cur_slot == null) { yield break; }
		if (cur_slot.game_item == null) { yield break; }

		// Taken before the request so the model update uses the item that was sent, even if
		// cur_slot changes while waiting.
		GameItem	unequip_item	= cur_slot.game_item;
		JsonDic	result	= new JsonDic();
		yield return GarriNexSandBox.instance.UnequipItemReq((short) cur_slot.slot_index, result);

		if (result.GetString("result") == "ok") {
			PCModel	pc_model	= GetPCModel();
			if (pc_model != null) {
				pc_model.Unequip(unequip_item);
			}
			RefreshMiniStat();
		} else {
			UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
		}
	}

	/// <summary>
	/// Uses the main scene's model when MainControl exists, otherwise the field's player, otherwise
	/// null.
	/// </summary>
	PCModel GetPCModel () {
		if (MainControl.instance != null) {
			return MainControl.instance.GetCharModel();
		} else if (Field.FieldControl.instance != null) {
			return Field.FieldControl.instance.GetPC();
		} else {
			return null;
		}
	}

	PlayerCharacter GetPCData () {
		if (MainControl.instance != null) {
			return MainControl.instance.GetCharModel().char_data;
		} else if (Field.FieldControl.instance != null) {
			return Field.FieldControl.instance.GetPC().char_data;
		} else {
			return null;
		}
	}

	void Check_n_Refresh () {
		PlayerCharacter	new_character	= GetPCData();
		if (new_character == null) { return; }

		// A new character means a new equip set, so the revision is reset to force a redraw.
		if (cur_character != new_character) {
			revision_id = -1;
			cur_character = new_character;
			cur_equips = cur_character.GetEquips();
		}

		if (cur_equips.revision == revision_id) { return; }	// no change => no refresh
		revision_id = cur_equips.revision;

		RefreshEquips();
	}

	/// <summary>
	/// Hides all panels and redraws the item slots from the equip dictionary.
	/// </summary>
	void RefreshEquips ()
	{
		stat_desc.gameObject.SetActive(false);
		item_desc.gameObject.SetActive(false);
		guardian_skill_desc.gameObject.SetActive(false);
		char_skill_desc.gameObject.SetActive(false);
		Dictionary<short, GameItem>	equips	= cur_equips.GetEquips();

		// The stat slot and, when the equip-only root is active, the move-to-guardian slot are
		// left out of the clear. With 10 slots, indices 0 to 8 are cleared, or 0 to 7 with the
		// patch.
		int slot_end_index = slots.Length - 1;
		if(root_slot_equip_only.gameObject.activeSelf) {
			slot_end_index = slots.Length - 2;
		}
		for(int i=0; i < slot_end_index; ++i)
		{
			if(slots[i] != null) { slots[i].MakeEmpty(); }
		}

		foreach (KeyValuePair<short, GameItem> kv in equips) {
			// Equip keys start at 1, so key 3 fills slots[2]; keys outside the array are ignored.
			int	idx	= kv.Key - 1;
			if (idx >= 0 && idx < slots.Length) {
				slots[idx].Setup(kv.Value);
			}
		}
	}

	static UI_Equip			_instance;
	/// <summary>
	/// Loads the panel prefab on first use, attaches it to the camera and calls InitSingleton,
	/// which binds the unequip button and hides the panel until Show.
	/// </summary>
	public static UI_Equip	instance {
		get {
			if (_instance == null) {
				GameObject	go	= (GameObject) GameObject.Instantiate(Resources.Load("ui/UI_Equip", typeof(GameObject)));
				_instance = go.GetComponent<UI_Equip>();

				if (_instance != null) {
					MainUI_AttachData.AttachToCamera(_instance);
					go.SetActive(true);
					_instance.SendMessage("InitSingleton");
				}
			}
			return _instance;
		}
	}

	void InitSingleton () {
		btn_unequip.SetCallback(gameObject, "OnBtnUnequip");

		gameObject.SetActive(false);
	}

	public void Show () {
		if (gameObject.activeSelf) { return; }

		gameObject.SetActive(true);
		FadeIn();

		item_desc.gameObject.SetActive(false);
		stat_desc.gameObject.SetActive(false);
		stat_desc.SetMyCharacter();

		down_slot = null;
		cur_slot = null;

		// The last slot always starts in stat-open mode.
		slots[slots.Length-1].MakeStatOpen();

		if(VersionConfig.IsPatchApplied("renewal_guardian_ui")) {
			root_slot_equip_only.gameObject.SetActive(true);
			root_slot.gameObject.SetActive(false);
			slots[slots.Length-2].MakeMovetoGuardian();
		} else {
			root_slot_equip_only.gameObject.SetActive(false);
			root_slot.gameObject.SetActive(true);
			SetRegistedSkill();
		}

		// Check_n_Refresh comes before RefreshMiniStat, which reads cur_character.
		stat_desc.Check_n_Refresh();
		Check_n_Refresh();
		RefreshMiniStat();
	}

	/// <summary>
	/// Shows shield, HP and guardian cost. The cost cap comes from the RefPcLevel row keyed as
	/// class and level joined by a colon. Guardians costing 3 and 5 with a cap of 10 show "8/10".
	/// </summary>
	public void RefreshMiniStat() {
		stat_desc.RefreshInfos();
		cur_character.InitBattle();
		txt_stat_shield.SetText(cur_character.GuardianShield.ToString("N0"));
		txt_stat_hp.SetText(cur_character.Hp.ToString("N0"));

		string		ref_pc_level_key	= cur_character.Class.ToString() + ":" + cur_character.Level.ToString();
		RefPcLevel.RefPcLevel_Record	record		= RefPcLevel.GetInstance()._table_data[ref_pc_level_key];
		int total_cost = 0;
		for(int i = 2; i < 5; ++i) {
			Guardian guard = deck_slots[i].GetGuardian();
			if (guard != null) {
				total_cost += guard.GetCost();
			}
		}
		txt_stat_cost.SetText(string.Format("{0}/{1}", total_cost, record.guardian_cost));
	}

	public void Hide () {
		// Does nothing if the panel is already hidden or fading out. A pressed slot is released so
		// it isn't left in its down state.
		if (gameObject.activeSelf == false || IsFadingOut()) { return; }
		FadeOut();

		if (down_slot != null) {
			down_slot.OnUp();
		}
	}

	/// <summary>
	/// Panel fade callback; the object is deactivated only after a fade-out ends.
	/// </summary>
	public void OnFadeEnd (bool is_fade_out) {
		if (is_fade_out) {
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Marks every currently equipped item as confirmed.
	/// </summary>
	public void ConfirmEquipItems () {
		PlayerCharacter	pc	= GetPCData();
		if (pc == null) { return; }

		PcEquipSlot		eq	= pc.GetEquips();
		Dictionary<short, GameItem>		equips	= eq.GetEquips();
		foreach (KeyValuePair<short, GameItem> pair in equips) {
			pair.Value.ConfirmedItem	= true;
		}
	}

	public void InitSkillDeckSlot() {
		foreach(UI_Select_Skill_Item item in deck_slots) {
			item.Init();
		}
	}

	/// <summary>
	/// Clears only the first slot whose skill ID or guardian UID equals id, then updates the leader
	/// label.
	/// </summary>
	public void InitSkillDeckSlot(long id) {
		foreach(UI_Select_Skill_Item item in deck_slots) {
			if(item.GetSkillActive() != null && item.GetSkillActive().GetSkillID() == id) {
				item.Init();
				break;
			} else if(item.GetGuardian() != null && item.GetGuardian().GuardianUid == id) {
				item.Init();
				break;
			}
		}

		if(deck_slots[2].GetGuardian() != null) {
			txt_leader.gameObject.SetActive(false);
		} else {
			txt_leader.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Fills the deck slots from the character's saved deck. Zero entries still take up a position.
	/// </summary>
	void SetRegistedSkill() {
		PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;

		if(pc == null) {return;}

		foreach(UI_Select_Skill_Item item in deck_slots) {
			if(item != null) {item.Init();}
		}

		List<long> deck = pc.GetSkillSelected().GetDeck();
		PcSkillActive active_skills = pc.GetSkillActive();
		byte count = 0;

		foreach(int id in deck) {
			if(id == 0)  {
				++ count;
				continue;
			}

			// Deck positions 4 to 6 map to guardian slots 2 to 4.
			if(count > 3) {
				Guardian guard = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(id);
				deck_slots[count-2].Setup(guard);
			}
			else if(count >= 1 && count <= 2) {
				// Positions 1 and 2 are the two skill slots; positions 0 and 3 have no slot here.
				deck_slots[count-1].Setup(active_skills.FindSkill(id));
			}
			++ count;
		}

		if(deck_slots[2].GetGuardian() != null) {
			txt_leader.gameObject.SetActive(false);
		} else {
			txt_leader.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Puts the chosen skill in the selected slot, then moves the selection to the next skill slot.
	/// </summary>
	void OnSelectedSkillSlot(SkillActive skill_active)
	{
		if(selected_skill_slot != -1) {
			deck_slots[selected_skill_slot].Setup(skill_active);
			deck_slots[selected_skill_slot].img_select.gameObject.SetActive(true);
			deck_slots[selected_skill_slot].OnDeselected();
			SetSkillEmptySlot(false);
			char_skill_desc.gameObject.SetActive(false);
		}
	}

	void OnSelectedGuardianSlot(UI_Guardian_Item guardian_slot)
	{
		PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;
		List<long> deck = pc.GetSkillSelected().GetDeck();

		// A guardian already in the saved deck is removed from the on-screen slot holding it
		// instead of being added.
		if(deck.Contains(guardian_slot.GetGuardian().GuardianUid)) {
			for(int i=2; i < 5; ++i)
			{
				Guardian eq_guard = deck_slots[i].GetGuardian();
				if(eq_guard != null) {
					if(eq_guard.GuardianUid == guardian_slot.GetGuardian().GuardianUid) {
						deck_slots[i].Init();
						SetGuardianEmptySlot(false);
						break;
					}
				}
			}
		} else if(selected_skill_slot != -1) {

			// The cost check leaves out the guardian the selected slot is about to replace. With a
			// cap of 10, others costing 4 and 3, and a new guardian costing 4, the total is 11, so
			// the popup is shown and nothing changes.
			string		ref_pc_level_key	= cur_character.Class.ToString() + ":" + cur_character.Level.ToString();
			RefPcLevel.RefPcLevel_Record	record		= RefPcLevel.GetInstance()._table_data[ref_pc_level_key];
			int total_cost = 0;
			for(int i = 2; i < 5; ++i) {
				if(selected_skill_slot == i) {continue;}
				Guardian guard = deck_slots[i].GetGuardian();
				if (guard != null) {
					total_cost += guard.GetCost();
				}
			}
			total_cost += guardian_slot.GetGuardian().GetCost();
			if(total_cost > record.guardian_cost) {
				UI_Popup.Spawn_ExceedGuardianCost();
				return;
			}

			deck_slots[selected_skill_slot].Setup(guardian_slot.GetGuardian());
			deck_slots[selected_skill_slot].img_select.gameObject.SetActive(true);
			deck_slots[selected_skill_slot].OnDeselected();
			SetGuardianEmptySlot(false);
			guardian_skill_desc.gameObject.SetActive(false);

			if(deck_slots[2].GetGuardian() != null) {
				txt_leader.gameObject.SetActive(false);
			} else {
				txt_leader.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Clears all highlights and selects the first empty guardian slot (2 to 4), showing the focus
	/// effect there. If all are full, slot 2 is chosen when first is true; otherwise the current
	/// index is kept.
	/// </summary>
	public void SetGuardianEmptySlot(bool first)
	{
		if(cur_slot != null) {
			cur_slot.OnDeselected();
		}

		foreach(UI_Select_Skill_Item slot in deck_slots) {slot.OnDeselected();}

		for(int i = 2; i < 5; ++i)
		{
			if(deck_slots[i].GetGuardian() == null) {
				deck_slots[i].OnSelected();
				cur_skill_slot = deck_slots[i];
				selected_skill_slot = i;
				Effect.Effect_BasicParam.Spawn("ui_select_focus", AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform, null);
				return;
			}
		}

		if(first) {
			deck_slots[2].OnSelected();
			cur_skill_slot = deck_slots[2];
			selected_skill_slot = 2;
		} else {
			cur_skill_slot = deck_slots[selected_skill_slot];
		}

		Effect.Effect_BasicParam.Spawn("ui_select_focus", AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform, null);
		cur_skill_slot.OnSelected();
	}

	/// <summary>
	/// Same for the two skill slots. When both are full and first is false, the selection
	/// alternates: from 0 to 1, and from 1 back to 0.
	/// </summary>
	public void SetSkillEmptySlot(bool first)
	{
		if(cur_slot != null) {
			cur_slot.OnDeselected();
		}

		foreach(UI_Select_Skill_Item slot in deck_slots) {slot.OnDeselected();}

		for(int i=0; i < 2; ++i)
		{
			if(deck_slots[i].GetSkillActive() == null) {
				deck_slots[i].OnSelected();
				cur_skill_slot = deck_slots[i];
				selected_skill_slot = i;
				Effect.Effect_BasicParam.Spawn("ui_select_focus", AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform, null);
				return;
			}
		}

		if(first) {
			deck_slots[0].OnSelected();
			cur_skill_slot = deck_slots[0];
			selected_skill_slot = 0;
		} else {
			if(selected_skill_slot == 1) {
				selected_skill_slot = 0;
			} else {
				++ selected_skill_slot;
			}
			cur_skill_slot = deck_slots[selected_skill_slot];
			cur_skill_slot.OnSelected();
		}
		Effect.Effect_BasicParam.Spawn("ui_select_focus", AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform, null);
	}

	/// <summary>
	/// Lists guardian UIDs from slots 2 to 4 in order. Empty slots are skipped, so the list has 0
	/// to 3 entries and later ones shift forward.
	/// </summary>
	public List<long> GetGuardianLocalSetting() {
		List<long> deck = new List<long>();
		for(int i=2; i< 5; ++i) {
			if(deck_slots[i].GetGuardian() != null) {
				deck.Add(deck_slots[i].GetGuardian().GuardianUid);
			}
		}

		return deck;
	}

	public List<int> GetGuardianLocalSetting_RefID() {
		List<int> deck = new List<int>();
		for(int i=2; i< 5; ++i) {
			if(deck_slots[i].GetGuardian() != null) {
				deck.Add(deck_slots[i].GetGuardian().RefId);
			}
		}

		return deck;
	}

	/// <summary>
	/// Skill IDs of the filled slots 0 and 1, with empty slots skipped.
	/// </summary>
	public List<long> GetSkillLocalSetting() {
		List<long> deck = new List<long>();
		for(int i=0; i< 2; ++i) {
			if(deck_slots[i].GetSkillActive() != null) {
				deck.Add(deck_slots[i].GetSkillActive().GetSkillID());
			}
		}

		return deck;
	}

	public void CloseAllDesc() {
		char_skill_desc.gameObject.SetActive(false);
		guardian_skill_desc.gameObject.SetActive(false);
		item_desc.gameObject.SetActive(false);
		stat_desc.gameObject.SetActive(false);
	}

	/// <summary>
	/// Closes the inventory, swipes the background to the dock, starts the guardian move and locks
	/// the back button during the scene change.
	/// </summary>
	public void MoveToGuardian() {
		UI_Inventory.instance.OnBtnClose(null);
		BgManager.instance.ForceSwipe(SectionPos.Dock);
		BgManager.instance.MoveToGuardianDelay(0, 0);
		AlphaFader.SceneChangeBackButtonLock = true;
	}
}

}

/*
 * Shows another player's character or a summoned guardian in a popup, with equipment slots, skill
 * icons, deck guardians, a rotatable 3D model and a friend-request button. The singleton is built
 * on first access from a resource prefab, and InitSingleton binds every button callback by method
 * name. LoadUserCharacter requests the target's data through GarriNexSandBox, reads it back from
 * the Friends cache and fills the slots, icons and model, while LoadUserGuardianSummoned builds a
 * guardian locally from a reference id. The fields cur_friend and cur_guardian are shared state
 * that decide which model _RefreshCharModel builds, and building one clears the other. Show hides
 * the main scene's own character and leader guardian, Hide restores them, and Update polls touches
 * every frame for slot taps and model rotation.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Field;
using GarriNex.MainUI;
using GarriNex.Popup;
using GarriNex.SNS;

namespace GarriNex.MainUI
{
	/// <summary>
	/// Derives from PopupPanel, whose Update must still run; the override below calls base.Update
	/// first.
	/// </summary>
	public class UI_OtherUserInfo : PopupPanel {
		/// <summary>
		/// Info_Char is set by LoadUserCharacter and Summoned_Guardian by LoadUserGuardianSummoned;
		/// _RefreshCharModel checks for Summoned_Guardian when deciding whether to show the
		/// guardian panel.
		/// </summary>
		public enum Show_Type
		{
			Info_Char,
			Summoned_Guardian
		}

		///////////////
		/// Singleton
		///////////////
		static UI_OtherUserInfo _instance;
		public static UI_OtherUserInfo instance
		{
			get {
				if (_instance == null)
				{
					// The prefab is loaded and instantiated only while _instance is null, so later
					// reads return the same object.
					GameObject o = (GameObject)Instantiate(Resources.Load("ui/UI_OtherUserInfo", typeof(GameObject)));
					_instance = o.GetComponent<UI_OtherUserInfo>();
					if (_instance != null)
					{
						MainUI_AttachData.AttachToCamera(_instance);
						// The object is activated before InitSingleton runs, and InitSingleton
						// then deactivates it until Show.
						o.SetActive(true);
						// _instance is already assigned here, so this read of the property returns
						// it without instantiating again.
						instance.SendMessage("InitSingleton");
					}
				}
				
				return _instance;
			}
		}
		
		void InitSingleton()
		{
			// Cached so that Show and Hide can fade the panel in and out.
			popup_panel = GetComponent<PopupPanel>();
			
			gameObject.SetActive(false);

			// Callbacks are bound by method-name strings, so renaming a handler below breaks the
			// binding without a compile error.
			btn_close.SetCallback(gameObject, "OnBtnClose");

			foreach (var item in slot_skills) {
				item.SetCallback(gameObject, "OnBtnSkillItem");
			}

			foreach (var item in btn_guardians) {
				item.SetCallback(gameObject, "OnBtnGuardians");
			}

			// Base rotation of the model anchor; Process_RotateModel always applies the drag angle
			// on top of it, not on top of the current rotation.
			or_rotation = char_pos.localRotation;

			btn_char.SetCallback(gameObject, "OnBtnPlayerCharacter");

			btn_request_friend.SetCallback(gameObject, "OnBtnRequestFriend");
		}
		
		
		////////////////
		/// Events
		////////////////
		public void Show()
		{
			// Runs first so the equipment panel and every description panel start hidden and any
			// leftover character model is destroyed.
			ShowCharInfo(false);

			InitData();

			// The player's own model and leader guardian are hidden so only the viewed model
			// shows; Hide turns them back on.
			if (MainControl.instance != null)
			{
				MainControl.instance.GetCharModel().gameObject.SetActive(false);
				
				if (MainControl.instance.GetLeaderGuardianModel() != null)
				{
					MainControl.instance.GetLeaderGuardianModel().gameObject.SetActive(false);
				}
			}

			// The last slot is the stat entry rather than an item slot; it starts stat-open, and
			// ProcessInput toggles it to stat-close while the stat panel is showing.
			slots[slots.Length - 1].MakeStatOpen();

			// Raises the input layer and assigns this popup to it; Hide makes the matching
			// LayerDown call.
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);
			gameObject.SetActive(true);
			popup_panel.FadeIn();
		
			char_light.gameObject.SetActive(true);
		}
		
		public void Hide()
		{
			// Clearing the target makes a later friend-request tap do nothing until
			// LoadUserCharacter sets a new one.
			request_account_id = string.Empty;
			request_account_type = string.Empty;

			InputModule.LayerDown();
			// The object stays active during the fade; OnFadeEnd deactivates it once the fade-out
			// finishes.
			popup_panel.FadeOut();

			if (cur_char_model != null)
			{
				Destroy(cur_char_model.gameObject);
				cur_char_model = null;
				cur_friend = null;
			}

			if (cur_guardian_model != null)
			{
				Destroy(cur_guardian_model.gameObject);
				cur_guardian_model = null;
			}


			if (MainControl.instance != null)
			{
				MainControl.instance.GetCharModel().gameObject.SetActive(true);
				
				if (MainControl.instance.GetLeaderGuardianModel() != null)
				{
					MainControl.instance.GetLeaderGuardianModel().gameObject.SetActive(true);
					MainControl.instance.GetLeaderGuardianModel().Start_FollowPC();
				}
				// Restarts the player's appear animation at the character's current position,
				// provided GetCurPos returns one.
				Transform new_pos = null;
				if (MainControl.instance.GetCharModel() != null) {
					new_pos = MainControl.instance.GetCharModel().GetCurPos();
				}
				if (new_pos != null) {
					MainControl.instance.GetCharModel().Start_Appear(new_pos);
				}
			}
		}
		
		void OnFadeEnd(bool is_fade_out)
		{
			// Only the end of a fade-out hides the object; the end of a fade-in leaves it active.
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}

		IEnumerator PrepareFriends()
		{
			yield return null;
		}

		IEnumerator MakeCharList()
		{
			yield return null;
		}



		void InitData()
		{
			Check_n_Refresh();
		}
		
		public override void Update()
		{
			base.Update();

			// Slot taps and model rotation both read the same touch-down and touch-up events
			// within one frame.
			ProcessInput();
			Check_n_Refresh();
			Process_RotateModel();
		}

		void Check_n_Refresh()
		{
			if (cur_char_model != null)
			{
			}
		}

		private void OnBtnSkillItem(ButtonControl b) {
			UI_Challenge_Skill_Icon ui = b.GetComponent<UI_Challenge_Skill_Icon>();
			
			// Icons with no skill ignore taps.
			if (ui.skill_data == null) {
				return;
			}
			// Any selected equipment slot is cleared so that only one kind of selection is active
			// at a time.
			foreach (UI_Equip_ItemSlot item in slots) {
				item.OnDeselected();
			}

			// Tapping the already selected icon toggles it off and fades out the skill
			// description.
			if (ui == selected_skill_slot)
			{
				if (skill_desc.gameObject.activeSelf) {
					skill_desc.FadeOut();
				}
				selected_skill_slot = null;
				ui.SetSelect(false);
			}
			else {
				if (selected_skill_slot != null) {
					selected_skill_slot.SetSelect(false);
				}
				selected_skill_slot = ui;
				ui.SetSelect(true);
				if (ui.skill_data != null) {
					// The other description panels are faded out so the skill description is the
					// only one showing.
					if (stat_desc.gameObject.activeSelf) stat_desc.FadeOut();
					if (item_info_desc.gameObject.activeSelf) item_info_desc.FadeOut();
					if (rune_desc.gameObject.activeSelf) rune_desc.FadeOut();
					skill_desc.Setup(ui.skill_data);
					skill_desc.gameObject.SetActive(true);
					skill_desc.FadeIn();
				}
			}
		}
		private void OnBtnGuardians(UI_Challenge_DeckButton d){
			// Tapping the deck button that is already selected does nothing.
			if (selected_deck == d)
			{
				return;
			}
			if (selected_deck != null)
			{
				selected_deck.SetSelect(false);
			}
			selected_deck = d;
			selected_deck.SetSelect(true);
			// Clearing cur_friend makes _RefreshCharModel build the guardian model instead of the
			// character.
			cur_friend = null;
			cur_guardian = d.g_data;

			short ii = 0;
			for(short max_ii = cur_guardian.GetMaxEquipSlot(); ii < max_ii; ii++)
			{
				// The guardian's slot API is 1-based while the UI array is 0-based; for example,
				// UI slot 0 shows guardian slot 1.
				short slot_idx = (short)(ii+1);
				slots[ii].gameObject.SetActive(true);
				
				// A locked slot shows the lock texture and an empty slot shows the empty-rune
				// texture; only occupied slots get item data.
				if (cur_guardian.IsLockEquipItemSlot(slot_idx))
				{
					slots[ii].MakeEmpty();
					slots[ii].board.SetTexture(tex_lock_rune);					
					continue;
				}
				
				GameItem equip = cur_guardian.GetEquipedItem(slot_idx);

				if (equip == null) {
					slots[ii].MakeEmpty();
					slots[ii].board.SetTexture(tex_empty_rune);
				} else {
					slots[ii].Setup(equip);
				}
			}

			// Continues from where the first loop stopped, so with GetMaxEquipSlot returning 3,
			// slots 0–2 are filled and every slot from 3 up is hidden.
			for(; ii < slots.Length; ii++)
			{
				slots[ii].gameObject.SetActive(false);
			}

			// Guardian skills are numbered 1 to 3 and map to icons 0 to 2.
			for (int ss_idx=0; ss_idx < 3; ++ss_idx)
			{
				var skill = cur_guardian.GetSkill(ss_idx+1);
				if (skill != null) {
					slot_skills[ss_idx].Setup(skill);					
				}
				else {
					slot_skills[ss_idx].MakeEmpty();
				}
			}

			RefreshCharModel();
			SetSelectGuardianInfo();
		}

		private void OnBtnPlayerCharacter(UI_Challenge_DeckButton d){
			if (selected_deck == d)
			{
				return;
			}
			if (selected_deck != null)
			{
				selected_deck.SetSelect(false);
			}

			foreach (var item in slots) {
				item.gameObject.SetActive(true);
			}
			// Every slot except the last (the stat entry) is emptied before the character's
			// equipment is placed.
			for(int ii = 0; ii < slots.Length - 1; ii++)
			{
				slots[ii].MakeEmpty();
			}

			cur_friend = d.pc_data;
			cur_guardian = null;

			PcEquipSlot equip_slot = cur_friend.GetEquips();
			Dictionary<short, GameItem> equips = equip_slot.GetEquips();
			foreach (KeyValuePair<short, GameItem> e in equips)
			{
				int slot = 0;
				// Maps the six equip-slot keys to UI slots 0–5; a key not listed leaves slot at 0,
				// and the range check reads its length from UI_FriendInfo.instance.slots.
				switch (e.Key)
				{
				case (short)EquipCtrl.EquipSlot.EQUIP_HEAD_WEAPON: slot = 0; break;
				case (short)EquipCtrl.EquipSlot.EQUIP_ARMOR: slot = 1; break;
				case (short)EquipCtrl.EquipSlot.EQUIP_LEG_ACCESSORY: slot = 2; break;
				case (short)EquipCtrl.EquipSlot.EQUIP_HEAD_EXPENDITURE: slot = 3; break;
				case (short)EquipCtrl.EquipSlot.EQUIP_ARM_WEAPON: slot = 4; break;
				case (short)EquipCtrl.EquipSlot.EQUIP_ARM_ACCESSORY: slot = 5; break;
				}
				if (slot >= 0 && slot < UI_FriendInfo.instance.slots.Length) {
					slots[slot].Setup(e.Value);
				}
			}

			// SetCharacterModel refills the skill icons, selects btn_char and rebuilds the model.
			SetCharacterModel(d.pc_data);
			selected_deck = d;
		}


		IEnumerator OnBtnRequestFriend(ButtonControl b)
		{
			// Nothing is sent until LoadUserCharacter has set both parts of the target.
			if (request_account_id.Length == 0 || request_account_type.Length == 0)
			{
				yield break;
			}

			// Refused when the list is already full; for example, a maximum of 50 with 50 in-game
			// friends shows the over-count alert.
			if (GarriNexSandBox.instance.GetGameUserInfo().Friend.MaxFriendCount <= GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data.Count)
			{
				UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_FRIENDS_OVER_COUNT_NOT_REQUEST"));
				yield break;
			}

			// The layer stays raised while the request is in flight so other taps are blocked, and
			// both outcomes lower it again.
			InputModule.LayerUp();

			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.InviteIngameFriendReq(request_account_id, request_account_type, result);

			if (result.GetString("result") == "ok")
			{
				InputModule.LayerDown();
				UI_Popup.Spawn_CommonConfirm(MultiLangTable.GetString("POPUP_CONFIRM_REQUEST_FRIEND"));
			}
			else
			{
				InputModule.LayerDown();
				// On failure the raw result value is passed straight to the alert as its text.
				UI_Popup.Spawn_CommonAlert(result.GetString("result"));
			}
			// Runs before the target is cleared because it builds its lookup key from the target
			// id and type.
			CheckRequestBtnState();
			request_account_id = string.Empty;
			request_account_type = string.Empty;
		}

		private void OnBtnClose(ButtonControl b)
		{
			// Destroys both models before Hide, whose own checks then find nothing left to
			// destroy.
			if (cur_char_model != null)
			{
				Destroy(cur_char_model.gameObject);
				cur_char_model = null;
				cur_friend = null;
			}
			
			if (cur_guardian_model != null)
			{
				Destroy(cur_guardian_model.gameObject);
				cur_guardian_model = null;
			}
			
			Hide();
		}


		public void CheckRequestBtnState()
		{
			// The key is "id:type"; for example, account "123" with type "g" becomes "123:g", the
			// same form the friend lists are keyed by.
			string compact_id = String.Format("{0}:{1}", request_account_id, request_account_type);
			FriendData fr_info = GarriNexSandBox.instance.GetGameUserInfo().Friend;
			bool show_btn = false;
			PlayerCharacter player_pc = null;
			// The local player is read from MainControl when it exists, and from FieldControl
			// otherwise.
			if (MainControl.instance != null) {
				player_pc = MainControl.instance.GetCharModel().char_data;
			}
			else if (FieldControl.instance != null) {
				player_pc = FieldControl.instance.GetMainPC().char_data;
			}

			// The button shows only for someone who is not the local player and is absent from the
			// in-game, invited and inviter lists.
			if (request_account_id != player_pc.AccountId && !fr_info.IngameFriendList.data.ContainsKey(compact_id) && !fr_info.InvitedFriendList.data.ContainsKey(compact_id) && !fr_info.InviterFriendList.data.ContainsKey(compact_id)) 
			{
				show_btn = true;
			}

			if (show_btn)
			{
				btn_request_friend.gameObject.SetActive(true);
			}
			else
			{
				btn_request_friend.gameObject.SetActive(false);
			}
		}

		public void LoadUserCharacter(string account_id, string account_type, UI_Challenge_DeckInfo.ShowType deck_show_type)
		{
			text_title.SetText(MultiLangTable.GetString("CHAT_CHARACTER_INFO"));
			show_type = Show_Type.Info_Char;
			request_account_id = account_id;
			request_account_type = account_type;

			// Evaluated right away against the current friend lists, before any data for the
			// target has loaded.
			CheckRequestBtnState();

			StartCoroutine(_LoadUserCharacter(account_id, account_type, deck_show_type));
		}
		IEnumerator _LoadUserCharacter(string account_id, string account_type, UI_Challenge_DeckInfo.ShowType deck_show_type)
		{
			// Resets the three guardian buttons and skill icons and every non-stat slot, so
			// nothing from the last viewed player remains during loading.
			for(int ii = 0; ii < 3; ii++)
			{
				btn_guardians[ii].gameObject.SetActive(false);
				slot_skills[ii].MakeEmpty();
			}

			for(int ii = 0; ii < slots.Length - 1; ii++)
			{
				slots[ii].MakeEmpty();
			}

			bool loaded_equip = false;
			bool loaded_guardians = false;
			// Two paths follow: if the character is not in the Friends cache, the data is
			// requested and the cache is read again afterwards; if it is cached, the requests are
			// still sent but the cached data is used whatever their result.
			PlayerCharacter pc_info = Friends.instance.GetPlayerCharacterByAccountId(account_id);
			if (pc_info == null) {
				JsonDic result = new JsonDic();
				// Normal mode fetches characters, guardians, active skills and equipment
				// separately; PvP mode fetches them all in one battle-info request.
				if (deck_show_type == UI_Challenge_DeckInfo.ShowType.Normal) {
					yield return GarriNexSandBox.instance.LoadFriendInfoPlayerCharactersReq(account_id, account_type, result);
					// The same JsonDic is reused across requests, so it is cleared first and each
					// "ok" check reads only the latest request's result.
					result.Clear();
					yield return GarriNexSandBox.instance.LoadFriendInfoGuardiansReq(account_id, account_type, result);
					if (result.GetString("result") == "ok") 
					{
						loaded_guardians = true;
					}

					pc_info = Friends.instance.GetPlayerCharacterByAccountId(account_id);
					// If the character is still missing after the requests, loading stops here and
					// the panel keeps its emptied slots.
					if (pc_info == null) {
						Debug.LogError("UI_OtherUserInfo - Pc_info is NULL");
						yield break;
					}
					result.Clear();
					// These two requests need PcUid, so they can only run after the character has
					// been found.
					yield return GarriNexSandBox.instance.LoadFriendInfoSkillActiveReq(account_id, account_type, pc_info.PcUid, result);
					result.Clear();
					yield return GarriNexSandBox.instance.LoadFriendInfoEquipReq(account_id, account_type, pc_info.PcUid, result);
					if (result.GetString("result") == "ok") 
					{
						loaded_equip = true;
					}
				}
				else if (deck_show_type == UI_Challenge_DeckInfo.ShowType.PvP) {
					yield return GarriNexSandBox.instance.LoadUserBattleInfoByAccount(account_id, account_type, result);
					if (result.GetString("result") == "ok") 
					{
						loaded_equip = true;
						loaded_guardians = true;
					}

					pc_info = Friends.instance.GetPlayerCharacterByAccountId(account_id);
					if (pc_info == null) {
						Debug.LogError("UI_OtherUserInfo - Pc_info is NULL");
						yield break;
					}
				}

				// Equipment and guardians are shown only when the request that covers them
				// reported "ok".
				if (loaded_equip) 
				{
					PcEquipSlot pc_slot = pc_info.GetEquips();
					Dictionary<short, GameItem> equips = pc_slot.GetEquips();
					foreach (KeyValuePair<short, GameItem> e in equips)
					{
						int slot = 0;
						switch (e.Key)
						{
						case (short)EquipCtrl.EquipSlot.EQUIP_HEAD_WEAPON: slot = 0; break;
						case (short)EquipCtrl.EquipSlot.EQUIP_ARMOR: slot = 1; break;
						case (short)EquipCtrl.EquipSlot.EQUIP_LEG_ACCESSORY: slot = 2; break;
						case (short)EquipCtrl.EquipSlot.EQUIP_HEAD_EXPENDITURE: slot = 3; break;
						case (short)EquipCtrl.EquipSlot.EQUIP_ARM_WEAPON: slot = 4; break;
						case (short)EquipCtrl.EquipSlot.EQUIP_ARM_ACCESSORY: slot = 5; break;
						}
						if (slot >= 0 && slot < UI_FriendInfo.instance.slots.Length) {
							slots[slot].Setup(e.Value);
						}
					}
				}

				if (loaded_guardians)
				{
					List<Guardian> list_guardians = null;
					// The guardian cache is keyed "id:type", the same form as the friend-list
					// keys.
					string guardian_key = account_id + ":" + account_type;
					if (Friends.instance.guardians_list.TryGetValue(guardian_key, out list_guardians))
					{
						List<long> deck_guardian = pc_info.GetSkillSelected().GetGuardians();
						int slot_index = 0;
						// Deck guardians are matched in deck order, and a uid with no match is
						// skipped without using a button; for example, deck [10, 99, 20] with only
						// 10 and 20 owned fills buttons 0 and 1.
						foreach(long guardian_uid in deck_guardian)
						{
							// Stops once three buttons are filled, since only three exist.
							if (slot_index > 2)
							{
								break;
							}

							foreach(var g in list_guardians)
							{
								if (guardian_uid == g.GuardianUid)
								{
									btn_guardians[slot_index].gameObject.SetActive(true);
									btn_guardians[slot_index].Setup(g);
									slot_index++;
									break;
								}
							}
						}
					}
				}
			}
			else 
			{
				JsonDic result = new JsonDic();
				// Uses the cached character even if these refresh requests fail.
				if (deck_show_type == UI_Challenge_DeckInfo.ShowType.Normal) {
					result.Clear();
					yield return GarriNexSandBox.instance.LoadFriendInfoSkillActiveReq(account_id, account_type, pc_info.PcUid, result);
					result.Clear();
					yield return GarriNexSandBox.instance.LoadFriendInfoEquipReq(account_id, account_type, pc_info.PcUid, result);
					result.Clear();
					yield return GarriNexSandBox.instance.LoadFriendInfoGuardiansReq(account_id, account_type, result);
				}
				else if (deck_show_type == UI_Challenge_DeckInfo.ShowType.PvP) {
					yield return GarriNexSandBox.instance.LoadUserBattleInfoByAccount(account_id, account_type, result);
				}
				PcEquipSlot pc_slot = pc_info.GetEquips();
				Dictionary<short, GameItem> equips = pc_slot.GetEquips();
				foreach (KeyValuePair<short, GameItem> e in equips)
				{
					int slot = 0;
					switch (e.Key)
					{
					case (short)EquipCtrl.EquipSlot.EQUIP_HEAD_WEAPON: slot = 0; break;
					case (short)EquipCtrl.EquipSlot.EQUIP_ARMOR: slot = 1; break;
					case (short)EquipCtrl.EquipSlot.EQUIP_LEG_ACCESSORY: slot = 2; break;
					case (short)EquipCtrl.EquipSlot.EQUIP_HEAD_EXPENDITURE: slot = 3; break;
					case (short)EquipCtrl.EquipSlot.EQUIP_ARM_WEAPON: slot = 4; break;
					case (short)EquipCtrl.EquipSlot.EQUIP_ARM_ACCESSORY: slot = 5; break;
					}
					if (slot >= 0 && slot < UI_FriendInfo.instance.slots.Length) {
						slots[slot].Setup(e.Value);
					}
				}

				List<Guardian> list_guardians = null;
				string guardian_key = account_id + ":" + account_type;
				if (Friends.instance.guardians_list.TryGetValue(guardian_key, out list_guardians))
				{
					List<long> deck_guardian = pc_info.GetSkillSelected().GetGuardians();
					int slot_index = 0;
					foreach(long guardian_uid in deck_guardian)
					{
						if (slot_index > 2)
						{
							break;
						}

						foreach(var g in list_guardians)
						{
							if (guardian_uid == g.GuardianUid)
							{
								btn_guardians[slot_index].gameObject.SetActive(true);
								btn_guardians[slot_index].Setup(g);
								slot_index++;
								break;
							}
						}
					}
				}
			}

			// Both paths end here; the stat panel, model and owner header all use the same
			// character.
			if (pc_info != null)
			{
				stat_desc.SetExternalCharacter(pc_info);
				cur_friend = pc_info;
				SetCharacterModel(pc_info);
				char_info.gameObject.SetActive(true);
				SetSelectCharOwnerInfo(pc_info);
			}
		}

		public void LoadUserGuardianSummoned(int ref_id)
		{
			text_title.SetText(MultiLangTable.GetString("CHAT_GUARDIAN_INFO"));
			// Guardian mode hides the character header and every equipment slot.
			char_info.gameObject.SetActive(false);
			show_type = Show_Type.Summoned_Guardian;

			foreach (var item in slots) {
				item.gameObject.SetActive(false);
			}
			var g = new Guardian();
			// The guardian is built locally from the reference id, with no server request.
			g.MakeForGhacha(ref_id);
			cur_guardian = g;

			// Guardian skills 1 to 3 fill icons 0 to 2, and missing skills are shown empty.
			for (int ss_idx=0; ss_idx < 3; ++ss_idx)
			{
				var skill = cur_guardian.GetSkill(ss_idx+1);
				if (skill != null) {
					slot_skills[ss_idx].Setup(skill);					
				}
				else {
					slot_skills[ss_idx].MakeEmpty();
				}
			}

			RefreshCharModel();
			SetSelectGuardianInfo();
		}

		public void SetCharacterModel(PlayerCharacter pc_data)
		{
			foreach (var item in slot_skills) {
				item.MakeEmpty();
			}
			// A zero uid is an empty skill slot and still moves to the next icon, but default
			// skills are skipped without moving; for example, [0, 5 (default), 7] puts skill 7 in
			// icon 1.
			List<int> skills = pc_data.GetSkillSelected().GetSkills();
			int non_index = 0;
			foreach (int skill_uid in skills)
			{
				if (skill_uid == 0)
				{
					non_index++;
					continue;
				}

				var skill = pc_data.GetSkillActive().FindSkill(skill_uid);
				if (skill.IsDefaultSkill()) {
					continue;
				}
				slot_skills[non_index].Setup(skill);
				non_index++;
			}

			foreach (var item in slots) {
				item.gameObject.SetActive(true);
			}

			cur_friend = pc_data;
			btn_char.Setup(pc_data);
			btn_char.SetSelect(true);
			// Makes the character button the selected deck entry, so tapping it again is ignored
			// by OnBtnPlayerCharacter.
			selected_deck = btn_char;
			RefreshCharModel();
		}

		public void RefreshCharModel()
		{
			StartCoroutine(_RefreshCharModel());
		}
		/// <summary>
		/// Model creation loads assets asynchronously, so it runs as a coroutine and the old models
		/// are destroyed before the new one is built.
		/// </summary>
		public IEnumerator _RefreshCharModel()
		{
			if (cur_char_model != null)
			{
				Destroy(cur_char_model.gameObject);
				cur_char_model = null;
			}

			if (cur_guardian_model != null)
			{
				Destroy(cur_guardian_model.gameObject);
				cur_guardian_model = null;
			}

			ModifyRenderQueue script = null;
			// cur_friend is checked first, so a character is built whenever both fields are set.
			if (cur_friend != null) {
				AssetLoadResult ar = new AssetLoadResult();
				yield return StartCoroutine(CharModel.CreateModel(cur_friend, ar));
				if (ar.obj_result != null)
				{
					GameObject new_o = (GameObject)ar.obj_result;
					cur_char_model = new_o.GetComponent<CharModel>();
					// The world position is set before parenting so the model lands on the anchor,
					// and parenting makes char_pos rotation turn it.
					cur_char_model.transform.position = char_pos.position;
					cur_char_model.transform.localScale = cur_char_model.transform.localScale * 0.5f;
					cur_char_model.transform.parent = char_pos.transform;
					cur_char_model.Start_Stand();

					script = cur_char_model.gameObject.AddComponent<ModifyRenderQueue>();
					// Only one subject stays selected; building the character clears the guardian,
					// and building the guardian clears the character.
					cur_guardian = null;
				}
			}
			else if (cur_guardian != null) {
					AssetLoadResult ar = new AssetLoadResult();
					yield return StartCoroutine(GuardianModel.CreateModel(cur_guardian, ar));
					if (ar.obj_result != null)
					{
						GameObject new_o = (GameObject)ar.obj_result;
						cur_guardian_model = new_o.GetComponent<GuardianModel>();
						cur_guardian_model.transform.position = char_pos.position;
						// Guardians are scaled to 0.45 of their prefab size and characters to 0.5.
						cur_guardian_model.transform.localScale = cur_guardian_model.transform.localScale * 0.45f;
						cur_guardian_model.transform.localRotation = Quaternion.Euler(0, 0, 0);
						cur_guardian_model.transform.parent = char_pos.transform;
						cur_guardian_model.Start_Stand();
						
						script = cur_guardian_model.gameObject.AddComponent<ModifyRenderQueue>();
						cur_friend = null;
					}
			}
			// Moves the model's renderers into the Transparent queue shifted by
			// char_render_queue_offset, with children set to true.
			script.children = true;
			script.queue_base = ModifyRenderQueue.QueueTag.Transparent;
			script.queue_offset = char_render_queue_offset;
			script.Reset();
			
			// Showing the character info also hides every description panel and guardian_info, so
			// the guardian panel is turned back on below when needed.
			ShowCharInfo(true);

			if (show_type == Show_Type.Summoned_Guardian || cur_guardian != null) {
				guardian_info.gameObject.SetActive(true);
			}
		}

		public void SetSelectGuardianInfo()
		{
			// Does nothing when no guardian is selected, so the panel keeps its previous text.
			if (cur_guardian != null) {
				guardian_info.gameObject.SetActive(true);
				guardian_name.SetText(cur_guardian.GetName());
				guardian_level.SetText(String.Format("Lv.{0}", cur_guardian.Level));
				guardian_type.SetText(Guardian.GetGuardianTypeName(cur_guardian.GetGuardianType()));
				guardian_cost.SetText(cur_guardian.GetCost().ToString());
				// "N0" adds group separators and drops decimals; for example, 12345 becomes
				// "12,345" under an English culture.
				guardian_force.SetText(cur_guardian.GetGuardianAttack().ToString("N0"));
				guardian_shield.SetText(cur_guardian.GetGuardianShield().ToString("N0"));
				guardian_type_icon.SetTexture(Guardian.GetGuardianTypeFrame(cur_guardian.GetGuardianType()), AssetType.etc);
				guardian_star.Setup(cur_guardian.GetGrade());
				// The enchant label appears only above zero; level 3 shows as "+3".
				if (cur_guardian.EnchantedLevel > 0) {
					guardian_enchant.SetText(String.Format("+{0}", cur_guardian.EnchantedLevel));
					guardian_enchant.gameObject.SetActive(true);
				}
				else {
					guardian_enchant.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Linear search; returns null when the collider belongs to no slot.
		/// </summary>
		UI_Equip_ItemSlot FindSlot(Collider col)
		{
			foreach (UI_Equip_ItemSlot i in slots)
			{
				if (i.col == col)
				{
					return i;
				}
			}
			return null;
		}
		
		
		void ProcessInput()
		{
			TouchData td = null;

			// 입력
			td = InputModule.SingleTouchDown();
			if (td != null)
			{	
				// 어떤놈이 입력 됐는지 판단
				Collider col = InputModule.HitCollider(td.pos);

				if (col != null)
				{
					// Remembers the pressed slot so the release can check it lands on the same
					// collider.
					down_slot = FindSlot(col);

					// UI_Slot이 눌렸다.
					if (down_slot != null)
					{
						// 다운 상태
						down_slot.OnDown();
					}
				}
			}
				
			td = InputModule.SingleTouchUp();
			if (td != null)
			{
				Collider col = InputModule.HitCollider(td.pos);
				
				if (down_slot != null)
				{
					// A release counts as a tap only on the same collider that was pressed;
					// releasing elsewhere just clears the press.
					if (col != null && down_slot.col == col)
					{
						// Tapping a slot other than the current one closes every panel, restores
						// the old slot's state, then opens the new slot's panel.
						if (down_slot != cur_slot)
						{
							stat_desc.gameObject.SetActive(false);
							item_info_desc.gameObject.SetActive(false);
							rune_desc.gameObject.SetActive(false);
							skill_desc.gameObject.SetActive(false);

							if (cur_slot != null)
							{
								if (cur_slot.IsStatClose())
								{
									cur_slot.MakeStatOpen();
								}
								else if (cur_slot.IsNormal())
								{
									cur_slot.OnDeselected();
								}
							}

							if (down_slot.IsNormal())
							{
								// Runes use their own description panel, while other items use the
								// general item panel.
								if (down_slot.game_item.GetItemType() == (short)ItemType.RUNE) {
									rune_desc.Setup(down_slot);
									rune_desc.gameObject.SetActive(true);
									rune_desc.SetFadeOut();
									rune_desc.FadeIn();
								}
								else {
									item_info_desc.Setup(down_slot.game_item);
									item_info_desc.gameObject.SetActive(true);
									item_info_desc.SetFadeOut();
									item_info_desc.FadeIn();
								}
								down_slot.OnSelected();
								
								// Item selection and skill selection are kept exclusive by
								// deselecting every skill icon.
								foreach (var item in slot_skills) {
									item.SetSelect(false);
								}
							}
							else if (down_slot.IsStatOpen())
							{
								stat_desc.gameObject.SetActive(true);
								stat_desc.Setup();
								stat_desc.SetFadeOut();
								stat_desc.FadeIn();
								
								down_slot.MakeStatClose();
							}
							
							cur_slot = down_slot;
						}
						else
						{
							// Tapping the current slot again closes its panel and clears the
							// selection, or for the stat entry in stat-open state opens the stat
							// panel.
							if (down_slot != null)
							{
								if (cur_slot.IsNormal())
								{
									cur_slot.OnDeselected();
									item_info_desc.FadeOut();
									rune_desc.FadeOut();
									cur_slot = null;
								}
								else if (cur_slot.IsStatClose())
								{
									cur_slot.MakeStatOpen();
									stat_desc.FadeOut();
									cur_slot = null;
								}
								else if (down_slot.IsStatOpen())
								{
									stat_desc.gameObject.SetActive(true);
									stat_desc.Setup();
									stat_desc.SetFadeOut();
									stat_desc.FadeIn();
									
									down_slot.MakeStatClose();
								}
							}
						
						}
					}

					// Runs for any release while a slot was pressed, whether or not it counted as
					// a tap.
					down_slot.OnUp();
					down_slot = null;
				}
			}
		}

		void Process_RotateModel()
		{
			TouchData td = null;
			
			// 입력
			td = InputModule.SingleTouchDown();
			if (td != null)
			{
				// 입력이 유효한가?
				if (InputModule.HitCollider(rotate_area, td.pos))
				{
					rotating = true;
					last_touch = td;
				}
			}
				
			td = InputModule.SingleTouchMove();
			if (td != null)
			{
				if (rotating)
				{
					float diff_x = td.pos.x - last_touch.pos.x;
					// A drag across the full screen width turns the model 720 degrees; for
					// example, on a 1080-pixel screen a 270-pixel drag to the right subtracts 180.
					target_angle -= diff_x * 720 / Screen.width;
				}
				
				// Updated on every move, even when not rotating, so each frame measures only the
				// distance moved since the last event.
				last_touch = td;
			}
			
			td = InputModule.SingleTouchUp();
			if (td != null)
			{
				rotating = false;
			}

			// The angle is applied at once with no smoothing, turning about Y relative to the
			// rotation recorded at init.
			if (target_angle != cur_angle)
			{
				cur_angle = target_angle;
				char_pos.localRotation = or_rotation * Quaternion.Euler(0f, cur_angle, 0f);
			}
		}


		public void SetSelectCharOwnerInfo(PlayerCharacter pc_info)
		{
			// The profile picture shows only when the account is an app friend in the SNS list.
			SNSFriend sns_friend_info = SNSFriends.GetAppFriend(pc_info.AccountId);
			if (sns_friend_info != null) {
				owner_picture.gameObject.SetActive(true);
				owner_picture.Setup(sns_friend_info.GetProfileImageUrl(), sns_friend_info.GetProfileImageFilePath());
			}
			else {
				owner_picture.gameObject.SetActive(false);
			}
			
			// The name is laid out as text blocks and cut with an ellipsis when it is too long.
			cur_char_name.SetTextBlocks(TextLabel.MakeTextBlocks(pc_info.Name));
			cur_char_name.MakeLetters();
			cur_char_name.SetTextEllipsis();
			cur_char_level.SetText(String.Format("Lv.{0}", pc_info.Level));
		}

		public void ShowCharInfo(bool b){
			if (b) {
				equip_info.gameObject.SetActive(true);
			}
			else {
				equip_info.gameObject.SetActive(false);
				// Hiding the info also destroys the character model; the guardian model is left in
				// place.
				if (cur_char_model != null)
				{
					Destroy(cur_char_model.gameObject);
					cur_char_model = null;
				}
			}
			stat_desc.gameObject.SetActive(false);
			item_info_desc.gameObject.SetActive(false);
			rune_desc.gameObject.SetActive(false);
			skill_desc.gameObject.SetActive(false);
			// Every description panel and the guardian panel are hidden in both cases; callers
			// turn them back on as needed.
			guardian_info.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// The character being shown; _RefreshCharModel prefers it over cur_guardian and clears
		/// whichever one it does not build.
		/// </summary>
		[HideInInspector]
		public PlayerCharacter cur_friend = null;
		[HideInInspector]
		public Guardian cur_guardian = null;

		/// <summary>
		/// Added to the Transparent render queue for the shown model.
		/// </summary>
		public int char_render_queue_offset = 71;

		/////////////////
		/// Inspector
		/////////////////
		
		public ButtonControl btn_close;
		public Transform loading;
		public Transform char_pos;
		public Transform equip_info;
		public Light char_light;
		public Collider rotate_area;
		
		/// <summary>
		/// Rotation state: target_angle builds up from drags, and cur_angle is the angle last
		/// applied to char_pos.
		/// </summary>
		TouchData last_touch = null;
		bool rotating = false;
		Quaternion or_rotation;
		float target_angle = 0;
		float cur_angle = 0;

		PopupPanel popup_panel = null;

		GameUser user = null;
		
		public UI_ItemSlot[] slots;
		public UI_Challenge_DeckButton btn_char;
		public UI_Challenge_DeckButton[] btn_guardians;
		public UI_Challenge_Skill_Icon[] slot_skills;
		
		/// <summary>
		/// down_slot is the slot under the current press, and cur_slot is the slot whose panel is
		/// open.
		/// </summary>
		UI_Equip_ItemSlot down_slot = null;
		UI_Equip_ItemSlot cur_slot = null;
		
		public UI_Equip_ItemDesc item_info_desc;
		public UI_Equip_StatDesc stat_desc;
		public UI_Equip_RuneDesc rune_desc;

		public UI_Challenge_Desc_Skill	skill_desc;

		public Transform char_info;
		public Transform guardian_info;
		public TextLabel text_title;
		public PictureControl owner_picture;

		public TextLabel cur_char_name;
		public TextLabel cur_char_level;

		public TextLabel guardian_name;
		public TextLabel guardian_level;
		public TextLabel guardian_type;
		public TextLabel guardian_cost;
		public TextLabel guardian_force;
		public TextLabel guardian_shield;
		public MeshSprite guardian_type_icon;
		public MeshSpriteArray guardian_star;

		public TextLabel guardian_enchant;
		public ButtonControl btn_request_friend;
		
		/// <summary>
		/// The highlighted deck button; a second tap on it is ignored.
		/// </summary>
		UI_Challenge_DeckButton selected_deck = null;
		UI_Challenge_Skill_Icon selected_skill_slot = null;

		private CharModel cur_char_model = null;
		private GuardianModel cur_guardian_model = null;
		public Transform root_skill_slots;

		public Texture tex_empty_rune = null;
		public Texture tex_lock_rune = null;

		public Show_Type show_type = Show_Type.Info_Char;
		/// <summary>
		/// Target of the friend request; set by LoadUserCharacter and cleared by Hide and after a
		/// request finishes.
		/// </summary>
		private string request_account_id = String.Empty;
		private string request_account_type = String.Empty;

	}
}

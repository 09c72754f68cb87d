/*
 * Shows a popup where the player picks a friend's leader guardian before entering a map. Show
 * stores the map record and battle mode, clears the old selection and list, raises the input layer
 * and fades in. The list is built only when the fade-in ends: MakeCharList spawns one pooled item
 * per in-game friend, sorts the items with Compare_ForDisplay and hands them to the scroll board
 * base. Items report toggles through SetSelectFriendGuardian, which fills cur_friend and
 * cur_guardian. OnBtnEnter checks the chosen friend with two server requests before calling
 * TryToEnterMap; if a check fails it sets update_friends, and the next Update rebuilds the list
 * with a forced reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.Popup;
using GarriNex.SandBox;
using GarriNex.SNS;

namespace GarriNex.MainUI
{
	/// <summary>
	/// InitSingleton fetches PopupPanel with GetComponent, so the attribute makes sure that
	/// component exists on the prefab.
	/// </summary>
	[RequireComponent(typeof(PopupPanel))]

	public class UI_Select_Friend_Guardian : ScrollBoardControl {

		// Constructor(s).........................................................

		private static UI_Select_Friend_Guardian _instance;

		public UI_Select_Friend_Guardian_Item item_source = null;
		public UI_Guardian_Desc item_desc = null;
		public Transform item_no_guardian = null;
		public SpriteGauge energy_gauge = null;
		public SpriteGauge rp_gauge = null;
		public Transform root_etc = null;
		public ButtonControl btn_close = null;
		public ButtonControl btn_invite = null;
		public ButtonControl btn_enter = null;
		public TextLabel energy = null;
		public TextLabel rp = null;
		public TextLabel play_energy = null;
		public TextLabel refill_time = null;
		public TextLabel refill_time_rp = null;
		public Transform loading = null;
		public Texture[] char_icons;
		public Transform pivot_refresh;
		public Texture[] tex_friend_base;
		public MeshSprite ms_friend_base;

		/// <summary>
		/// Loads and instantiates the prefab on first access, attaches it to the camera, activates
		/// it and sends InitSingleton, which turns it off again. The caller therefore gets an
		/// inactive, wired popup. If the prefab lacks this component, null is returned and the next
		/// access tries again.
		/// </summary>
		public static UI_Select_Friend_Guardian instance {
			get {
				if (_instance == null) {
					GameObject o = (GameObject) Instantiate(Resources.Load("ui/UI_Select_Friend_Guardian", typeof(GameObject)));
					_instance = o.GetComponent<UI_Select_Friend_Guardian>();

					if (_instance != null) {
						MainUI_AttachData.AttachToCamera(_instance);
						o.SetActive(true);
						_instance.SendMessage("InitSingleton");
					}	// if
				}	// if

				return _instance;
			}	// get
		}

		// Instance...............................................................

		[HideInInspector]
		public SandBox.RefMap.RefMap_Record ref_map = null;
		[HideInInspector]
		public FieldBattleMode battle_mode;

		private PopupPanel popup_panel;
		private GameUser user;
		/// <summary>
		/// Compared with user.revision in Check_n_Refresh; Show resets it to -1.
		/// </summary>
		private int user_revision_id = -1;
		private PlayerCharacter cur_char;
		/// <summary>
		/// Show resets this to -1, so the first Check_n_Refresh after Show redraws the character
		/// info unless the revision happens to equal -1.
		/// </summary>
		private int char_revision_id;
		/// <summary>
		/// Time of the last UpdateRefillTime start, used to run it at most about once a second.
		/// </summary>
		private float last_update_time = 0.0f;

		/// <summary>
		/// Set when an entry check fails in OnBtnEnter and cleared by Update, which then rebuilds
		/// the list with a forced reload.
		/// </summary>
		private bool update_friends = false;
		/// <summary>
		/// Time.time before which PrepareFriends skips its work unless forced; each run moves it
		/// 300 seconds ahead.
		/// </summary>
		private float guardian_data_expiration_time = 0.0f;

		// Public Interface.......................................................

		[HideInInspector]
		public PlayerCharacter cur_friend = null;
		public Friends.FriendGuardian cur_guardian = null;

		/// <summary>
		/// Ordering rules: unlocked before locked. Between two unlocked items, one with a guardian
		/// comes first; if both have guardians, higher grade and then higher level come first. Two
		/// locked items are ordered by earlier complete_time. Any other pair returns 0, such as two
		/// unlocked items without guardians. Example: unlocked grade 5 against unlocked grade 3
		/// returns 1 for (grade 3, grade 5), so grade 5 is listed first.
		/// </summary>
		public class Compare_ForDisplay : IComparer<UI_Select_Friend_Guardian_Item> {
			public int Compare(UI_Select_Friend_Guardian_Item a, UI_Select_Friend_Guardian_Item b) {
				// cooltime comp.
				if(!a.IsLocked() && b.IsLocked())
					return -1;
				else if(a.IsLocked() && !b.IsLocked())
					return 1;
				else if(!a.IsLocked() && !b.IsLocked()) {	// cooltime off compare.
					// guardian check.
					if(a.pc_guardian != null && b.pc_guardian == null)
						return -1;
					else if(a.pc_guardian == null && b.pc_guardian != null)
						return 1;
					else if(a.pc_guardian != null && b.pc_guardian != null) {
						// guardian grade comp.
						if(a.pc_guardian.GetGrade() > b.pc_guardian.GetGrade())
							return -1;
						else if(a.pc_guardian.GetGrade() < b.pc_guardian.GetGrade())
							return 1;

						// level comp.
						if(a.pc_data.Level > b.pc_data.Level)
							return -1;
						else if(a.pc_data.Level < b.pc_data.Level)
							return 1;
					}	// else if
				}	// else if

				// when both are cooltime on.
				if(a.IsLocked() && b.IsLocked()) {
					// Among locked items, the one whose cooldown ends sooner is listed first.
					if(a.join_battle_time.complete_time < b.join_battle_time.complete_time)
						return -1;
					else if(a.join_battle_time.complete_time > b.join_battle_time.complete_time)
						return 1;
				}	// if

				return 0;
			}	// Compare
		}	// class

		// Internal...............................................................
		void InitSingleton() {
			// Reached through SendMessage from the instance getter. Buttons are wired by method
			// name, so renaming OnBtnClose, OnBtnInvite or OnBtnEnter breaks them silently. The
			// popup stays inactive until Show.
			popup_panel = GetComponent<PopupPanel>();
			this.gameObject.SetActive(false);
			this.loading.gameObject.SetActive(false);
			this.btn_close.SetCallback(this.gameObject, "OnBtnClose");
			this.btn_invite.SetCallback(this.gameObject, "OnBtnInvite");
			this.btn_enter.SetCallback(this.gameObject, "OnBtnEnter");			
			this.always_scroll = true;
		}	// InitSingleton

		/// <summary>
		/// In Raid mode root_etc is hidden and the position is left as it is; other modes reset the
		/// local position to zero. No items are built here, only after the fade-in finishes in
		/// OnFadeEnd.
		/// </summary>
		public void Show(SandBox.RefMap.RefMap_Record rm, FieldBattleMode bm) {
			this.ref_map = rm;
			this.battle_mode = bm;
			if(this.battle_mode == FieldBattleMode.Raid)
				this.root_etc.gameObject.SetActive(false);
			else {
				this.transform.localPosition = Vector3.zero;
				this.root_etc.gameObject.SetActive(true);
			}

			this.user = GarriNexSandBox.instance.GetGameUserInfo();
			this.cur_char = user.GetCurCharacter();
			this.cur_guardian = null;
			this.cur_friend = null;
			this.user_revision_id = -1;
			this.char_revision_id = -1;
			
			// Remove previous items.
			HideItem(
				item_source,
				item_desc,
				item_no_guardian
			);
			RemoveAllItems();
			
			// The layer is raised first and then assigned to this popup so its controls get input
			// on the new top layer; Hide's LayerDown undoes this.
			TelteLor.InputModule.LayerUp();
			BaseControl.SetInputLayer(this.transform, TelteLor.InputModule.layer);
			this.gameObject.SetActive(true);
			this.popup_panel.FadeIn();
			ms_friend_base.SetTexture(tex_friend_base[1]);
			if(AppControl.instance.IsGlobalVersion()) {
				this.btn_invite.gameObject.SetActive(false);
			}
		}	// Show

		/// <summary>
		/// Only starts the fade-out; the object is deactivated later in OnFadeEnd.
		/// </summary>
		public void Hide() {
			TelteLor.InputModule.LayerDown();
			this.popup_panel.FadeOut();
		}	// Hide

		/// <summary>
		/// On fade-in completion the list is built from cached friend data (force flag false); on
		/// fade-out the object is turned off.
		/// </summary>
		private void OnFadeEnd(bool is_fade_out) {
			if(is_fade_out)
				this.gameObject.SetActive(false);
			else {
				// While the raid battle UI is active, also pops the local back button depth tied
				// to this panel's synced back button.
				if(UI_RaidBattle.instance.gameObject.activeSelf) {
					AlphaFader.PopLocalBackButtonDepth(popup_panel.synced_back_button);
				}

				this.update_friends = false;
				StartCoroutine(MakeCharList(false));
			}	// if
		}	// OnFadeEnd

		// prepare friends from cache or request.
		private IEnumerator PrepareFriends(bool force_reload_guardians) {
			// Skips when not forced and the cached data is younger than 300 seconds. Example: a
			// run at Time.time 50 sets the expiry to 350, so an unforced call at 200 returns at
			// once.
			if(!force_reload_guardians && Time.time < guardian_data_expiration_time)
				yield break;

			this.loading.gameObject.SetActive(true);
			this.loading.gameObject.SetActive(false);

			guardian_data_expiration_time = Time.time + 300.0f;
		}	// PrepareFriends

		// force_reload_guardians: true -> load guardian data by network.
		private IEnumerator MakeCharList(bool force_reload_guardians) {
			// In the editor waits 0.1 seconds before building.
			if(Application.isEditor)
				yield return new WaitForSeconds(0.1f);

			// Seleted char's animation finishes.
			OnSameSelClicked();
			RemoveAllItems();

			// prepare friends from cache or request.
			yield return StartCoroutine(PrepareFriends(force_reload_guardians));

			var list_item = new List<UI_Select_Friend_Guardian_Item>();

			// Outside Raid mode, friends without a leader guardian are skipped; in Raid mode every
			// friend gets a row, possibly with a null guardian.
			var dic_ingame_friend = GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data;
			foreach (KeyValuePair<string, FriendAccount> v in dic_ingame_friend) {
				var fpc = Friends.instance.GetPlayerCharacterByAccountId((string) v.Value.account_id);
				var fg = Friends.instance.GetFriendLeaderGuardian((string) v.Value.account_id);																							
				if(battle_mode != FieldBattleMode.Raid) {
					if(fg == null) {
						continue;
					}
				}

				UI_Select_Friend_Guardian_Item new_item = MakeNewItem();
				new_item.Setup(fpc, fg);
				list_item.Add(new_item);
			}

			// Replaces the base items array with the sorted list before PostBuildItemList runs.
			list_item.Sort(new Compare_ForDisplay());
			items = list_item.ToArray();

			PostBuildItemList();
		}	// MakeCharList

		/// <summary>
		/// Called by an item's OnSelect toggle. Selecting clears any other selected row, stores the
		/// friend and guardian, and blinds every other row so only the chosen one stays selectable.
		/// Deselecting clears both fields and makes every row selectable again.
		/// </summary>
		public void SetSelectFriendGuardian(UI_Select_Friend_Guardian_Item select_item, bool select_guadian) {
			if(select_guadian) {
				if(selected_item != select_item) {
					OnSameSelClicked();
				}

				cur_friend = select_item.pc_data;
				// GetGuardian returns the base Guardian type, so the stored value is cast back to
				// FriendGuardian.
				cur_guardian = (Friends.FriendGuardian)select_item.GetGuardian();
				foreach(UI_Select_Friend_Guardian_Item u in items) {
					if(u != select_item)
						u.SetSelectAble(false);
					else
						u.SetSelectAble(true);
				}	// foreach
			} else {
				cur_friend = null;
				cur_guardian = null;
				foreach(UI_Select_Friend_Guardian_Item u in items) {
					u.SetSelectAble(true);
				}	// foreach
			}	// if
		}	// SetSelectFriendGuardian

		/// <summary>
		/// Spawns a pooled copy of item_source, activates it, parents it under scroll_root and sets
		/// its owner to this popup.
		/// </summary>
		private UI_Select_Friend_Guardian_Item MakeNewItem() {
			GameObject new_item = Pool.Spawn(item_source.transform).gameObject;
			new_item.gameObject.SetActive(true);
			TelteLor.Scene.ChildAttachData.AttachToParent(this.scroll_root, new_item);

			UI_Select_Friend_Guardian_Item result = new_item.GetComponent<UI_Select_Friend_Guardian_Item>();
			result.owner = this;
			return result;	
		}	// MakeNewItem

		/// <summary>
		/// Check_n_Refresh reads user, cur_char and ref_map, which Show sets before it activates
		/// the object.
		/// </summary>
		public override void Update() {
			base.Update();

			Check_n_Refresh();

			// refresh again for scroll to top.
			if(update_friends) {
				// Cleared before the rebuild starts so that one failure causes exactly one reload.
				update_friends = false;
				StartCoroutine(MakeCharList(true));
			}	// if
		}	// Update

		/// <summary>
		/// A change in the character's revision redraws the gauges and colors the enter label red
		/// when energy is below the map's cost. Example: Energy 4 against play_energy 5 gives red,
		/// and 5 against 5 gives white.
		/// </summary>
		private void Check_n_Refresh() {
			// refresh for current char is unavailable now (-_-)
			if(user.revision != user_revision_id) {
				user_revision_id = user.revision;
				// refresh.
			}	// if

			if(cur_char.revision != char_revision_id) {
				UpdateCharInfo();

				char_revision_id = cur_char.revision;

				play_energy.SetText(MultiLangTable.GetString("STAGE_BTN_ENTER"));
				if(cur_char.Energy >= ref_map.play_energy)
					play_energy.SetColor(Color.white);
				else
					play_energy.SetColor(Color.red);
			}	// if
			
			// Once-per-second gate for the refill countdowns; a coroutine is started only while
			// the object is active.
			if(Time.time - last_update_time > 1.0f) {
				if(gameObject.activeSelf)
					StartCoroutine(UpdateRefillTime());

				last_update_time = Time.time;
			}	// if
		}	// Check_n_Refresh

		/// <summary>
		/// Gauges take the ratios; the numbers use "N0", so group separators follow the current
		/// culture.
		/// </summary>
		private void UpdateCharInfo() {
			energy_gauge.SetGauge(cur_char.GetEnergyRatio());
			rp_gauge.SetGauge(cur_char.GetRpRatio());

			energy.SetText(cur_char.Energy.ToString("N0"));
			rp.SetText(cur_char.Rp.ToString("N0"));
		}	// UpdateCharInfo

		/// <summary>
		/// Runs OnSelChanged again on the current selection so its description panel and height are
		/// rebuilt.
		/// </summary>
		public void RefreshFriendSlot() {
			OnSelChanged(selected_item);
		}

		// called by scroll board events.
		protected override void OnSelChanged(ScrollBoardItem new_item) {

			// Locked rows cannot be selected. The description panel, or the no-guardian panel, is
			// moved under the chosen row, and the row's target_height grows by that panel's height
			// before the board scrolls the row to the top.
			UI_Select_Friend_Guardian_Item real_item = (UI_Select_Friend_Guardian_Item) new_item;	

			if(real_item.IsLocked()) return;
				
			if(selected_item) {
				selected_item.OnDeselected();
			}	// if

			new_item.OnSelected();
			selected_item = new_item;
			
			Guardian guardian = ((UI_Select_Friend_Guardian_Item)new_item).GetGuardian();
			if(guardian != null) {
				this.item_no_guardian.gameObject.SetActive(false);
				this.item_desc.gameObject.SetActive(true);
				ChildAttachData.AttachToParent(new_item.transform, this.item_desc.gameObject);
				item_desc.Setup(guardian);
				new_item.target_height = real_item.item_height + item_desc.GetHeight();
				// fade.
				item_desc.SetFadeOut();
				// SetFadeOut first makes the panel start transparent, so it fades in on every
				// selection.
				item_desc.FadeIn();
			}
			else { // no guardian item.
				this.item_desc.gameObject.SetActive(false);
				this.item_no_guardian.gameObject.SetActive(true);
				ChildAttachData.AttachToParent(new_item.transform, this.item_no_guardian.gameObject);
				new_item.target_height = real_item.item_height + 0.114f;	// size : y
			}

			force_scroll_to_item = new_item;
			force_scroll_to_top = true;

			// setup clipper
			Clipper.Setup_R(this.scroll_root.gameObject, clipper);
		}	// OnSelChanged

		/// <summary>
		/// Hides both panels and deselects the current row; MakeCharList also calls this before
		/// clearing items.
		/// </summary>
		protected override void OnSameSelClicked() {
			if(selected_item != null) {
				// hide guardian desc & board.
				HideItem( item_desc.transform );
				this.item_no_guardian.gameObject.SetActive(false);
				
				selected_item.OnDeselected();
				selected_item = null;
			}	// if
		}	// OnSameSelClicked

		// Button Events..........................................................

		private void OnBtnClose(ButtonControl b) {
			// Clears the raid battle selection context before closing.
			GarriNexSandBox.instance.GetGameUserInfo().SetSelectRaidBattleContext(null);
			this.Hide();
		}	// OnBtnClose

		private void OnBtnInvite(ButtonControl b) {
			// Acts only when MainControl exists: it closes this popup and the stage popup, then
			// opens the recommended-friend view.
			if(MainControl.instance != null) {
				this.Hide();
				UI_Stage_Normal.instance.Hide();
				UI_FriendInfo.instance.Show_RecommendFriend();
			}	// if
		}	// OnBtnInvite

		/// <summary>
		/// Coroutine button handler. With a friend and guardian chosen, input is blocked while the
		/// equip and active-skill requests run against one shared JsonDic. Any result other than
		/// "ok" reloads the friend list once, unblocks input, flags a rebuild, shows an alert and
		/// stops. With nothing chosen, the map is entered with null friend and guardian.
		/// </summary>
		private IEnumerator OnBtnEnter(ButtonControl b) {
			if(this.cur_friend != null && this.cur_guardian != null) {
				InputModule.LayerUp();
				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.LoadFriendInfoEquipReq(cur_friend.AccountId, cur_friend.AccountType, cur_friend.PcUid, result);

				// check fail.
				if(result.GetString("result") != "ok") {
					// Cleared before reuse so keys from the failed response do not carry into the
					// reload request.
					result.Clear();
					yield return GarriNexSandBox.instance.LoadIngameFriendListOnceReq(result);

					InputModule.LayerDown();
					update_friends = true;
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_INVALID_USER_INFO"));
					yield break;
				}	// if
				
				result.Clear();
				yield return GarriNexSandBox.instance.LoadFriendInfoSkillActiveReq(cur_friend.AccountId, cur_friend.AccountType, cur_friend.PcUid, result);

				// check fail.
				if(result.GetString("result") != "ok") {
					result.Clear();
					yield return GarriNexSandBox.instance.LoadIngameFriendListOnceReq(result);

					InputModule.LayerDown();
					update_friends = true;
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_INVALID_USER_INFO"));
					yield break;
				}	// if

				InputModule.LayerDown();
			}	// if

			this.Hide();
			GarriNexSandBox.instance.TryToEnterMap(battle_mode, ref_map, cur_friend, cur_guardian);

			yield break;
		}	// OnBtnEnter

		// Util...................................................................
		private IEnumerator UpdateRefillTime() {
			// 1. Calculate refill time.
			System.DateTime now = System.DateTime.UtcNow;
			// Each refill is due 10 minutes after the last charge. Example: last charge 12:00:00
			// and now 12:07:30 gives a diff of 2:30, shown as "2:30"; only the minute and second
			// parts of the span are printed.
			System.DateTime next_refill_time = cur_char.LastEnergyChargedTime.AddMinutes(10.0f);
			System.DateTime next_refill_time_rp = cur_char.LastRpChargedTime.AddMinutes(10.0f);

			// 2. Set energy refill time.
			System.TimeSpan diff = next_refill_time - now;
			// The countdown shows only while the gauge is below full; otherwise the label is
			// blank.
			if(cur_char.GetEnergyRatio() < 1.0f)
				this.refill_time.SetText(diff.Minutes.ToString("D") + ":" + diff.Seconds.ToString("D2"));
			else
				this.refill_time.SetText(string.Empty);

			// 3. Generate new br if necessary.
			if(diff.TotalSeconds < 0.0f && cur_char.GetEnergyRatio() < 1.0f) {
				// Once the countdown has passed and energy is not full, asks the server to charge
				// and waits before handling rp.
				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.ChargeEnergyReq(result);
			}	// if

			// 4. Set rp refill time.
			diff = next_refill_time_rp - now;
			// Same countdown for rp, using its own last-charged time.
			if(cur_char.GetRpRatio() < 1.0f)
				this.refill_time_rp.SetText(diff.Minutes.ToString("D") + ":" + diff.Seconds.ToString("D2"));
			else
				this.refill_time_rp.SetText(string.Empty);

			// 5. Generate new br if necessary.
			if(diff.TotalSeconds < 0.0f && cur_char.GetRpRatio() < 1.0f) {
				// Requests an rp charge under the same conditions as energy.
				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.ChargeRpReq(result);
			}	// if
		}	// UpdateRefillTime
	}	// UI_Select_Friend_Guardian
}	// GarriNex.MainUI

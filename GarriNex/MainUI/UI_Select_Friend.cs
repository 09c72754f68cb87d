/*
 * Popup for choosing a friend, and optionally that friend's guardian, to bring into a map. Show
 * stores the map and battle mode, clears the choice and the revision counters, then fades in. When
 * the fade-in ends, MakeCharList loads missing friend data and fills the scroll list with one item
 * per friend that has a PlayerCharacter. Picking an item attaches the shared item_desc beneath it.
 * SetSelectFriend records cur_friend and cur_guardian, which OnBtnEnter passes to TryToEnterMap,
 * while Update keeps the energy, RP and refill countdowns current.
 */
using System.Collections;
using System.Collections.Generic;

using TelteLor.UI;
using TelteLor.Scene;
using TelteLor;

using GarriNex.SandBox;

namespace GarriNex.MainUI {

	[UnityEngine.RequireComponent(typeof(PopupPanel))]    
	public class UI_Select_Friend : ScrollBoardControl {
	
		public static UI_Select_Friend instance;

		public UI_Select_Friend_Item item_source;
		public UI_Select_Friend_Desc item_desc;
        public SpriteGauge energy_gauge;
        public SpriteGauge rp_gauge;

		public ButtonControl btn_close;
		public ButtonControl btn_invite;
		public ButtonControl btn_enter;

		public TextLabel energy;
        public TextLabel rp;
		public TextLabel play_energy;
		public TextLabel refill_time;
        public TextLabel refill_time_rp;
		public UnityEngine.Transform loading;

		public UnityEngine.Texture[] char_icons;
        
		[UnityEngine.HideInInspector] public RefMap.RefMap_Record ref_map;
		[UnityEngine.HideInInspector] public FieldBattleMode battle_mode;
        PopupPanel popup_panel;

		GameUser user;
		int user_revision_id;

		PlayerCharacter cur_char;
		/// <summary>
		/// Show resets this and user_revision_id to -1, so the next Check_n_Refresh treats the
		/// character as changed and redraws the gauges and labels.
		/// </summary>
		int char_revision_id;

        [UnityEngine.HideInInspector] public PlayerCharacter cur_friend;
        public GarriNex.SandBox.Friends.FriendGuardian cur_guardian;

		/// <summary>
		/// Time.time of the last countdown refresh; Check_n_Refresh starts UpdateRefillTime again
		/// once more than one second has passed.
		/// </summary>
		float last_update_time;

		bool update_ranks;
        bool initialize;

        /// <summary>
        /// Registers the instance, caches the PopupPanel, hides the panel and the loading
        /// indicator, and binds the three buttons to their handlers by method name.
        /// </summary>
        void InitSingleton()
        {
            instance = this;
            popup_panel = GetComponent<PopupPanel>();
            gameObject.SetActive(false);
            loading.gameObject.SetActive(false);
            btn_close.SetCallback(gameObject, "OnBtnClose");
            btn_invite.SetCallback(gameObject, "OnBtnInvite");
            btn_enter.SetCallback(gameObject, "OnBtnEnter");
            always_scroll = true;
            initialize = false;
        }
		public void Show(RefMap.RefMap_Record rm, FieldBattleMode bm)
		{
			ref_map = rm;
			battle_mode = bm;

            // Repeats the InitSingleton setup; initialize stays false afterwards, so this block
            // runs on every Show, and the panel hidden here is activated again further down.
            if (initialize == false)
            { 
                popup_panel = GetComponent<PopupPanel>();
                gameObject.SetActive(false);
                loading.gameObject.SetActive(false);
                btn_close.SetCallback(gameObject, "OnBtnClose");
                btn_invite.SetCallback(gameObject, "OnBtnInvite");
                btn_enter.SetCallback(gameObject, "OnBtnEnter");
                always_scroll = true;
                initialize = false;
            }

			user = GarriNexSandBox.instance.GetGameUserInfo();
			cur_char = user.GetCurCharacter();

			cur_friend = null;
            cur_guardian = null;

			user_revision_id = -1;
			char_revision_id = -1;

			HideItem(item_source, item_desc);
			InitData();

			gameObject.SetActive(true);
			popup_panel.FadeIn();
		}
		public void Hide()
		{
			// reset parent
			TelteLor.Scene.ChildAttachData.AttachToParent(item_source.transform, item_desc.gameObject);
			RemoveAllItems();
			
			if (popup_panel != null)
			{
				popup_panel.FadeOut();
			}
		}

		/// <summary>
		/// Fade-out completion deactivates the panel; fade-in completion builds the friend list, so
		/// loading starts only once the popup is fully shown.
		/// </summary>
		void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out) { gameObject.SetActive(false); }
			else
			{
				update_ranks = false;
				StartCoroutine(MakeCharList(false));
			}
		}

        /// <summary>
        /// For each in-game friend whose PlayerCharacter is not cached, requests character info and
        /// then guardian-leader info, waiting on each before the next and reusing one cleared
        /// result dictionary. The editor and device branches run the same steps.
        /// </summary>
        IEnumerator PrepareFriends(bool force_reload_guardians)
        { 

            loading.gameObject.SetActive(true);

            if (UnityEngine.Application.isEditor == true)
            {
                TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
                var ingame_friends = GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data;
                foreach (var v in ingame_friends)
                {
					if(GarriNex.SandBox.Friends.instance.GetPlayerCharacterByAccountId((string)v.Value.account_id) == null)
					{
						result.Clear();
		                yield return GarriNexSandBox.instance.LoadFriendInfoPlayerCharactersReq((string)v.Value.account_id, (string)v.Value.account_type, result);
		                result.Clear();
		                yield return GarriNexSandBox.instance.LoadFriendInfoGuardianLeaderReq((string)v.Value.account_id, (string)v.Value.account_type, result);
		            }
				}
            }
            else
            { 
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				var ingame_friends = GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data;
				foreach (var v in ingame_friends)
				{
					if(GarriNex.SandBox.Friends.instance.GetPlayerCharacterByAccountId((string)v.Value.account_id) == null)
					{
						result.Clear();
		                yield return GarriNexSandBox.instance.LoadFriendInfoPlayerCharactersReq((string)v.Value.account_id, (string)v.Value.account_type, result);
		                result.Clear();
		                yield return GarriNexSandBox.instance.LoadFriendInfoGuardianLeaderReq((string)v.Value.account_id, (string)v.Value.account_type, result);
		            }
				}
            }
            loading.gameObject.SetActive(false);
        }

		/// <summary>
		/// In the editor a one-second delay comes first. The open selection is closed and old items
		/// removed before friend data loads; friends still lacking a PlayerCharacter get no item,
		/// while a missing guardian is passed on as null.
		/// </summary>
		IEnumerator MakeCharList(bool force_reload_friend)
		{
            if (UnityEngine.Application.isEditor == true)
            {
                yield return new UnityEngine.WaitForSeconds(1.0f);
            }

            OnSameSelClicked();

			RemoveAllItems();

            yield return StartCoroutine(PrepareFriends(force_reload_friend));

			List<UI_Select_Friend_Item> list_item = new List<UI_Select_Friend_Item>();

			Dictionary<string, FriendAccount> dic_ingame_friend = GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data;

            foreach (var v in dic_ingame_friend)
			{
                PlayerCharacter fpc = Friends.instance.GetPlayerCharacterByAccountId((string)v.Value.account_id);
                GarriNex.SandBox.Friends.FriendGuardian fg = Friends.instance.GetFriendLeaderGuardian((string)v.Value.account_id);
                if (fpc == null) { continue; }
                
                UI_Select_Friend_Item new_item = MakeNewItem();
                new_item.Setup(fpc, fg);
                list_item.Add(new_item);
            }

			items = list_item.ToArray();
            
            PostBuildItemList();

			loading.gameObject.SetActive(false);
		}

        /// <summary>
        /// With select_guadian true, the item's character and guardian become the choice, a
        /// description open on a different item is closed, and only this item stays selectable.
        /// False clears the choice and makes every item selectable again.
        /// </summary>
        public void SetSelectFriend(UI_Select_Friend_Item select_item, bool select_guadian)
        { 
            if(select_guadian == true)
            { 
                if(selected_item != select_item)
                {
                    OnSameSelClicked();                
                }
                cur_friend = select_item.pc_data;
                cur_guardian = (GarriNex.SandBox.Friends.FriendGuardian)select_item.GetGuardian();
                if (cur_guardian == null) { UnityEngine.Debug.Log("don't have guardian"); }

                foreach (UI_Select_Friend_Item v in items)
                {
                    if (v != select_item)
                    {
                        v.SetSelectAble(false);
                    }
                    else
                    {
                        v.SetSelectAble(true);
                    }
                }
            }
            else
            { 
                cur_friend = null;
                cur_guardian = null;
                foreach (UI_Select_Friend_Item v in items)
                {
                    v.SetSelectAble(true);
                }            
            }
        }

		void InitData()
		{
			// Because Show set char_revision_id to -1, the Check_n_Refresh that follows normally
			// replaces this text at once.
			play_energy.SetText(ref_map.play_energy.ToString() + " Enter");
			Check_n_Refresh();
		}

		UI_Select_Friend_Item MakeNewItem()
		{
			// Each item is a pooled copy of item_source that is activated, parented under
			// scroll_root and given this panel as owner.
			UnityEngine.GameObject go = Pool.Spawn(item_source.transform).gameObject;
			go.gameObject.SetActive(true);
			TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, go);
			UI_Select_Friend_Item ui = go.GetComponent<UI_Select_Friend_Item>();
			ui.owner = this;

			return ui;
		}

		public override void Update()
		{
			base.Update();
			
			Check_n_Refresh();

			if (update_ranks == true)
			{
				update_ranks = false;
				StartCoroutine(MakeCharList(true));
			}
		}

		void Check_n_Refresh()
		{
			if(user.revision != user_revision_id)
			{
				user_revision_id = user.revision;
			}

			if(cur_char.revision != char_revision_id)
			{
				UpdateCharInfo();
				char_revision_id = cur_char.revision;

                play_energy.SetText(MultiLangTable.GetString("BATTLE_PARTY_ENTER", ref_map.play_rp.ToString()));
                // The entry label shows the map's RP cost and turns red when the character's Rp is
                // below play_rp, e.g. Rp 4 against play_rp 5.
                if (cur_char.Rp >= ref_map.play_rp)
				{
					play_energy.SetColor(UnityEngine.Color.white);
				}
				else
				{
					play_energy.SetColor(UnityEngine.Color.red);
				}
			}

			if(UnityEngine.Time.time - last_update_time > 1.0f)
			{
				// Check_n_Refresh also runs from InitData before Show activates the panel, and
				// Unity cannot start a coroutine on an inactive object.
				if(this.gameObject.activeSelf == true)
				{
					StartCoroutine(UpdateRefillTime());
				}
				last_update_time = UnityEngine.Time.time;
			}
		}

		void UpdateCharInfo()
		{
			energy_gauge.SetGauge(cur_char.GetEnergyRatio());
			rp_gauge.SetGauge(cur_char.GetRpRatio());

			energy.SetText(cur_char.Energy.ToString("N0"));
            rp.SetText(cur_char.Rp.ToString("N0"));
		}

		protected override void OnSelChanged(ScrollBoardItem new_item) 
		{
			// Locked items are ignored, leaving the current selection and the description
			// unchanged.
			UI_Select_Friend_Item ui = (UI_Select_Friend_Item)new_item;
			if (ui.IsLocked() == true)
			{
				return;
			}
			
			if(selected_item)
			{
				selected_item.OnDeselected();
			}
			new_item.OnSelected();

			selected_item = new_item;

			item_desc.gameObject.SetActive(true);
			// The one shared description moves under the chosen item, and the item's target height
			// becomes its own height plus the description's, e.g. 120 + 200 = 320.
			TelteLor.Scene.ChildAttachData.AttachToParent(new_item.transform, item_desc.transform);

			force_scroll_to_item = new_item;
			force_scroll_to_top = true;

			item_desc.Setup((UI_Select_Friend_Item)new_item);

			new_item.target_height = ui.item_height + item_desc.GetHeight();

			// Forcing the faded-out state first makes the fade-in replay on every selection, even
			// when the description was already visible.
			item_desc.SetFadeOut();
			item_desc.FadeIn();

			// Clipping is set up again on the scroll root now that the description sits under a
			// different item.
			Clipper.Setup_R(scroll_root.gameObject, clipper);
		}

		protected override void OnSameSelClicked() 
		{
			if(selected_item != null)
			{
				// Hides the description and deselects, leaving no selection; MakeCharList and
				// SetSelectFriend also call this to close an open entry.
				this.HideItem(item_desc.transform);
				selected_item.OnDeselected();
				selected_item = null;
			}
		}

		public void SetSameSelClick()
		{
			OnSameSelClicked();
		}

		void OnBtnClose(ButtonControl b)
		{
            GarriNexSandBox.instance.GetGameUserInfo().SetSelectRaidBattleContext(null);
			Hide();
		}

		void OnBtnInvite(ButtonControl b)
		{
		}

		void OnBtnEnter(ButtonControl b)
		{
			if (popup_panel != null)
			{
				popup_panel.FadeOut();
			}

			// cur_friend and cur_guardian are null when no friend was chosen, or when the guardian
			// lookup found none.
			GarriNexSandBox.instance.TryToEnterMap(battle_mode, ref_map, cur_friend, cur_guardian);
		}

		/// <summary>
		/// Each refill is due ten minutes after the last charge. With the last energy charge at
		/// 12:00:00 and the time now 12:07:30, diff is 2:30 and the label reads "2:30". The label
		/// is blank once the ratio reaches 1.
		/// </summary>
		IEnumerator UpdateRefillTime()
		{
			System.DateTime now = System.DateTime.UtcNow;
			System.DateTime next_refill_time = cur_char.LastEnergyChargedTime.AddMinutes(10);
            System.DateTime next_refill_time_rp = cur_char.LastRpChargedTime.AddMinutes(10);

			System.TimeSpan diff = next_refill_time - now;
			if(cur_char.GetEnergyRatio() < 1.0f)
			{
				refill_time.SetText(diff.Minutes.ToString("D") + ":" + diff.Seconds.ToString("D2"));
			}
			else
			{
				refill_time.SetText(string.Empty);
			}
			
			// Once the due time has passed while energy is below full, a charge request is sent
			// and awaited; the RP part below repeats these steps with its own time and label.
			if(diff.TotalSeconds < 0.0 && cur_char.GetEnergyRatio() < 1.0f)
			{
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.ChargeEnergyReq(result);
			}

            diff = next_refill_time_rp - now;
            if (cur_char.GetRpRatio() < 1.0f)
            {
                refill_time_rp.SetText(diff.Minutes.ToString("D") + ":" + diff.Seconds.ToString("D2"));
            }
            else
            {
                refill_time_rp.SetText(string.Empty);
            }

            if (diff.TotalSeconds < 0.0 && cur_char.GetRpRatio() < 1.0f)
            {
                TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
                yield return GarriNexSandBox.instance.ChargeRpReq(result);
            }
		}
	}
}

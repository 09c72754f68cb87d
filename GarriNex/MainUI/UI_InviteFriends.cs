/*
 * Runs the invite-friends board, a lazily created singleton scroll board that lists friends who
 * can be invited, shows the invitation reward tiers with a progress gauge, and sends invitations.
 * Show activates the board, fills the reward tiers and fades in. When the fade-in ends,
 * MakeFriendList builds the rows: it reloads the KakaoFriends list at most once every five minutes
 * and rebuilds rows at most once a minute. Each row is a UI_InviteFriends_Item whose invite button
 * opens a popup. The outcome comes back through the OnKakaoInvite callbacks as a string in
 * kakao_result. SendInviteFriend, started by ProcessKakaoResult, reads that string, calls the
 * server and updates the row.
 */
using TelteLor.MiniJSON;
using TelteLor.Scene;
using TelteLor.UI;
using TelteLor;
using GarriNex.Popup;
using GarriNex.SandBox;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.MainUI {

	/// <summary>
	/// Gets scrolling and selection from ScrollBoardControl; this class fills the items array and
	/// handles selection changes.
	/// </summary>
	public class UI_InviteFriends : ScrollBoardControl {
	 	public UI_InviteFriends_Item item_source;
		
		public ButtonControl btn_close;

		/// <summary>
		/// The only thing done with each entry's model is switching it off, in Hide and in
		/// MakeCharModels.
		/// </summary>
		public CharCreateInfo[] char_infos;

		public TextLabel total_invited_count;
		/// <summary>
		/// These arrays, and reward_desc, reward_icon and get_check, are parallel per-tier slots
		/// sharing the tier index used in InitReward. invite_count.Length caps how many tiers are
		/// shown, so the other arrays must be at least that long.
		/// </summary>
		public TextLabel[] invite_count;
		public TextLabel[] invite_reward;
		public TextLabel[] invite_reward_desc;

		public TextLabel[]	reward_desc;
		public MeshSprite[]	reward_icon;
		public MeshSprite[] get_check;

		public TextLabel txt_additional_reward;
		public SpriteGauge gauge_invite;

		/// <summary>
		/// InitReward uses index 1 for reward type 10 and index 0 for reward type 30.
		/// </summary>
		public Texture[] tex_reward;

        //Main_Thread에서 처리하게 하기 위한 result data 처리
        public string kakao_result = null;

		private AlphaFader alpha_fader;

        /// <summary>
        /// Account ids listed only in the editor; PrepareFriends skips the one equal to the current
        /// account.
        /// </summary>
        private string[] id_list =  {
			"UnityEditor:3CC40F2D-CF59-5630-8182-E54CA6987356"
			,"UnityEditor:8E75E8BD-9585-5A50-8992-CA942E1D37D2"
			, "UnityEditor:99EFF54D-5A4D-51CF-95FF-9E57758B022E"
		};

		/// <summary>
		/// friends_account is filled only in the editor and kakao_nongame_friend only on device;
		/// PrepareFriends clears both before filling them again.
		/// </summary>
		List<string> friends_account = new List<string>();
		List< KakaoFriends.Friend > kakao_nongame_friend = new List<KakaoFriends.Friend>();
		int prev_layer;
		/// <summary>
		/// Set by Show; when true, closing the board reopens UI_FriendInfo.
		/// </summary>
		bool friend_info;

		static UI_InviteFriends _instance;
		/// <summary>
		/// On first access this loads the prefab from Resources, attaches it to the camera,
		/// activates it and sends InitSingleton, which switches it off again until Show is called.
		/// </summary>
		public static UI_InviteFriends instance {
			get {
				if (_instance == null) {
					var original = (GameObject)GameObject.Instantiate(Resources.Load("ui/UI_InviteFriends", typeof(GameObject)));
					_instance = original.GetComponent< UI_InviteFriends >();
					if (_instance != null) {
						MainUI_AttachData.AttachToCamera(_instance);
						original.SetActive(true);
						_instance.SendMessage("InitSingleton");
					}
				}
				return _instance;
			}
		}

		public override void Start()
		{
			base.Start();
		}

		UI_InviteFriends_Item MakeNewItem()
		{
			// Each row is a pooled copy of item_source. It is activated, parented under
			// scroll_root, and given this board as owner.
			GameObject item = TelteLor.Scene.Pool.Spawn(item_source.transform).gameObject;
			item.gameObject.SetActive(true);
			ChildAttachData.AttachToParent(scroll_root, item);
			UI_InviteFriends_Item slot = item.GetComponent<UI_InviteFriends_Item>();
			slot.owner = this;
			return slot;
		}

		/// <summary>
		/// Time.time before which MakeFriendList returns without rebuilding; 0 means no list has
		/// been built yet.
		/// </summary>
		float next_make_friend_list_time = 0;

		IEnumerator PrepareFriends()
		{
			//kakao web api에서 friend 목록을 가져온다.
			if (!Application.isEditor)
			{
				// The stamp is stored with DateTime.UtcNow.ToString() and parsed back here. If it
				// is more than 5 minutes old (for example, loaded 6 minutes ago), the friends are
				// reloaded and the stamp is renewed once the job finishes.
				System.DateTime last_loaded_kakao_friend = System.DateTime.Parse(HSPControl.instance.last_loaded_friend_time);
				System.TimeSpan diff = System.DateTime.UtcNow - last_loaded_kakao_friend;
				if (diff.TotalMinutes > 5.0)
				{
					HSPControl.Job_LoadKakaoFriends load_kakao_friends = new HSPControl.Job_LoadKakaoFriends();
					yield return StartCoroutine(load_kakao_friends.DoJob());

					HSPControl.instance.last_loaded_friend_time = System.DateTime.UtcNow.ToString();
				}
			}

			// Cleared after any reload so that entries from an earlier open do not carry over.
			friends_account.Clear();
			kakao_nongame_friend.Clear();

			if (Application.isEditor)
			{
				string account_id = GarriNexSandBox.instance.GetAccountId();
				Debug.Log("this: " + account_id);
				// If the current account equals one of the three ids, only the other two are
				// listed.
				foreach (string id in id_list)
				{
					if (id == account_id)
					{
						continue;
					}
					friends_account.Add(id);
				}
			}
			else
			{
				// Copied as they stand. Rows for friends already invited or with messages blocked
				// are blinded later, in SetupForKakao.
				foreach (KakaoFriends.Friend fi in KakaoFriends.Instance.friends)
				{
					kakao_nongame_friend.Add(fi);
				}
			}
			
		}

		IEnumerator MakeFriendList()
		{
            if (Application.isEditor)
            {
                yield return new WaitForSeconds(1.0f);
            }

            // With a build at Time.time 10, the mark is 70, so reopening at 30 keeps the existing
            // rows. The mark is set before the friends load, so the next rebuild waits a minute
            // whatever the load returns.
            if (next_make_friend_list_time != 0 && Time.time < next_make_friend_list_time)
			{
				yield break;
			}
			next_make_friend_list_time = Time.time + 60.0f;

			yield return StartCoroutine(PrepareFriends());

			// Old rows are removed only after the friend data is ready, so the board keeps its
			// previous rows while loading.
			RemoveAllItems();

			List< UI_InviteFriends_Item > list_item = new List<UI_InviteFriends_Item>();

			if (Application.isEditor)
			{
                foreach (string account_id in friends_account)
				{
					UI_InviteFriends_Item new_item = MakeNewItem();
					new_item.Setup(account_id);
					list_item.Add(new_item);
				}
			}
			else
			{
				foreach (KakaoFriends.Friend fi in kakao_nongame_friend)
				{
					UI_InviteFriends_Item new_item = MakeNewItem();
					new_item.SetupForKakao(fi);
					list_item.Add(new_item);
				}
			}

			// items is replaced as a whole, and PostBuildItemList lets the base board lay out the
			// new rows.
			items = list_item.ToArray();

			PostBuildItemList();
		}

		void MakeCharModels()
		{
			foreach (CharCreateInfo cci in char_infos)
			{
				cci.model.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Collapses the previous row to its base height with DetachDesc before selecting the new
		/// one. It then asks the base board to scroll to the new row.
		/// </summary>
		protected override void OnSelChanged(ScrollBoardItem new_item)
		{
			if (selected_item)
			{
				selected_item.OnDeselected();
				(selected_item as UI_InviteFriends_Item).DetachDesc();
			}
			new_item.OnSelected();
			selected_item = new_item;
			force_scroll_to_item = new_item;
			force_scroll_to_top = true;
		}

		/// <summary>
		/// Reached by SendMessage from the instance getter right after the prefab is created.
		/// </summary>
		void InitSingleton()
		{
			alpha_fader = GetComponent<AlphaFader>();
			gameObject.SetActive(false);
			btn_close.SetCallback(gameObject, "OnBtnClose");
		}

		/// <summary>
		/// Raises the input layer and assigns it to this board, so input goes to the board while it
		/// is open. Hide lowers the layer again, so every Show needs a matching Hide.
		/// </summary>
		public void Show(bool from_friend_info)
		{
			friend_info = from_friend_info;
			gameObject.SetActive(true);
			InitReward();
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);
			alpha_fader.FadeIn();
			// The template row stays under the board and hidden; only pooled copies appear in the
			// list.
			item_source.transform.parent = transform;
			item_source.gameObject.SetActive(false);
		}

		public void Hide()
		{
			InputModule.LayerDown();
			foreach (CharCreateInfo cci in char_infos)
			{
				cci.model.gameObject.SetActive(false);
			}
			alpha_fader.FadeOut();
		}

		/// <summary>
		/// After a fade-out the board is deactivated; after a fade-in the friend list is built. The
		/// list is therefore built only once the board is fully shown.
		/// </summary>
		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
			else
			{
				StartCoroutine( MakeFriendList() );
			}
		}

		/// <summary>
		/// Returns to the friend info screen only if Show was called with from_friend_info true.
		/// </summary>
		void OnBtnClose(ButtonControl b)
		{
			Hide();
			if( friend_info == true )
			{
				UI_FriendInfo.instance.Show();
			}
		}

		/// <summary>
		/// Fills every tier slot from the sorted reward table and marks the tiers already reached.
		/// The gauge and total are set first, through RefreshInvitedFriend.
		/// </summary>
		void InitReward()
		{
			RefreshInvitedFriend();

			txt_additional_reward.gameObject.SetActive(false);
			// An available event with id 301 turns on the extra-reward line; the loop stops at the
			// first event whose IsAvailable is true.
			EventInfo[] found_events = EventManager.GetInstance().GetAvailableEvents(301);
			foreach (EventInfo ei in found_events)
			{
				if (ei.IsAvailable())
				{
					txt_additional_reward.gameObject.SetActive(true);
					txt_additional_reward.SetTextBlocks(TextLabel.MakeTextBlocks(MultiLangTable.GetString("MENU_EVENT_INVITE_REWARD_DESC_ADD_REWARD")));
                    break;
				}
			}

			int invited_count = GarriNexSandBox.instance.GetGameUserInfo().GetUserFriendInvitation().Count();
			Debug.Log(" UserFriendInvitation.GetInstance() " + invited_count.ToString());

			List<RefFriendInvitation.RefFriendInvitation_Record> reward_list = RefFriendInvitation.GetInstance().GetSortedReawrd();

			int i = 0;
			// Tiers fill the UI slots in the order given by GetSortedReawrd.
			foreach (RefFriendInvitation.RefFriendInvitation_Record rfr in reward_list)
			{				
				invite_count[i].SetText(string.Format(MultiLangTable.GetString("MENU_EVENT_INVITE_TARGET_FRIEND"), rfr.invitation_count));
				invite_reward[i].gameObject.SetActive(true);
				invite_reward_desc[i].gameObject.SetActive(false);

                // A tier is checked once the invited count reaches its invitation_count. With 5
                // invited, tiers needing 3 and 5 are checked but not 10.
                if (invited_count >= rfr.invitation_count)
                {
					get_check[i].gameObject.SetActive(true);
                }
                else
                {
					get_check[i].gameObject.SetActive(false);
                }

                if (rfr.reward_type == 10)
				{
					reward_desc[i].SetText(string.Format(MultiLangTable.GetString("MENU_EVENT_INVITE_REWARD_3"), rfr.reward_param1));
					reward_icon[i].SetTexture(tex_reward[1]);
					// N0 adds group separators and drops decimals, so 1500 shows as X1,500 with
					// comma separators. Values over 99 also shrink and move the label.
					invite_reward[i].SetText(string.Format("X{0}", rfr.reward_param1.ToString("N0")));
                    if (rfr.reward_param1 > 99)
                    {
                        invite_reward[i].transform.localScale = new Vector3(0.417911f, 0.417911f, 0.417911f);
                        invite_reward[i].transform.localPosition = new Vector3(6.186058f, -0.5698748f, -0.01006086f);
                    }
                }
                else if (rfr.reward_type == 30)
				{
					reward_desc[i].SetText(string.Format(MultiLangTable.GetString("MENU_EVENT_INVITE_REWARD_1"), rfr.reward_param1));
					reward_icon[i].SetTexture(tex_reward[0]);
					invite_reward[i].SetText(string.Format("X{0}", rfr.reward_param1.ToString("N0")));
				}
				else if (rfr.reward_type == 50)
				{
					// For this type, reward_param1 is the item id and reward_param2 the count
					// shown.
					RefItems.RefItems_Record item_record = RefItems.GetRefItem(rfr.reward_param1);
					string item_name = RefGameText.GetName(rfr.reward_param1);
					reward_desc[i].SetText(string.Format(MultiLangTable.GetString("MENU_EVENT_INVITE_REWARD_4"), item_name));
					reward_icon[i].SetTexture(item_record.item_icon, AssetType.etc);
					invite_reward[i].SetText(string.Format("X{0}", rfr.reward_param2));
					reward_icon[i].transform.localScale = new Vector3(0.7052327f, 0.7052327f, 0.7052327f);

					// For these item types the count label is hidden and replaced by a grade range
					// text.
					if( item_record.type == StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_COMMON || item_record.type == StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_TK || item_record.type == StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_SP || item_record.type == StaticDataType.ItemType.JEWELRY_GRID_SUMMON || item_record.type == StaticDataType.ItemType.JEWELRY_GRID)
                    {
						invite_reward[i].gameObject.SetActive(false);
						invite_reward_desc[i].gameObject.SetActive(true);
						invite_reward_desc[i].SetText(GameItem.GetGuardianStoneGrade(rfr.reward_param1, "GUARDIAN_GRADE_INFO_STAR_RANGE"));
					}
				}

				i++;
				// Stops when the UI slots run out, so tiers beyond invite_count.Length are not
				// shown.
				if (i >= invite_count.Length)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Called by InitReward and after each successful invite. It finds the first tier above the
		/// invited count and fills the gauge toward it from zero: 3 invited with tiers 5 and 10
		/// gives 3/5 = 0.6.
		/// </summary>
		public void RefreshInvitedFriend()
		{
			int invited_count = GarriNexSandBox.instance.GetGameUserInfo().GetUserFriendInvitation().GetInvitedCount();

			total_invited_count.SetText(invited_count.ToString());

			List<RefFriendInvitation.RefFriendInvitation_Record> reward_list = RefFriendInvitation.GetInstance().GetSortedReawrd();
			// If every tier is reached, next_target_count stays 0 and the gauge is shown full.
			int next_target_count = 0;
			foreach (RefFriendInvitation.RefFriendInvitation_Record rfr in reward_list)
			{
				if (invited_count < rfr.invitation_count)
				{
					next_target_count = rfr.invitation_count;
					break;
				}
			}

			float ratio = next_target_count > 0 ? (float)invited_count / (float)next_target_count : 1.0f;
			gauge_invite.SetGauge(ratio);
		}

		//KakaoFriendTransactor Callback Functions
		public void OnKakaoInviteComplete()
		{
            // Stored rather than handled here; SendInviteFriend reads it later, according to the
            // note on kakao_result.
            kakao_result = string.Format("complete");
        }

		public void OnKakaoInviteError(string status, string message)
		{
            // Errors are stored as status:message so that SendInviteFriend can split them at the
            // colon.
            kakao_result = string.Format("{0}:{1}", status, message);
        }

		/// <summary>
		/// Branches on the stored kakao_result. A completed send or a time-out goes on to the
		/// server request; any other value is an error string handled locally.
		/// </summary>
		IEnumerator SendInviteFriend(UI_InviteFriends_Item friend_slot)
        {
            if (kakao_result == "complete" || kakao_result == "kakao_time_out")
            {
                // Input is blocked during the server request and released before any popup
                // appears.
                InputModule.LayerUp();

                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.InviteFriendReq(friend_slot.account_id, "hsp", result);

                InputModule.LayerDown();

                // On success the row is blinded and its button hidden, so the same friend cannot
                // be invited again, and the gauge is refreshed.
                if (result.GetString("result") == "ok")
                {
                    friend_slot.blind.gameObject.SetActive(true);
                    friend_slot.btn_invite.gameObject.SetActive(false);
                    RefreshInvitedFriend();
                    UI_Popup.Spawn_CommonConfirm(MultiLangTable.GetString("POPUP_FRIEND_SUCCESS_INVITE_MSG"));
                }
                else
                {
                    if (result.GetString("result") == "already invited all of available friends")
                    {
                        // The limit comes from config as a double and is truncated to int for the
                        // message.
                        int limit_count = (int)RefConfig.GetInstance().GetDouble("max_count_of_available_friend_invitation");
                        UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_FRIEND_INVITE_LIMIT_COUNT", limit_count.ToString()));
                    }
                    else
                    {
                        UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                    }
                }
            }
            else
            {
                // Index 0 holds the status and index 1 the message.
                string[] kakao_error = kakao_result.Split(':');
                // These two cases blind the row; any other error leaves it invitable and shows the
                // raw status and message.
                if (kakao_error[1] == "exceed invite limit")
                {
                    friend_slot.blind.gameObject.SetActive(true);
                    friend_slot.btn_invite.gameObject.SetActive(false);
                    UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_FRIENDS_NOT_INVITE_KAKAO_31"));
                }
                else if (kakao_error[0] == "-17" || kakao_error[1] == "Invite message blocked")
                {
                    friend_slot.blind.gameObject.SetActive(true);
                    friend_slot.btn_invite.gameObject.SetActive(false);
                    UI_Popup.Spawn_CommonConfirm(MultiLangTable.GetString("POPUP_FRIEND_INVITE_BLOCKED_MSG"));
                }
                else
                {
                    UI_Popup.Spawn_CommonAlert(string.Format("[Status] : {0} , [Message] : {1}", kakao_error[0], kakao_error[1]));
                }
            }
		}

		/// <summary>
		/// Expects kakao_result to have been set by one of the callbacks before this is called.
		/// </summary>
		public void ProcessKakaoResult(UI_InviteFriends_Item friend_slot)
		{            
            StartCoroutine(SendInviteFriend(friend_slot));
        }
	}// class UI_InviteFriends
	
	// UI_InviteFriends list item
	public class UI_InviteFriends_Item : ScrollBoardItem {

		/// <summary>
		/// Collapsed row height. AttachDesc sets target_height to this plus the description height,
		/// and DetachDesc sets it back.
		/// </summary>
		public float item_height;
		
		public TextLabel account_name;
		public PictureControl account_picture;
		public FrameBoard base_board;
		public FrameBoard blind;
		
		public ButtonControl btn_invite;
		public TextLabel invite_text;
		public TextLabel reward_point;

		/// <summary>
		/// Index 0 is the normal background and index 1 the selected one.
		/// </summary>
		public Texture[] base_texs;

		[HideInInspector]
		public string account_id;

		[HideInInspector]
		public string kakao_nick_name;

		/// <summary>
		/// Copied from the friend in SetupForKakao and checked again when the invite button is
		/// pressed.
		/// </summary>
		bool kakao_messageBlocked;

		public override void OnSelected()
		{
			base_board.SetTexture(base_texs[1]);
		}

		public override void OnDeselected()
		{
			base_board.SetTexture(base_texs[0]);
		}

		public void AttachDesc(UI_CreateChar_Desc desc)
		{
			target_height = item_height + desc.GetHeight();
		}

		public void DetachDesc()
		{
			target_height = item_height;
		}

		public void Setup(string friend_account_id)
		{
		}

		/// <summary>
		/// Fills a row from a friend record and decides whether it can be invited. A null friend
		/// leaves the fields as they were.
		/// </summary>
		public void SetupForKakao(KakaoFriends.Friend fi)
		{
			account_name.SetCheckClipperAtBuildLetter(true);
			
			btn_invite.SetCallback(gameObject, "OnBtnInvite");

			if (fi != null)
			{
				account_id = fi.userid;

				// Long names are cut. A 15-character nickname shows its first 9 characters plus
				// "...", and a 12-character one is shown whole.
				if (fi.nickname.Length > 12)
				{
					account_name.SetText(fi.nickname.Substring(0, 9) + "...");
				}
				else
				{
					account_name.SetText(fi.nickname);
				}

				kakao_nick_name = fi.nickname;

                account_picture.Setup(fi.profileImageUrl, fi.profileImageFilePath);

				//UserFriendInvitation 에 있나 검사
				if (GarriNexSandBox.instance.GetGameUserInfo().GetUserFriendInvitation().IsAlreadyInvited(fi.userid, "hsp") || fi.messageBlocked == true)
				{
					// A friend already invited through "hsp", or with messages blocked, gets the
					// blind and no invite button. Otherwise both are reset explicitly, because
					// rows are reused from the pool.
					Debug.Log("Already !!!!!!! or messageBlocked " + fi.userid);
                    blind.gameObject.SetActive(true);
                    btn_invite.gameObject.SetActive(false);
				}
				else
				{
					blind.gameObject.SetActive(false);
					btn_invite.gameObject.SetActive(true);
				}

				kakao_messageBlocked = fi.messageBlocked;
			}
		}

		void OnBtnInvite(ButtonControl b)
		{
			if( kakao_messageBlocked == true )
			{
				UI_Popup.Spawn_CommonConfirm(MultiLangTable.GetString("POPUP_FRIEND_INVITE_BLOCKED_MSG"));
				return;
			}
			// The popup receives this row so the later result can be applied to it.
			UI_Popup.Spawn_SendInviteKakaoMessage(this);
		}

		public override void Update()
		{
			base.Update();
		}
	}
}

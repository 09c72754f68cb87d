/*
 * Runs an item-decomposition popup through four states. In the input state the player places an
 * item and picks a result count. In the select state the gold cost is shown, and a second press of
 * the same button confirms. In the waiting state a countdown runs until the server-computed
 * completion time. In the result state the produced item is shown until OK. Update calls
 * Check_n_Refresh every frame: it re-runs Init when the user info revision changes, rebinds the
 * current character's decomposition record, polls completion once per second while waiting, and
 * resyncs the state from that record whenever the forge box inventory revision changes.
 * ShowDecomposeState maps each state onto one of three pages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.SandBox;
using TelteLor.UI;


namespace GarriNex.MainUI
{
    public class UI_Decompose : TelteLor.UI.PopupPanel
    {
        public ButtonControl btn_back;
		public ButtonControl btn_now_complete;
		public ButtonControl btn_ok;
		/// <summary>
		/// One entry per result count, where index i means count i+1; Init makes the first
		/// MaxDecomposingSlotCount usable, the next one purchasable and hides the rest.
		/// </summary>
		public UI_DecomposeExpandBtn[] btn_decompose;

		public UI_ItemGrid_Desc_Etc result_item_desc;

		public TextLabel cost;
		public TextLabel remain_time;
		public TextLabel ruby_cost;

		/// <summary>
		/// Used here and by UI_DecomposeExpandBtn: index 0 is the hidden-slot frame, 1 the normal
		/// frame, 2 the selected frame.
		/// </summary>
		public Texture[] tex_frame;
		public FrameBoard btn_frame;

		/// <summary>
		/// Button pressed in the input state; in the select state only a press on this same button
		/// confirms the start.
		/// </summary>
		ButtonControl select_decompose_btn;

		int prev_layer = 0;

		PlayerCharacter cur_character;
		PcDecomposition cur_decompose;

		/// <summary>
		/// Last seen forge box inventory revision; -1 forces a full resync on the next
		/// Check_n_Refresh.
		/// </summary>
		int revision_id = -1;
		/// <summary>
		/// Last seen user info revision; -1 makes the next Check_n_Refresh call Init.
		/// </summary>
		int user_revision_id = -1;
		/// <summary>
		/// Server start time plus the decomposing minutes, compared against DateTime.UtcNow for the
		/// countdown and the ruby price.
		/// </summary>
		public System.DateTime complete_time;
		/// <summary>
		/// Time.time before which the waiting-state countdown is not refreshed, set one second
		/// ahead by RefreshData.
		/// </summary>
		float next_refresh_time;

		bool from_back_btn;

		/// <summary>
		/// 1-based index of the chosen button, used as the last part of the reference key and sent
		/// with the start request.
		/// </summary>
		int result_item_count = 0;
		int total_cost = 0;

		/// <summary>
		/// Cleared by RefreshData on completion so polling stops, set again after a successful
		/// start request.
		/// </summary>
		bool time_update = true;

        GarriNex.SandBox.RefDecomposition.RefDecomposition_Record decompose_info = null;

		public UI_Enchant_MatSlot decompose_slot;


		enum Decompose_State
		{
			InputState = 0,
			SelectState,
			WaitingState,
			ResultState,
		};

		Decompose_State decompose_state = Decompose_State.InputState;

		public Transform[] page;
		
		public static UI_Decompose instance = null;

        #region popup

        /// <summary>
        /// Callbacks are bound by method name, so renaming a handler silently breaks its binding.
        /// </summary>
        private void InitSingleton()
        {
            instance = this;
	        this.gameObject.SetActive(false);
				
	        btn_back.SetCallback(this.gameObject, "OnBtnBack");
	        btn_now_complete.SetCallback(this.gameObject, "OnBtnNowComplete");
	        btn_ok.SetCallback(this.gameObject, "OnBtnOK");
				
	        foreach (var btn in btn_decompose)
	        {
		        btn.btn_obj.SetCallback(this.gameObject, "OnBtnDecompose");
	        }
        }
		public void Show()
		{
			Init();

			// Resetting both revisions makes the first Update after showing run Init and a full
			// resync from the decomposition record.
			revision_id	= -1;
			user_revision_id = -1;

			this.gameObject.SetActive(true);

			from_back_btn = false;

			total_cost = 0;

			FadeIn();

			TelteLor.UI.BaseControl.SetInputLayer(transform, TelteLor.InputModule.layer);

			UI_ForgeItemBox.instance.SetItemForgeBoxType(4);
		}

		public override void Update()
		{
			base.Update();
			Check_n_Refresh();
		}

		public void Hide()
		{
			// Skips an already hidden or fading panel so FadeOut is not restarted.
			if (! this.gameObject.activeSelf || IsFadingOut())
				return;

			FadeOut();
		}

		public void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				this.gameObject.SetActive(false);
				UI_ForgeItemBox.instance.ClearSelectedItem();
				// Only a close through the back button restores the forge box to the equipment
				// type; other closes keep its current type.
				if (from_back_btn)
					UI_ForgeItemBox.instance.SetItemForgeBoxType((int)GAME_DEFINE.SMITH_TYPE.EQUIP);
			}
		}

		void OnBtnBack(ButtonControl b)
		{
			// Forcing the input state first makes ShowDecomposeState run Init, emptying the slot
			// before the panel fades out.
			decompose_state = Decompose_State.InputState;
			ShowDecomposeState();
			from_back_btn = true;
			Hide();
		}
		
		void OnBtnNowComplete(ButtonControl b)
		{
			Dictionary<string,long> buy_param = new Dictionary<string, long>();

			// Price is computed from the remaining time at the moment of the press; the buy popup
			// receives it with the uid of the item being decomposed.
			buy_param["ruby"] =  (long)GetNowCompleteCash();
			buy_param["item_uid"] = cur_decompose.GetItemToDecompose().ItemUid;

			GarriNex.Popup.UI_Popup_Buy.Spawn_BuyNowComplete(GarriNex.Popup.UI_Popup_Buy.MsgBoxType.Decompose, buy_param);
		}

		IEnumerator OnBtnOK(ButtonControl b)
		{
			// LayerUp and LayerDown bracket the request to block input; LayerDown runs whether or
			// not the result is ok.
			TelteLor.InputModule.LayerUp();
			TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
			yield return GarriNexSandBox.instance.CompleteDecomposingReq(result,cur_decompose.GetItemToDecompose().ItemUid);

			if (result.GetString("result") == "ok")
			{
				// Only an ok result leaves the result state.
				decompose_state = Decompose_State.InputState;
				ShowDecomposeState();
			}

			TelteLor.InputModule.LayerDown();
		}

		void ProcessPreDecompose (ButtonControl b)
		{
            // Marks the pressed button with the selected frame, resets the others and derives the
            // count from its index.
            for (int i = 0; i < btn_decompose.Length; ++i)
            {
                if (btn_decompose[i].btn_obj == b)
                {
                    result_item_count = i + 1;
                    btn_decompose[i].base_board.SetTexture(tex_frame[2]);
                }
                else
                {
                    btn_decompose[i].base_board.SetTexture(tex_frame[1]);
                }
            }

            byte item_nature = 0;
            if (decompose_slot.game_item.IsWepaon())
            {
                item_nature = 1;
            }

            // Key is season:grade:nature:count with nature 1 for weapons and 0 otherwise, e.g. a
            // season 3 weapon on the second button gives "3:<grade>:1:2"; a key absent from the
            // table throws KeyNotFoundException.
            string key = string.Format("{0}:{1}:{2}:{3}", decompose_slot.game_item.GetSeasonId(), decompose_slot.game_item.GetGrade().ToString(), item_nature, result_item_count);
            decompose_info = GarriNex.SandBox.RefDecomposition.GetInstance()._table_data[key];

            total_cost = decompose_info.required_gold;

			cost.SetText(total_cost.ToString());
			
			select_decompose_btn = b;

			decompose_state = Decompose_State.SelectState;
		}

		IEnumerator OnBtnDecompose(ButtonControl b)
		{
			// Without an item in the slot no button does anything.
			if (null == decompose_slot.game_item)
				yield break;
			
			if (Decompose_State.InputState == decompose_state)
			{
				ProcessPreDecompose(b);
			}
			else if (Decompose_State.SelectState == decompose_state)
			{
				// Pressing a different button while selecting only reselects and recomputes the
				// cost.
				if (select_decompose_btn != b)
				{
					ProcessPreDecompose(b);
					yield break;
				}

				// Strictly greater, so having exactly the cost in gold is enough.
				if (total_cost > GarriNexSandBox.instance.GetGameUserInfo().Gold)
				{
					GarriNex.Popup.UI_Popup.Spawn_NotEnoughMoney( TelteLor.UI.MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"), UI_CashShop.Category_Type.Gold, (byte)UI_CashShop.Sub_Category_Type.DEFAULT);
					yield break;
				}

				TelteLor.InputModule.LayerUp();
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				if (null != decompose_slot.game_item)
				{
					yield return GarriNexSandBox.instance.StartDecomposingReq(result, decompose_slot.game_item.ItemUid, result_item_count);
					if (result.GetString("result") == "ok")
					{
						time_update = true;
						UserQuest.Check_n_Complete(EQuestClearCondition.MAKE_DECOMPOSITION, 0, 0);

                        Effect.Effect_BasicParam.AsyncSpawnResult effectResult = new Effect.Effect_BasicParam.AsyncSpawnResult();
                        yield return Effect.Effect_BasicParam.Spawn("ui_blacksmith_decompose", TelteLor.Scene.AssetType.etc, decompose_slot.transform, decompose_slot.transform, effectResult);
                        Effect.Effect_BasicParam ebp = effectResult.effect_result;
                        // Waits for the effect to nearly finish, e.g. a 2.0 s animation gives a
                        // 1.4 s wait before switching to the waiting page.
                        yield return new WaitForSeconds(ebp.animation_length - 0.6f);

						// The completion time comes from the record's start time, so it matches
						// what the server started rather than the local clock.
						complete_time = System.DateTime.Parse(cur_decompose.LastStartDecompositionTime);
						complete_time = complete_time.AddMinutes(cur_decompose.GetDecomposingTime());
						decompose_state = Decompose_State.WaitingState;
						ShowDecomposeState();
					}
				}
				TelteLor.InputModule.LayerDown();
			}
		}

		PCModel GetPCModel()
		{
			if (MainControl.instance != null)
			{
				// Returns null when there is no MainControl instance.
				return MainControl.instance.GetCharModel();
			}

			return null;
		}

		PlayerCharacter GetPCData()
		{
			if (MainControl.instance != null)
				return MainControl.instance.GetCharModel().char_data;

			return null;
		}


		public void Check_n_Refresh()
		{
			// User revision is checked first so Init runs before the character and inventory
			// checks below.
			if (user_revision_id != GarriNexSandBox.instance.GetGameUserInfo().revision )
			{
				user_revision_id = GarriNexSandBox.instance.GetGameUserInfo().revision;
				Init ();
			}
			PlayerCharacter new_character = GetPCData();
			if (new_character == null)
				return;
			
			if (cur_character != new_character)
			{
				revision_id = -1; //to trigger update of decompositions list
				cur_character = new_character;
				cur_decompose = cur_character.GetDecomposition();
			}
			else if (time_update && decompose_state == Decompose_State.WaitingState)
			{
				//complete_time 의 초과 여부를 1초마다 확인한다.
				if (Time.time >= next_refresh_time)
					RefreshData();
			}

			// Returns early while the inventory revision is unchanged, so the resync below runs
			// once per revision change.
			if (UI_ForgeItemBox.instance.Get_UI_InventoryRevisionID() == revision_id)
				return;

			revision_id = UI_ForgeItemBox.instance.Get_UI_InventoryRevisionID();;

			// A record still decomposing restores the waiting state and its completion time, so
			// reopening the panel resumes the countdown.
			if (cur_decompose.IsDecomposing())
			{
				decompose_state = Decompose_State.WaitingState;
				complete_time = System.DateTime.Parse(cur_decompose.LastStartDecompositionTime);
				complete_time = complete_time.AddMinutes(cur_decompose.GetDecomposingTime());

			}


			RefreshData();
			ShowDecomposeState();
		}

		public void OnClickAddSlot()
		{
            GarriNex.Popup.UI_Popup_Buy.Spawn_ExpandInventory();
		}
		
		public int Get_UI_InventoryRevisionID()
		{
			return revision_id;
		}

		public void SetEquipmentItem(GameItem game_item)
		{
			if ( cur_character != MainControl.instance.GetCharModel().char_data)
			{
				cur_character = MainControl.instance.GetCharModel().char_data;
			}

			// Only an empty slot accepts the item; a second selection is ignored until the slot is
			// cleared.
			if (null == decompose_slot.game_item)
			{
				decompose_slot.Setup(game_item);

				for (int i = 0; i < btn_decompose.Length; ++i)
				{
                    byte item_nature = 0;
                    if (game_item.IsWepaon())
                    {
                        item_nature = 1;
                    }

                    string key = string.Format("{0}:{1}:{2}:{3}", decompose_slot.game_item.GetSeasonId(), decompose_slot.game_item.GetGrade().ToString(), item_nature, i + 1);
                    decompose_info = GarriNex.SandBox.RefDecomposition.GetInstance()._table_data[key];

                    // required_time is split as seconds, e.g. 125 gives 2 and 5, shown as "02:05".
                    int req_min = decompose_info.required_time / 60;
                    int req_sec = decompose_info.required_time % 60;

                    btn_decompose[i].SetDecomposeTime(string.Format("{0}:{1}", req_min.ToString("D2"), req_sec.ToString("D2")));
				}
			}

			UI_ForgeItemBox.instance.SetActivate_OnlyThisType(-1, -1);
		}

		public void Init()
		{
			decompose_slot.MakeEmpty();
			decompose_state = Decompose_State.InputState;
			cost.SetText("0");
			remain_time.SetText("00:00");

            List<int> deactivate_item_types = new List<int>();
            deactivate_item_types.Add((int)GAME_DEFINE.ITEM_TYPE.AVATAR);
            // Avatar items are excluded from the forge box while decomposing.
            UI_ForgeItemBox.instance.deactivate_item_types = deactivate_item_types;

            int can_slot_count = GarriNexSandBox.instance.GetGameUserInfo().MaxDecomposingSlotCount;
			for (int i = 0; i < btn_decompose.Length; i++)
			{
				if (i < can_slot_count)
				{
					btn_decompose[i].SetVisible(true);
					btn_decompose[i].SetExpand(true);
					btn_decompose[i].text_btn.SetText(string.Format(TelteLor.UI.MultiLangTable.GetString("SMITH_DECOMPOSE_USE_MAGIC_STONE"), i+1));
				}
				else if (i == can_slot_count)
				{
					btn_decompose[i].SetVisible(true);
					btn_decompose[i].SetExpand(false);
					btn_decompose[i].text_btn.SetText(string.Format(TelteLor.UI.MultiLangTable.GetString("SMITH_DECOMPOSE_USE_MAGIC_STONE_ACTIVATE"), i+1));
					// Price grows with the slot number, e.g. a configured fee of 50 at index 2
					// gives 150.
					int ruby_price = RefConfig.GetInstance().GetInt("increasing_fee_of_max_decomposing_slot_count") * (i+1);
					btn_decompose[i].ruby_count.SetText( ruby_price.ToString() );
				}
				else
				{
					btn_decompose[i].SetVisible(false);
					btn_decompose[i].text_btn.SetText(string.Format(TelteLor.UI.MultiLangTable.GetString("SMITH_DECOMPOSE_USE_MAGIC_STONE"), i+1));
				}
                // Times stay "--:--" until SetEquipmentItem fills them for a placed item.
                btn_decompose[i].SetDecomposeTime("--:--");
			}
		}

		public string GetRemainTimeText()
		{
			// Picks the two largest units, e.g. 90 minutes left has TotalHours 1.5 and gives "1h
			// 30m".
			System.TimeSpan remain = complete_time - System.DateTime.UtcNow;

			if (remain.TotalDays > 1)
			{
				return string.Format("{0}d {1}h", remain.Days, remain.Hours);
			}
			else if (remain.TotalHours > 1)
			{
				return string.Format("{0}h {1}m", remain.Hours, remain.Minutes);
			}
			else if (remain.TotalMinutes > 1)
			{
				return string.Format("{0}m {1}s", remain.Minutes, remain.Seconds);
			}
			else
			{
				return ((int)remain.TotalSeconds).ToString() + "s";
			}
		}
		public bool IsCompleted()
		{
			// Only the waiting state can complete, and does so once UtcNow reaches complete_time.
			if (decompose_state == Decompose_State.WaitingState)
				return (System.DateTime.UtcNow - complete_time).TotalMinutes >= 0;
			
			return false;
		}

		//CurDecomposition의 상태에 따라 결과 처리
		public void RefreshData()
		{
			// On completion moves to the result state and stops polling; otherwise schedules the
			// next check one second later and updates the countdown and ruby price.
			if (IsCompleted())
			{
				remain_time.SetText("00:00");
				time_update = false;
				decompose_state = Decompose_State.ResultState;
				ShowDecomposeState();
			}
			else
			{
				next_refresh_time = Time.time + 1;

				remain_time.gameObject.SetActive(true);
				remain_time.SetText(GetRemainTimeText());

				ruby_cost.SetText(GetNowCompleteCash().ToString());
			}
		}

		public int GetNowCompleteCash()
		{
			System.TimeSpan remain = complete_time - System.DateTime.UtcNow;

            float min_per_cash = (float)RefConfig.GetInstance().GetDouble("min_per_cash");

			// Rounds up, e.g. 25 minutes left with min_per_cash 10 gives 2.5 and costs 3.
			int cost = Mathf.CeilToInt((float)remain.TotalMinutes / min_per_cash);

			return cost;
		}
		
		public void CancelLocalNotify()
		{
		}

		public void SetInputState()
		{
			decompose_state = Decompose_State.InputState;
			ShowDecomposeState();
		}

		/// <summary>
		/// Same character and record sync as Check_n_Refresh, but leaves page display to the
		/// caller; only a character switch calls SetInputState.
		/// </summary>
		public void Process_check()
		{
			PlayerCharacter new_character = GetPCData();
			if (new_character == null)
				return;

			if (cur_character != new_character)
			{
				revision_id = -1; //to trigger update of decompositions list
				cur_character = new_character;
				cur_decompose = cur_character.GetDecomposition();
				
				SetInputState();
			}

			if (cur_decompose.IsDecomposing())
			{
				decompose_state = Decompose_State.WaitingState;
				complete_time = System.DateTime.Parse(cur_decompose.LastStartDecompositionTime);
				complete_time = complete_time.AddMinutes(cur_decompose.GetDecomposingTime());
			}
		}
		
		public void ShowDecomposeState()
		{
			// Page 0 is input, 1 waiting and 2 result.
			switch (decompose_state)
			{
			case Decompose_State.InputState:
				// Init empties the slot and rebuilds the button row.
				Init();

				page[0].gameObject.SetActive(true);
				page[1].gameObject.SetActive(false);
				page[2].gameObject.SetActive(false);

				decompose_slot.SetSlotInfo(0, UI_Enchant_MatSlot.Parent_Type.Decompose);

                UI_ForgeItemBox.instance.SetItemForgeBoxType(4);

				break;
			case Decompose_State.WaitingState:
				decompose_slot.MakeEmpty();
                // The waiting slot shows the expected result item built from the record's
                // reference id and count, with cancel hidden.
                GameItem gameItem = new GameItem();
                gameItem.Parse(cur_decompose.GetResultItemRefId(), cur_decompose.GetResultCount());
                decompose_slot.Setup(gameItem);
				decompose_slot.btn_cancel.gameObject.SetActive(false);

				page[0].gameObject.SetActive(false);
				page[1].gameObject.SetActive(true);
				page[2].gameObject.SetActive(false);

				break;
			case Decompose_State.ResultState:

				//if in the case of play bye pass...
				if(null == decompose_slot.game_item)
				{
                    // Keeps an item already in the slot and builds the result from the record only
                    // when the slot is empty.
                    GameItem result_item = new GameItem();
                    result_item.Parse(cur_decompose.GetResultItemRefId(), cur_decompose.GetResultCount());
					decompose_slot.Setup(result_item);
				}
				
				decompose_slot.btn_cancel.gameObject.SetActive(false);
				
				page[0].gameObject.SetActive(false);
				page[1].gameObject.SetActive(false);
				page[2].gameObject.SetActive(true);

				result_item_desc.Setup(decompose_slot.game_item);
				
				decompose_slot.btn_cancel.gameObject.SetActive(false);
				
				UI_ForgeItemBox.instance.SetActivate_OnlyThisType(-1,-1);
				
				break;
			}
		}
        #endregion
    }
}

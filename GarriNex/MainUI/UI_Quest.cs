/*
 * Shows the quest detail popup for a quest picked from the quest list. Show takes the quest data
 * from the icon, rebuilds the scroll rows in RefreshData, puts the character, camera and
 * background into quest mode, and then does one of two things. For a new or completed quest it
 * plays the NPC's messages first. Otherwise it goes straight to the info rows. Rows come from the
 * quest_infos templates: reward-item and subject rows are spawned from the pool, and the other
 * templates are shown in place. For a completed quest with a reward choice, touch handling tracks
 * the pressed slot and the selected slot and row, which RemoveAllItems clears, and Hide reverses
 * the quest mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelteLor;
using TelteLor.Scene;
using TelteLor.Audio;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_Quest : ScrollBoardControl
    {
        public static UI_Quest instance;

        public ButtonControl btn_close;

		public UI_Quest_ItemBase[] quest_infos;
		public UI_Quest_RewardItem quest_info_item;
		public UI_Quest_Subject quest_info_subject;
        public PopupPanel popup_panel;
        public PopupPanel info_root;
        public PopupPanel npc_msg_root;
        public TextLabel npc_msg;
        public TextLabel npc_name;
        public AlphaFader npc_image_popup;
        public MeshSprite npc_image;

        private UI_Quest_RewardItem selected_row;
		private UI_Quest_RewardItem_Slot selected_item_slot;
		private UI_Quest_RewardItem_Slot down_item;

        private QuestMainData qmd;

        /// <summary>
        /// While true, Update only advances NPC messages and skips the scroll board's own input
        /// handling.
        /// </summary>
        private bool npc_msg_mode = false;
        /// <summary>
        /// Index of the message on screen; Show sets it to -1, so the first ShowNextMessage lands
        /// on 0.
        /// </summary>
        private int cur_msg = 0;
        private string[] npc_msgs;

        /// <summary>
        /// Set from outside; while true, Show hides the close button.
        /// </summary>
        private bool confirm_mode = false;

        void InitSingleton()
        {
            instance = this;

            gameObject.SetActive(false);

            btn_close.SetCallback(gameObject, "OnBtnClose");
        }

        public void SetConfirmMode(bool b)
        {
            confirm_mode = b;
        }

        public bool IsConfirmMode()
        {
            return confirm_mode;
        }

        public void Show(UI_QuestList_Icon q_icon)
        {
            qmd = q_icon.qmd;
            RefreshData();

            // The NPC picture stays hidden until PopupNpc has loaded its texture.
            npc_image.gameObject.SetActive(false);

            BgManager.HideMainHud();

            // Setup Character Action
            CharModel cm = MainControl.instance.GetCharModel();
            cm.Start_Quest();

            Transform tr = cm.FindChild("Camera01");
            Transform tr_t = cm.FindChild("Camera01.Target");
            BgManager.instance.main_camera.SetFollowActionTarget(tr, tr_t);    // move camera
            BgManager.instance.Start_Quest();   // change light etc.


            // A quest not yet being performed, or one already completed, opens with the NPC
            // dialogue; a quest in progress shows its info rows at once.
            if(!qmd.IsPerforming() || qmd.IsCompleted())
            {
                // npc message
                info_root.gameObject.SetActive(false);
                npc_msg_root.gameObject.SetActive(true);
                npc_msg_mode = true;
                cur_msg = -1;
                npc_msgs = qmd.GetNpcMessage();
                ShowNextMessage();
            }
            else
            {
                info_root.gameObject.SetActive(true);
                npc_msg_root.gameObject.SetActive(false);
                npc_msg_mode = false;
            }

            // If the popup is already open, no fade-in will end, so the NPC image is started here;
            // otherwise OnFadeEnd starts it after the fade-in.
            if (gameObject.activeSelf) // already popup
            {
                StartCoroutine(PopupNpc());
            }
            else
            {
                gameObject.SetActive(true);
                popup_panel.FadeIn();
                // The input layer is raised only when the popup first opens, and Hide lowers it
                // once, so raise and lower stay paired.
                InputModule.LayerUp();
            }
            // Assigns this popup's controls to the current input layer.
            BaseControl.SetInputLayer(transform, InputModule.layer);

            if(confirm_mode)
            {
                btn_close.gameObject.SetActive(false);
            }
            else
            {
                btn_close.gameObject.SetActive(true);
            }
        }

        public override void Update()
        {
            if (npc_msg_mode)
            {
                // Each released single touch anywhere advances the dialogue by one message and
                // plays the button sound.
                if (InputModule.SingleTouchUp() != null)
                {
                    SoundEffectModule.PlayDefaultButtonTouch();
                    ShowNextMessage();
                }
            }
            else
            {
                base.Update();
            }
        }

        public void ShowNextMessage()
        {
            cur_msg++;

            if (cur_msg == -1)
            {
                cur_msg = 0;
            }

            // Past the last message, for example index 3 of three messages, the info rows fade in,
            // the message box fades out and normal scrolling resumes. An empty message array ends
            // the dialogue on the first call.
            if (cur_msg >= npc_msgs.Length)
            {
                // finish
                info_root.gameObject.SetActive(true);
                info_root.FadeIn();
                npc_msg_root.FadeOut();
                npc_msg_mode = false;
            }
            else
            {
                // Messages are trimmed of surrounding whitespace before display.
                string msg = npc_msgs[cur_msg].Trim();
                npc_msg.SetText(msg);
                npc_name.SetText(qmd.GetNpcName());
            }
        }

        public void Hide()
        {
            // Undoes Show step by step: the input layer, the HUD, the popup fade and BgManager's
            // quest mode, and then the character goes back to standing.
            InputModule.LayerDown();
            BgManager.ShowMainHud();
            popup_panel.FadeOut();
            BgManager.instance.End_Quest();
            MainControl.instance.GetCharModel().Start_Stand();
        }

        public void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
            else
            {
                StartCoroutine(PopupNpc());
            }
        }

        /// <summary>
        /// Loads the NPC icon as an asset, waits a further 0.1 s, then shows the image and plays
        /// its fade-in.
        /// </summary>
        public IEnumerator PopupNpc()
        {
            AssetLoadResult ar = new AssetLoadResult();
            yield return AssetManager.Load(qmd._ref_quest_main.npc_icon, typeof(Texture), AssetType.etc, ar);
            Texture npc_tex = (Texture)ar.obj_result;

            // additional delay
            yield return new WaitForSeconds(0.1f);
            npc_image.SetTexture(npc_tex);

            npc_image.gameObject.SetActive(true);
            // Setting the faded-out state first makes FadeIn start from invisible, even when the
            // image was shown before.
            npc_image_popup.SetFadeOut();
            npc_image_popup.FadeIn();
        }

        void RefreshData()
        {
            // Existing rows are removed first, so the early return below leaves an empty list.
            RemoveAllItems();

            int cur_level = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Level;

            RefQuestMain.RefQuestMain_Record rd = qmd._ref_quest_main;
            if (rd == null)
            {
                Debug.LogError("there is no random quest data for pc level : " + cur_level);
                return;
            }

			List<UI_Quest_ItemBase> list = new List<UI_Quest_ItemBase>();

			UI_Quest_ItemBase control = null;
			// Templates are visited in array order, so quest_infos sets the order of rows on
			// screen. Each template is hidden first and shown again only when it is used as a
			// fixed row.
			foreach( UI_Quest_ItemBase info in quest_infos )
			{
				info.gameObject.SetActive( false );

				if( info.GetType() == typeof(UI_Quest_RewardItem) )
				{
					byte char_class = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Class;
					// One row holds four reward items, so the count is rounded up: 5 items give 2
					// rows, 8 give 2, and 0 gives none.
					int line = Mathf.CeilToInt( (float)rd._GetRewardItemList(char_class).Length/4f );

					for( int i=0; i<line; ++i )
					{
						list.Add( MakeRewardItem(i) );
					}
				}else if( info.GetType() == typeof(UI_Quest_Subject) )
				{
					for( int i=0; i<rd._sub_list.Length; ++i )
					{
						list.Add( MakeSubject(i) );
					}
                }
                else
                {
                    // A fixed reward row is skipped when the quest has no matching reward; for
                    // example, there is no coin row when _reward_coin is null. The coin-and-cash
                    // row needs at least one of the two.
                    if (info.GetType() == typeof(UI_Quest_RewardCoin_n_Cash) && rd._reward_coin == null && rd._reward_cash == null)
                        continue;
                    if (info.GetType() == typeof(UI_Quest_RewardCoin) && rd._reward_coin == null)
                        continue;
                    if (info.GetType() == typeof(UI_Quest_RewardCash) && rd._reward_cash == null)
                        continue;
                    if (info.GetType() == typeof(UI_Quest_RewardExp) && rd._reward_exp == null)
                        continue;
                    if (info.GetType() == typeof(UI_Quest_RewardItemTitle) && rd._GetRewardItemList(GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Class).Length <= 0)
                        continue;
                    // The control row is remembered so the scroll can be pointed at it after the
                    // list is built.
                    if (info.GetType() == typeof(UI_Quest_Control))
                    {
                        control = info;
                    }

                    info.gameObject.SetActive(true);
                    ChildAttachData.AttachToParent(scroll_root, info.transform);
                    list.Add(info);
                }
			}

			foreach( UI_Quest_ItemBase item in list )
			{
				// Every row, pooled or fixed, is filled from the same quest record and quest data;
				// pooled rows also carry the index given when they were spawned.
				item.Setup( rd, qmd );
			}

			// The rows are handed to the base board and laid out before the scroll targets below
			// are set.
			items = list.ToArray();
			PostBuildItemList();

            // A scrollable list first aims a smooth scroll at its end; a control row, when
            // present, is also set as a forced scroll target.
            if (scroll_enable)
            {
                smooth_scroll = true;
                smooth_scroll_target = scroll_end;
            }

			if( control != null )
			{
				force_scroll_to_top = false;
				force_scroll_to_item = control;
			}

			// Auto-selection happens only when the quest is completed, a reward must be chosen,
			// exactly one slot is visible and that slot holds equipment. One visible equipment
			// slot is preselected; two visible slots are left for the player.
			if( qmd.IsCompleted() && this.MustSelectRewardItem() )
			{
				List<UI_Quest_RewardItem_Slot> slot_list = new List<UI_Quest_RewardItem_Slot>();

				//슬롯을 뒤져보며 보여지고 있는 개수와
				//그 중 하나가 선택 가능한지를 알아본다.
				bool selectable = false;
                foreach (UI_Quest_ItemBase b_item in items)
                {
                    if (b_item.GetType() != typeof(UI_Quest_RewardItem))
                        continue;

                    UI_Quest_RewardItem reward_item = b_item as UI_Quest_RewardItem;
                    foreach (UI_Quest_RewardItem_Slot slot in reward_item.slots)
                    {
						if( slot.gameObject.activeSelf == false )
							continue;

						slot_list.Add( slot );
						if( slot.game_item.GetDescType() == E_INVEN_ITEMDESC.I_EQUIPMENT_TYPE )
							selectable = true;
					}
				}

				//슬롯 개수가 1개이고, 선택 가능하다면 선택해준다.
				//더 띄우고 보여주는건...서버에서 1개를 줬다고 연출이 다르더라도 누가누가 얼마나 강제로 뽑혔는지 모르게 하기 위함임.
				if( slot_list.Count == 1 && selectable == true )
				{
					selected_item_slot = slot_list[0];
					selected_item_slot.OnSelected();
					// selected_item is the base board's selection and selected_row is the quest's
					// own; both point at the row that owns the slot.
					selected_item = selected_row = selected_item_slot.reward_item_owner;
				}
			}
        }

        /// <summary>
        /// Spawns a reward row from the pool, parents it under the scroll root and records its row
        /// number in index.
        /// </summary>
        UI_Quest_RewardItem MakeRewardItem(int index)
        {
            GameObject go = Pool.Spawn(quest_info_item.transform).gameObject;
            go.gameObject.SetActive(true);
            ChildAttachData.AttachToParent(scroll_root, go.transform);

            UI_Quest_RewardItem row_item = go.GetComponent<UI_Quest_RewardItem>();
			row_item.index = index;
			return row_item;
        }

		UI_Quest_Subject MakeSubject(int index)
		{
			GameObject go = Pool.Spawn(quest_info_subject.transform).gameObject;
			go.gameObject.SetActive(true);
			ChildAttachData.AttachToParent(scroll_root, go.transform);

			UI_Quest_Subject item = go.GetComponent<UI_Quest_Subject>();
			item.index = index;
			return item;
		}

        /// <summary>
        /// Only pool-spawned reward and subject rows are despawned; fixed template rows stay in the
        /// scene and are hidden by the next RefreshData. The selection references are cleared
        /// before the base cleanup, so none of them points at a despawned row.
        /// </summary>
        public override void RemoveAllItems()
        {
			if( items != null )
			{
				foreach( ScrollBoardItem item in items )
				{
					if( item.GetType() == typeof( UI_Quest_RewardItem ) || 
						item.GetType() == typeof( UI_Quest_Subject )
						)
					{
						Pool.Despawn(item.transform);
					}
				}
				items = null;
				PostBuildItemList();
			}

			selected_row = null;
			selected_item_slot = null;
			down_item = null;

            base.RemoveAllItems();
        }

        void OnBtnClose(ButtonControl b)
        {
            Hide();
        }

        /// <summary>
        /// Looks in the built row list, so it finds the control button only after RefreshData has
        /// run.
        /// </summary>
        public ButtonControl GetControlButton()
        {
            foreach (ScrollBoardItem item in items)
            {
                if (item.GetType() != typeof(UI_Quest_Control))
                    continue;

                UI_Quest_Control qc = (UI_Quest_Control)item;
                return qc.btn;
            }

            return null;
        }

		/// <summary>
		/// Searches the templates instead of the built rows, so it returns the control whether or
		/// not it is currently shown.
		/// </summary>
		public UI_Quest_Control GetQuestControl()
		{
			foreach( UI_Quest_ItemBase item in quest_infos )
			{
				if( item.GetType() != typeof(UI_Quest_Control) ) 
					continue;

				return (UI_Quest_Control)item;
			}
			return null;
		}

		#region RewardItem Clip

		/// <summary>
		/// A press highlights a slot only when the touch starts inside the clipper on a collider,
		/// and the quest allows choosing a reward and is completed.
		/// </summary>
		protected override void OnTouchDown()
		{
			if( items == null )
				return;
			if( clipper.IsTouchInside(first_touch) == false )
				return;
			if( col_start == null )
				return;

			if( qmd._ref_quest_main._reward_item_selectable == false )
				return;

			if( qmd.IsCompleted() == false )
				return;

			//처음 누른 녀석을 저장해둔다.
			if( down_item != null )
			{
				// Any slot still pressed from before is released first, so at most one slot shows
				// the pressed state.
				down_item.OnUp();
				down_item = null;
			}
			// Finds the slot whose collider is col_start, the collider hit when the touch began,
			// and stops both loops at the first match.
			foreach (ScrollBoardItem item in items)
            {
                if (item.GetType() != typeof(UI_Quest_RewardItem))
                    continue;

                UI_Quest_RewardItem reward_item = item as UI_Quest_RewardItem;
                foreach (UI_Quest_RewardItem_Slot slot in reward_item.slots)
                {
					if( slot.col == col_start )
					{
						slot.OnDown();
						down_item = slot;
						break;
					}
				}
				if( down_item != null )
					break;
			}
		}

		protected override void OnTouchUp()
		{
			if( down_item != null )
			{
				down_item.OnUp();
				down_item = null;
			}
		}

		/// <summary>
		/// A click counts only when the collider under the release point is col_start, meaning the
		/// touch began and ended on the same slot.
		/// </summary>
		protected override void Process_ItemClick(TouchData touch)
		{
			if (items == null)
				return;
			if (clipper.IsTouchInside(touch) == false)
				return;

			Collider col = InputModule.HitCollider(touch.pos);
			if (col_start == null || col != col_start)
				return;

			if (qmd._ref_quest_main._reward_item_selectable == false)
				return;

			if (qmd.IsCompleted() == false)
				return;

			UI_Quest_RewardItem_Slot reward_item_slot = null;

			foreach (ScrollBoardItem item in items)
			{
				if (item.GetType() != typeof(UI_Quest_RewardItem))
					continue;

				UI_Quest_RewardItem row_item = item as UI_Quest_RewardItem;
				foreach (UI_Quest_RewardItem_Slot slot in row_item.slots)
				{
					if (slot.col == col_start)
					{
						reward_item_slot = slot;
						break;
					}
				}
				if (reward_item_slot != null)
				{
					break;
				}
			}

			// Clicking the slot that is already selected changes nothing here; deselection goes
			// through OnSameSlotSelClicked.
			if (reward_item_slot != null && reward_item_slot != selected_item_slot)
			{
				OnSlotSelChanged(reward_item_slot);
			}
		}
		
		/// <summary>
		/// The old slot is deselected and the old row's description detached before the new slot is
		/// selected, so the previous row does not keep its description.
		/// </summary>
		public virtual void OnSlotSelChanged(UI_Quest_RewardItem_Slot new_slot)
		{
			// deselect prev item
			if (selected_item_slot != null)
				selected_item_slot.OnDeselected();

			if (selected_row != null)
				selected_row.DetachDesc();

			// select new item
			new_slot.OnSelected();
			selected_item_slot = new_slot;
			selected_item = selected_row = new_slot.reward_item_owner;
		}

		/// <summary>
		/// Needs a current selection, because selected_row and selected_item_slot are used without
		/// null checks; afterwards the list scrolls back to the top instead of to an item.
		/// </summary>
		public virtual void OnSameSlotSelClicked()
		{
			// destroy and deselect item
			selected_row.DetachDesc();
			selected_item_slot.OnDeselected();
			selected_item_slot = null;
			selected_item = selected_row = null;

			// first sel to top
			force_scroll_to_item = null;
			force_scroll_to_top = true;
		}

		/// <summary>
		/// True only when the quest allows choosing a reward item and the current character's class
		/// has at least one reward item.
		/// </summary>
		public bool MustSelectRewardItem()
		{
			if( qmd._ref_quest_main._reward_item_selectable == false )
				return false;

			byte char_class = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Class;
			if( qmd._ref_quest_main._GetRewardItemList(char_class).Length <= 0 )
				return false;

			return true;
		}

		public UI_Quest_RewardItem_Slot GetSelectedItemSlot()
		{
			return selected_item_slot;
		}

		#endregion
    }
}

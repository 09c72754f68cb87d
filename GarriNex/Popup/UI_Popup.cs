/*
 * Shows one reusable modal popup with a title, a message and one or two action buttons, and sends
 * the player's answer back to game code. Each static Spawn_ method stores what its answer will
 * need on the shared instance, then calls Show with the name of a private result method. When a
 * button is clicked, OnBtnClick invokes that method by name through SendMessage, passing a bool
 * that is true only when the clicked button is named "btn_other". Result methods act on the answer
 * and call FadeOut, which lowers the input layer that FadeIn raised. Several spawners are
 * coroutines that poll a static flag every 0.1 s until their result method sets it, so the caller
 * can wait for the answer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using TelteLor.Audio;
using GarriNex.MainUI;
using GarriNex.Field;
using GarriNex.SandBox;

namespace GarriNex.Popup
{
	/// <summary>
	/// Every static spawner writes into the single shared instance. A second popup shown before the
	/// first is answered therefore replaces the pending callback name and any stored item, friend,
	/// rune or guardian fields.
	/// </summary>
	public class UI_Popup : PopupPanel
	{
		/// <summary>
		/// Set by Show on every call. Several spawners pass string.Empty here to get a popup with
		/// no title text.
		/// </summary>
		public TextLabel title;
		public TextLabel desc;
		/// <summary>
		/// Indices 0 to 2 are action buttons and index 3 is the close button. Show uses index 0
		/// alone for one-button popups and indices 1 and 2 for two-button popups, and
		/// HideCloseButton hides index 3. Show also compares the input layer of index 3 with
		/// InputModule.layer to tell whether this popup is the one currently on top.
		/// </summary>
		public ButtonControl[] buttons;
		/// <summary>
		/// Parallel to buttons by index: button_images[i] and button_texts[i] style buttons[i], so
		/// all three arrays must keep the same order.
		/// </summary>
		public FrameBoard[] button_images;
		public TextLabel[] button_texts;
		/// <summary>
		/// Indexed by the integer value of a PopupButton color, so its order must match the order
		/// of that enum.
		/// </summary>
		public Texture[] button_colors;

		/// <summary>
		/// FadeIn saves the chat plus button's input layer here and FadeOut puts it back, so that
		/// button can't be pressed while the popup is open.
		/// </summary>
		private int chat_input_layer;
		/// <summary>
		/// Name of the method that OnBtnClick calls through SendMessage. When it is null, a button
		/// click only fades the popup out.
		/// </summary>
		private string callback_method = null;

		/// <summary>
		/// Read without a null check by every static Spawn_ method, so it must be set before any of
		/// them runs.
		/// </summary>
		public static UI_Popup instance;

		// 인벤토리 아이템 삭제
		private long break_item_uid;
		/// <summary>
		/// Passed unchanged to BreakItemReq as its storage type; see BACK_INVEN and BACK_INVEN_STO.
		/// </summary>
		private int storage_type;

		private int training_learn_passive_skill_id;

		/// <summary>
		/// Every Show resets this to false, and only Spawn_LeaveField sets it to true after showing
		/// its popup. It is therefore true only while the current popup is the leave-field prompt.
		/// </summary>
		public bool leave_field_popup = false;

		public string client_url;

		// 상점 아이템 구매
		// 캐시샵 구매한 상품의 종류(캐시샵 내 카테고리 순서)
		private long sell_item_uid;

		/// <summary>
		/// Stored by the cash-shop overload of Spawn_NotEnoughMoney so that OnResult_NotEnoughMoney
		/// knows which shop category to open.
		/// </summary>
		private UI_CashShop.Category_Type cash_shop_show_type = UI_CashShop.Category_Type.None;
		/// <summary>
		/// Page passed to ShowCategoryItem when OnResult_NotEnoughMoney opens the older cash shop.
		/// </summary>
		private byte item_page = 0;

		private UI_PremiumShop.Category_Type premium_shop_show_type = UI_PremiumShop.Category_Type.None;

		// 업적 보상 수령
		public UserAchievementData claim_prize_achievement_data = null;

		public string account_id;
		public string account_type;

		// 강화 & 장비 분해
		public GameItem target_item;
		private string decompose_item_name = string.Empty;
		private long decompose_item_uid = 0L;

		// 용병 경고 팝업
		public Guardian target_guardian;

		/* 콘텐츠 */
		// 친구 초대
		private UI_InviteFriends_Item invite_friend_slot;

		// 친구 정보 (하트 선물하기)
		private UI_FriendInfo_Item friend_info_slot;

		/* 룬 장착 */
		// 룬 장착시, 해당 슬롯에 장착되어 있는 룬의 옵션과 겹칠 경우 /장착 룬이 교체된다는 경고창
		public GameItem reg_rune;
		/// <summary>
		/// Slot index for reg_rune. OnRuneForceOverlapEquip clears both fields, to null and 0,
		/// whatever the answer.
		/// </summary>
		public short slot_index = 0;

		public override void Start()
		{
			base.Start();
		}

		/// <summary>
		/// The order matters. The chat plus button is moved to layer 0, then the global layer is
		/// raised, then every control under this popup is put on the new top layer, so only the
		/// popup takes input. FadeOut undoes these steps in reverse order.
		/// </summary>
		public override void FadeIn()
		{
			base.FadeIn();

			if( UI_Chat.instance != null )
			{
				chat_input_layer = UI_Chat.instance.btn_plus.input_layer;
				UI_Chat.instance.btn_plus.SetInputLayer(0);
			}

			/* 유저 인터페이스 입력 조정 */
			InputModule.LayerUp();

			BaseControl.SetInputLayer(transform, InputModule.layer);
		}

		/// <summary>
		/// Must pair with exactly one FadeIn. Each call lowers the input layer once, matching the
		/// single raise that FadeIn made.
		/// </summary>
		public override void FadeOut()
		{
			/* 유저 인터페이스 입력 초기화 */
			InputModule.LayerDown();

			if( UI_Chat.instance != null )
				UI_Chat.instance.btn_plus.SetInputLayer(chat_input_layer);

			base.FadeOut();
		}

		// 플레임 모듈 페이드인/아웃 종료 이벤트 함수
		private void OnFadeEnd(bool is_fade_out)
		{
			// Once a fade-out ends, the whole popup object is deactivated. Show relies on
			// activeSelf to tell whether the popup is still open.
			if(is_fade_out)
			{
				gameObject.SetActive(false);
			}
			else
			{

			}
		}

		/// <summary>
		/// Every control under the popup is disabled first, so a second tap can't deliver the
		/// answer twice while a result method is still running; Show enables them again. The bool
		/// passed is true only for the button named "btn_other".
		/// </summary>
		private void OnBtnClick(ButtonControl b)
		{
			BaseControl.EnableControl(transform, false);

			if( callback_method != null )
				SendMessage(callback_method, (b.name == "btn_other"));
			else
				FadeOut();
		}

		/// <summary>
		/// Keeps only the first instance: any later copy destroys its own game object. The kept
		/// instance starts inactive until Show turns it on.
		/// </summary>
		private void InitSingleton()
		{
			// singleton 초기화
			if( instance != null )
			{
				Destroy(gameObject);
				return;
			}

			instance = this;

			// 비활성화
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Shared preset button lists passed to Show. These are static arrays, so changing an
		/// element changes every popup that uses them.
		/// </summary>
		public static PopupButton[] btns_yes_no = new PopupButton[]{ PopupButton.btn_yes, PopupButton.btn_no };
		public static PopupButton[] btns_ok_red = new PopupButton[]{ PopupButton.btn_ok_red };
		public static PopupButton[] btns_ok_yellow = new PopupButton[]{ PopupButton.btn_ok_yellow };
		public static PopupButton[] btns_ok_blue = new PopupButton[]{ PopupButton.btn_ok_blue };

		/* 팝업 show 함수 process 순서
		 * once per time
		 * process popup layer up
		 * activate objects
		 * synchronize with popup object
		 * activate fade in
		 */

		// 팝업 표시
		private void Show(string cm, string t, string m, PopupButton[] bs)
		{
			// Cleared on every show because only Spawn_LeaveField sets it back to true, and it
			// does so after this call returns.
			this.leave_field_popup = false;

            // If this popup is already open on the top layer and not fading out, one layer is
            // dropped first, because FadeIn below raises it again. Without this step a re-show
            // would leave the layer one step higher than the single FadeOut can undo.
            if (gameObject.activeSelf && !IsFadingOut() && buttons[3].input_layer == InputModule.layer)
            {
                InputModule.LayerDown();
            }

            gameObject.SetActive(true);

			BaseControl.EnableControl(this.transform, true);

			// Every button is rewired to OnBtnClick, hidden and re-enabled. Only the buttons the
			// layout needs are then shown again.
			foreach(ButtonControl btn in buttons)
			{
				btn.SetCallback(gameObject, "OnBtnClick");
				btn.gameObject.SetActive(false);
				btn.btn_enable = true;
			}

			this.title.SetText(t);
			this.desc.SetText(m);
			this.callback_method = cm;

			// The close button is shown by default. Blocking spawners hide it afterwards, either
			// with HideCloseButton or by deactivating buttons[3] directly.
			this.buttons[3].gameObject.SetActive(true);
			// A button list of any other length shows no action button at all, leaving only the
			// close button.
			if( bs.Length == 1 )
			{
				buttons[0].gameObject.SetActive(true);
				buttons[1].gameObject.SetActive(false);
				buttons[2].gameObject.SetActive(false);
				button_images[0].SetTexture( button_colors[ (int)bs[0].color ] );
				button_texts[0].SetText(MultiLangTable.GetString(bs[0].text));
				// The inherited synced_back_button is set to the only button here. In the
				// two-button layout below it is set to the second listed button, which for
				// btns_yes_no is the no button.
				synced_back_button = buttons[0];
			}
			else if( bs.Length == 2 )
			{
				buttons[0].gameObject.SetActive(false);
				buttons[1].gameObject.SetActive(true);
				buttons[2].gameObject.SetActive(true);
				button_images[1].SetTexture( button_colors[ (int)bs[0].color ] );
				button_images[2].SetTexture( button_colors[ (int)bs[1].color ] );
				button_texts[1].SetText(MultiLangTable.GetString(bs[0].text));
				button_texts[2].SetText(MultiLangTable.GetString(bs[1].text));
				synced_back_button = buttons[2];
			}

			// FadeIn runs last, so the input-layer change applies to the buttons in their final
			// active state.
			FadeIn();
		}

		private void HideCloseButton()
		{
			this.buttons[3].gameObject.SetActive(false);
		}

		// storage_type of BreakItemReq: 1 the character's inventory, 2 the storage.
		public const int BACK_INVEN = 1;
		public const int BACK_INVEN_STO = 2;

		// 아이템 삭제: 아이템 폐기 시 확인 팝업
		public static void Spawn_BreakItem(GameItem item, int storage_type)
		{
			// The uid and storage type are kept on the instance because the answer arrives later,
			// in OnResult_BreakItem.
			instance.break_item_uid = item.ItemUid;
			instance.storage_type = storage_type;

			instance.Show("OnResult_BreakItem", MultiLangTable.GetString("POPUP_ITEM_REMOVE_TITLE"), MultiLangTable.GetString("POPUP_ITEM_REMOVE_DESCRIPTION", item.GetName()), btns_yes_no);
		}

		// 아이템 삭제 확인 팝업 콜백
		private IEnumerator OnResult_BreakItem(bool confirm)
		{
			if(confirm == true)
			{
				// 아이템 삭제 On/Off 알아서 해줌.
				JsonDic result = new JsonDic();
				// The request runs to completion before the popup fades out. Its result dictionary
				// is not read here.
				yield return GarriNexSandBox.instance.BreakItemReq(storage_type, break_item_uid, result);
			}

			FadeOut();
		}

		// 아이템 장착 불가 경고
		public static void Spawn_CannotEquip()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_ITEM_EQUIP_FAIL_TITLE"), MultiLangTable.GetString("POPUP_ITEM_EQUIP_FAIL_DESCRIPTION"), btns_ok_red);
		}

		// 배틀 입장 경고
		public static void Spawn_BattleEnterWarning(string msg)
		{
			instance.Show("OnResult_BattleEnter", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), msg, btns_yes_no);
		}

		// 배틀 입장 확인 팝업 콜백
		private IEnumerator OnResult_BattleEnter(bool confirm)
		{
			if(confirm == true)
			{
				// ForceEnter is reached only on confirm; the popup closes either way.
				UI_Stage_Deck_Select.instance.ForceEnter();
			}

			// 거절 or 확인 이후 팝업창 닫힘.
			FadeOut();
			yield break;
		}

		// 훈련 모드 : 일정 수 이상 장착 마법을 배우려고 할 경우
		public static void Spawn_Training_EverySlotOccupied()
		{
			instance.Show(null, string.Empty, MultiLangTable.GetString("POPUP_TRAINING_SCARECROW_USE_DESCRIPTION"), btns_ok_red);
		}

		// 훈련 모드 : 패시브 마법 배우기
		public static void Spawn_Training_LearnPassive(SkillPassive pc_skill)
		{
		}

		// 훈련 모드 : 패시브 마법 배우기 콜백 함수
		private IEnumerator OnResult_Training_LearnPassive(bool confirm)
		{
			yield break;
		}

		// 훈련 모드 : 패시브 마법 레벨업
		public static void Spawn_Training_GarriNexPassive(SkillPassive pc_skill)
		{
		}

		private IEnumerator OnResult_Training_GarriNexPassive(bool confirm)
		{
			yield break;
		}

		// 제조 : 재료가 부족할 경우
		public static void Spawn_Craft_NotEnouth_Material(string item_name)
		{
			instance.Show(null, string.Empty, MultiLangTable.GetString("POPUP_ALCHEMY_TABLE_STUFF_SHORT_DESCRIPTION", item_name), btns_ok_red);
		}

		// 메인화면으로 돌아가기
		public static void Spawn_LeaveField()
		{
			// PvP fields get the PvP texts, and friend battles within PvP get their own
			// description. All three variants share the same Leave/Cancel buttons and the same
			// callback.
			if (FieldControl.instance.GetBattleMode() == FieldBattleMode.PVP)
			{
				if (FieldControl.instance.GetBattleContext().friend_battle)
				{
					instance.Show(
						"OnResult_LeaveField",
						MultiLangTable.GetString("POPUP_FIELD_LEAVE_TITLE_PVP"),
						MultiLangTable.GetString("POPUP_FIELD_LEAVE_DESCRIPTION_FRIEND_PVP"),
						new PopupButton[] {
							new PopupButton( ButtonColor.Red, "POPUP_FIELD_LEAVE_BUTTON_LEAVE" ),
							new PopupButton( ButtonColor.Blue, "POPUP_FIELD_LEAVE_BUTTON_CANCEL" )
						}
					);
				}
				else
				{
					instance.Show(
						"OnResult_LeaveField",
						MultiLangTable.GetString("POPUP_FIELD_LEAVE_TITLE_PVP"),
						MultiLangTable.GetString("POPUP_FIELD_LEAVE_DESCRIPTION_PVP"),
						new PopupButton[] {
							new PopupButton( ButtonColor.Red, "POPUP_FIELD_LEAVE_BUTTON_LEAVE" ),
							new PopupButton( ButtonColor.Blue, "POPUP_FIELD_LEAVE_BUTTON_CANCEL" )
						}
					);
				}
			}
			else
			{
				instance.Show(
					"OnResult_LeaveField",
					MultiLangTable.GetString("POPUP_FIELD_LEAVE_TITLE"),
					MultiLangTable.GetString("POPUP_FIELD_LEAVE_DESCRIPTION"),
		            new PopupButton[] {
		                new PopupButton( ButtonColor.Red, "POPUP_FIELD_LEAVE_BUTTON_LEAVE" ),
		                new PopupButton( ButtonColor.Blue, "POPUP_FIELD_LEAVE_BUTTON_CANCEL" )
		           }
				);
			}

			// Set after Show returns, because Show resets this flag to false.
			instance.leave_field_popup = true;
		}

		private void OnResult_LeaveField(bool confirm)
		{
			// The popup fades before the field reacts. On confirm the field is stopped, the skill
			// screen's exit button is disabled and the scene-change back button is locked.
			// FieldControl receives LeaveField_Result with the answer in both cases.
			FadeOut();

			if (confirm)
			{
				FieldControl.instance.SetAllStop();
				UI_SelectSkill.instance.btn_exit.btn_enable = false;

				AlphaFader.SceneChangeBackButtonLock = true;
			}

			FieldControl.instance.SendMessage("LeaveField_Result", confirm);
		}

		// 게임아이템 구매 실패
		public static void Spawn_BuyFail(string result)
		{
			instance.Show(null, "BuyFail", "Fail to buy : " + result, btns_ok_red);
		}

		// 게임아이템 판매
		public static void Spawn_SellItem(GameItem item, int storage_type)
		{
			// Only the item uid is kept for the sell request in OnResult_SellItem.
			instance.sell_item_uid = item.ItemUid;
			instance.Show("OnResult_SellItem", MultiLangTable.GetString("POPUP_SHOP_SELL_TITLE"), MultiLangTable.GetString("INVENTORY_ITEM_SELL_CONFIRM", item.GetName()), btns_yes_no);
		}

		// 게임아이템 판매 콜백
		private IEnumerator OnResult_SellItem(bool confirm)
		{
			if(confirm == true)
			{
				JsonDic result = new JsonDic();

				int count = 1;	// 항상 1개씩밖에 못 팜.(개수 선택이 없습니다.)
				yield return GarriNexSandBox.instance.SellPrivateShopItemV1Req(result, instance.sell_item_uid, count);

				// On "ok" a pay sound plays. Any other result string is shown through
				// Spawn_SellFail after this popup starts fading out.
				if(result.GetString("result") == "ok")
				{
					// 판매 성공
					SoundEffectModule.PlayFromResources("audio_common/effect_default_pay_02", 0.0f);

					FadeOut();
				}
				else
				{
					FadeOut();
					Spawn_SellFail(result.GetString("result"));
				}
			}
			else
			{
				FadeOut();
			}

			yield break;
		}

		// 게임아이템 판매 실패
		public static void Spawn_SellFail(string result)
		{
			instance.Show(null, "SellFail", "Fail to sell : " + result, btns_ok_red);
		}

		// 에너지 부족
		public static void Spawn_NotEnoughEnergy()
		{
			instance.Show("OnSpawn_NotEnoughEnergy", MultiLangTable.GetString("POPUP_NOT_ENOUGH_ENERGY_TITLE"), MultiLangTable.GetString("SERR_START_BATTLE_NOT_ENOUGH_ENERGY_WITH_BUY"), btns_yes_no);
		}

		private void OnSpawn_NotEnoughEnergy(bool confirm)
		{
			FadeOut();

			if(confirm == true)
			{
				// With the goblin_shop patch, the amount of missing energy decides whether a
				// purchase popup opens. Without the patch, the cash shop opens on its ETC
				// category, page 0.
				if(VersionConfig.IsPatchApplied("goblin_shop") == true)
				{
					PlayerCharacter cur_char = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
					// Missing energy, for example a maximum of 50 and a current 30 gives 20. At 0
					// or below nothing opens, even on confirm.
					int need_count = cur_char.GetMaxEnergy() - cur_char.Energy;

					if(need_count > 0)
					{
						// If no record is found, the popup closes and nothing else is shown.
						RefShopPremium.RefShopPremium_Record price_data = RefShopPremium.GetInstance().FindRefData(40, 100);

						if(price_data != null)
						{
							// The record's fields are widened to long and passed to the buy popup
							// under fixed keys.
							Dictionary<string, long> _meta = new Dictionary<string, long>();
							_meta["product_ref_id"] = (long)price_data.product_ref_id;
							_meta["cost"] = (long)price_data.price;
							_meta["coin_type"] = (long)price_data.coin_type;
							_meta["item_count"] = (long)price_data.count;
							_meta["product_type"] = (long)price_data.product_type;
							_meta["category"] = (long)price_data.category;

							UI_Popup_Buy.Spawn_BuyCashItem(UI_Popup_Buy.MsgBoxType.Cash_Shop, _meta);
						}
					}
				}
				else
				{
					UI_CashShop.instance.Show();
					UI_CashShop.instance.ShowCategoryItem(UI_CashShop.Category_Type.ETC, 0);
				}
			}
		}

		public static void Spawn_CommonAlert(string str, string title = null, string cm = null)
		{
			// A null title falls back to the POPUP_TITLE_CONFIRM text. cm names a method that
			// SendMessage will look for on this popup's game object.
			instance.Show(cm, title ?? MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), str, btns_ok_red);
		}

		public static void Spawn_CommonConfirm(string str)
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), str, btns_ok_yellow);
		}

		// 보통의 send 요청이 에러가 났을 때 뿌려줌.
		public static void Spawn_CommonSendReqError(string str)
		{
			// Unlike Spawn_CommonAlert, str here is a text key that is looked up, not display
			// text.
			instance.Show(null, MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString(str), btns_ok_red);
		}

		// PVP 도전 Confirm
		public static void Spawn_ConfirmRequestFriend()
		{
			instance.Show("OnSpawn_ConfirmRequestFriend", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_CONFIRM_REQUEST_FRIEND"), btns_ok_yellow);
		}

		private void OnSpawn_ConfirmRequestFriend(bool confirm)
		{
			// Closes the popup and refreshes the recommended friends list, whatever the answer.
			FadeOut();
			UI_FriendInfo.instance.ResetRecommendFriends();
		}

		private void PlayNeedMoreMoneySound()
		{
			// Plays a class-specific voice only when MainControl exists. Any other class value
			// plays nothing.
			if( MainControl.instance != null )
			{
				if( MainControl.instance.GetCharModel().char_data.Class == (int)ClassType.WARRIOR )
					SoundEffectModule.PlayFromResources("audio_common/warrior@more_money", 0.5f);
				else if( MainControl.instance.GetCharModel().char_data.Class == (int)ClassType.ARCHER )
					SoundEffectModule.PlayFromResources("audio_common/archer@more_money", 0.5f);
				else if( MainControl.instance.GetCharModel().char_data.Class == (int)ClassType.SORCERESS )
					SoundEffectModule.PlayFromResources("audio_common/sorceress@more_money", 0.5f);
			}

		}

		// 돈이 부족할 경우
		public static void Spawn_NotEnoughMoney(string msg, UI_CashShop.Category_Type type_not_enough, byte page = 0)
		{
			// The sound plays before the popup is shown. The category and page are stored for
			// OnResult_NotEnoughMoney.
			instance.PlayNeedMoreMoneySound();
			instance.cash_shop_show_type = type_not_enough;
			instance.item_page = page;

			instance.Show("OnResult_NotEnoughMoney", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), msg, btns_yes_no);
		}

		private IEnumerator OnResult_NotEnoughMoney(bool confirm)
		{
			FadeOut();

			if(confirm == true)
			{
				// With goblin_shop the premium shop opens instead, and item_page is ignored. Only
				// Gold and Ruby are mapped; any other cash category opens the premium shop with
				// None.
				if(VersionConfig.IsPatchApplied("goblin_shop") == true)
				{
					UI_PremiumShop.Category_Type tp = UI_PremiumShop.Category_Type.None;
					switch(cash_shop_show_type)
					{
					case UI_CashShop.Category_Type.Gold:
						tp = UI_PremiumShop.Category_Type.Gold;
						break;
					case UI_CashShop.Category_Type.Ruby:
						tp = UI_PremiumShop.Category_Type.Ruby;
						break;
					}

					UI_PremiumShop.instance.ShowCategory(tp);
				}
				else
				{
					UI_CashShop.instance.Show();
					UI_CashShop.instance.ShowCategoryItem(cash_shop_show_type, item_page);
				}
			}

			yield break;
		}

		/// <summary>
		/// Overload for the premium shop. Its category is passed straight to
		/// OnResult_NotEnoughForPremium with no mapping.
		/// </summary>
		public static void Spawn_NotEnoughMoney(string msg, UI_PremiumShop.Category_Type type_not_enough)
		{
			instance.PlayNeedMoreMoneySound();
			instance.premium_shop_show_type = type_not_enough;

			instance.Show("OnResult_NotEnoughForPremium", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), msg, btns_yes_no);
		}

		private IEnumerator OnResult_NotEnoughForPremium(bool confirm)
		{
			FadeOut();

			if(confirm == true)
			{
				UI_PremiumShop.instance.ShowCategory(premium_shop_show_type);
			}

			yield break;
		}

		// 부활 포션 금액이 부족할 경우
		public static void Spawn_NotEnoughRevivePotion()
		{
			// SendMessage finds the result method by name, so this string must match the method
			// name exactly, including its lower-case r.
			instance.Show("OnResult_NotEnoughrevivePotion", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_NOT_ENOUGH_REVIVE_POTION"), btns_yes_no);
		}

		// 부활 포션 금액 부족 후 상점 충전 결과창
		private IEnumerator OnResult_NotEnoughrevivePotion(bool confirm)
		{
			FadeOut();

			if(confirm == true)
			{
				UI_CashShop.instance.Show();
				UI_CashShop.instance.ShowCategoryItem(UI_CashShop.Category_Type.ETC, 0);
			}

			yield break;
		}

		public static void Spawn_AutoSkillLocked()
		{
			// The unlock level read from RefConfig is formatted into the description text.
			instance.Show(null, MultiLangTable.GetString("POPUP_AUTOSKILL_LOCKED_TITLE"), MultiLangTable.GetString("POPUP_AUTOSKILL_LOCKED_DESC", RefConfig.GetInstance().GetInt("auto_battle_unlock_level")), btns_ok_red);
		}

		// 스테이지 클리어 안해서??
		public static void Spawn_AutoSkillLocked_NotCleared()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_AUTOSKILL_LOCKED_TITLE_NOT_CLEAR"), MultiLangTable.GetString("POPUP_AUTOSKILL_LOCKED_DESC_NOT_CLEAR", RefConfig.GetInstance().GetInt("auto_battle_unlock_level")), btns_ok_red);
		}

		// 도전모드
		public static void Spawn_ChallengeModeLocked()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_CHALLENGE_LOCKED_TITLE"), MultiLangTable.GetString("POPUP_CHALLENGE_LOCKED_DESC", RefConfig.GetInstance().GetInt("challenge_mode_unlock_level")), btns_ok_red);
		}

		// 공동경쟁던전 레이드모드
		public static void Spawn_CoOpLocked()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_COOP_LOCKED_TITLE"), MultiLangTable.GetString("POPUP_COOP_LOCKED_DESC", RefConfig.GetInstance().GetInt("raid_dungeon_unlock_level")), btns_ok_red);
		}

		// 쿠폰 사용 레벨제한
		public static void Spawn_CouponLocked()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_COUPON_LOCKED_TITLE"), MultiLangTable.GetString("POPUP_COUPON_LOCKED_DESC"), btns_ok_red);
		}

		public static void Spawn_MustSelectRewardItem()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_QUEST_REWARD_SELECT_TITLE"), MultiLangTable.GetString("POPUP_QUEST_REWARD_SELECT_DESCRIPTION"), btns_ok_red);
		}

		// 게임 종료 확인 팝업 표시
		public static void Spawn_QuitGame()
		{
			// No quit prompt is shown while the tutorial is active, when AlphaFader consumes the
			// back press, when BgManager is missing, outside the Swipe and Pub steps, or while the
			// input layer is above 0.
			if (UI_Tutorial.instance.gameObject.activeSelf)
				return;

		    if (AlphaFader.ApplyBackButton())
		        return;

		    if (BgManager.instance == null)
		        return;

            if( BgManager.instance.GetStep() == BgManager.Step.Swipe ||
                BgManager.instance.GetStep() == BgManager.Step.Pub )
            {
                if (InputModule.layer == 0)
                {
                    instance.Show("OnResult_QuitGame", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_QUIT_DESC"), btns_yes_no);
                }
            }
		}

		// 게임 종료 확인 팝업 콜백
		private void OnResult_QuitGame(bool confirm)
		{
			// On confirm the app quits without fading the popup first.
			if(confirm == true)
			{
				Application.Quit();
			}
			else
			{
				FadeOut();
			}
		}

		// 시작 실패 처리
		public static void Spawn_StartupFail(string desc, params object[] objs)
		{
			instance.Show("OnResult_StartupFail", MultiLangTable.GetString("POPUP_STARTUP_FAIL_TITLE"), MultiLangTable.GetString(desc, objs), btns_ok_red);
		}

		private void OnResult_StartupFail(bool confirm)
		{
			// On Android the OK button quits the app; on other platforms the popup just closes.
			if( Application.platform == RuntimePlatform.Android)
			{
				Application.Quit();
			}
			else
			{
				FadeOut();
			}
		}

		/* 네트워크 에러 발생 시 처리 */
		private static bool login_popup_end = false;
		/// <summary>
		/// Blocks its caller until the popup's only button is pressed; the close button is hidden
		/// so there is no other way out. login_popup_end is shared with Spawn_InvalidProtocol and
		/// Spawn_ServerUnderInspection, so starting any of them resets the wait of another still
		/// running.
		/// </summary>
		public static IEnumerator Spawn_LoginFail(string result)
		{
			login_popup_end = false;

			instance.Show("OnSpawn_LoginFail", MultiLangTable.GetString("POPUP_LOGIN_FAIL_TITLE"), MultiLangTable.GetString(result),
				new PopupButton[] {
					new PopupButton( ButtonColor.Blue, "POPUP_NETWORK_ERROR_BUTTON_RETRY" ),
				}
			);

			instance.HideCloseButton();
			while(!login_popup_end)
				yield return new WaitForSeconds(0.1f);
		}

		private void OnSpawn_LoginFail(bool confirm)
		{
			login_popup_end = true;
			FadeOut();
		}

		/// <summary>
		/// The URL is stored for the result method, which opens it and then holds the caller for
		/// another 60 seconds before releasing the wait.
		/// </summary>
		public static IEnumerator Spawn_InvalidProtocol(string url)
		{
			login_popup_end = false;
			instance.client_url = url;

			instance.Show("OnSpawn_InvalidProtocol", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_LOGIN_FAIL_INVALID_PROTOCOL"),
				new PopupButton[] {
					new PopupButton( ButtonColor.Blue, "POPUP_NETWORK_ERROR_BUTTON_RETRY" ),
				}
			);

			instance.HideCloseButton();
			while(!login_popup_end)
				yield return new WaitForSeconds(0.1f);

		}

		private IEnumerator OnSpawn_InvalidProtocol(bool confirm)
		{
			FadeOut();
			// The URL is read through instance, which is this object once the singleton is set.
			Application.OpenURL(instance.client_url);
			yield return new WaitForSeconds(60.0f);

			login_popup_end = true;
		}

		// 서버 점검 팝업
		public static IEnumerator Spawn_ServerUnderInspection(string str_msg)
		{
			login_popup_end = false;

			// An empty message falls back to the localized under-inspection text. A null str_msg
			// would fail at the Length check.
			if(str_msg.Length > 0)
			{
				instance.Show("OnSpawn_ServerUnderInspection", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), str_msg,
					new PopupButton[] {
						new PopupButton( ButtonColor.Blue, "POPUP_NETWORK_ERROR_BUTTON_RETRY" ),
					}
				);

			}
			else
			{
				instance.Show("OnSpawn_ServerUnderInspection", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_LOGIN_FAIL_SEVER_UNDER_INSPECTION"),
					new PopupButton[] {
						new PopupButton( ButtonColor.Blue, "POPUP_NETWORK_ERROR_BUTTON_RETRY" ),
					}
				);
			}

			instance.buttons[3].gameObject.SetActive(false);
			while(!login_popup_end)
				yield return new WaitForSeconds(0.1f);
		}

		private IEnumerator OnSpawn_ServerUnderInspection(bool confirm)
		{
			FadeOut();
			// The waiting caller resumes about one second after the fade-out starts.
			yield return new WaitForSeconds(1.0f);
			login_popup_end = true;
		}


		private static bool networkerror_popup_closed = false;
		public static IEnumerator Spawn_NetworkError(string extra_info, bool retry)
		{
			// When input collision is off or collision filters are set, no popup is shown. The
			// caller is held for one second and then released.
			if( InputModule.enable_collision == false || InputModule.col_filters != null )
			{
				yield return new WaitForSeconds(1.0f);
				yield break;
			}

			// A null extra_info is replaced with string.Empty before it is formatted into the
			// message.
			if( extra_info == null )
				extra_info = string.Empty;

			networkerror_popup_closed = false;

			// retry only changes the button label between Retry and Exit. Both labels lead to
			// OnResult_NetworkError, and the caller decides what to do next.
			if( retry )
			{
				instance.Show("OnResult_NetworkError", MultiLangTable.GetString("POPUP_NETWORK_ERROR_TITLE"), MultiLangTable.GetString("POPUP_NETWORK_ERROR_DESC", extra_info),
					new PopupButton[] {
						new PopupButton( ButtonColor.Blue, "POPUP_NETWORK_ERROR_BUTTON_RETRY" ),
					}
				);
			}
			else
			{

				instance.Show("OnResult_NetworkError", MultiLangTable.GetString("POPUP_NETWORK_ERROR_TITLE"), MultiLangTable.GetString("POPUP_NETWORK_ERROR_DESC", extra_info),
					new PopupButton[] {
						new PopupButton( ButtonColor.Blue, "POPUP_NETWORK_ERROR_BUTTON_EXIT" ),
					}
				);
			}
			instance.buttons[3].gameObject.SetActive(false);
			// networkerror_popup_closed is shared with Spawn_NetworkError_Must_Exit, so only one
			// of the two waits can be pending at a time.
			while(!networkerror_popup_closed)
				yield return new WaitForSeconds(0.1f);

		}

		private void OnResult_NetworkError(bool confirm)
		{
			networkerror_popup_closed = true;
			FadeOut();
		}


		/// <summary>
		/// Uses the same guard and wait as Spawn_NetworkError, but msg is a text key formatted with
		/// extra_info and the only button is Exit.
		/// </summary>
		public static IEnumerator Spawn_NetworkError_Must_Exit(string msg, string extra_info)
		{
			if( InputModule.enable_collision == false || InputModule.col_filters != null )
			{
				yield return new WaitForSeconds(1.0f);
				yield break;
			}

			if( extra_info == null )
				extra_info = string.Empty;

			networkerror_popup_closed = false;

			instance.Show("OnResult_NetworkError_Must_Exit", MultiLangTable.GetString("POPUP_NETWORK_ERROR_TITLE"), MultiLangTable.GetString(msg, extra_info),
				new PopupButton[] {
					new PopupButton( ButtonColor.Blue, "POPUP_NETWORK_ERROR_BUTTON_EXIT" ),
				}
			);
			instance.buttons[3].gameObject.SetActive(false);
			while(!networkerror_popup_closed)
				yield return new WaitForSeconds(0.1f);

		}

		private void OnResult_NetworkError_Must_Exit(bool confirm)
		{
			networkerror_popup_closed = true;
			FadeOut();
		}

		// 용병 케파
		public static void Spawn_ExceedGuardianCost()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("GUARDIAN_OVER_COST_MSG"), btns_ok_red);
		}

		// 용병을 장착할 수 없다.
		public static void Spawn_EquipGuardian()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_GUARDIAN_NOW_USING"), btns_ok_red);
		}

		// 업적 보상 얻기
		public static void Spawn_ClaimPrize_Achievement(UserAchievementData a_data)
		{
			// Kept so the result method can send the achievement's ref id and look up its reward
			// by ref id and sequence.
			instance.claim_prize_achievement_data = a_data;
			instance.Show("OnResult_ClaimPrize_Achievement", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_ACHIEVEMENT_CLAIM_PRIZE_DESC"), btns_yes_no);
		}

		private IEnumerator OnResult_ClaimPrize_Achievement(bool confirm)
		{
			if(confirm == true)
			{
				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.RewardUserAchievementReq((int)claim_prize_achievement_data.achievement_ref_id, result);

				if(result.GetString("result") == "ok")
				{
					RefAchievement.RefAchievement_Record rar = RefAchievement.GetInstance().GetRefData((int)claim_prize_achievement_data.achievement_ref_id, (int)claim_prize_achievement_data.sequence);

					// A reward type of 10 logs a gold economy event and 30 logs a ruby event, both
					// with reward_param1. Any other type, or a missing record, logs nothing.
					if(rar != null && rar.reward_type == 10)
					{
						GA_GarriNexEvent.WriteEvent_Economy_GetGold_InContents(ContentsType.Achievement, RefGameText.GetName_en(rar.achievement_ref_id), rar.reward_param1);
					}
					else if(rar != null && rar.reward_type == 30)
					{
						GA_GarriNexEvent.WriteEvent_Economy_GetRuby_InContents(ContentsType.Achievement, RefGameText.GetName_en(rar.achievement_ref_id), rar.reward_param1);
					}
				}
			}

			FadeOut();
		}

		// 내부 에러
		public static void Spawn_InternalError(string msg)
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), msg, btns_ok_red);
		}

		// 계정 탈퇴
		public static void Spawn_UnregisterAccount1()
		{
			instance.Show("OnResult_UnregisterAccount1", MultiLangTable.GetString("POPUP_UNREGISTER_STEP1_TITLE"), MultiLangTable.GetString("POPUP_UNREGISTER_STEP1_DESC"), btns_yes_no);
		}

		// unregister 1
		private void OnResult_UnregisterAccount1(bool confirm)
		{
			FadeOut();

			if(confirm == true)
			{
				// Confirm only opens the withdrawal popup, which handles the next step.
				UI_Popup_WithdrawAccount.instance.Show();
			}
		}

		// 로그아웃
		public static void Spawn_Logout()
		{
			instance.Show("OnResult_Logout", MultiLangTable.GetString("POPUP_LOGOUT_TITLE"), MultiLangTable.GetString("POPUP_LOGOUT_DESC"), btns_yes_no);
		}

		private IEnumerator OnResult_Logout(bool confirm)
		{
			if(confirm == false)
			{
				FadeOut();
				yield break;
			}

			// In the editor the platform logout is skipped and the game goes straight back to the
			// login screen.
			if (Application.isEditor)
			{
				FadeOut();
				AppControl.instance.ExitToLogin(SceneChangeHint.MoveToStartup_Logout);
				yield break;
			}

			yield return HSPControl.instance.Logout();

			// Only an "ok" job result clears the revision and exits to login. Any other result
			// string is shown in a common alert.
			if( HSPControl.instance.GetJobResult() == "ok" )
			{
				UserGameFunction.instance.ClearRevision();

				FadeOut();

				AppControl.instance.ExitToLogin(SceneChangeHint.MoveToStartup_Logout);
			}
			else
			{
				FadeOut();
				Spawn_CommonAlert(HSPControl.instance.GetJobResult());
			}
			yield break;
		}

		// 친구 삭제
		public static void Spawn_RemoveFriend(string friend_name, string account_id, string account_type)
		{
			// Account id and type are kept for the delete request made in OnResult_RemoveFriend.
			instance.account_id = account_id;
			instance.account_type = account_type;
			instance.Show("OnResult_RemoveFriend", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_FRIENDS_REMOVE_LIST_CONFIRM", friend_name), btns_yes_no);
		}

		private IEnumerator OnResult_RemoveFriend(bool confirm)
		{
			if(confirm == true)
			{
				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.DeleteIngameFriendReq(instance.account_id, instance.account_type, result);

				// On success only the in-game friend list is reset; the popup fades out at the
				// end.
				if(result.GetString("result") == "ok")
				{
					// 친구목록을 삭제했으니 데이터의 원본을 삭제.
					UI_FriendInfo.instance.ResetInGameFriends();
				}
				else
				{
					FadeOut();
					// This exact result string gets the daily delete-limit message, showing the
					// limit from RefConfig. Any other failure string is passed on as a text key.
					if(result.GetString("result") == "step1 result_code : -3")
					{
						int limit_count = RefConfig.GetInstance().GetInt("initial_daily_delete_friend_limit");
						Spawn_CommonAlert(MultiLangTable.GetString("POPUP_FRIENDS_REMOVE_LIMIT_ONE_DAY", limit_count.ToString()));
					}
					else
					{
						Spawn_CommonSendReqError(result.GetString("result"));
					}
					yield break;
				}
			}

			FadeOut();
		}

		// 강화 검 경고창
		public static void Spawn_WarningEnchantItemGrade(GameItem gi)
		{
			instance.target_item = gi;
			instance.Show("OnWarningEnchantItemGrade", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_SMITH_ENCHANT_ITEM_GRADE_WARNING"), btns_yes_no);
		}

		private void OnWarningEnchantItemGrade(bool confirm)
		{
			FadeOut();

			if(confirm == true)
			{
				UI_Enchant.instance.SetMaterialItem(instance.target_item);
			}
		}

		// 강화로 가는 용병 경고창
		public static void Spawn_WarningEnchantGuardianGrade(Guardian g)
		{
			// A grade below LEGEND picks the normal warning text; LEGEND and above get the other
			// text.
			instance.target_guardian = g;

			string desc;
			if(g.GetGrade() < StaticDataType.Guardian.GuardianGrade.LEGEND)
				desc = MultiLangTable.GetString("POPUP_GUARDIN_ENCHANT_GRADE_WARNING");
			else
				desc = MultiLangTable.GetString("POPUP_GUARDIN_ENCHANT_GRADE_6_WARNING");

			instance.Show("OnWarningEnchantGuardianGrade", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), desc, btns_yes_no);
		}

		private void OnWarningEnchantGuardianGrade(bool confirm)
		{
			FadeOut();
			if(confirm == true)
			{
				// With renewal_guardian_ui, the board's current show type decides where the
				// guardian goes. Growth feeds the evolution screen, the three enchant-style types
				// feed the enchant screen, and any other type does nothing.
				if(VersionConfig.IsPatchApplied("renewal_guardian_ui") == true)
				{
					switch(UI_GuardianBoxV2.instance.cur_show_type)
					{
					case UI_Guardian_BoardV2.ShowType.Growth:
						// 용가리 키우기
						UI_GuardianEvolution.instance.AddMaterial(instance.target_guardian);
						break;
					case UI_Guardian_BoardV2.ShowType.Enchant:
					case UI_Guardian_BoardV2.ShowType.Transcendence:
					case UI_Guardian_BoardV2.ShowType.Exceed:
						UI_GuardianEnchant.instance.SetMatGuardian(instance.target_guardian);
						break;
					}
				}
				else
				{
					UI_GuardianEnchant.instance.SetMatGuardian(instance.target_guardian);
				}
			}

			// Runs whatever the answer, after any material has been set above.
			UI_GuardianEnchant.instance.SetReadyTarget();		// 타겟 용병은 초기화
		}

		public static void Spawn_WarningEvolveEnchantGuardianGrade(Guardian g)
		{
			instance.target_guardian = g;

			string desc;
			if(g.GetGrade() < StaticDataType.Guardian.GuardianGrade.LEGEND)
				desc = MultiLangTable.GetString("POPUP_GUARDIN_ENCHANT_GRADE_WARNING");
			else
				desc = MultiLangTable.GetString("POPUP_GUARDIN_ENCHANT_GRADE_6_WARNING");

			instance.Show("OnWarningEvolveEnchantGuardianGrade", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), desc, btns_yes_no);
		}

		private void OnWarningEvolveEnchantGuardianGrade(bool confirm)
		{
			FadeOut();

			if (confirm == true)
			{
				// target_guardian is read from this object and cleared only on confirm.
				UI_Guardian_Evolve_Enchant.instance.AddMaterial(target_guardian);

				target_guardian = null;
			}
		}

		// 친구 초대 버튼.
		public static void Spawn_SendInviteKakaoMessage(UI_InviteFriends_Item friend_slot)
		{
			// The slot is stored so the result coroutine can read the friend's account id.
			instance.invite_friend_slot = friend_slot;

			// 새로운 친구 초대하기
			instance.Show("OnSendInviteKakaoMessage", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"),
				MultiLangTable.GetString("POPUP_FRIEND_INVITE_CONFIRM", friend_slot.kakao_nick_name), btns_yes_no);
		}

		private IEnumerator OnSendInviteKakaoMessage(bool confirm)
		{
			if(confirm)
			{
				Debug.Log("Send Invite Message : " + account_id);

				// 새로운 친구 초대하기
				InputModule.LayerUp();

				// The input layer was raised just before this request so nothing can be pressed
				// while it runs. Every exit path below lowers the layer once before FadeOut.
				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.IsAvailableToInviteFriendReq(instance.invite_friend_slot.account_id, "hsp", result);

				// Any result other than "ok" ends here. The all-invited string shows the
				// configured maximum count; other strings go to Spawn_CommonSendReqError as text
				// keys.
				if(result.GetString("result") != "ok")
				{
					InputModule.LayerDown();
					FadeOut();
					if(result.GetString("result") == "already invited all of available friends")
					{
						int limit_count = (int)RefConfig.GetInstance().GetDouble("max_count_of_available_friend_invitation");
						Spawn_CommonAlert(MultiLangTable.GetString("POPUP_FRIEND_INVITE_LIMIT_COUNT", limit_count.ToString()));
					}
					else
					{
						Spawn_CommonSendReqError(result.GetString("result"));
					}
					yield break;
				}

				// Cleared so the wait loop below ends only on a result from this send.
				UI_InviteFriends.instance.kakao_result = null;

				string template_id = "1091";

				Dictionary<string, string> meta_info = new Dictionary<string, string>();
				meta_info["message"] = MultiLangTable.GetString("MENU_EVENT_INVITE_SEND_KAKAO_MSG");
				meta_info["executeurl"] = "kakao_sender_id=" + HSPControl.instance.GetAccountID() + "&kakao_action=invite";

				KakaoNativeExtension.Instance.SendInviteImageMessage(template_id, instance.invite_friend_slot.account_id, string.Empty, meta_info,
					UI_InviteFriends.instance.OnKakaoInviteComplete, UI_InviteFriends.instance.OnKakaoInviteError);

				// The deadline is 10 s ahead; for example, Time.time 100 gives 110. Once it has
				// passed, kakao_result is set to a time-out string, which ends the loop on the
				// next check.
				float waitting_time = Time.time + 10.0f;
				while(UI_InviteFriends.instance.kakao_result == null)
				{
					if(waitting_time < Time.time)
					{
						// 결과가 나오지 않으면..
						UI_InviteFriends.instance.kakao_result = "kakao_time_out";
					}
					else
					{
						yield return new WaitForSeconds(0.1f);
					}
				}

				// Input is released and the popup closed before the invite screen processes the
				// result, including the time-out case.
				InputModule.LayerDown();
				FadeOut();
				UI_InviteFriends.instance.ProcessKakaoResult(instance.invite_friend_slot);
			}
			else
			{
				FadeOut();
			}
		}

		// 친구 하트하기 버튼.
		public static void Spawn_SendEnergy(UI_FriendInfo_Item friend_slot)
		{
			instance.friend_info_slot = friend_slot;

			// A friend found as an app friend gets a confirm popup showing their nickname.
			// Otherwise SendEnergy is sent to the slot directly, with no popup.
			SNS.SNSFriend sns_friend = SNS.SNSFriends.GetAppFriend(friend_slot.pc_data.AccountId);
			if( sns_friend != null )
			{
				instance.Show("OnSendEnergy", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_FRIENDS_SEND_ENERGY_KAKAO", sns_friend.GetNickname()), btns_yes_no);
			}
			else
			{
				instance.friend_info_slot.SendMessage("SendEnergy");
			}
		}

        private void OnSendEnergy(bool confirm)
        {
            // Both answers fade the popup out; only confirm sends SendEnergy to the stored slot.
            if(confirm == true)
            {
                FadeOut();
                instance.friend_info_slot.SendMessage("SendEnergy");
            }
            else
            {
                FadeOut();
            }
        }

		// 인터넷 연결되지 않았을 때 이걸 출력해야 함.
		private static bool internet_no_reachable_popup_end = false;
		/// <summary>
		/// Unlike the other blocking popups, the close button stays visible here. Show routes every
		/// button to OnBtnClick, so either button ends the wait.
		/// </summary>
		public static IEnumerator Spawn_InternetNotReachable()
		{
			internet_no_reachable_popup_end = false;
			instance.Show("OnResult_InternetNotReachable", MultiLangTable.GetString("POPUP_NETWORK_ERROR_TITLE"), MultiLangTable.GetString("POPUP_NETWORK_ERROR_DESC_INTERNET_NOT_REACHABLE"),
				new PopupButton[] {
					new PopupButton( ButtonColor.Blue, "POPUP_NETWORK_ERROR_BUTTON_RETRY" ),
				}
			);

			while(!internet_no_reachable_popup_end)
				yield return new WaitForSeconds(0.1f);

		}

		private void OnResult_InternetNotReachable(bool confirm)
		{
			internet_no_reachable_popup_end = true;
			FadeOut();
		}

		// 튜토리얼 스킵 여부 확인 팝업
		private static bool skip_tutorial_end = false;
		public static bool skip_tutorial_popup_result = false;
		/// <summary>
		/// The caller reads skip_tutorial_popup_result after the wait ends. It holds the inverse of
		/// the bool passed to OnResult_SkipTutorial.
		/// </summary>
		public static IEnumerator Spawn_SkipTutorial()
		{
			skip_tutorial_end = false;
			instance.Show("OnResult_SkipTutorial", MultiLangTable.GetString("POPUP_SKIP_TUTORIAL_TITLE"), MultiLangTable.GetString("POPUP_SKIP_TUTORIAL_DESC"),
				new PopupButton[]
				{
					new PopupButton(ButtonColor.Yellow, "POPUP_SKIP_TUTORIAL_BTN_YES"),
					new PopupButton(ButtonColor.Red, "POPUP_SKIP_TUTORIAL_BTN_NO")
				}
			);

			instance.HideCloseButton();
			while(!skip_tutorial_end)
				yield return new WaitForSeconds(0.1f);
		}

		private void OnResult_SkipTutorial(bool confirm)
		{
			// The answer is stored inverted: confirm true, from the button named "btn_other",
			// records false.
			skip_tutorial_popup_result = !confirm;
			skip_tutorial_end = true;
		
			FadeOut();
		}

		// 이벤트샵 마감! 팝업 출력
		public static void Spawn_EventShopClose(string title, string msg)
		{
			instance.Show("OnResult_EventShopClose", title, msg, btns_yes_no);
		}

		// 이벤트샵 마감 팝업 show 후 결과
		private void OnResult_EventShopClose(bool confirm)
		{
			FadeOut();

			if(confirm == true)
			{
				UI_EventShop.instance.Hide();
			}
		}

		// 패시브 스킬 or 자동전투가 튜토리얼로 인해 잠겨있을 때 메세지 출력
		public static void Spawn_AutoSkilLocked_Tutorial()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_AUTOSKILL_LOCKED_TUTORIAL_TITLE"), MultiLangTable.GetString("POPUP_AUTOSKILL_LOCKED_TUTORIAL_DESC"), btns_ok_red);
		}

		// 스피드 버튼이 잠겨있을 때
		public static void Spawn_SpeedUpLocked_Tutorial()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_SPEEDUP_LOCKED_TUTORIAL_TITLE"), MultiLangTable.GetString("POPUP_SPEEDUP_LOCKED_TUTORIAL_DESC"), btns_ok_red);
		}

		// 배틀 나가기 버튼이 잠겨있을 때
		public static void Spawn_BattleExitLocked_Tutorial()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_BATTLE_EXIT_LOCKED_TUTORIAL_TITLE"), MultiLangTable.GetString("POPUP_BATTLE_EXIT_LOCKED_TUTORIAL_DESC"), btns_ok_red);
		}

		// 채팅 버튼이 잠겨있을 때
		public static void Spawn_ChatLocked_Tutorial()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_CHAT_LOCKED_TUTORIAL_TITLE"), MultiLangTable.GetString("POPUP_CHAT_LOCKED_TUTORIAL_DESC"), btns_ok_red);
		}

		// PvP 버튼이 잠겨있을 때
		public static void Spawn_PvP_Locked()
		{
			instance.Show(null, MultiLangTable.GetString("POPUP_PVP_LOCKED_TITLE"), MultiLangTable.GetString("POPUP_PVP_LOCKED_DESC"), btns_ok_red);
		}

		/* hsp계정 리매핑시 확인 팝업 */
		private static bool hsp_remap_account_end = false;
		public static bool hsp_remap_account_result = false;

		/* cinema skip 팝업 */
		private static bool skip_cinema_end = false;
		public static bool skip_cinema_popup_result = false;

		/// <summary>
		/// Works like Spawn_SkipTutorial: the close button is hidden, the caller polls
		/// skip_cinema_end, and then reads skip_cinema_popup_result.
		/// </summary>
		public static IEnumerator Spawn_SkipCinema()
		{
			skip_cinema_end = false;
			instance.Show("OnResult_SkipCinema", MultiLangTable.GetString("POPUP_SKIP_CINEMA_TITLE"), MultiLangTable.GetString("POPUP_SKIP_CINEMA_DESC"),
				new PopupButton[]
				{
					new PopupButton(ButtonColor.Yellow, "POPUP_SKIP_CINEMA_BTN_YES"),
					new PopupButton(ButtonColor.Red, "POPUP_SKIP_CINEMA_BTN_NO")
				}
			);

			instance.HideCloseButton();
			while(!skip_cinema_end)
				yield return new WaitForSeconds(0.1f);
		}

		private void OnResult_SkipCinema(bool confirm)
		{
			// Stored inverted, the same way as the tutorial skip answer.
			skip_cinema_popup_result = !confirm;
			skip_cinema_end = true;
		
			FadeOut();
		}

		/// <summary>
		/// type only chooses which message is shown. hsp_remap_account_result holds the raw,
		/// non-inverted answer once the wait ends.
		/// </summary>
		public static IEnumerator Spawn_HSP_Remap_Account(bool type)
		{
			hsp_remap_account_end = false;

			// type : true	→ 현재 hsp 계정이 원래의 계정이다.
			// type : false	→ 재할당받은 계정이 원래의 계정이다.
			if(type == true)
			{
				instance.Show("OnResult_HSP_Remap_Account", string.Empty, MultiLangTable.GetString("POPUP_HSP_REMAP_ACCOUNT_CONFIRM_USE_PREVIOUS"), btns_yes_no);
			}
			else
			{
				instance.Show("OnResult_HSP_Remap_Account", string.Empty, MultiLangTable.GetString("POPUP_HSP_REMAP_ACCOUNT_CONFIRM_USE_CURRENT"), btns_yes_no);
			}

			instance.HideCloseButton();
			while(!hsp_remap_account_end)
				yield return new WaitForSeconds(0.1f);
		}

		private void OnResult_HSP_Remap_Account(bool confirm)
		{
			hsp_remap_account_end = true;
			hsp_remap_account_result = confirm;

			FadeOut();
		}

		// 리뷰 작성하기 팝업 출력. 작성하러 가기 클릭시 리뷰 작성하기 페이지로 이동
		public static void Spawn_WriteReview()
		{
			// With survey_url_enabled the survey texts are shown; both variants use OnWriteReview.
			if(VersionConfig.IsPatchApplied("survey_url_enabled") == true)
			{
				// 설문지 작성하기..
				instance.Show("OnWriteReview", MultiLangTable.GetString("POPUP_WRITE_SURVEY_TITLE"), MultiLangTable.GetString("POPUP_WRITE_SURVEY_DESC"), btns_yes_no);
			}
			else
			{
				instance.Show("OnWriteReview", MultiLangTable.GetString("POPUP_WRITE_REVIEW_TITLE"), MultiLangTable.GetString("POPUP_WRITE_REVIEW_DESC"), btns_yes_no);
			}
		}

		private IEnumerator OnWriteReview(bool confirm)
		{
			// The tip process is reset first, whatever the answer.
			GarriNexSandBox.instance.GetGameUserInfo().TipProcess = (int)TipProcess.TipProcess_None;

			if(confirm == true)
			{
				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.ReviewAppReq(result);

				if(result.GetString("result") == "ok")
				{
					object review_url = string.Empty;
					// If the server result lacks aos_review_url, a fixed store URL is used
					// instead.
					if(result.TryGetValue("aos_review_url", out review_url) == false)
					{
						// 제대로 URL이 내려오지 않았을 때의 디폴트 URL.
						review_url = "http://market.android.com/details?id=com.evlerel.SKGSTONE";
					}
					Application.OpenURL((string)review_url);

					// After the page opens, messages are reloaded from the server.
					UI_MenuShortCut.instance.LoadMessageFromServer(true);
				}
			}

			FadeOut();
		}

		// 용가리 용들이기에서 강화중인 용가리 추가
		public static void Spawn_InEnchantedGuardian()
		{
			instance.Show("OnInEnchantedGuardian", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_CONFIRM_GUARDIAN_MIX_IN_ENCHANT"), btns_yes_no);
		}

		private void OnInEnchantedGuardian(bool confirm)
		{
			// Only confirm moves the guardian mix on to its next step.
			FadeOut();
			if(confirm == true)
			{
				UI_GuardianMix.instance.ProcessNextSequence();
			}
		}

		/// <summary>
		/// The three rune warnings differ only in their message text. All three store the rune and
		/// slot and share OnRuneForceOverlapEquip.
		/// </summary>
		public static void Spawn_RuneOverlapEquipWarning(GameItem rune, short slot)
		{
			instance.reg_rune = rune;
			instance.slot_index = slot;

			instance.Show("OnRuneForceOverlapEquip", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_WARNINGRUNE_EQUIP_OVERLAPED"), btns_yes_no);
		}

		public static void Spawn_RuneEquipWarning(GameItem rune, short slot)
		{
			instance.reg_rune = rune;
			instance.slot_index = slot;

			instance.Show("OnRuneForceOverlapEquip", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_WARNINGRUNE_EQUIP"), btns_yes_no);
		}

		public static void Spawn_RuneEquipNotAvailableOptionWarniing(GameItem rune, short slot)
		{
			instance.reg_rune = rune;
			instance.slot_index = slot;

			instance.Show("OnRuneForceOverlapEquip", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_WARNINGRUNE_EQUIP_NOT_AVAILABLE_OPTION"), btns_yes_no);

		}

		private void OnRuneForceOverlapEquip(bool confirm)
		{
			if(confirm)
			{
				// renewal_guardian_ui selects the newer equip manager; otherwise the older
				// rune_equip panel applies the rune.
				if(VersionConfig.IsPatchApplied("renewal_guardian_ui") == true)
				{
					UI_GuardianBoxV2.instance.equip_manager.EquipRuneAddApply(reg_rune, slot_index);
				}
				else
				{
					UI_GuardianBox.instance.rune_equip.EquipRuneAddApply(reg_rune, slot_index);
				}
			}

			reg_rune = null;
			slot_index = 0;

			FadeOut();
		}

		public static void Spawn_DecomposeEquip(long item_uid)
		{
			instance.decompose_item_uid = item_uid;
			// The English name is looked up only for the analytics event after success. If the
			// item is not found, the stored name is left as it was.
			GameItem tmp_gi = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().FindItemByUid(item_uid);
			if (tmp_gi != null)
				instance.decompose_item_name = tmp_gi.GetName_en();

			instance.Show("OnResult_DecomposeEquip", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), MultiLangTable.GetString("POPUP_DESC_DECOMPOSE"), btns_yes_no);
		}

		private IEnumerator OnResult_DecomposeEquip(bool confirm)
		{
			if (!confirm)
			{
				FadeOut();
				yield break;
			}

			JsonDic result_dic = new JsonDic();
			yield return GarriNexSandBox.instance.DisassebleEquipItemReq(instance.decompose_item_uid, result_dic);
			// On "ok" the gem from the "_items" dictionary is parsed into a new GameItem and shown
			// in the chest popup. Any other result just closes the popup.
			if (result_dic.GetString("result") == "ok")
			{
				GA_GarriNexEvent.WriteEvent_DecomposeForSocketGem(instance.decompose_item_name);

				// 획득한 보석 팝업 보여줌
				FadeOut();
				GameItem result_gi = new GameItem();
				result_gi.Parse(result_dic.GetDic("_items"));
				UI_OpenChest.instance.Show();
				UI_OpenChest.instance.SetItem(result_gi);

				instance.decompose_item_name = string.Empty;
			}
			else
			{
				FadeOut();
			}
		}

		// 용가리 키우기 진행전 경고창
		public static void Spawn_WarningMatGuardianMelting(string msg)
		{
			// The caller builds msg. On confirm, OnResult_TryToGrowth runs the evolution screen's
			// process.
			instance.Show("OnResult_TryToGrowth", MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), msg, btns_yes_no);
		}

		// 메시지를 받아서 팝업 세부 내용을 만든 이후에, 이리로 넘어옴.
		private void OnResult_TryToGrowth(bool confirm)
		{
			if(confirm == true)
			{
				// 성장 시작합니다.
				UI_GuardianEvolution.instance.DoProcess();
			}

			FadeOut();
		}

		// 고블린 레어상점 열기는 창
		public static void Spawn_OpenGoblinRareShop()
		{
			instance.Show("OnResult_OpenGoblinRareShop", MultiLangTable.GetString("POPUP_OPEN_GOBLIN_SHOP_RARE_TITLE"), MultiLangTable.GetString("POPUP_OPEN_GOBLIN_SHOP_RARE_DESC"), btns_yes_no);
		}

		// 열어보기를 선택했을 때. 텔레포트 씬 콜.
		private void OnResult_OpenGoblinRareShop(bool confirm)
		{
			FadeOut();
			if(confirm == true)
			{
				// On confirm the tip process is set to the rare-shop hint, the battle result
				// screen is hidden, and the battle ends with the Town type.
				GarriNexSandBox.instance.GetGameUserInfo().TipProcess = (int)TipProcess.TipProcess_OpenGoblinShopRare;		// 고블린 레어상점 안내팁 20으로 설정.

				// 전투결과 창을 닫아버림.
				UI_BattleResult.instance.Hide();

				FieldControl.instance.End_EndBattle(FieldControl.EndBattleType.Town);
			}
		}
	}
}

/*
 * Confirms removing a rune from a guardian or a gem from an item socket, using a consumable item
 * from the inventory. Each Spawn method records the target, shows a display item and counts the
 * matching consumables in the inventory. It then opens the popup with OnResult_UnEquipItem as the
 * callback name. Confirm and close both call that method through SendMessage, with true or false.
 * That method picks the rune or gem request from the displayed item's type, fades the popup out,
 * and then reports an error or refreshes the rune slots. InitSingleton must run before any Spawn
 * call, since they all go through instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using GarriNex.MainUI;
using TelteLor.UI;
using GarriNex.SNS;
using GarriNex.Popup;
using GarriNex.SandBox;

namespace GarriNex.Popup
{
	public class UI_Popup_UnEquipItem : PopupPanel
	{
		public TextLabel title;
		public TextLabel desc;
		public TextLabel btn_msg;
		public ButtonControl btn_close;
		public ButtonControl btn_confirm;
		
		public GarriNex.MainUI.UI_ItemSlot item_slot;
		
		/// <summary>
		/// The Spawn methods set the target fields. A rune removal uses the guardian uid and zeroes
		/// target_item_uid; a gem removal uses the parent item uid and zeroes the guardian uid.
		/// </summary>
		long target_guardian_uid;
		short target_slot_id;
		/// <summary>
		/// Total count of matching consumables across all stacks; confirming does nothing while it
		/// is 0.
		/// </summary>
		int unequip_item_count;
		/// <summary>
		/// Uid of the first consumable stack found, sent with the request; it stays 0 when none are
		/// owned.
		/// </summary>
		long use_item_uid;
		

		bool at_equipd_item;
		long target_item_uid;

		string callback_method;

		public static UI_Popup_UnEquipItem instance;


		public override void Start()
		{
			base.Start();
			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_confirm.SetCallback(gameObject, "OnBtnConfirm");
		}

		/// <summary>
		/// The input layer goes up on fade-in and down in FadeOut, so opening and closing must stay
		/// paired.
		/// </summary>
		public override void FadeIn()
		{
			base.FadeIn();
			
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);
		}
		
		public override void FadeOut()
		{
			InputModule.LayerDown();
			base.FadeOut();
		}
		
		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}
		
		void OnBtnConfirm(ButtonControl b)
		{
			SendMessage(callback_method, true);
		}
		
		void OnBtnClose(ButtonControl b)
		{
			// Controls are disabled before the cancel result, so further taps are ignored while
			// the popup fades; Show re-enables them.
			BaseControl.EnableControl(transform, false);
			SendMessage(callback_method, false);
		}
		

		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
		}
		
		void Show(string cm, string t, string m, string bm)
		{
			gameObject.SetActive(true);
			BaseControl.EnableControl(transform, true);
			
			title.SetText(t);
			desc.SetText(m);
			btn_msg.SetText(bm);
			callback_method = cm;
			
			FadeIn();
		}


		public static void Spawn_UnEquipGuardianRune(long guardian_uid, short slot_index)
		{
			instance.target_guardian_uid = guardian_uid;
			instance.target_item_uid = 0;
			instance.target_slot_id = slot_index;
			GarriNex.SandBox.GameItem equipment = new GarriNex.SandBox.GameItem();
			equipment.Parse(220, 1);
			equipment.ConfirmedItem = true;
			instance.item_slot.Setup(equipment);
			// The stock label starts as "0/1" in red and is replaced below only if the inventory
			// holds the consumable.
			instance.item_slot.stock_count.gameObject.SetActive(true);
			instance.item_slot.stock_count.SetText("0/1");
			instance.item_slot.stock_count.SetColor(Color.red);			
			
			
			instance.unequip_item_count = 0;
			instance.use_item_uid = 0;

			GarriNex.SandBox.GameItem[] list = GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().GetItemListByType((short)ItemType.UnEquip_Guardian_Rune);
			if (equipment != null && list.Length > 0)
			{
				foreach( GarriNex.SandBox.GameItem ii in list)
				{
					// Counts are summed across stacks; for example, stacks of 2 and 3 show "5/1"
					// in white.
					instance.unequip_item_count += ii.Count;
				}
				instance.use_item_uid = list[0].ItemUid;		
				
				instance.item_slot.stock_count.SetText(string.Format("{0}/{1}", instance.unequip_item_count.ToString(), 1));
				instance.item_slot.stock_count.SetColor(Color.white);
			}			

			instance.Show("OnResult_UnEquipItem", 
				MultiLangTable.GetString("POPUP_TITLE_UNEQUIP_RUNE"), 
				MultiLangTable.GetString("POPUP_DESC_UNEQUIP_RUNE"),
				MultiLangTable.GetString("POPUP_BUTTON_OK"));
		}

		public static void Spawn_UnEquipSocketGem(bool at_equip, long parent_item_uid, short slot_index)
		{
			instance.at_equipd_item = at_equip;
			instance.target_item_uid = parent_item_uid;
			instance.target_guardian_uid = 0;
			instance.target_slot_id = slot_index;
			GarriNex.SandBox.GameItem equipment = new GarriNex.SandBox.GameItem();
			equipment.Parse(221, 1);
			equipment.ConfirmedItem = true;
			instance.item_slot.Setup(equipment);
			instance.item_slot.stock_count.gameObject.SetActive(true);
			instance.item_slot.stock_count.SetText("0/1");
			instance.item_slot.stock_count.SetColor(Color.red);
						
			
			instance.unequip_item_count = 0;
			instance.use_item_uid = 0;

			GarriNex.SandBox.GameItem[] list = GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().GetItemListByType((short)ItemType.UnEquip_Gem);
			if (equipment != null && list.Length > 0)
			{
				foreach( GarriNex.SandBox.GameItem ii in list)
				{
					instance.unequip_item_count += ii.Count;
				}
				instance.use_item_uid = list[0].ItemUid;
				
				instance.item_slot.stock_count.SetText(string.Format("{0}/{1}", instance.unequip_item_count.ToString(), 1));
				instance.item_slot.stock_count.SetColor(Color.white);
			}	
			
			instance.Show("OnResult_UnEquipItem", 
			              MultiLangTable.GetString("POPUP_TITLE_UNEQUIP_GEM"), 
			              MultiLangTable.GetString("POPUP_DESC_UNEQUIP_GEM"),
			              MultiLangTable.GetString("POPUP_BUTTON_OK"));
		}

		IEnumerator OnResult_UnEquipItem(bool confirm)
		{
			if( confirm )
			{
				if( instance.unequip_item_count > 0 )
				{
					// The input layer is raised around the request and lowered after it returns,
					// before FadeOut lowers it again.
					InputModule.LayerUp();
					JsonDic result = new JsonDic();

					// The request is chosen by the type of the displayed item, which is how the
					// two Spawn paths are told apart here.
					if( instance.item_slot.game_item.GetItemType() == (int)ItemType.UnEquip_Guardian_Rune )
					{
						yield return GarriNex.SandBox.GarriNexSandBox.instance.UnequipRuneItemReq(instance.target_guardian_uid, instance.target_slot_id, instance.use_item_uid, result);
					}
					else if( instance.item_slot.game_item.GetItemType() == (int)ItemType.UnEquip_Gem )
					{
						yield return GarriNex.SandBox.GarriNexSandBox.instance.UnequipSocketItemReq(instance.at_equipd_item, instance.target_item_uid, instance.target_slot_id, instance.use_item_uid, result);
					}
					InputModule.LayerDown();
					FadeOut();
					
					if( result.GetString("result") != "ok" )
					{
						UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
					}
					else
					{
						if( instance.item_slot.game_item.GetItemType() == (int)ItemType.UnEquip_Guardian_Rune )
						{
							// Only the rune path refreshes the guardian box's rune slots; a
							// successful gem removal does no refresh here.
							UI_GuardianBoxV2.instance.equip_manager.RefreshRuneSlot();
						}
					}
				}
			}
			else
			{
				FadeOut();
			}
		}



	}
}

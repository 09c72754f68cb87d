/*
 * Shows a confirmation popup for sacrificing a guardian in exchange for gold.
 * Spawn_SacrificeGuardian fills the guardian slot and looks up the gold amount from the guardian's
 * season, type and grade. It then opens the popup with OnResult_SacrificeGuardian as the callback
 * name, and the confirm button invokes that method by name. The result step checks the user's
 * gold, sends the sacrifice request and fades the popup out. InitSingleton must have set instance
 * before any Spawn call.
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

namespace GarriNex.Popup
{
	public class UI_Popup_Sacrifice : PopupPanel
	{
		public TextLabel title;
		public TextLabel desc;
		public TextLabel btn_msg;
		public TextLabel txt_gold;
		public ButtonControl btn_close;
		public ButtonControl btn_confirm;
		public GarriNex.MainUI.UI_Guardian_Item guardian_slot;
		
		Dictionary<string, int> msgbox_data;
		/// <summary>
		/// Name of the method that the confirm button calls through SendMessage; it must match a
		/// method on this object, here OnResult_SacrificeGuardian.
		/// </summary>
		string callback_method;

		public static UI_Popup_Sacrifice instance;
		
		
		/// <summary>
		/// Gold cost cached by Spawn_SacrificeGuardian, so the result step can compare it with the
		/// user's gold without a second table lookup.
		/// </summary>
		int sacrifice_gold;
		public override void Start()
		{
			base.Start();
			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_confirm.SetCallback(gameObject, "OnBtnConfirm");
		}

		/// <summary>
		/// The input layer goes up on fade-in and down in FadeOut, so each FadeIn needs a matching
		/// FadeOut to keep the layer count balanced.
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
			// Controls are disabled so repeated taps are ignored; Show turns them back on the next
			// time the popup opens.
			BaseControl.EnableControl(transform, false);
			SendMessage(callback_method, true);
		}
		
		void OnBtnClose(ButtonControl b)
		{
			BaseControl.EnableControl(transform, false);
			FadeOut();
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

			callback_method = cm;
			FadeIn();
		}
		
		public static void Spawn_SacrificeGuardian(GarriNex.SandBox.Guardian g)
		{
			instance.guardian_slot.Setup(g);
			
			GarriNex.SandBox.RefGuardian.RefGuardian_Record guardian_data = GarriNex.SandBox.RefGuardian.GetInstance()._table_data[g.RefId];
			// The sacrifice table key joins season, type and grade with colons; for example,
			// season 2, type 1 and grade 3 give "2:1:3".
			string refsg_key = string.Format("{0}:{1}:{2}", guardian_data.season_id, guardian_data.type, guardian_data.grade);
			GarriNex.SandBox.RefGuardianSacrifice.RefGuardianSacrifice_Record sacrifice_data = GarriNex.SandBox.RefGuardianSacrifice.GetInstance()._table_data[refsg_key];
			
			instance.sacrifice_gold = sacrifice_data.gold;
			instance.txt_gold.SetText(sacrifice_data.gold.ToString("N0"));
			
			instance.Show("OnResult_SacrificeGuardian", 
	              MultiLangTable.GetString(string.Empty),
	              MultiLangTable.GetString(string.Empty),
	              MultiLangTable.GetString(string.Empty)
	              );
		}

		public IEnumerator OnResult_SacrificeGuardian(bool confirm)
		{
			if( confirm )
			{
				// If the cost is above the current gold, this popup closes and the
				// not-enough-money popup opens on the gold shop tab, and no request is sent.
				if( sacrifice_gold > GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().Gold )
				{
					FadeOut();
					UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"), 
		                                                              GarriNex.MainUI.UI_CashShop.Category_Type.Gold, 0);
					yield break;
				}
				
				JsonDic result = new JsonDic();

				GarriNex.SandBox.Guardian selected_guardian = instance.guardian_slot.GetGuardian();
				// The request fills result in place, and the code after this yield reads it.
				yield return GarriNex.SandBox.GarriNexSandBox.instance.SacrificeGuardianReq(selected_guardian.GuardianUid, result);

				// Both outcomes fade the popup out; on "ok" the item uids from "_items" are
				// gathered first.
				if( result.GetString("result") == "ok" )
				{
					List<object> items = result.GetArray("_items");
					List<long> list_item_uid =  new List<long>();
					
					foreach( JsonDic dic in items )
					{
						list_item_uid.Add(dic.GetLong("item_uid"));
					}
					
					FadeOut();					
				}
				else
				{
					FadeOut();
					
				}
			}
		}
	}
}

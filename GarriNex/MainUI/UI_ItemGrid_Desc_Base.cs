/*
 * Holds the fading detail panel for one item slot. It shows shop prices (normal and optional sale,
 * each in its own currency, scaled by stack count), an optional time-limit label, and up to three
 * operation buttons placed by how many names are given. The grid calls Setup, SetButtonCallback
 * and the fades. The panel deactivates itself when a fade-out ends.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_ItemGrid_Desc_Base : AlphaFader {
		public FrameBoard board;
		
		public Transform root_op_btns;
		public UI_ItemGrid_Desc_Button[] op_btns;

		/// <summary>
		/// Slot last passed to Setup.
		/// </summary>
		[HideInInspector]
		public UI_ItemSlot cur_item;
		
		//플래그
		public bool popup_tooltip;

		//상점 관련된 정보들
		public MeshSprite icon_cost_shop;
		public TextLabel price_cost_shop;
		public MeshSprite sale_icon_cost_shop;
		public TextLabel sale_price_cost_shop;
		public MeshSprite ms_sale_cost;
		public TextLabel txt_time_limit;

		public override void Awake ()
		{
			base.Awake ();
		}
		//UI_ItemGrid에 의해 호출됨. 이때 정보 셋업. desc 표시 할 경우 사용
		public virtual void Setup(UI_ItemSlot item) 
		{
			this.cur_item = item;
		}

		/// <summary>
		/// Turns minutes into a TimeSpan (90 gives 1 hour 30 minutes), formats it with EventInfo
		/// and inserts it into the localized time-limit text.
		/// </summary>
		string MakeLimitTime(int min)
		{
			System.TimeSpan reward = new System.TimeSpan(0, min, 0);
			return MultiLangTable.GetString("UI_SHOP_ITEM_TIME_LIMIT",  
			                                EventInfo.MakeTimeSpanString(reward));
		}

		/// <summary>
		/// The time-limit label shows only when the goblin-shop table has a record for this group
		/// and index; index is narrowed to short for that lookup.
		/// </summary>
		public void SetupPrice(GameItem gi, bool is_sale, UI_Shop.ShopType shoptp, int group_id, int index)
		{
			SetupPrice(gi, is_sale);
			if(this.txt_time_limit == null)
				return;

			RefItemsTimeLimit.RefItemsTimeLimit_Record d = RefItemsTimeLimit.GetInstance ().GetGoblinShopItemData (group_id, (short)index);
			if(d != null)
			{
				this.txt_time_limit.gameObject.SetActive(true);
				this.txt_time_limit.SetText(MakeLimitTime(d.use_limit_min));
			}
			else
			{
				this.txt_time_limit.gameObject.SetActive(false);
			}
		}

		//UI_ItemGrid에 의해 호출됨. 이때 정보 셋업. 상점 판매 아이템 셋업
		public virtual void SetupPrice(GameItem gi, bool is_sale) 
		{
			if (gi.ShopProductData==null)
				return;

			int type = 0;
			float percent = 0.0f;

			// Shop data stores the price as a whole percent; 0.01 turns 50 into 0.5.
			type = gi.ShopProductData.normal_coin_type;
			percent = 
				(float)gi.ShopProductData.normal_price_percent * 0.01f;
			
			if (this.icon_cost_shop != null) {
				// Cost icons 0, 1 and 2 stand for gold, ruby and friend points; any other type
				// logs an error and leaves the icon as it was.
				switch(type) {
				case (int)Popup.ItemCostType.GOLD:
					this.icon_cost_shop.SetTexture(UI_Shop.instance.cost_icons[0]);
					break;
				case (int)Popup.ItemCostType.RUBY:
					this.icon_cost_shop.SetTexture(UI_Shop.instance.cost_icons[1]);
					break;
				case (int)Popup.ItemCostType.FRIEND_PT:
					this.icon_cost_shop.SetTexture(UI_Shop.instance.cost_icons[2]);
					break;
				default:
					UnityEngine.Debug.LogError("Invalid Sale Cost Type : "+type);
					break;
				}
			}

			if (this.price_cost_shop != null) {
				int val = 0;
				
				switch(type) {
				case (int)Popup.ItemCostType.GOLD:
					// Adding 0.5 before the int cast rounds to nearest: buy_gold 125 at 50 percent
					// gives 62.5 + 0.5 = 63, and a stack of 2 then shows 126.
					val = (int)(gi.GetRefItem().buy_gold * percent + 0.5f);
					break;
				case (int)Popup.ItemCostType.RUBY:
					val = (int)(gi.GetRefItem().buy_cash * percent + 0.5f);
					break;
				case (int)Popup.ItemCostType.FRIEND_PT:
					val = (int)(gi.GetRefItem().buy_friendship_point * percent + 0.5f);
					break;
				// An unknown type leaves val at 0, so the label shows "0".
				default:
					UnityEngine.Debug.LogError("Invalid Sale Cost Type : "+type);
					break;
				}

				// The normal price is multiplied by the stack count, as is the sale price below.
				val = val * gi.Count;
				this.price_cost_shop.SetText(val.ToString("N0"));
			}

			//기본은 모두 숨김
			if (this.ms_sale_cost != null)
				this.ms_sale_cost.gameObject.SetActive (false);
			if (this.sale_icon_cost_shop != null)
				this.sale_icon_cost_shop.gameObject.SetActive (false);
			if (this.sale_price_cost_shop != null)
				this.sale_price_cost_shop.gameObject.SetActive (false);
	
			//세일이 아닐 경우는 여기서 처리 완료
			if (is_sale) {
				if (this.ms_sale_cost != null)
					this.ms_sale_cost.gameObject.SetActive (true);
				if (this.sale_icon_cost_shop != null)
					this.sale_icon_cost_shop.gameObject.SetActive (true);
				if (this.sale_price_cost_shop != null)
					this.sale_price_cost_shop.gameObject.SetActive (true);

				// The sale price reads its own coin type and percent, so it can be in a different
				// currency from the normal price.
				type = gi.ShopProductData.sale_coin_type;
				percent = 
					(float)gi.ShopProductData.sale_price_percent * 0.01f;
				
				if (this.sale_icon_cost_shop != null) {
					switch(type) {
					case (int)Popup.ItemCostType.GOLD:
						this.sale_icon_cost_shop.SetTexture(UI_Shop.instance.cost_icons[0]);
						break;
					case (int)Popup.ItemCostType.RUBY:
						this.sale_icon_cost_shop.SetTexture(UI_Shop.instance.cost_icons[1]);
						break;
					case (int)Popup.ItemCostType.FRIEND_PT:
						this.sale_icon_cost_shop.SetTexture(UI_Shop.instance.cost_icons[2]);
						break;
					default:
						UnityEngine.Debug.LogError("Invalid Sale Cost Type : "+type);
						break;
					}
				}
				
				if (this.sale_price_cost_shop != null) {
					int val = 0;
					switch(type) {
					case (int)Popup.ItemCostType.GOLD:
						val = (int)(gi.GetRefItem().buy_gold * percent + 0.5f);
						break;
					case (int)Popup.ItemCostType.RUBY:
						val = (int)(gi.GetRefItem().buy_cash * percent + 0.5f);
						break;
					case (int)Popup.ItemCostType.FRIEND_PT:
						val = (int)(gi.GetRefItem().buy_friendship_point * percent + 0.5f);
						break;
					default:
						UnityEngine.Debug.LogError("Invalid Sale Cost Type : "+type);
						break;
					}
					
					val = val * gi.Count;
					this.sale_price_cost_shop.SetText(val.ToString("N0"));
				}
			}
		}

		//세부정보 출력 window의 높이.
		public virtual float GetHeight() {
			return this.board.size.y * this.board.transform.localScale.y + 0.03637481f;
		}
		
		//워낙 경우의 수가 많아서 index로 넣도록 함
		//string[] btns 에 들어가는 순서대로 버튼 0/1/2 위치 지정
		public virtual void SetButtons(string[] btns, bool btn_hide=false) {
			if (btns == null) {
				for (int i = 0 ; i < op_btns.Length ; i++) {
					op_btns[i].gameObject.SetActive(false);
				}
				return;
			}
			if (op_btns == null || op_btns.Length <= 0) {
				return;
			}
			
			if (btns.Length == 1) {
				if(btn_hide)
				{
					op_btns[0].gameObject.SetActive(false);	
				}
				else
				{
					op_btns[0].gameObject.SetActive(true);
				}
				op_btns[1].gameObject.SetActive(false);
				op_btns[2].gameObject.SetActive(false);
				op_btns[0].SetType(btns[0]);
			} else if (btns.Length == 2) {
				op_btns[0].gameObject.SetActive(false);
				if(btn_hide)
				{
					op_btns[1].gameObject.SetActive(false);					
					op_btns[2].gameObject.SetActive(false);
				}
				else
				{
					op_btns[1].gameObject.SetActive(true);
					op_btns[2].gameObject.SetActive(true);
					op_btns[1].SetType(btns[0]);
					op_btns[2].SetType(btns[1]);
				}
			} else if (btns.Length == 3) {
				if(btn_hide)
				{
					op_btns[0].gameObject.SetActive(false);		
					op_btns[1].gameObject.SetActive(false);		
					op_btns[2].gameObject.SetActive(false);	
				}
				else
				{
					op_btns[0].gameObject.SetActive(true);		
					op_btns[1].gameObject.SetActive(true);		
					op_btns[2].gameObject.SetActive(true);
					op_btns[0].SetType(btns[1]);
					op_btns[1].SetType(btns[0]);
					op_btns[2].SetType(btns[2]);
				}
			}
		}
		
		public virtual void OnFadeEnd (bool is_fade_out)
		{
			if (is_fade_out) {
				gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Every button gets the same target and method name, so the handler tells them apart by
		/// the button passed to it.
		/// </summary>
		public virtual void SetButtonCallback(GameObject go, string cm) {
			if (this.op_btns == null)
				return;
			foreach (ButtonControl b in this.op_btns) {
				b.SetCallback(go, cm);
			}
		}
		
		public UI_ItemGrid_Desc_Button GetButton(UI_ItemGrid_Desc_Button.ButtonType type) {
			foreach (UI_ItemGrid_Desc_Button b in this.op_btns) {
				if (b.btn_type == type)
					return b;
			}
			return null;
		}
	}
}

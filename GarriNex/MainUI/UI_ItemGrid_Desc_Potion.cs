/*
 * Shows a potion's name, grade name and description, with its property value put into the
 * description text. Outside a shop (icon_cost_shop null), the first button becomes "Use" and a
 * time-limited item shows a countdown. Update refreshes that countdown about once per second, and
 * once the item has expired it switches the button to "Sell" and stops refreshing.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_ItemGrid_Desc_Potion : UI_ItemGrid_Desc_Base
	{
		public TelteLor.UI.TextLabel item_name;
		public TelteLor.UI.TextLabel item_type;
		public TelteLor.UI.TextLabel item_desc;


		#region ItemGrid_Desc_Base overriding ////////////////////

		/// <summary>
		/// Time.time at which the countdown should next refresh; 0 means no refresh is due.
		/// </summary>
		float update_time;

		public override void Setup(UI_ItemSlot item)
		{
			base.Setup(item);
			// Cleared on every Setup so that a countdown from the previously shown item does not
			// keep running.
			this.update_time = 0f;

			SandBox.GameItem cur_game_item = item.game_item;

			if(cur_game_item == null) return;

			if(this.icon_cost_shop == null)
			{
				this.op_btns[0].SetType("Use");
				SandBox.GameItemTime game_time = cur_game_item.GetItemTime();

				// 데이터가 없으면 최초에 닫아 놓는 차원에서 꺼버림
				if(game_time == null)
				{
					if(this.txt_time_limit != null)
						this.txt_time_limit.gameObject.SetActive(false);
				}
				else
				{
					txt_time_limit.gameObject.SetActive(true);
					this.RefreshRemainTime();
				}
			}

			item_name.SetText(cur_game_item.GetName());
			item_type.SetText(cur_game_item.GetItemGradeName());

			string str = string.Format(cur_game_item.GetDesc(), cur_game_item.GetPropertyValue());

			item_desc.SetTextBlocks(TelteLor.UI.TextLabel.MakeTextBlocks(str));
		}

		public override void Update()
		{
			base.Update();

			// For example, a refresh at Time.time 10 sets update_time to 11, so the next refresh
			// happens on the first frame at or after 11.
			if(this.update_time != 0f && this.update_time <= Time.time)
				this.RefreshRemainTime();
		}

		private void RefreshRemainTime()
		{
			SandBox.GameItem item = this.cur_item.game_item;

			if(item != null)
			{
				SandBox.GameItemTime game_time = item.GetItemTime();
				if(game_time.IsExpired() == true)
				{
					// Setting 0 stops Update from calling this again for an expired item.
					this.update_time = 0f;
					op_btns[0].SetType("Sell");
					this.txt_time_limit.SetText(TelteLor.UI.MultiLangTable.GetString("UI_TIME_LIMITE_OVER"));
				}
				else
				{
					this.update_time = Time.time + 1f;
					System.TimeSpan remainTime = game_time.GetRemainTime();
					this.txt_time_limit.SetText(TelteLor.UI.MultiLangTable.GetString("UI_TIME_LIMITE_USE", SandBox.EventInfo.MakeTimeSpanString( remainTime ) ) );
				}
			}
		}
		#endregion ////////////////////////////////////////////////
	}
}

/*
 * Runs a scrolling grid of pooled rows of item slots and turns touches into slot selection. A
 * touch-down presses the slot whose collider the base board recorded as col_start. A release over
 * that same collider selects the slot, or deselects it if it was already selected. Selecting asks
 * GetDesc for a description panel, attaches it under the slot's row and fades it in. Its buttons
 * call back into OnBtnDescOperation by name. Subclasses supply the panel, the add-slot action,
 * button handling and periodic refresh through the virtual hooks.
 */
using UnityEngine;
using System.Collections;
using GarriNex.SandBox;
using System.Collections.Generic;
using GarriNex;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	public class UI_ItemGrid : ScrollBoardControl {
		public UI_ItemGrid_Row row_source;
		public UI_ItemGrid_Row row_source_addslot;

		protected UI_ItemSlot selected_item_slot;
		protected UI_ItemGrid_Row selected_row;
		protected UI_ItemGrid_Desc_Base selected_desc;

		/// <summary>
		/// The one slot currently drawn as pressed; it is released on the next touch-up or before
		/// another press.
		/// </summary>
		protected UI_ItemSlot down_item;

		public override void Awake ()
		{
			base.Awake ();
		}

		/// <summary>
		/// Walks rows, then the slots in each row, in order, and keeps only slots that hold a game
		/// item; a grid of empty slots gives an empty array.
		/// </summary>
		public virtual UI_ItemSlot[] GetItemSlotList(){
			List<UI_ItemSlot> items = new List<UI_ItemSlot>();
			foreach(UI_ItemGrid_Row row in base.items) {
				foreach (UI_ItemSlot item in row.items) {
					if(item.game_item!=null)
						items.Add (item);
				}
			}
			return items.ToArray ();
		}

		/// <summary>
		/// Matches by reference and returns the first hit; passing null returns the first empty
		/// slot, since its game_item is also null.
		/// </summary>
		public virtual UI_ItemSlot FindItem(GameItem gitem){
			foreach(UI_ItemGrid_Row row in items) {
				foreach (UI_ItemSlot item in row.items) {
					if(item.game_item==gitem)
						return item;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Empty slots are skipped before comparing ids, and the first slot with a matching ItemUid
		/// wins.
		/// </summary>
		public virtual UI_ItemSlot FindItem(long uid){
			foreach(UI_ItemGrid_Row row in items) {
				foreach (UI_ItemSlot item in row.items) {
					if(item.game_item!=null && item.game_item.ItemUid == uid)
						return item;
				}
			}
			return null;
		}


		protected override void OnTouchDown ()
		{
			if (this.items == null)
				return;

			if (!this.clipper.IsTouchInside (first_touch)) {
				return;
			}

			if (col_start == null)
				return;

			//Up 이 되지 않은 상태에서 Double Down이 들어오는 경우
			if (down_item != null) {
				down_item.OnUp();
				down_item = null;
			}

			// The inner break stops at the first matching slot and the outer check leaves the row
			// loop, so only one slot is ever pressed.
			foreach (UI_ItemGrid_Row row in this.items) {
				foreach (UI_ItemSlot item in row.items) {
					if(item.col == col_start) {
						item.OnDown();
						// 동시 선택 가능한 경우 break 를 빼 줘야 한다.
						down_item = item;
						break;
					}
				}
				if(down_item!=null)
					break;
			}
		}

		protected override void OnTouchUp ()
		{
			if (down_item != null) {
				down_item.OnUp();
				down_item = null;
			}
		}

		/// <summary>
		/// A locked slot is never selected here unless this grid's tag is "goblin_shop", in which
		/// case it is still selected so its description can show.
		/// </summary>
		protected override void Process_ItemClick (TouchData touch)
		{
			if (this.items == null)
				return;

			if (!clipper.IsTouchInside(touch)) {
				return;
			}

			//버튼 이미지가 떨어진 상태에서 움직인 경우는 Cancel로 처리한다.
			Collider col = InputModule.HitCollider(touch.pos);
			if (col_start == null || col != col_start)
				return;
			
			UI_ItemSlot new_slot = null;
			foreach (UI_ItemGrid_Row row in this.items) {
				foreach (UI_ItemSlot item in row.items) {
					if(item.col == col) {
						if(!item.IsLocked()) {
							new_slot = item;
							break;
						}
						else {
							//상점은 Locked 아이템이 화면을 표시 하도록 상태로 원복.
							if(tag == "goblin_shop") {
								new_slot = item;
								break;
							}
						}
					}
				}
				if(new_slot!=null)
					break;
			}


			if (new_slot != null) {
				if (new_slot != selected_item_slot) {
					OnSlotSelChanged(new_slot);
				} else {
					OnSameSlotSelClicked();
				}
			}
		}

		/// <summary>
		/// Rows come from Pool and are returned with Pool.Despawn in RemoveAllItems, so a row may
		/// be a reused instance.
		/// </summary>
		protected virtual UI_ItemGrid_Row MakeNewRow(){
			GameObject instance = Pool.Spawn (row_source.transform).gameObject;
			instance.gameObject.SetActive (true);
			ChildAttachData.AttachToParent (scroll_root, instance);
			UI_ItemGrid_Row row = instance.GetComponent<UI_ItemGrid_Row> ();
			row.owner = this;
			return row;
		}

		protected virtual UI_ItemGrid_Row MakeAddSlotRow(){
			GameObject instance = Pool.Spawn (row_source_addslot.transform).gameObject;
			instance.gameObject.SetActive (true);
			ChildAttachData.AttachToParent (scroll_root, instance);
			UI_ItemGrid_Row row = instance.GetComponent<UI_ItemGrid_Row> ();
			row.owner = this;
			return row;
		}


		/// <summary>
		/// Add-slot rows use their own prefab and are filled by the row's MakeAddSlot instead of
		/// with items.
		/// </summary>
		protected virtual UI_ItemGrid_Row MakeNewRow_AddSlot(){
			UI_ItemGrid_Row row = MakeAddSlotRow ();
			row.MakeAddSlot ();
			return row;
		}
		//Item을 선택한 경우 Descript 표시 함수
		public virtual void OnSlotSelChanged(UI_ItemSlot new_slot){
			if (new_slot.IsAddSlot()) {
				this.OnClickAddSlot();
				return;
			}
			if (selected_item_slot != null)
				selected_item_slot.OnDeselected();
			if (selected_row != null)
				selected_row.DetachDesc ();
			if (selected_desc != null)
				HideItem (selected_desc.transform);
			new_slot.OnSelected();
			this.selected_item_slot = new_slot;
			this.selected_item = this.selected_row = new_slot.owner;
			this.force_scroll_to_item = this.selected_row;
			this.force_scroll_to_top = true;
			UI_ItemGrid_Desc_Base new_desc = this.GetDesc(new_slot);
			if (new_desc != null) {
				// The callback is looked up by the method name string, so renaming
				// OnBtnDescOperation would disconnect every description button.
				new_desc.SetButtonCallback(gameObject, "OnBtnDescOperation");
				if(this.selected_item_slot.game_item != null) {
					new_desc.Setup(this.selected_item_slot);
				}
				selected_row.AttachDesc (new_desc);
				this.selected_desc = new_desc;
				this.selected_desc.SetFadeOut();
				this.selected_desc.FadeIn();
			}
		}

		/// <summary>
		/// Closes the open description and clears the selection, so a second click on the same slot
		/// toggles it off.
		/// </summary>
		public virtual void OnSameSlotSelClicked(){
			if (selected_row == null || selected_item_slot == null)
				return;
			if (selected_desc != null)
				HideItem (selected_desc.transform);
			selected_row.DetachDesc ();
			
			//Item Slot은 UI_ItemGrid에서만 선택 해제 가능.
			selected_item_slot.OnDeselected ();
			selected_item_slot = null;
			
			
			selected_item = selected_row = null;
			force_scroll_to_item = null;
			force_scroll_to_top = true;
		}

		/// <summary>
		/// Selection and press references are cleared even when there were no rows, so nothing
		/// keeps pointing at despawned rows or panels.
		/// </summary>
		public override void RemoveAllItems()
		{
			if (items != null) {
				
				foreach(ScrollBoardItem item in items) {
					Pool.Despawn(item.transform);
				}
				
				items = null;
				PostBuildItemList();
			}
			selected_row = null;
			selected_desc = null;
			selected_item_slot = null;
			down_item = null;
		}

		/// <summary>
		/// Returning null means this base grid selects slots but shows no description panel.
		/// </summary>
		public virtual UI_ItemGrid_Desc_Base GetDesc(UI_ItemSlot item){
			return null;
		}
		
		public virtual void OnShow() {
			//Mask 처리 필요.
			if(this.scroll_root != null && clipper != null)
			{
				Clipper.Setup_R(scroll_root.gameObject, clipper);
			}
		}

		//Add Slot 처리시 이동 함수
		public virtual void OnClickAddSlot() {
		}

		//버튼 이벤트를 위한 처리 함수
		public virtual IEnumerator OnBtnDescOperation(UI_ItemGrid_Desc_Button b) {
			UnityEngine.Debug.Log ("Click Button : "+b.btn_type.ToString());
			yield break;
		}

		public override void Update ()
		{
			// Subclass refresh runs every frame before the base board update.
			Check_n_Refresh ();
			base.Update ();
		}

		//주기적인 확인 및 업데이트 함수.
		public virtual void Check_n_Refresh() {

		}

		//해당 UI에 있는 소지한 Item 슬록 정보 제공
		public UI_ItemSlot GetSelectedItemSlot() {
			return this.selected_item_slot;
		}

		//해당 UI에 표시된 GameItem의 버튼 중 하나를 돌려준다.
		public UI_ItemGrid_Desc_Button GetCurDescButton(UI_ItemGrid_Desc_Button.ButtonType type) {
			// Null when no description is open; otherwise the first button of that type, or null.
			if (this.selected_desc == null)
				return null;
			return this.selected_desc.GetButton(type);
		}
	}
}

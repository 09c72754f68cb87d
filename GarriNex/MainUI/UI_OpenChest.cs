/*
 * Popup that plays a chest-opening effect and then reveals either a single-item panel (root) or a
 * board of several rewards (root_v2_board). Show with a region id spawns the effect asynchronously
 * and sets a reveal time. Update reveals the panel chosen by the last SetItem call once that time
 * passes, and releases the inventory's update lock. While the reward board is visible, holding a
 * reward shows its description. FadeIn raises the input layer and FadeOut lowers it, so the two
 * calls must stay paired.
 */
using UnityEngine;
using System.Collections;
using System;
using GarriNex.SandBox;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.Effect;
using TelteLor;
using GarriNex.Field;
using GarriNex;

namespace GarriNex.MainUI
{
	public class UI_OpenChest : PopupPanel
	{
		public enum ChestType
		{
			single_soulstone,	//단일 아이템(소울스톤)
			multiple_rewards, //골드, 루비, 호감도 포함 
		}
		
		/// <summary>
		/// Set by SetItem and read by Update to decide which panel to reveal.
		/// </summary>
		ChestType chest_tp;

		/// <summary>
		/// Picked by effect_index in _Show; regions not listed there use entry 0.
		/// </summary>
		string[] chest_effect = new string[] {
			"ui_open_itembox01",
			"ui_open_itembox04",
			"ui_open_itembox05",
			"ui_open_itembox05",
			"ui_open_itembox05"
		};

		#region Single Soulstone Item
		public UI_ItemSlot item_slot;
		public UI_ItemGrid_Desc_Equip equip_info;
		public UI_ItemGrid_Desc_Etc etc_info;
		#endregion
		
		public ButtonControl btn_confirm;

		//회복약 연출 시작연출 후 Ok 열기 까지 딜레이
		public Transform root;
		public float control_time;
		//================================================================
		PlayerCharacter cur_character;
		int revision_id;

		//연출에 사용하는 변수
		float show_info_time;
		/// <summary>
		/// False means a reveal is pending; Update reveals once Time.time passes show_info_time.
		/// </summary>
		bool showed_effect;

		#region 보물 상자 비주얼과 정보
		public Transform root_v2_board;

		public Texture tex_icon_gold;
		public Texture tex_icon_ruby;
		public Texture tex_icon_friendship;

		public UI_ItemSlot[] rewards;
		public ButtonControl btn_confirm2;

		public Vector3 tooltip_sell_offset;
		public MeshSprite ms_tooltip_sel;
		#endregion

		#region 보물상자 슬롯 시각 정보
		public Transform root_slot;
		public Vector3[] pos_root_slot_counted;
		#endregion

		#region Desc
		public Transform root_desc;
		public UI_ItemGrid_Desc_Base[] descs;
		public Vector3 root_desc_offset;
		UI_ItemGrid_Desc_Base cur_descs;
		int show_desc_item_index;
		/// <summary>
		/// Reward slot currently held; its description stays open until the next touch-up.
		/// </summary>
		UI_ItemSlot downed;

		#endregion

		public static UI_OpenChest instance = null;

		void InitSingleton()
		{
			instance = this;

			gameObject.SetActive(false);

			// Both confirm buttons share one handler, which starts the fade-out.
			btn_confirm.SetCallback (gameObject, "OnBtnComfirm");
			btn_confirm2.SetCallback (gameObject, "OnBtnComfirm");
		}

		public override void FadeIn ()
		{
			base.FadeIn ();

			InputModule.LayerUp();
			// The popup is moved onto the new top input layer; OnFadeEnd assigns it again when the
			// fade-in finishes.
			BaseControl.SetInputLayer(transform, InputModule.layer);
		}
		
		public override void FadeOut ()
		{
			InputModule.LayerDown();
			base.FadeOut ();
		}

		//실버/골드 보물 상자를 여는 경우 오너 UI를 다 덮기 때문에 UI_OpenChest 에서 상자 연출을 처리
		public void Show(){
			gameObject.SetActive (true);
			root.gameObject.SetActive(true);
			root_v2_board.gameObject.SetActive (false);
			showed_effect = true;
			FadeIn ();
		}

		//해당 QUEST 의 보상을 출력
		public void Show(int involved_region_id) {
			gameObject.SetActive (true);
			root.gameObject.SetActive(false);
			root_v2_board.gameObject.SetActive (false);
			showed_effect = true;
			FadeIn ();
			StartCoroutine(_Show(involved_region_id));
		}

		/// <summary>
		/// Region 100200 maps to effect 1, for example, and any unlisted region to 0. After the
		/// spawn finishes, reveal time is animation_length plus control_time from now, so 1.5 and
		/// 0.5 reveal two seconds later.
		/// </summary>
		public IEnumerator _Show(int involved_region_id) {
			equip_info.gameObject.SetActive (false);
			etc_info.gameObject.SetActive (false);
			foreach(UI_ItemGrid_Desc_Base desc in this.descs) {
				desc.gameObject.SetActive(false);
			}
			byte effect_index = 0;
			switch(involved_region_id) {
			case 100100:
				effect_index = 0;
				break;
			case 100200:
				effect_index = 1;
				break;
			case 100300:
				effect_index = 2;
				break;
			case 100400:
				effect_index = 3;
				break;
			default:
				break;
			}
			Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
			yield return Effect_BasicParam.Spawn(chest_effect[effect_index], AssetType.etc, gameObject.transform, gameObject.transform, ar);
			Effect_BasicParam ebp = ar.effect_result;
			// Cleared only after the effect has loaded, so Update cannot reveal before
			// show_info_time is set.
			this.showed_effect = false;
			this.show_info_time = Time.time + ebp.animation_length + control_time;
		}
		
		void OnFadeEnd(bool is_fade_out){
			if (is_fade_out) {
				gameObject.SetActive (false);
			} else {
				//열릴때 Layer 설정(FadeIn 선언부에서 함)
				BaseControl.SetInputLayer(transform, InputModule.layer);
			}
		}

		/// <summary>
		/// Prefers the main scene's character, falls back to the field's, and returns null if
		/// neither controller exists.
		/// </summary>
		PlayerCharacter GetPCData(){
			if(MainControl.instance!=null)
				return MainControl.instance.GetCharModel().char_data;
			else if(FieldControl.instance!=null)
				return FieldControl.instance.GetPC().char_data;
			return null;
		}

		//Desc 표시/비표시
		void ShowDesc(UI_ItemSlot item_slot, int sel_index) {
			// descs is indexed by the item's desc type, so its order must match those type values.
			// The selection marker is reparented under the held slot.
			root_desc.transform.localPosition = item_slot.transform.localPosition + root_desc_offset;
			GameItem gi = item_slot.game_item;
			cur_descs = descs[gi.GetDescType()];
			cur_descs.Setup(item_slot);
			cur_descs.gameObject.SetActive (true);

			ms_tooltip_sel.transform.parent = item_slot.transform;
			ms_tooltip_sel.transform.localPosition = tooltip_sell_offset;
			ms_tooltip_sel.gameObject.SetActive (true);

		}
		void HideDesc(UI_ItemSlot item_slot) {
			cur_descs.gameObject.SetActive (false);
			cur_descs = null;
			ms_tooltip_sel.gameObject.SetActive (false);
		}

		//보물 상자 오픈시 InputModule 작동.
		void Process_Input() {
			TouchData td = InputModule.SingleTouchDown ();
			if (td != null) {
				Collider col = InputModule.HitCollider(td.pos);
				for(int i = 0 ; i < this.rewards.Length ; i++) {
					UI_ItemSlot slot = this.rewards[i];
					if (slot.col == col) {
						if(slot.game_item!=null) {
							this.downed = slot;
							ShowDesc(downed, i);
						}
						break;
					}
				}
			}
			td = InputModule.SingleTouchUp ();
			if (td != null) {
				if(this.downed != null) {
					HideDesc(downed);
					this.downed = null;
				}
			}
		}

		public override void Update ()
		{
			base.Update ();
			if (!this.showed_effect && Time.time > this.show_info_time) {
				if(this.chest_tp == ChestType.single_soulstone)
				{
					this.root.gameObject.SetActive(true);
				}
				else
				{
					root_v2_board.gameObject.SetActive (true);
				}
				this.showed_effect = true;
				// The inventory's update lock is released only when the contents are actually
				// revealed.
				UI_Inventory.instance.SetUpdateLock(false);
			}
			if (root_v2_board.gameObject.activeSelf) {
				Process_Input();
			}
		}

		/// <summary>
		/// Ignored while hidden or already fading out, so repeated taps cannot call FadeOut twice
		/// and lower the input layer twice.
		/// </summary>
		public void OnBtnComfirm(){
			if(!gameObject.activeSelf || IsFadingOut())
				return;
			FadeOut ();
		}

		/// <summary>
		/// Fills slots in order: gold, ruby, friendship (each only if above zero), then items until
		/// slots run out. For example, gold 500, cash 0, friendship 10 and one item use slots 0 to
		/// 2, position entry 2 and hide the rest. Gold shows a plain number; the others use the
		/// SHOP_ITEM_COUNT text.
		/// </summary>
		public void SetItem(int gold, int cash, int friendship, GameItem[] items) {
			this.ms_tooltip_sel.gameObject.SetActive (false);
			//퀘스트 클리어 경우 해당 보상을 전시하겠다는 의미.
			this.chest_tp = ChestType.multiple_rewards;
			int i = 0;
			if (gold>0) {
				this.rewards[i].gameObject.SetActive(true);
				this.rewards[i].MakeEmpty();
				this.rewards[i].icon.SetTexture(tex_icon_gold);
				this.rewards[i].icon.gameObject.SetActive(true);
				this.rewards[i].board.SetTexture("item_board_normal", AssetType.etc);
				this.rewards[i].stock_count.gameObject.SetActive(true);
				this.rewards[i].stock_count.SetText(gold.ToString ("N0"));
				i++;
			}
			if (cash>0) {
				this.rewards[i].gameObject.SetActive(true);
				this.rewards[i].MakeEmpty();
				this.rewards[i].icon.SetTexture(tex_icon_ruby);
				this.rewards[i].icon.gameObject.SetActive(true);
				this.rewards[i].board.SetTexture("item_board_normal", AssetType.etc);
				this.rewards[i].stock_count.gameObject.SetActive(true);
				this.rewards[i].stock_count.SetText(MultiLangTable.GetString("SHOP_ITEM_COUNT", cash.ToString ("N0")));
				i++;
			}
			if (friendship>0) {
				this.rewards[i].gameObject.SetActive(true);
				this.rewards[i].MakeEmpty();
				this.rewards[i].icon.SetTexture(tex_icon_friendship);
				this.rewards[i].icon.gameObject.SetActive(true);
				this.rewards[i].board.SetTexture("item_board_normal", AssetType.etc);
				this.rewards[i].stock_count.gameObject.SetActive(true);
				this.rewards[i].stock_count.SetText(MultiLangTable.GetString("SHOP_ITEM_COUNT", friendship.ToString ("N0")));
				i++;
			}
			for (int j = 0 ; i < this.rewards.Length && j < items.Length ; i++, j++) {
				this.rewards[i].gameObject.SetActive(true);
				this.rewards[i].Setup(items[j]);
				this.rewards[i].stock_count.gameObject.SetActive(false);
				this.rewards[i].stock_count.gameObject.SetActive(true);
				this.rewards[i].stock_count.SetText(MultiLangTable.GetString("SHOP_ITEM_COUNT", items[j].Count.ToString ("N0")));
			}
			// The slot row's position is chosen by how many slots were filled.
			this.root_slot.transform.localPosition = this.pos_root_slot_counted[i-1];

			// 일단 해당 보상은 3개를 넘지 않는다는 것으로 가정하고 넘으면 Pass;
			for (; i<this.rewards.Length ; i++) {
				this.rewards[i].gameObject.SetActive(false);
			}
		}

		//단일 아이템 획득시 : 독립된 아이템
		public void SetItem(GameItem gi){	

			if (gi == null)
				return;

			this.chest_tp = ChestType.single_soulstone;

			if (cur_character != MainControl.instance.GetCharModel().char_data) {
				cur_character = MainControl.instance.GetCharModel().char_data;
			}

			item_slot.Setup (gi);
			item_slot.stock_count.gameObject.SetActive (false);
			if(gi.GetDescType()==E_INVEN_ITEMDESC.I_EQUIPMENT_TYPE) {
				etc_info.gameObject.SetActive(false);
				equip_info.gameObject.SetActive(true);
				equip_info.Setup (gi);
			} else {
				equip_info.gameObject.SetActive(false);
				etc_info.gameObject.SetActive(true);
				etc_info.Setup (gi);
			}
		}
	}
}

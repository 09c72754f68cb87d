/*
 * Shows a forging panel that compares how many of a material item the player holds with how many
 * its recipe needs, previews what forging produces, and runs the forge request. The panel is a
 * lazily created singleton, and InitSingleton wires its two buttons. Setup must run before the
 * build button is used, because it fills piece, need_count and have_count, which OnBtnBuild reads.
 * OnBtnBuild checks free capacity, raises the input layer and locks the guardian box refresh, then
 * waits on a sandbox request that writes into a JsonDic. After that it plays effects, selects the
 * new item or guardian, and releases the lock and the layer. Show raises the input layer, the
 * close button lowers it, and OnFadeEnd deactivates the panel once the fade-out ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using GarriNex.SandBox;
using GarriNex.Popup;
using GarriNex.Effect;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;

namespace GarriNex.MainUI
{
	public class UI_GuardianForge : PopupPanel
	{
		public UI_Guardian_Item buildable_slot;
		public TextLabel txt_buildable_item_name;
		public TextLabel txt_buildable_item_desc;
		public UI_Guardian_Item matarial_slot;
		public ButtonControl btn_build;
		public FrameBoard board_btn_build;
		public ButtonControl btn_close;
		/// <summary>
		/// Point at which the material-absorb particles gather, and where the receive effect spawns
		/// after a successful forge.
		/// </summary>
		public Transform effect_build;
		/// <summary>
		/// Parent and anchor for the material-absorb effect spawned in OnBtnBuild.
		/// </summary>
		public Transform effect_mat;

		
		static UI_GuardianForge _instance = null;
		/// <summary>
		/// The first access loads the prefab, attaches it to the UI camera and activates it before
		/// sending InitSingleton, which deactivates it again. If the prefab has no UI_GuardianForge
		/// component, _instance stays null and the next access loads the prefab again.
		/// </summary>
		public static UI_GuardianForge instance
		{
			get
			{
				if(_instance == null)
				{
					GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("ui/UI_Guardian_Forge", typeof(GameObject)));
					obj.name = "UI_GuardianForge";
					_instance = obj.GetComponent<UI_GuardianForge>();
					if(_instance != null)
					{
						MainUI_AttachData.AttachToCamera(_instance);
						
						obj.SetActive(true);
						
						_instance.SendMessage("InitSingleton");
					}
				}
					
				return _instance;
			}				
		}
		
		/// <summary>
		/// Runs when a fade finishes; only the end of a fade-out deactivates the panel, and the end
		/// of a fade-in changes nothing.
		/// </summary>
		void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out == true)
			{
				gameObject.SetActive(false);
			}			
		}
	


	    public void Show()
	    {
	        // Returning early while active keeps the input layer from being raised twice for one
	        // opening; OnBtnClose lowers it once.
	        if (gameObject.activeSelf == true) return;
	        gameObject.SetActive(true);

	        TelteLor.InputModule.LayerUp();
	        BaseControl.SetInputLayer(transform, TelteLor.InputModule.layer);
	        
	        FadeIn();        
	    }
		
		public void Hide()
		{
			FadeOut();
		}

        /// <summary>
        /// Item type of the current piece, cached by Setup; OnBtnBuild reads the type from piece
        /// instead.
        /// </summary>
        short forge_item_type = 0;
        /// <summary>
        /// Material item being forged; it stays null until Setup runs, so OnBtnBuild must not be
        /// reached before that.
        /// </summary>
        GameItem piece = null;
        public GameItem TargetItem { get { return piece; } }
		
		void InitSingleton()
		{
			gameObject.SetActive(false);


			btn_build.SetCallback(gameObject, "OnBtnBuild");
			btn_close.SetCallback(gameObject, "OnBtnClose");
		}
		
		Guardian SetupGuardian(int ref_guardian)
		{
			Guardian g = new Guardian();
			long item_uid = 1999L;
			JsonDic dic = new JsonDic();
			dic.Add("guardian_uid", 0d);
			dic.Add("ref_id", (double)ref_guardian);
			dic.Add("level", 1d);
			dic.Add("max_level", 20d);
			dic.Add("exp", 0d);
			dic.Add("enchanted_level", 0d);
			dic.Add("max_enchantable_level", 0d);
			dic.Add("enchant_point", 0d);
			dic.Add("_guardians_equipslot", null);
			dic.Add("_items", null);
			g.Parse(dic);

		    return g;
		}

        /// <summary>
        /// Fetched anew on every read, so counts always come from the current character model.
        /// </summary>
        PlayerCharacter pc_data { get { return MainControl.instance.GetCharModel().char_data; } }
        /// <summary>
        /// Copies of the recipe's required amount and of the player's total stock of the piece's
        /// ref id; have_count is recounted after each successful forge.
        /// </summary>
        int need_count = 0;
        int have_count = 0;

        /// <summary>
        /// Enables the build button when stock covers the recipe and grays it out through the
        /// shader otherwise, e.g. need 10 and have 7 gives a disabled, grayscale button.
        /// </summary>
        void RefreshButtonState()
        {
            btn_build.btn_enable = (have_count >= need_count);
            if (btn_build.btn_enable == true)
            {
                board_btn_build.SetShader(Shader.Find("DSCommon/UI/Basic"));
            }
            else
            {
                board_btn_build.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
            }

        }
        /// <summary>
        /// Fills both slots for the given material. Only the two material types are handled; for
        /// any other type need_count keeps its previous value and the preview slot and texts are
        /// left as they were.
        /// </summary>
        public void Setup(GameItem piece_item)
        {

            piece = piece_item;
            
            // Counts every stack sharing the piece's ref id, not just this one item instance.
            have_count = pc_data.GetInventory().GetItemTotalCount(piece.RefId);
          

            matarial_slot.Init();

            forge_item_type = piece_item.GetItemType();
            switch(forge_item_type)
            {
                case (short)ItemType.EVOLVING_MATERIAL: // 진화재료
                    {
                        // Evolving recipes are keyed by the material's ref id and name the
                        // guardian they produce, which drives the whole preview below.
                        RefGuardianMakingEvolvingMaterial.RefGuardianMakingEvolvingMaterial_Record eRecord = RefGuardianMakingEvolvingMaterial.GetInstance().Get(piece.RefId);

                        need_count = eRecord.require_count;
                        matarial_slot.SetupNeedItem(need_count, have_count, piece_item.GetIconTexturePath(), piece);
                       
                        matarial_slot.type_frame.gameObject.SetActive(true);
                        if(matarial_slot.single_star != null)
                        {
                            matarial_slot.single_star.gameObject.SetActive(true);
                            matarial_slot.single_star.SetRepeatCount(piece.GetGrade());
                        }

                        matarial_slot.type_frame.SetTexture(Guardian.GetGuardianTypeFrame(piece.GetRefItem().available_class), AssetType.etc);
                        
                        
                        RefGuardian.RefGuardian_Record gRecord = RefGuardian.GetGuardian(eRecord.result_guardian_ref_id);

                        buildable_slot.Init();
                        // The preview guardian is drawn with the grade-1 board and a level-1
                        // label, whatever grade its stars show.
                        buildable_slot.board.SetTexture(GameItem.GetGradeTexture_Board(1), AssetType.etc);
                        buildable_slot.icon.gameObject.SetActive(true);
                        // Prefab variants carry either a multi-star widget or a single repeated
                        // star; the multi-star one is preferred when both exist.
                        if (buildable_slot.star != null)
                        {
                            buildable_slot.star.gameObject.SetActive(true);
                            buildable_slot.star.Setup((int)gRecord.grade);
                        }
                        else if (buildable_slot.single_star != null) 
                        {
                            buildable_slot.single_star.gameObject.SetActive(true);
                            buildable_slot.single_star.SetRepeatCount((int)gRecord.grade);
                        }

                        buildable_slot.type_frame.gameObject.SetActive(true);
                        buildable_slot.type_frame.SetTexture(Guardian.GetGuardianTypeFrame((int)gRecord.type), AssetType.etc);
                        buildable_slot.txt_level_max.gameObject.SetActive(true);
                        buildable_slot.txt_level_max.SetText(MultiLangTable.GetString("GUARDIAN_DESC_ICON_LEVEL",1));


                        buildable_slot.icon.SetTexture((string)gRecord.icon, AssetType.etc);

                        txt_buildable_item_name.SetText(RefGameText.GetName((int)gRecord.ref_id));
                        txt_buildable_item_desc.SetText(RefGameText.GetDesc((int)gRecord.ref_id));
                           

                    }
                    break;
                case (short)ItemType.SOULSTONE_MATERIAL: // 정수재료
                    {
                        // Soul stone recipes name a result item rather than a guardian.
                        RefGuardianMakingSoulStone.RefGuardianMakingSoulStone_Record sRecord = RefGuardianMakingSoulStone.GetInstance().Get(piece.RefId);
                        need_count = sRecord.require_count;
                        matarial_slot.SetupNeedItem(need_count, have_count, piece_item.GetIconTexturePath(), piece);
                        matarial_slot.board.SetTexture(piece.GetGradeTexture_Board(), AssetType.etc);

						GameItem result_item = new GameItem();						
						// The preview item is built with the player's current count of the result,
						// so the slot shows how many they already own.
						result_item.Parse(sRecord.result_item_ref_id, pc_data.GetInventory().GetItemTotalCount(sRecord.result_item_ref_id));

						buildable_slot.Setup(result_item);
                        txt_buildable_item_name.SetText(result_item.GetName());
                        txt_buildable_item_desc.SetText(result_item.GetDesc());    
                    }
                    break;
            }

            RefreshButtonState();
        }
	
		/// <summary>
		/// Runs as a coroutine through the button callback. The tutorial hook hears 0 before any
		/// check and 1 only after a successful forge.
		/// </summary>
		IEnumerator OnBtnBuild(ButtonControl b)
		{
            short cur_type = piece.GetItemType();

            // 튜토리얼 조각 및 재료 강화 시작 알림
            if (UI_GuardianBoxV2.instance.GetGuardianTutorialCallback() != null)
            {
               UI_GuardianBoxV2.instance.GetGuardianTutorialCallback().OnSummonFinished(0);
            }
            switch (cur_type)
            {
                case (short)ItemType.SOULSTONE_MATERIAL: // 정수재료
                    {
						PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
						PcInventory cur_inven = pc_data.GetInventory();
						// A full inventory opens the expand-inventory offer and stops here, before
						// the input layer or the refresh lock is touched.
						if(cur_inven.GetDisplayList().Length >= pc_data.InventorySize)
						{
							// 여유슬롯없음							
							UI_Popup_Buy.Spawn_ExpandInventory();
							yield break;
						}
						
                    }
                    break;
                case (short)ItemType.EVOLVING_MATERIAL: // 진화재료
					{
						GameUser ui = GarriNexSandBox.instance.GetGameUserInfo();						
                        // The same early stop applies to guardians when the owned count has
                        // reached the slot limit.
                        if (ui.GetUserGuardianSlot().GetGuardianCount() >= GarriNexSandBox.instance.GetGameUserInfo().GuardianSlotCount)
						{
							UI_Popup_Buy.Spawn_ExpandGuardianSlot();
							yield break;						
						}
					}
                    break;
            }

			// Blocks input behind the panel during the request and effects; both the failure
			// branch and the normal end lower it again.
			InputModule.LayerUp();
            
            // Locked so the guardian box does not refresh while the forge is pending; every branch
            // below unlocks it.
            UI_GuardianBoxV2.instance.guardian.SetRefreshLock(true);

            // Empty dictionary that the request coroutine fills with the server response,
            // including the "result" status.
            JsonDic result = new JsonDic();

            switch (cur_type)
            {
                case (short)ItemType.SOULSTONE_MATERIAL: // 정수재료
                    {
                        // The item uid is narrowed to int for the request.
                        yield return GarriNexSandBox.instance.MakeSoulStoneReq((int)piece.ItemUid, result); 
                    }
                    break;
                case (short)ItemType.EVOLVING_MATERIAL: // 진화재료
                    {
                        yield return GarriNexSandBox.instance.MakeEvolvingMaterialGuardianReq((int)piece.ItemUid, result);

                    }
                    break;
            }
            

            UI_Guardian_Item result_slot = null;
            if (result.GetString("result") == "ok")
            {
                // Recounted after the server consumed materials, so later slot and button updates
                // show the new stock.
                have_count = this.pc_data.GetInventory().GetItemTotalCount(piece.RefId);

                Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
                // Waits until the effect is loaded; the loaded instance comes back through ar.
                yield return Effect_BasicParam.Spawn("ui_GuardianForge_Resource", AssetType.etc, effect_mat, effect_mat, ar);
                Effect_BasicParam ebp = ar.effect_result;
                ebp.transform.localPosition = Vector3.zero;
                // 재료로 소비된 자원이 어쩌구 하면서 가이드에게로 빨려든다.
                foreach (var it in ebp.gravity_effect)
                {
                    // Each gravity particle effect is retargeted so the absorb animation flows
                    // from the material slot to the build slot.
                    it.gravity_target = effect_build;
                }
                yield return new WaitForSeconds(1.5f);

           
                switch (cur_type)
                {
                    case (short)ItemType.SOULSTONE_MATERIAL: // 정수재료
                        {
                            GameItem result_item = new GameItem();
                            // The created item is read from the response's "result_item" entry.
                            result_item.Parse(result.GetDic("result_item"));
                            // If the inventory window is open, the new item is selected there;
                            // otherwise the guardian box refreshes and selects it by uid.
                            if (UI_Inventory.instance.gameObject.activeSelf)
                            {
                                UI_GuardianBoxV2.instance.guardian.SetRefreshLock(false);
                                long combined_item_uid = result_item.ItemUid;
                                UI_ItemSlot maked_item_slot = UI_Inventory.instance.FindItem(combined_item_uid);
                                UI_Inventory.instance.OnSlotSelChanged(maked_item_slot);
                            }
                            else
                            {
                                UI_GuardianBoxV2.instance.guardian.Refresh(false);
                                UI_GuardianBoxV2.instance.guardian.SetRefreshLock(false);
                                UI_GuardianBoxV2.instance.PostSelectItem(result_item.ItemUid);
                            }

                            if (UI_GuardianBoxV2.instance.gameObject.activeSelf)
                            {}
                        
                            // Redraws the material slot with the updated have_count against the
                            // unchanged need_count.
                            matarial_slot.SetupNeedItem(need_count, have_count, piece.GetIconTexturePath(), piece);
                            matarial_slot.board.SetTexture(piece.GetGradeTexture_Board(), AssetType.etc);
                            
                        }
                        break;
                    case (short)ItemType.EVOLVING_MATERIAL: // 진화재료
                        {
                            UI_GuardianBoxV2.instance.guardian.Refresh(false);
                            UI_GuardianBoxV2.instance.guardian.SetRefreshLock(false);
                            // 가이드 하나 추가됨
                            List<object> list = result.GetArray("_guardians");
                           

                            // The first entry of the "_guardians" array is taken as the newly
                            // created guardian, and its uid is passed on for selection.
                            JsonDic guardian_list = (JsonDic) list[0];
                            long guardian_uid = guardian_list.GetLong("guardian_uid");
                            UI_GuardianBoxV2.instance.PostSelectGuardian(guardian_uid);

                            matarial_slot.SetupNeedItem(need_count, have_count, piece.GetIconTexturePath(), piece);
                            matarial_slot.type_frame.gameObject.SetActive(true);
                            matarial_slot.type_frame.SetTexture(Guardian.GetGuardianTypeFrame(piece.GetRefItem().available_class), AssetType.etc);
                        }
                        break;
                }

                // Spawned without a result holder and not awaited; the fixed wait below covers its
                // playback.
                Effect_BasicParam.Spawn("ui_GuardianForge_Receive", AssetType.etc, effect_build, effect_build, null);
			    yield return new WaitForSeconds(1.5f);

                // With the new stock, e.g. need 10 and 12 held before, 10 consumed leaves 2, so
                // the button turns disabled and gray.
                RefreshButtonState();
			}
			else
			{
                // On failure the lock and input layer are released before the error popup, so the
                // screen stays usable.
                UI_GuardianBoxV2.instance.guardian.SetRefreshLock(false);
				
				InputModule.LayerDown();

				// 에러 메시지 출력
				UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
				yield break;
			}
			
			InputModule.LayerDown();        

            // 튜토리얼 조각 및 재료 강화 완료 알림
            if (UI_GuardianBoxV2.instance.GetGuardianTutorialCallback() != null)
            {
                UI_GuardianBoxV2.instance.GetGuardianTutorialCallback().OnSummonFinished(1);
            }
        }

		
		
		/// <summary>
		/// Lowers the layer raised in Show, then fades out; OnFadeEnd deactivates the panel
		/// afterwards.
		/// </summary>
		void OnBtnClose(ButtonControl b)
		{
		    InputModule.LayerDown();
			Hide();
		}

	}
}

/*
 * Drives the enchant popup, a lazily created singleton that holds one target item in equip_slot
 * and a row of material slots, prices the materials in gold, sends the enchant request through
 * GarriNexSandBox and then plays the slot and gauge effects. Show resets the slots and pages for
 * one Enchant_Type. SetEquipmentItem and SetMaterialItem fill slots while keeping
 * UI_ForgeItemBox's selected-item set in step, and both end by refreshing button state.
 * OnBtnEnchant raises the input layer, waits for the server result and hands success to
 * StartTargetSlotEffect, which lowers the layer and reloads the item. Update polls the inventory
 * revision id every frame and redraws when it changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using TelteLor.Audio;
using GarriNex.Popup;
using GarriNex.Effect;


namespace GarriNex.MainUI
{
	/// <summary>
	/// 강화창을 관리하는 클래스이다.
	/// </summary>
	public class UI_Enchant : TelteLor.UI.PopupPanel
	{
		/// <summary>
		/// Chooses what the window works on. _Show picks pages and titles by it, and OnBtnEnchant,
		/// CalcEnchantCost and OnBtnHelp branch on it. None is the value held before any Show call.
		/// </summary>
		public enum Enchant_Type
		{
			None = 0,
			Equip,
			ChangeOption,
			EnchantStone,
		}
		
		/// <summary>
		/// InputState shows page[0]. In ResultState, ShowEnchantState reloads the target from the
		/// character and either shows it again or leaves through OnBtnBack once it has reached its
		/// max level.
		/// </summary>
		public enum Enchant_State
		{
			InputState = 0,
			ResultState,
		}
		
		/// <summary>
		/// Update acts only on LastEffect: once next_effect_time has passed it starts time_message,
		/// spawns the final firework and drops back to None.
		/// </summary>
		private enum Effect_State
		{
			None = 0,
			StartEffect,
			LastEffect,
		}
		
		/// <summary>
		/// Backing field for instance, filled on first access.
		/// </summary>
		private static UI_Enchant		_instance = null;
		
		/// <summary>
		/// equip_slot is slot number 0. _Show numbers the material slots from 1, and code indexes
		/// mat_slots[0], [1] and [2] directly, so the array needs at least three entries.
		/// </summary>
		public UI_Enchant_MatSlot		equip_slot	= null;
		public UI_Enchant_MatSlot[]	mat_slots	= null;
		
		/// <summary>
		/// Used only in ChangeOption mode for the socket stone. Its stock count shows owned versus
		/// required.
		/// </summary>
		public UI_ItemSlot				mat_socket_slot	= null;
		
		public FrameBoard				enchant_frame_btn	= null;
		public FrameBoard				change_op_frame_btn	= null;
		
		public Transform				socket_page			= null;
		public Transform				equip_page			= null;
		public Transform				cost_part			= null;
		
		public Transform				root_ui	= null;
		
		public ButtonControl			btn_enchant	= null;
		public ButtonControl			btn_back	= null;
		public ButtonControl			btn_change_op	= null;
		public ButtonControl			btn_back2	= null;
		public ButtonControl			btn_help 	= null;	
		
		public TextLabel				txt_title	= null;		
		public TextLabel				equip_item_name		= null;
		public TextLabel				equip_item_grade	= null;
		public TextLabel				equip_item_quality	= null;
		public TextLabel				equip_item_level	= null;
		public TextLabel				equip_item_param_1	= null;
		public TextLabel				equip_item_param_2	= null;
		public TextLabel				equip_item_param_3	= null;
		public TextLabel				equip_item_param_1_value	= null;
		public TextLabel				equip_item_param_2_value	= null;
		public TextLabel				equip_item_param_3_value	= null;
		public TextLabel				equip_item_param_1_value_add	= null;
		public TextLabel				equip_item_param_2_value_add	= null;
		public TextLabel				equip_item_param_3_value_add	= null;
		public TextLabel				equip_item_class	= null;
		public TextLabel				equip_part			= null;
		public TextLabel[]				stone_option_info	= null;
		
		public Transform[]				tr_option_eff			= null;
		
		public SpriteGauge				exp_gauge	= null;
		public TextLabel				exp_value	= null;
		public SpriteGauge				exp_gauge_deco	= null;		
		public TextLabel				enchant_cost	= null;
		public TextLabel				open_slot_cost	= null;
		
		public TextLabel				cost_name	= null;
		public TextLabel				cost_desc	= null;	
		
		public FadeScreenEffect			fade_effect		= null;	
		public OneTimeCallback			time_message	= null;	
		
		public float[]					enchant_effect_times	= null;
		
		/// <summary>
		/// page[0] is shown and page[1] hidden by ShowEnchantState in InputState.
		/// </summary>
		public Transform[]				page		= null;
		public Transform				effect_root	= null;
		/// <summary>
		/// One anchor per material slot, indexed like mat_slots, so it must be at least as long as
		/// mat_slots.
		/// </summary>
		public Transform[]				effect_mat	= null;
		public Transform				effect_root2	= null;	
		public Transform				result_effect_root = null;
		
		public Transform				cost_root			= null;
		public Transform				equip_info_root		= null;
		
		public Texture					smithy_button_off	= null;
		public Texture					smithy_button_blue	= null;
		public Texture					smithy_button_yellow	= null;
		
		public Texture					tex_empty_slot = null;		
		
		private Effect_State			effect_state	= Effect_State.None;
		private float					next_effect_time	= 0.0f;
		private int						success_result	= 0;		
		private long					preset_seleted_item_uid	= 0L;
		/// <summary>
		/// Stored by StartChangeOptionEffect so the coroutine can redisplay it after its effects
		/// finish.
		/// </summary>
		private GameItem				change_op_result_item	= null;			
		/// <summary>
		/// Set only on the enchant path taken without the guardian_evolve patch, to the middle
		/// material's uid, so StartTargetSlotEffect can put the same material back if some is still
		/// in the inventory.
		/// </summary>
		private long					used_equip_material_item_uid = 0;
		
		/// <summary>
		/// Set by OnBtnBack and cleared by _Show. Hide reads it to switch the forge box back to the
		/// equip type only when the window was left with the back button.
		/// </summary>
		private bool					from_back_btn		= false;
		
		private Enchant_State			enchant_state		= Enchant_State.InputState;
		private Enchant_Type			enchant_type		= Enchant_Type.None;
		private PlayerCharacter			cur_character		= null;
		/// <summary>
		/// Last inventory revision that was drawn. -1 forces the next Check_n_Refresh to redraw.
		/// </summary>
		private int						revision_id			= -1;	
		
		/// <summary>
		/// enchant_price comes from CalcEnchantCost. open_slot_price comes from the socket tables
		/// in SetEquipmentItem and keeps its old value when no table record is found.
		/// </summary>
		private int						enchant_price		= 0;
		private int						open_slot_price		= 0;
		
		/// <summary>
		/// Set through SetParentEquipItemUID when the target is attached to another item. A nonzero
		/// parent uid makes result lookups read the parent's attachment 1 instead of looking the
		/// target up by its own uid.
		/// </summary>
		private bool					is_equip_item		= false;
		long							parent_equip_item_uid = 0L;
		
		private TA_EnchantItem			tutorial_callback = null;
		private TA_EnchantItemV2		tutorial_callback2 = null;
	
		/// <summary>
		/// Loads and instantiates the "ui/UI_Enchant" prefab, attaches it to the camera, activates
		/// it and sends InitSingleton. InitSingleton hides it again until Show is called. If the
		/// prefab has no UI_Enchant component, _instance stays null and the next access
		/// instantiates another copy.
		/// </summary>
		public static UI_Enchant instance
		{
			get
			{
				if( _instance == null )
				{
					GameObject obj = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("ui/UI_Enchant", typeof(GameObject))) as GameObject;
					_instance = obj.GetComponent<UI_Enchant>();
					if( _instance != null )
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
		/// Keeps the panel hidden until Show and registers button callbacks by method name.
		/// btn_back and btn_back2 both lead to OnBtnBack.
		/// </summary>
		private void InitSingleton()
		{
			gameObject.SetActive(false);
			
			btn_enchant.SetCallback(gameObject, "OnBtnEnchant");
			btn_back.SetCallback(gameObject, "OnBtnBack");
			btn_change_op.SetCallback(gameObject, "OnBtnChangeOption");
			btn_back2.SetCallback(gameObject, "OnBtnBack");
			btn_help.SetCallback(gameObject, "OnBtnHelp");
		}
		
		/// <summary>
		/// Empties every slot and renumbers it (target 0, materials 1..n), then shows the page and
		/// title for the chosen type. Also records the current character and inventory revision so
		/// Check_n_Refresh does not redraw on the very next frame.
		/// </summary>
		private void _Show(Enchant_Type et)
		{
			// 슬롯을 정리해준다.
			equip_slot.MakeEmpty();
			equip_slot.SetSlotInfo(0, UI_Enchant_MatSlot.Parent_Type.Enchant);
			
			for(int i=0; i<mat_slots.Length; i++)
			{
				mat_slots[i].MakeEmpty();
				mat_slots[i].SetSlotInfo(i+1, UI_Enchant_MatSlot.Parent_Type.Enchant);
			}
			
			// 기본적인 값 설정
			enchant_state = Enchant_State.InputState;
			effect_state = Effect_State.None;
			enchant_type = et;
			btn_help.gameObject.SetActive(true);
			
			if( enchant_type == Enchant_Type.Equip )
			{
				equip_page.gameObject.SetActive(true);
				socket_page.gameObject.SetActive(false);
				
				// With the renewal_growth patch all material slots are shown. Without it only the
				// middle slot stays visible, which matches SetMaterialItem and CalcEnchantCost
				// using only mat_slots[1] in that case.
				if (VersionConfig.IsPatchApplied("renewal_growth"))
				{
					foreach (UI_Enchant_MatSlot slot in mat_slots)
					{
						slot.gameObject.SetActive(true);
					}
				}
				else
				{
					mat_slots[0].gameObject.SetActive(false);
					mat_slots[2].gameObject.SetActive(false);
				}
				
				txt_title.SetText(MultiLangTable.GetString("SMITH_ENHANCE_MENU"));
			}
			else if( enchant_type == Enchant_Type.EnchantStone )
			{
				// Slots 0 and 2 may have been hidden by an earlier legacy Equip session, so they
				// are shown again here.
				mat_slots[0].gameObject.SetActive(true);
				mat_slots[2].gameObject.SetActive(true);
				
				equip_page.gameObject.SetActive(true);
				socket_page.gameObject.SetActive(false);
				
				txt_title.SetText(MultiLangTable.GetString("SOCKET_TITLE_ENCNANT"));
			}
			else if ( enchant_type == Enchant_Type.ChangeOption )
			{
				socket_page.gameObject.SetActive(true);
				equip_page.gameObject.SetActive(false);
				
				cost_desc.gameObject.SetActive(true);
				btn_change_op.gameObject.SetActive(true);
				
				txt_title.SetText(MultiLangTable.GetString("SCCKET_CHANGE_OPTION_TITLE"));
				
				cost_name.SetText(MultiLangTable.GetString("SOCKET_COST_CHANGE_OPTION")); // "옵션 변경
			}
			
			
			btn_enchant.gameObject.SetActive(true);
			
			// 비용 부분을 제거한다
			cost_root.gameObject.SetActive(false);
			from_back_btn = false;	
			
			enchant_cost.SetText("0");
			open_slot_cost.SetText("0");
			
			// 시전하는 캐릭터의 아이템 정보 및 인벤토리 정보가 업데이트 되었는지 확인해준다.
			cur_character = GetPCData();
			revision_id = UI_Inventory.instance.Get_UI_InventoryRevisionID();
			// Switches the shared forge item box to the enchant list. Hide switches it back only
			// when leaving through the back button.
			UI_ForgeItemBox.instance.SetItemForgeBoxType((int)GAME_DEFINE.SMITH_TYPE.ENCHANT);
		}
		
		/// <summary>
		/// Activates the object and its root before _Show touches child slots, then fades in.
		/// OnFadeEnd binds the input layer when the fade finishes.
		/// </summary>
		public void Show(Enchant_Type e_type, long selected_item_uid = 0)
		{
			gameObject.SetActive(true);
			root_ui.gameObject.SetActive(true);
			_Show(e_type);
			
			this.FadeIn();
		}
		
		/// <summary>
		/// Ignored while inactive or already fading out, so repeated back presses do not repeat the
		/// cleanup. Clears the parent link, the slots and the forge selection before fading.
		/// OnFadeEnd deactivates the object afterwards.
		/// </summary>
		public void Hide()
		{
			if (gameObject.activeSelf == false || IsFadingOut() == true)
				return;

			parent_equip_item_uid = 0L;
			is_equip_item = false;
			
			equip_slot.MakeEmpty();
			ClearMaterialSlots();
			UI_ForgeItemBox.instance.ClearSelectedItem();
		
			if(from_back_btn)
				UI_ForgeItemBox.instance.SetItemForgeBoxType((int)GAME_DEFINE.SMITH_TYPE.EQUIP);	//강화에서 나갈 경우 우리 경우만 아이템 타입 바꾼다
			
			enchant_state = Enchant_State.InputState;
			
			this.FadeOut();
		}
		
		/// <summary>
		/// Fade callback. A finished fade-out deactivates the panel, and a finished fade-in binds
		/// this transform to the current input layer.
		/// </summary>
		private void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out == true)
				gameObject.SetActive(false);
			else
			{
				BaseControl.SetInputLayer(transform, InputModule.layer);
			}
		}
		
		/// <summary>
		/// Uses MainControl's character when it exists, otherwise the field scene's PC, and null
		/// when neither scene is loaded.
		/// </summary>
		private PlayerCharacter GetPCData()
		{
			if (MainControl.instance != null)
				return MainControl.instance.GetCharModel().char_data;
			
			if (GarriNex.Field.FieldControl.instance != null)
				return GarriNex.Field.FieldControl.instance.GetPC().char_data;
			
			return null;
		}
		
		/// <summary>
		/// Runs the base popup update, then the effect timer, then the inventory revision check,
		/// every frame while active.
		/// </summary>
		public override void Update()
		{	
			base.Update();
			
			switch (effect_state)
			{
				case Effect_State.None:
					break;
				case Effect_State.StartEffect:
					if (Time.time > next_effect_time)
					{
					}
					break;
				case Effect_State.LastEffect:	//성공 실패 아주 잠시 보여주고 사라진다
					if (Time.time > next_effect_time)
					{
						time_message.StartAction();
						Effect_BasicParam.Spawn("ui_blacksmith_firework_final", AssetType.etc, effect_root, effect_root, null);
						
						effect_state = Effect_State.None;
					}
					break;
				default:
					break;
			}
			
			Check_n_Refresh();
		}
		
		/// <summary>
		/// Returns early without a character. A change of character sets revision_id to -1 so the
		/// comparison below redraws. For example, if the revision moves from 5 to 6 after a server
		/// enchant, ShowEnchantState runs once and revision_id becomes 6.
		/// </summary>
		public void Check_n_Refresh()
		{
			PlayerCharacter char_data = GetPCData();
			if (char_data == null)
				return;
			
			// PC 데이터가 다르거나, 인벤토리가 변경되었다면 아이템 정보 업데이트!
			if (cur_character != char_data)
			{
				revision_id = -1;
				cur_character = char_data;
			}
			
			if (UI_Inventory.instance.Get_UI_InventoryRevisionID() != revision_id)
			{
				revision_id = UI_Inventory.instance.Get_UI_InventoryRevisionID();
				ShowEnchantState();
			}
		}
		
		/// <summary>
		/// Sets the effect timer to now, so an effect state waiting on next_effect_time fires on
		/// the next Update.
		/// </summary>
		public void StartEnchantEffect()
		{
			next_effect_time = Time.time;
		}
		
		public void SetTutorialCallback(TA_EnchantItemV2 tc)
		{
			tutorial_callback2 = tc;
		}
		
		public void SetTutorialCallback(TA_EnchantItem tc)
		{
			tutorial_callback = tc;
		}

		/// <summary>
		/// False when the price exceeds the user's gold. Otherwise true when any material slot
		/// holds an item. The target slot is not checked.
		/// </summary>
		public bool IsReadyToEnchant()
		{
			if (enchant_price > GarriNexSandBox.instance.GetGameUserInfo().Gold)
				return false;
			
			bool mat_item_exist = false;
			foreach (UI_Enchant_MatSlot slot in mat_slots)
			{
				if (slot.game_item != null)
				{
					mat_item_exist = true;
					break;
				}
			}
			
			return mat_item_exist;
		}
		
		/// <summary>
		/// Only looks at slot contents. On the equip page the enchant button is enabled when any
		/// material is set, otherwise the change-option button follows the socket slot. The
		/// grayscale shader marks the disabled state. Collider and texture state are handled
		/// separately by CheckButtonState.
		/// </summary>
		public void RefreshButtonState()
		{
			if (equip_page.gameObject.activeSelf)
			{
				btn_enchant.btn_enable = false;
				foreach (UI_Enchant_MatSlot slot in mat_slots)
				{
					if (slot.game_item != null)
					{
						btn_enchant.btn_enable = true;
						break;
					}
				}
				
				if (btn_enchant.btn_enable)
					enchant_frame_btn.SetShader(Shader.Find("DSCommon/UI/Basic"));
				else
					enchant_frame_btn.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
			}
			else
			{
				btn_change_op.btn_enable = (mat_socket_slot.game_item != null);
				
				if (btn_change_op.btn_enable)
					change_op_frame_btn.SetShader(Shader.Find("DSCommon/UI/Basic"));
				else
					change_op_frame_btn.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
			}
		}
		
		/// <summary>
		/// Snapshot of the target's stats, overwritten on each Equip enchant just before the
		/// request.
		/// </summary>
		public sEnchantOp prevOp = new sEnchantOp();
		/// <summary>
		/// Coroutine driven by the enchant button. The gold check happens before
		/// InputModule.LayerUp. After that, the no-material branch, the failure branch and
		/// StartTargetSlotEffect on success each call LayerDown.
		/// </summary>
		public IEnumerator OnBtnEnchant(ButtonControl b)
		{
			// 가진 재화가 부족하다.
			if (enchant_price > GarriNexSandBox.instance.GetGameUserInfo().Gold)
			{
				UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_GOLD_SHORT_SMITH_UPGRADE_DESCRIPTION"), UI_CashShop.Category_Type.Gold, (byte)0);
				
				yield break;
			}
			
			InputModule.LayerUp();	
			
			JsonDic result = new JsonDic();
			if (enchant_type == Enchant_Type.Equip)
			{
				prevOp._ref_id = equip_slot.game_item.RefId;
				prevOp._item_uid = equip_slot.game_item.ItemUid;
				
				string[] str_param_type = new string[3];
				string[] str_param_value = new string[3];
				equip_slot.game_item.GetDefaultParam(str_param_type, str_param_value);
				
				prevOp._param_value = equip_slot.game_item.GetDefaultParamValue();
				prevOp._min_attack3 = equip_slot.game_item.MinAttack3;
				prevOp._max_attack3 = equip_slot.game_item.MaxAttack3;
				prevOp._defense3 = equip_slot.game_item.Defense3;
				prevOp._critical_damage_rate3 = equip_slot.game_item.CriticalDamageRate3;
				prevOp._critical_rate3 = equip_slot.game_item.CriticalRate3;
				prevOp._dodge_rate3 = equip_slot.game_item.DodgeRate3;
				prevOp._double_turn_rate3 = equip_slot.game_item.DoubleTurnRate3;
				prevOp._hp3 = equip_slot.game_item.Hp3;
			}
			
			// True when any material slot holds an item. Hidden slots count too.
			bool ready_matrial = false;
			foreach (UI_Enchant_MatSlot slot in mat_slots)
			{
				if (slot.game_item != null)
				{
					ready_matrial = true;
				}
			}
			
			if(ready_matrial)
			{
				// Empty slots are sent as uid 0.
				long item_uid_to_be_melted1 = (mat_slots[0].game_item == null) ? 0L : mat_slots[0].game_item.ItemUid;
				long item_uid_to_be_melted2 = (mat_slots[1].game_item == null) ? 0L : mat_slots[1].game_item.ItemUid;
				long item_uid_to_be_melted3 = (mat_slots[2].game_item == null) ? 0L : mat_slots[2].game_item.ItemUid;
				
				if ( enchant_type == Enchant_Type.Equip)
				{
					// With the guardian_evolve patch all three material uids go to EnchantItemReq.
					// The last argument is 2 when the target is currently in the character's
					// equipment and 1 otherwise.
					if (VersionConfig.IsPatchApplied("guardian_evolve"))
					{
						if (cur_character.GetEquips().GetEquips().ContainsValue(equip_slot.game_item) == true)
						{
							yield return GarriNexSandBox.instance.EnchantItemReq(result, equip_slot.game_item.ItemUid, 
								item_uid_to_be_melted1, item_uid_to_be_melted2, item_uid_to_be_melted3, 2);
						}
						else
						{
							yield return GarriNexSandBox.instance.EnchantItemReq(result, equip_slot.game_item.ItemUid, 
								item_uid_to_be_melted1, item_uid_to_be_melted2, item_uid_to_be_melted3, 1);
						}
					}
					else
					{
						// Older request path: only the middle material is sent. The forge box
						// revision lock set here is released by InitSlotEffect once the slot
						// effect runs.
						used_equip_material_item_uid = item_uid_to_be_melted2;
						
						UI_ForgeItemBox.instance.SetRevisonLock(true);
						
						if (cur_character.GetEquips().GetEquips().ContainsValue(equip_slot.game_item) == true)
						{
							yield return GarriNexSandBox.instance.EnchantItemV1Req(result, equip_slot.game_item.ItemUid, item_uid_to_be_melted2, 2);
						}
						else
						{
							yield return GarriNexSandBox.instance.EnchantItemV1Req(result, equip_slot.game_item.ItemUid, item_uid_to_be_melted2, 1);
						}
					}
				}
				else 
				{
					if ( enchant_type == Enchant_Type.EnchantStone)
					{
						// Sends the parent link set by SetParentEquipItemUID together with the
						// stone's own uid.
						long socket_stone_uid = equip_slot.game_item.ItemUid;
						
						yield return GarriNexSandBox.instance.EnchantSocketItemReq(is_equip_item, parent_equip_item_uid, socket_stone_uid, 
							item_uid_to_be_melted1, item_uid_to_be_melted2, item_uid_to_be_melted3, result);
					}
				}
				
			}
			else
			{
				RefreshButtonState();
				InputModule.LayerDown();
				yield break;
			}

			// Callbacks get 0 as soon as the request returns, whatever the result. They get 1 on
			// failure below, and 2 at the end of StartTargetSlotEffect.
			if ( tutorial_callback != null )
				tutorial_callback.OnEnchantFinished(0);
			if ( tutorial_callback2 != null )
				tutorial_callback2.OnEnchantFinished(0);
			
			// Baseline level for the gauge animation, read from the item object in equip_slot
			// before the result lookup.
			int pre_level = equip_slot.game_item.EnchantedLevel;
			
			if (result.GetString("result") == "ok")
			{			
				long result_item_uid = equip_slot.game_item.ItemUid;
				GameItem result_item = null;
				
				// An attached stone is found through its parent (inventory first, then equipment)
				// as attachment 1. A loose item is looked up by uid the same way.
				if (parent_equip_item_uid != 0L)
				{
					GameItem parent_item = cur_character.GetInventory().FindItemByUid(parent_equip_item_uid);
					if (parent_item == null)
						parent_item = cur_character.GetEquips().FindItemByUid(parent_equip_item_uid);
					
					result_item = parent_item.GetAttachmentItem(1);
				}
				else
				{
					result_item = cur_character.GetInventory().FindItemByUid(result_item_uid);
					
					// PC 인벤토리안에 없다면 장비창에 있는지 확인한다.
					if(result_item == null)
					{
						PcEquipSlot pc_equip = cur_character.GetEquips();
						result_item = pc_equip.FindItemByUid(result_item_uid);
					}
				}
			
				// Levels gained plus the fraction of the current level's exp. Example: pre_level
				// 3, new level 5, row exps 100 and 200, item exp 150 gives next_exp 100, cur_exp
				// 50, so level_ratio is 2.5. With a max level of 5 the cap below cuts this to 2.0.
				float level_ratio = result_item.EnchantedLevel - pre_level;
				
				long cur_exp = (result_item.EnchantedLevel == 0)? 0: RefEnchantLevelExp.GetInstance()._table_data[result_item.GetItemGarrinexDataKey(0)].exp;
				long next_exp = RefEnchantLevelExp.GetInstance()._table_data[result_item.GetItemGarrinexDataKey(1)].exp;
				
				next_exp -= cur_exp;
				cur_exp = result_item.Exp - cur_exp;
				
				// Division is skipped when there is no progress inside the level.
				if (cur_exp != 0)
				{
					float ratio = (float)cur_exp / (float)next_exp;
					level_ratio += ratio;
				}
				
				if (pre_level + level_ratio > result_item.MaxEnchantableLevel)
					level_ratio = result_item.MaxEnchantableLevel - pre_level;
					
				Debug.Log("GarriNex VALUE : " + level_ratio.ToString());
				
				SoundEffectModule.PlayFromResources("audio_common/blacksmith@upgade_begin", 0.0f);
			
				// Stackable materials are collected so that after an Equip success they can be put
				// back into a slot if some are still in the inventory.
				List<GameItem> stackable_items = new List<GameItem>();
				
				// For each filled slot, spawns a particle effect at the matching effect_mat anchor
				// and pulls it toward effect_root2. InitSlotEffect is started without waiting, so
				// all slots animate together and are emptied or recounted one second later.
				for (int mat_index = 0; mat_index < mat_slots.Length; ++mat_index)
				{
					if (mat_slots[mat_index].game_item == null)
						continue;
					
					if (mat_slots[mat_index].game_item.IsStackable())
					{
						stackable_items.Add(mat_slots[mat_index].game_item);
					}
					
					Effect_BasicParam.AsyncSpawnResult ar_res = new Effect_BasicParam.AsyncSpawnResult();
					yield return Effect_BasicParam.Spawn("ui_itemenhance_resource_us", AssetType.etc, effect_mat[mat_index], effect_mat[mat_index], ar_res);
					
					Effect_BasicParam ebp_res = ar_res.effect_result;
					
					ebp_res.transform.localPosition = Vector3.zero;
					
					foreach (GravityEffect ge in ebp_res.gravity_effect)
						ge.gravity_target = effect_root2;
					
					StartCoroutine(InitSlotEffect(mat_index));
				}
				
				// Waits for the whole gauge sequence. That sequence reloads the target through
				// SetEquipmentItem, which clears the material slots, so the stackable refill below
				// must come after it.
				yield return StartCoroutine(StartTargetSlotEffect(pre_level, level_ratio));
				
				UserQuest.Check_n_Complete(430, 0, 0);
				
				// 장비 강화가 성공하였다.
				if (enchant_type == Enchant_Type.Equip)
				{
					// Uses MainControl directly rather than GetPCData.
					PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
					PcInventory pc_inven = pc_data.GetInventory();
					
					foreach(GameItem stacalbe_item in stackable_items)
					{
						if (pc_inven.FindItemByUid(stacalbe_item.ItemUid) != null)
						{
							SetMaterialItem(stacalbe_item);
						}
					}
					
					// Logs gold use: enchant_price for equipment, open_slot_price for stones.
					GA_GarriNexEvent.WriteEvent_Economy_UseGold(ContentsType.EnhanceEquip, result_item.GetName_en(), enchant_price);
				}
				else if ( enchant_type == Enchant_Type.EnchantStone)
				{
					GA_GarriNexEvent.WriteEvent_Economy_UseGold(ContentsType.EnhanceGem, result_item.GetName_en(), open_slot_price);
				}
				
				RefreshButtonState();
			}
			else
			{
				// Failure: restore buttons and input, then show the server's result string in an
				// alert.
				RefreshButtonState();
				
				InputModule.LayerDown();
				
				UI_Popup.Spawn_CommonAlert(result.GetString("result"));
				
				if (tutorial_callback != null)
					tutorial_callback.OnEnchantFinished(1);
				
				if (tutorial_callback2 != null)
					tutorial_callback2.OnEnchantFinished(1);
			}
		}
		
		/// <summary>
		/// Marks a back-button exit before Hide, so the forge box is switched back to the equip
		/// type.
		/// </summary>
		public void OnBtnBack()
		{
			from_back_btn = true;
			Hide();
		}
		
		/// <summary>
		/// Picks the guide page by patch flag and enchant type. None shows nothing.
		/// </summary>
		public void OnBtnHelp()
		{
			
			if (VersionConfig.IsPatchApplied("guardian_evolve"))
			{
				switch(enchant_type)
				{
				case Enchant_Type.Equip:
					UI_ContentsGuide.instance.ShowDirectGuide((byte)UI_ContentsGuide.SELECT_GUIDE.ENCHANT, (byte)UI_ContentsGuide.SMITHY_EQUIP.ENHANCE, 0, 0);
					break;
				case Enchant_Type.EnchantStone:
					UI_ContentsGuide.instance.ShowDirectGuide((byte)UI_ContentsGuide.SELECT_GUIDE.SOCKET_ENCHANT, (byte)UI_ContentsGuide.SMITHY_SOCKET.ENHANCE, 0, 0);
					break;
				case Enchant_Type.ChangeOption:
					UI_ContentsGuide.instance.ShowDirectGuide((byte)UI_ContentsGuide.SELECT_GUIDE.SOCKET_ENCHANT, (byte)UI_ContentsGuide.SMITHY_SOCKET.CHANGE_OPTION, 0, 0);
					break;
				default:
					break;
				}
			}
			else
			{
				switch(enchant_type)
				{
				case Enchant_Type.Equip:
					UI_ContentsGuide.instance.ShowDirectGuide((byte)UI_ContentsGuide.SELECT_GUIDE.SMITHY, (byte)UI_ContentsGuide.SMITHY.ENCHANTMENT_FOR_EQUIP, 0, 0);
					break;
				case Enchant_Type.EnchantStone:
					UI_ContentsGuide.instance.ShowDirectGuide((byte)UI_ContentsGuide.SELECT_GUIDE.SMITHY_SOCKET, (byte)UI_ContentsGuide.SMITHY.ENCHANTMENT_FOR_SOCKET, 0, 0);
					break;
				case Enchant_Type.ChangeOption:
					UI_ContentsGuide.instance.ShowDirectGuide((byte)UI_ContentsGuide.SELECT_GUIDE.SMITHY_SOCKET, (byte)UI_ContentsGuide.SMITHY.OPTION_CHANGE,0, 0);
					break;
				default:
					break;
				}
			}

		}
		
		/// <summary>
		/// Checks gold against open_slot_price, then opens the change-option popup with the target,
		/// its parent link and the price.
		/// </summary>
		public void OnBtnChangeOption()
		{
			//체크
			if ( open_slot_price > GarriNexSandBox.instance.GetGameUserInfo().Gold )
			{
				UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"), UI_CashShop.Category_Type.Gold, (byte)0);
				
				return;
			}
			
			UI_Popup_ChangeOption.Spawn_ChangeOption(equip_slot.game_item, parent_equip_item_uid, is_equip_item, open_slot_price);
		}
		
		public Enchant_State GetEnchantState()
		{
			return enchant_state;
		}
		
		/// <summary>
		/// Called when the inventory revision changes. In ResultState it looks up the target's
		/// current item in the inventory, then in the equipment, and either closes at max level or
		/// redraws through SetEquipmentItem. Button state is refreshed in both states.
		/// </summary>
		public void ShowEnchantState()
		{
			switch (enchant_state)
			{
				case Enchant_State.InputState:
					page[0].gameObject.SetActive(true);
					page[1].gameObject.SetActive(false);
					break;
				case Enchant_State.ResultState:
					PcInventory pc_inven = cur_character.GetInventory();
					
					// 출력될 GarriNex을 구한다.
					GameItem item = pc_inven.FindItemByUid(equip_slot.game_item.ItemUid);
					
					if (item == null)
					{
						PcEquipSlot pc_equip = cur_character.GetEquips();
						item = pc_equip.FindItemByUid(equip_slot.game_item.ItemUid);
					}
					
					if ( item.EnchantedLevel == item.MaxEnchantableLevel )
					{
						// 강화 한계 도달 화면으로 넘어간다
						OnBtnBack();
					}
					else
					{
						// 강화 계속!
						SetEquipmentItem(item);
					}
					break;
				default:
					break;
			}			
			
			CheckButtonState();
		}
		
		/// <summary>
		/// Switches to ResultState and redraws at once.
		/// </summary>
		public void OnFadeScreenEffect()
		{
			enchant_state = Enchant_State.ResultState;
			ShowEnchantState();
		}
		
		/// <summary>
		/// Puts an item into the target slot and redraws all target info: name and grade color,
		/// stats or stone options, level, the exp gauge and the costs. It registers the item with
		/// the forge box, then clears the materials, so any material must be added again after this
		/// call.
		/// </summary>
		public void SetEquipmentItem(GameItem game_item)
		{
			// Clears the parent link when the slot is empty or gets a different uid. Re-setting
			// the same uid after an enchant keeps it, so for a new item SetParentEquipItemUID must
			// be called after this method.
			if ( equip_slot.game_item == null || 
				equip_slot.game_item != null && equip_slot.game_item.ItemUid != game_item.ItemUid )
			{
				parent_equip_item_uid = 0L;
				is_equip_item = false;
			}
			
			equip_slot.Setup(game_item);
			equip_slot.btn_cancel.gameObject.SetActive(false);			
			
			cost_part.gameObject.SetActive(true);
			exp_gauge_deco.gameObject.SetActive(false);
			// Shows "-" until a material makes CalcEnchantCost run.
			enchant_cost.SetText("-");
			
			if ( enchant_type == Enchant_Type.ChangeOption )
			{
				// The change-option cost and required stone count are keyed by season id and how
				// many times the option was changed.
				RefSocketOptionChange.RefSocketOptionChange_Record record = RefSocketOptionChange.GetInstance().Get(game_item.GetSeasonId(), (byte)game_item.GetItemOptionChangeCount());
				
				mat_socket_slot.MakeEmpty();
				mat_socket_slot.board.SetTexture(tex_empty_slot);
				
				btn_change_op.btn_enable = false;
				change_op_frame_btn.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
				
				if ( record != null )
				{
					mat_socket_slot.stock_count.gameObject.SetActive(true);
					
					// Shown as "0/N" in red until SetSocketStone fills in the owned count.
					mat_socket_slot.stock_count.SetText(string.Format("0/{0}", record.require_item_count));
					mat_socket_slot.stock_count.SetColor(Color.red);
					
					open_slot_price = (int)record.cost;
					
					open_slot_cost.SetText(open_slot_price.ToString("N0"));
				}
				else
				{
					open_slot_cost.SetText(open_slot_price.ToString("-"));
				}
				
				// If an item with ref id 80000 is in the inventory, it is placed in the socket
				// slot at once.
				GameItem socket_stone = cur_character.GetInventory().FindItemByRefId(80000);
				
				if ( socket_stone != null )
				{
					SetSocketStone(socket_stone);
				}
			}
			else
			{
				// Other modes take the slot-open cost from the season and grade of the item.
				RefSocketSlotOpenCost.RefSocketSlotOpenCost_Record record = RefSocketSlotOpenCost.GetInstance().Get(game_item.GetSeasonId(), (byte)game_item.GetGrade());
					
				mat_socket_slot.stock_count.gameObject.SetActive(false);
				
				if ( record != null )
				{
					open_slot_price = (int)record.cost;
					
					open_slot_cost.SetText(open_slot_price.ToString("N0"));
				}
				else
				{
					open_slot_cost.SetText(open_slot_price.ToString("-"));
				}
			}
			
			
			equip_item_name.SetText(game_item.GetName());
			
			Color tempColor;
			// Grades 2, 3 and 4 get their own name color. Every other grade is white.
			switch(game_item.GetGrade())
			{
				case 2://ITEM_RESULT_B_COLOR
					tempColor = new Color(0.03f, 0.47f, 1.0f);
				break;
				case 3://ITEM_RESULT_A_COLOR
					tempColor = new Color(0.96f, 0.86f, 0.03f);
				break;
				case 4: //ITEM_RESULT_S_COLOR
					
					tempColor = new Color(0.99f, 0.27f, 0.02f);
				break;
				default://ITEM_RESULT_C_COLOR
					tempColor = Color.white;
				break;
			}
			equip_item_name.SetColor(tempColor);
			
			
			// Enchant stones show up to three options, numbered 1..3 and drawn into
			// stone_option_info[0..2] at the stone's level. Options that are missing are hidden.
			if (equip_slot.game_item.GetItemType() == (byte)GAME_DEFINE.ITEM_TYPE.ENCHANT_STONE )
			{
				equip_info_root.gameObject.SetActive(false);
				equip_item_grade.SetText(RefGameText.GetName(equip_slot.game_item.GetSeasonId()));
				
				equip_item_quality.gameObject.SetActive(false);
				
				
				for ( int opt_cnt = 1; opt_cnt <= 3; ++opt_cnt )
				{
					GameItemOption option = equip_slot.game_item.GetItemOption(opt_cnt);
					
					if ( option == null)
					{
						stone_option_info[opt_cnt-1].gameObject.SetActive(false);
					}
					else
					{
						TextLabel.TextBlock[] text_blocks = option.GetOptionDesc((short)equip_slot.game_item.EnchantedLevel, false);
						
						stone_option_info[opt_cnt-1].gameObject.SetActive(true);
						
						stone_option_info[opt_cnt-1].SetTextBlocks(text_blocks);
					}
				}
				
			}
			else
			{
				// Equipment shows its three default params. Param 1's value is always printed with
				// " +", while params 2 and 3 and all added values are blanked when their string is
				// empty.
				equip_info_root.gameObject.SetActive(true);

				foreach ( TextLabel txt in stone_option_info )
				{
					txt.gameObject.SetActive(false);
				}
				
				string[] str_param_type = new string[3];
				string[] str_param_value = new string[3];
				string[] str_param_value_add = new string[3];
				
				game_item.GetDefaultParamDetail(str_param_type, str_param_value, str_param_value_add);
				
				equip_item_name.SetText(game_item.GetName());
				equip_item_grade.SetText(game_item.GetItemGradeName());
				equip_item_quality.gameObject.SetActive(true);
				equip_item_quality.SetText(game_item.GetItemQualityName());
				equip_item_param_1.SetText(str_param_type[0]);
				equip_item_param_1_value.SetText(string.Format(" +{0}", str_param_value[0]));
				
				if (str_param_value_add[0].Length > 0)
					equip_item_param_1_value_add.SetText(string.Format(" +{0}", str_param_value_add[0]));
				else
					equip_item_param_1_value_add.SetText(string.Empty);
				
				equip_item_param_2.SetText(str_param_type[1]);
				
				if (str_param_value[1].Length > 0)
					equip_item_param_2_value.SetText(string.Format(" +{0}", str_param_value[1]));
				else
					equip_item_param_2_value.SetText(string.Empty);
				
				if (str_param_value_add[1].Length > 0)
					equip_item_param_2_value_add.SetText(string.Format(" +{0}", str_param_value_add[1]));
				else
					equip_item_param_2_value_add.SetText(string.Empty);
				
					
				equip_item_param_3.SetText(str_param_type[2]);
				
				if (str_param_value[2].Length > 0)
					equip_item_param_3_value.SetText(string.Format(" +{0}", str_param_value[2]));
				else
					equip_item_param_3_value.SetText(string.Empty);
				
				if (str_param_value_add[2].Length > 0)
					equip_item_param_3_value_add.SetText(string.Format(" +{0}", str_param_value_add[2]));
				else
					equip_item_param_3_value_add.SetText(string.Empty);
				
				
				equip_item_class.SetText(GameItem.GetEquipClassName(game_item.GetRefItem().available_class));
				equip_part.SetText(GameItem.GetEquipCategoryName(game_item.GetRefItem().type));
			}
			
			equip_item_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_LEVEL",new object[]{game_item.EnchantedLevel, game_item.MaxEnchantableLevel}));
			
			// Below max the gauge shows progress inside the current level. For example, row exps
			// 100 and 200 with item exp 130 give 30/100 = 0.3. At max the main gauge is full and
			// the deco gauge empty.
			if (game_item.EnchantedLevel < game_item.MaxEnchantableLevel)
			{
				long cur_exp = (game_item.EnchantedLevel == 0)? 0: RefEnchantLevelExp.GetInstance()._table_data[game_item.GetItemGarrinexDataKey(0)].exp;
				long next_exp = RefEnchantLevelExp.GetInstance()._table_data[game_item.GetItemGarrinexDataKey(1)].exp;
								
				next_exp -= cur_exp;
				cur_exp = game_item.Exp - cur_exp;
				
				if ( cur_exp == 0)
				{
					exp_gauge.SetGaugeNow(0.0f);
					exp_gauge_deco.SetGaugeNow(0.0f);					
				}
				else
				{
					float exp_ratio = (float)cur_exp / (float)next_exp;
					
					exp_gauge.SetGaugeNow(exp_ratio);
					exp_gauge_deco.SetGaugeNow(exp_ratio);
				
				}
			}
			else
			{
				exp_gauge.SetGaugeNow(1.0f);
				exp_gauge_deco.SetGaugeNow(0.0f);
			}
			
			UI_ForgeItemBox.instance.AddSelectedItem(game_item.ItemUid);
			
			// 이전에 추가되어 있는 재료를 삭제한다.
			ClearMaterialSlots();
			
			// 버튼을 셋팅해준다.
			CheckButtonState();
			RefreshButtonState();
		}
		
		/// <summary>
		/// Adds a material, then recalculates the cost and button state. Without the renewal_growth
		/// patch, Equip mode always uses the middle slot: the old item there is deregistered, and
		/// the new one is shown with its stack count when above 1. Otherwise the item goes into the
		/// first empty slot, only if the forge box accepts the uid. Nothing happens when every slot
		/// is full.
		/// </summary>
		public void SetMaterialItem(GameItem game_item)
		{
			// 장비장문 일때는 무조건 두번째 슬롯만 사용한다.
			// 또한 스태킹이 가능한 재료이기 때문에,
			if (enchant_type == Enchant_Type.Equip && (VersionConfig.IsPatchApplied("renewal_growth") == false))
			{
				if( mat_slots[1].game_item != null )
					UI_ForgeItemBox.instance.DelSelectedItem(mat_slots[1].game_item.ItemUid);
				
				if (UI_ForgeItemBox.instance.AddSelectedItem(game_item.ItemUid))
				{
					mat_slots[1].Setup(game_item);
					
					mat_slots[1].stock_count.gameObject.SetActive(false);
				}
				
				if (game_item.Count > 1)
				{
					mat_slots[1].stock_count.gameObject.SetActive(true);
					mat_slots[1].stock_count.SetText(game_item.Count.ToString());
				}
				else
				{
					mat_slots[1].stock_count.gameObject.SetActive(false);
				}
			}
			else
			{
				// Tracks the slot number of the slot being checked, starting at 1 to match _Show's
				// numbering.
				int material_index = 1;
				
				foreach( UI_Enchant_MatSlot slot in mat_slots )
				{
					slot.stock_count.gameObject.SetActive(false);
					
					if( slot.game_item == null )
					{
						if (UI_ForgeItemBox.instance.AddSelectedItem(game_item.ItemUid))
						{
							slot.SetSlotInfo(material_index,UI_Enchant_MatSlot.Parent_Type.Enchant);
							slot.Setup(game_item);
							
							slot.stock_count.gameObject.SetActive(false);
						}
						
						break;
					}
					
					material_index++;
				}						
			}
			
			CalcEnchantCost();
			CheckButtonState();
			RefreshButtonState();
		}
		
		/// <summary>
		/// Null empties the socket slot. For a socket stone, the total owned count of that ref id
		/// is compared with the count the option-change record requires. Enough stones give white
		/// text and an enabled button, otherwise red and disabled. For example, 3 owned with 5
		/// required shows "3/5" in red, and "3/-" when there is no record.
		/// </summary>
		public void SetSocketStone(GameItem game_item)
		{
			if ( game_item != null )
			{
				mat_socket_slot.Setup(game_item);
				
				if (game_item.GetItemType() == (byte)GAME_DEFINE.ITEM_TYPE.SOCKET_STONE)
				{
					RefSocketOptionChange.RefSocketOptionChange_Record record = RefSocketOptionChange.GetInstance().Get(equip_slot.game_item.GetSeasonId(), (byte)equip_slot.game_item.GetItemOptionChangeCount());
				
					int item_count = cur_character.GetInventory().GetItemTotalCount(game_item.RefId);
					
					
					if ( record != null && item_count >= record.require_item_count)
					{
						mat_socket_slot.stock_count.SetColor(Color.white);
						
						btn_change_op.btn_enable = true;
						change_op_frame_btn.SetShader(Shader.Find("DSCommon/UI/Basic"));
					}
					else
					{
						mat_socket_slot.stock_count.SetColor(Color.red);
						
						btn_change_op.btn_enable = false;
						change_op_frame_btn.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
					}
					
					mat_socket_slot.stock_count.gameObject.SetActive(true);
					mat_socket_slot.stock_count.SetText(string.Format("{0}/{1}", item_count.ToString(), record != null ? record.require_item_count.ToString() : "-"));
				}
			}
			else
			{
				mat_socket_slot.MakeEmpty();
			}
			
			CheckButtonState();
			RefreshButtonState();
		}
		
		/// <summary>
		/// True only when the target and every material slot are filled, including slots hidden in
		/// legacy Equip mode.
		/// </summary>
		public bool IsFullSlot()
		{
			if (equip_slot.game_item == null)
				return false;
			
			foreach(UI_Enchant_MatSlot slot in mat_slots)
			{
				if (slot.game_item == null)
					return false;
			}
			
			return true;
		}
		
		public bool IsSetEquipmentItem()
		{
			if(equip_slot.game_item != null)
				return true;
			return false;
		}
		
		/// <summary>
		/// True when any material slot is filled.
		/// </summary>
		public bool IsSetMagicStoneItem()
		{
			foreach(UI_Enchant_MatSlot slot in mat_slots)
			{
				if (slot.game_item != null)
				{
					return true;
				}
			}
			
			return false;
		}
		
		public bool IsSetSocketStoneItem()
		{
			if( mat_socket_slot.game_item != null )
				return true;
			
			return false;
		}
		
		/// <summary>
		/// Each material is removed from the forge box selection before its slot is emptied.
		/// </summary>
		public void ClearMaterialSlots()
		{
			foreach(UI_Enchant_MatSlot slot in mat_slots)
			{
				if (slot.game_item != null)
				{
					UI_ForgeItemBox.instance.DelSelectedItem(slot.game_item.ItemUid);
				}
				
				slot.MakeEmpty();
			}
		}
		
		/// <summary>
		/// Compacts the materials: collects them, deregisters and empties every slot, then re-adds
		/// them in order. For example, items in slots 1 and 3 end up in slots 1 and 2. In legacy
		/// Equip mode every re-add targets the middle slot, so only the last item stays.
		/// </summary>
		public void ArrangeMaterialSlots()
		{
			List<GameItem> mat_items = new List<GameItem>();
			
			foreach(UI_Enchant_MatSlot slot in mat_slots)
			{
				if( slot.game_item != null )
				{
					mat_items.Add(slot.game_item);
					UI_ForgeItemBox.instance.DelSelectedItem(slot.game_item.ItemUid);
				}
				
				slot.MakeEmpty();
			}
			
			foreach( GameItem item in mat_items )
			{
				SetMaterialItem(item);
			}
			
			RefreshButtonState();
		}
		
		/// <summary>
		/// Sums a value per material, multiplies by the item_enchant_fee_const config value and
		/// rounds by adding 0.5 before truncating. For example, exp 200 plus enchant_exp 300 with a
		/// constant of 0.1 gives 50. A total of 12.4 becomes 12 and 12.5 becomes 13.
		/// </summary>
		public void CalcEnchantCost()
		{
			enchant_price = 0;
			double value = 0;
			
			if ( enchant_type == Enchant_Type.Equip)
			{
				if (VersionConfig.IsPatchApplied("renewal_growth"))
				{
					// Charged only while there is a target whose EnchantedCount is below
					// MaxEnchantableLevel. Equipment materials add their own Exp on top of their
					// base value.
					if (equip_slot.game_item != null 
						&& equip_slot.game_item.EnchantedCount < equip_slot.game_item.MaxEnchantableLevel)
					{
						foreach (UI_Enchant_MatSlot slot in mat_slots)
						{
							GameItem item_mat = slot.game_item;
							
							if (item_mat != null)
							{
								if (VersionConfig.IsPatchApplied("improve_enchant"))
								{
									if (item_mat.GetDescType() == (byte)GAME_DEFINE.ITEM.DESC_EQUIP)
									{
										value += (item_mat.GetRefItem().enchant_exp + item_mat.Exp) * RefConfig.GetInstance().GetDouble("item_enchant_fee_const");
									}
									else
									{
										value += item_mat.GetRefItem().enchant_exp * RefConfig.GetInstance().GetDouble("item_enchant_fee_const");
									}
								}
								else
								{
									if (item_mat.GetDescType() == (byte)GAME_DEFINE.ITEM.DESC_EQUIP)
									{
										value += (item_mat.GetPropertyValue() + item_mat.Exp) * RefConfig.GetInstance().GetDouble("item_enchant_fee_const");
									}
									else
									{
										value += item_mat.GetPropertyValue() * RefConfig.GetInstance().GetDouble("item_enchant_fee_const");
									}
								}
							}
						}
					}
				}
				else
				{
					// Legacy path: only the middle slot is priced, and it is assigned rather than
					// summed.
					if (mat_slots[1].game_item != null)
					{
						if (VersionConfig.IsPatchApplied("improve_enchant"))
						{
							value = mat_slots[1].game_item.GetRefItem().enchant_exp * RefConfig.GetInstance().GetDouble("item_enchant_fee_const");
						}
						else
						{
							value = mat_slots[1].game_item.GetPropertyValue() * RefConfig.GetInstance().GetDouble("item_enchant_fee_const");
						}
					}
				}
			}
			// 발끝딱지 강화
			else
			{
				// Stone path: every material's Exp plus its enchant_exp, or its coin-based value
				// without the improve_enchant patch.
				foreach (UI_Enchant_MatSlot slot in mat_slots)
				{
					if (slot.game_item != null)
					{
						if (VersionConfig.IsPatchApplied("improve_enchant"))
						{
							value += ((double)slot.game_item.Exp + (double)slot.game_item.GetRefItem().enchant_exp) * RefConfig.GetInstance().GetDouble("item_enchant_fee_const");
						}
						else
						{
							value += ((double)slot.game_item.Exp + (double)slot.game_item.GetCoinBasedValue()) * RefConfig.GetInstance().GetDouble("item_enchant_fee_const");
						}
					}
				}
			}
			enchant_price = (int)(value + 0.5);
			enchant_cost.SetText(enchant_price.ToString());
		}
		
		/// <summary>
		/// Three cases. Target with materials: the collider is enabled and the texture turns blue
		/// only while below max level, and the forge box shows only items of the target's type.
		/// Target without materials: the off texture is shown and the cost is revealed. No target:
		/// the cost is reset, the collider disabled and the forge box filter lifted.
		/// </summary>
		public void CheckButtonState()
		{
			if (equip_slot.game_item != null && IsSetMagicStoneItem())
			{
				// 강화 가능하다.
				if ( equip_slot.game_item.EnchantedLevel < equip_slot.game_item.MaxEnchantableLevel)
				{
					btn_enchant.col.enabled = true;
					enchant_frame_btn.SetTexture(smithy_button_blue);
				}
				UI_ForgeItemBox.instance.SetActivate_OnlyThisType(equip_slot.game_item.GetItemType(), -1);
				UI_ForgeItemBox.instance.OnSameSlotSelClicked();
			}
			else if (equip_slot.game_item != null && !IsSetMagicStoneItem())
			{
				// 강화 불가능하다
				enchant_frame_btn.SetTexture(smithy_button_off);
				if( enchant_type == Enchant_Type.Equip )
				{
					UI_ForgeItemBox.instance.SetActivate_OnlyThisType(equip_slot.game_item.GetItemType(), -1);
					UI_ForgeItemBox.instance.OnSameSlotSelClicked();
				}
				cost_root.gameObject.SetActive(true);
			}
			else
			{
				enchant_cost.SetText("0");
				cost_root.gameObject.SetActive(false);
				btn_enchant.col.enabled = false;
				enchant_frame_btn.SetTexture(smithy_button_off);
				UI_ForgeItemBox.instance.SetActivate_OnlyThisType(0, 0);
			}
		}
		
		/// <summary>
		/// Animates the gauge from pre_level by garrinex_value (the level_ratio). Each pass targets
		/// min(1, remaining) and waits frames until the gauge reaches it or passes 1. A full pass
		/// bumps the shown level and resets the gauge if more remains. Example 2.5: passes to 1, 1,
		/// then 0.5, so two level-ups, with the gauge left at half.
		/// </summary>
		private IEnumerator StartTargetSlotEffect(int pre_level, float garrinex_value)
		{
			Effect_BasicParam.Spawn("ui_itemenhance_targetkeep01_us", AssetType.etc, effect_root2, effect_root2, null);
			UI_ForgeItemBox.instance.ShowSlotitemOpValue(equip_slot.game_item.ItemUid, false);
			
			yield return new WaitForSeconds(1.6f);
			
			Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
			yield return Effect_BasicParam.Spawn("ui_itemenhance_targetkeep02_us", AssetType.etc, effect_root2, effect_root2, ar);
			
			Effect_BasicParam ebp = ar.effect_result;
			
			// 게이지 바를 움직여준다.
			// 슬롯의 강화 게이지를 늘인다.
			exp_gauge_deco.gameObject.SetActive(true);
			
			// Speed grows with the amount to fill: 2.5 gives about 8.33. Zero or less uses 10.
			if (garrinex_value > 0.0f)
			{
				exp_gauge.speed = garrinex_value * 10.0f / 3.0f;
				exp_gauge_deco.speed = exp_gauge.speed;
			}
			else
			{
				exp_gauge.speed = 10.0f;
				exp_gauge_deco.speed = 10.0f;
			}
			
			exp_gauge.update_type = SpriteGauge.UpdateType.AUTO_UPDATE;
			exp_gauge_deco.update_type = SpriteGauge.UpdateType.AUTO_UPDATE;
			
			while (garrinex_value > 0.0f)
			{
				float remain_value = (garrinex_value >= 1.0f ? 1.0f : garrinex_value);
				
				exp_gauge.target_gauge = remain_value;
				exp_gauge_deco.target_gauge = remain_value;
				while (true)
				{
					yield return 0;
					
					if (exp_gauge.cur_gauge > 1.0f || exp_gauge.cur_gauge == exp_gauge.target_gauge)
						break;
				}
				
				if (remain_value == 1.0f)
				{
					pre_level++;
					
					equip_item_level.SetText(string.Format("{0}/{1}", pre_level, equip_slot.game_item.MaxEnchantableLevel));
					
					if ((garrinex_value - 1.0f) > 0.0f)
					{
						exp_gauge.cur_gauge = 0.0f;
						exp_gauge_deco.cur_gauge = 0.0f;
					}
				}
				
				garrinex_value--;
				// When exactly one full pass remains, the gauge switches to one-way mode at speed
				// 5.
				if (garrinex_value == 1.0f)
				{
					exp_gauge.update_type = SpriteGauge.UpdateType.ONE_WAY;
					exp_gauge.speed = 5.0f;
					exp_gauge_deco.update_type = SpriteGauge.UpdateType.ONE_WAY;
					exp_gauge_deco.speed = 5.0f;
				}
			}
			
			Destroy(ebp.gameObject);

			Effect_BasicParam.Spawn("ui_itemenhance_target_complete_us", AssetType.etc, effect_root2, effect_root2, null);

			SoundEffectModule.PlayFromResources("audio_common/blacksmith@upgade_complete", 0.0f);

			yield return new WaitForSeconds(0.6f);

			Effect_BasicParam.Spawn("ui_icon_shining_us", AssetType.etc, equip_slot.board.transform, equip_slot.board.transform, null);
			
			equip_item_param_1_value_add.gameObject.GetComponent<Animation>().Play();
			equip_item_param_2_value_add.gameObject.GetComponent<Animation>().Play();
			equip_item_param_3_value_add.gameObject.GetComponent<Animation>().Play();
			
			// Matches the LayerUp in OnBtnEnchant. Input returns before the item is reloaded.
			InputModule.LayerDown();
			
			UI_ForgeItemBox.instance.ShowSlotitemOpValue(equip_slot.game_item.ItemUid, true);
			
			// 슬롯 정보 강화, 그 외 모든 것 강화
			GameItem result_item = null;
			// Same result lookup as in OnBtnEnchant, now made after the server update has been
			// applied.
			if (parent_equip_item_uid != 0L)
			{
				GameItem parent_item = cur_character.GetInventory().FindItemByUid(parent_equip_item_uid);
				if (parent_item == null)
					parent_item = cur_character.GetEquips().FindItemByUid(parent_equip_item_uid);
				
				result_item = parent_item.GetAttachmentItem(1);
			}
			else
			{
				result_item = cur_character.GetInventory().FindItemByUid(equip_slot.game_item.ItemUid);
				
				// PC 인벤토리안에 없다면 장비창에 있는지 확인한다.
				if(result_item == null)
				{
					PcEquipSlot pc_equip = cur_character.GetEquips();
					result_item = pc_equip.FindItemByUid(equip_slot.game_item.ItemUid);
				}
			}
			
			UI_ForgeItemBox.instance.ClearSelectedItem();
			
			// At max level it redraws, waits, then closes through OnBtnBack. Otherwise it redraws
			// and, in Equip mode, re-adds the remembered middle material when that uid is still in
			// the inventory.
			if (result_item.EnchantedLevel == result_item.MaxEnchantableLevel)
			{
				yield return Effect_BasicParam.Spawn("ui_enhancebar_finish", AssetType.etc, exp_gauge.transform, exp_gauge.transform, null);
				
				yield return new WaitForSeconds(0.5f);
				
				exp_gauge_deco.gameObject.SetActive(false);
				
				SetEquipmentItem(result_item);
				
				// 만렙을 기다려준다
				yield return new WaitForSeconds(1.1f);
				
				OnBtnBack();
			}
			else
			{
				exp_gauge_deco.gameObject.SetActive(false);
				
				SetEquipmentItem(result_item);
				
				if ( enchant_type == Enchant_Type.Equip)
				{
					
					GameItem mat_item = cur_character.GetInventory().FindItemByUid(used_equip_material_item_uid);
					
					if (mat_item != null)
					{
						SetMaterialItem(mat_item);
					}
				}
			}
			
			if ( tutorial_callback != null )
				tutorial_callback.OnEnchantFinished(2);
			
			if ( tutorial_callback2 != null )
				tutorial_callback2.OnEnchantFinished(2);
		}
		
		/// <summary>
		/// One second after the material effect starts, a stackable Equip material with a count
		/// above 1 gets its count refreshed, and any other slot is emptied. Then the forge box
		/// revision lock is released and a sound plays.
		/// </summary>
		private IEnumerator InitSlotEffect(int slot_index)
		{
			yield return new WaitForSeconds(1.0f);
			
			if (enchant_type == Enchant_Type.Equip &&
				mat_slots[slot_index].game_item.Count > 1)
			{
				int new_count = mat_slots[slot_index].game_item.Count;
				mat_slots[slot_index].stock_count.SetText(new_count.ToString());
			}
			else
			{
				// 만약 이것이 강화비라면 슬롯을 비운다			
				mat_slots[slot_index].MakeEmpty();
			}
			
			UI_ForgeItemBox.instance.SetRevisonLock(false);
			
			SoundEffectModule.PlayFromResources("audio_common/blacksmith@disassemble_amor", 0.0f);
		}
		
		/// <summary>
		/// Call after SetEquipmentItem for a new item, because that method clears this link when
		/// the uid changes.
		/// </summary>
		public void SetParentEquipItemUID(long item_uid, bool is_equip)
		{
			parent_equip_item_uid = item_uid;
			is_equip_item = is_equip;
		}
		
		public Enchant_Type GetEnchantType()
		{
			return enchant_type;
		}
		
		/// <summary>
		/// Keeps the result item for the coroutine and starts the option-change effect.
		/// </summary>
		public void StartChangeOptionEffect(byte option_num, GameItem result_item)
		{
			change_op_result_item = result_item;
			
			StartCoroutine(_StartChangeOptionEffect(option_num));
		}
		
		/// <summary>
		/// option_num is 1-based: option 1 uses tr_option_eff[0], so it must be at least 1. Input
		/// is blocked while the effects play and the item is redrawn with the new option.
		/// </summary>
		private IEnumerator _StartChangeOptionEffect(byte option_num)
		{
			InputModule.LayerUp();
			
			Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
			yield return Effect_BasicParam.Spawn("ui_soket_optionchange", AssetType.etc, mat_socket_slot.transform, mat_socket_slot.transform, ar);
			
			Effect_BasicParam ebp = ar.effect_result;
			
			ebp.SetGravityEffectTarget(tr_option_eff[option_num-1].transform);
			
			yield return new WaitForSeconds(0.5f);
			
			yield return Effect_BasicParam.Spawn("ui_rune_unleash", AssetType.etc, tr_option_eff[option_num-1].transform, tr_option_eff[option_num-1].transform, ar);
			
			yield return new WaitForSeconds(0.5f);
			
			SetEquipmentItem(change_op_result_item);
			
			InputModule.LayerDown();
		}
	}
}

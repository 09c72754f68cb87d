/*
 * Runs a popup where the player picks up to two guardians and either fuses them through a server
 * request or sends one guardian to the enchant screen for transcendence, enchanting or level
 * exceed. The lazily created singleton loads its prefab, attaches it to the camera and binds
 * button callbacks in InitSingleton. Show or ShowGrowth then choose which button group is visible.
 * SetTargetGuardian and SetMatGuardian fill the two selection slots and the enchant mode, and
 * RefreshButtonState enables or greys buttons from those slots. Hide fades out and restores the
 * cash summon panel and the deck, and OnFadeEnd deactivates the object when the fade-out ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;

using GarriNex.SandBox;

using GarriNex.Popup;

namespace GarriNex.MainUI
{
	public class UI_GuardianFusion : PopupPanel
	{
		private static UI_GuardianFusion _instance = null;
		
		/// <summary>
		/// Creates the popup on first access. It sends InitSingleton, which deactivates the object
		/// again, so callers still need Show or ShowGrowth. If the prefab has no UI_GuardianFusion
		/// component, _instance stays null and the next access instantiates the prefab again.
		/// </summary>
		public static UI_GuardianFusion instance
		{
			get
			{
				if( _instance == null )
				{
					GameObject obj = (GameObject)Instantiate( Resources.Load("ui/UI_GuardianFusion", typeof(GameObject)) );
					obj.name = "UI_GuardianFusion";
					_instance = obj.GetComponent<UI_GuardianFusion>();
					if( _instance != null )
					{
						MainUI_AttachData.AttachToCamera( _instance );
						obj.SetActive( true );
						_instance.SendMessage("InitSingleton");
					}
				}
				return _instance;
			}
		}
		
		/// <summary>
		/// Checks whether the popup exists without creating it, unlike instance.
		/// </summary>
		public static bool IsActivateInstance
		{
			get { return _instance != null; }
		}
		
		public Transform root_btn;
		public ButtonControl btn_transcendence;
		public ButtonControl btn_fusion;
		public ButtonControl btn_fusion_back;
		public FrameBoard board_btn_fusion;
		
		public Transform root_growth;
		public ButtonControl btn_growth_transcendence;
		public ButtonControl btn_growth_exceed;
		public ButtonControl btn_growth_enchant;
		public ButtonControl btn_growth_back;
		public FrameBoard board_btn_growth_transcendence;
		public FrameBoard board_btn_growth_exceed;
		public FrameBoard board_btn_growth_enchant;
		
		public ButtonControl btn_guardian1_remove;
		public ButtonControl btn_guardian2_remove;
		
		public FrameBoard frame_fusion;
		public FrameBoard frame_resummon;
		
		public TextLabel txt_guardian1_name;
		public TextLabel txt_guardian1_type;
		public MeshSprite ms_guardian1_type;
		
		public TextLabel txt_guardian2_name;
		public TextLabel txt_guardian2_type;
		public MeshSprite ms_guardian2_type;
		
		public TextLabel txt_desc;
		
		public GameObject guardian_tag_1;
		public GameObject guardian_tag_2;
		
		public Texture tex_default_slot_board;
		
		/// <summary>
		/// These are the two selection slots. SetMatGuardian fills slot 1 first and fills slot 2
		/// only once slot 1 is taken. GetTargetGuardian and the growth checks fall back to slot 2
		/// when slot 1 is empty.
		/// </summary>
		private Guardian select_guardian_1 = null;
		private Guardian select_guardian_2 = null;
		
		public enum FusionStep
		{
			None = 0,
			ReadyOne,
			ReadyTwo,
			Result,
		}
		/// <summary>
		/// Inside this class the step is only assigned. It is read from outside through
		/// GetFusionStep.
		/// </summary>
		private FusionStep cur_step = FusionStep.None;
		
		public enum EnchantMode
		{
			ENC_Transcendency = 0,	// 초월
			ENC_Fusion = 1,			// 융합
			ENC_Growth = 2,			// 성장
			ENC_Max = 3,
		}
		public Texture tex_enchant_board;
		public Texture tex_fusion_board;
		public Texture tex_transcendence_board;
		/// <summary>
		/// Selects which branch RefreshButtonState runs. ENC_Transcendency matches no case there,
		/// so no button changes in that mode.
		/// </summary>
		public EnchantMode enchant_mode = EnchantMode.ENC_Transcendency;
		
		public void ShowGrowth()
		{
			// The early return stops a second call from re-running the fade and re-toggling the
			// guardian box while the popup is already up.
			if( gameObject.activeSelf == true )
				return;
			
			synced_back_button = btn_growth_back;
			
			root_btn.gameObject.SetActive( false );
			root_growth.gameObject.SetActive( true );
			txt_desc.gameObject.SetActive( false );
			UI_GuardianBox.instance.deck_root.gameObject.SetActive( false );
			UI_GuardianBox.instance.guardian.OnSameSlotSelClicked();
			
			gameObject.SetActive( true );
			FadeIn();
		}
		
		public void Show()
		{
			if( gameObject.activeSelf == true )
				return;
			
			synced_back_button = btn_fusion_back;
			
			root_btn.gameObject.SetActive( true );
			root_growth.gameObject.SetActive( false );
			
			gameObject.SetActive( true );
			// Only slot 1 is cleared here, so slot 2 keeps its earlier value. SetInitStep is the
			// call that clears both slots.
			select_guardian_1 = null;
			cur_step = FusionStep.None;
			txt_desc.gameObject.SetActive( true );
			UI_CashSummon.instance.Hide();
			UI_GuardianBox.instance.deck_root.gameObject.SetActive( false );
			FadeIn();
		}
		
		public void Hide()
		{
			// Skipping while hidden or already fading keeps the summon panel and the deck from
			// being toggled twice by repeated calls.
			if( gameObject.activeSelf == false || IsFadingOut() == true )
				return;
			
			// The object stays active during the fade and is deactivated in OnFadeEnd.
			FadeOut();
			UI_CashSummon.instance.Show();
			UI_GuardianBox.instance.deck_root.gameObject.SetActive( true );
		}
		
		void InitSingleton()
		{
			// The popup starts inactive because Show and ShowGrowth return early when activeSelf
			// is true. Without this, the first Show would do nothing.
			gameObject.SetActive(false);
			
			// Callbacks are bound by method name, so the handler methods below must keep these
			// exact names.
			btn_fusion_back.SetCallback(gameObject, "OnBtnBack");
			btn_fusion.SetCallback(gameObject, "OnBtnFusion");
			btn_transcendence.SetCallback(gameObject, "OnBtnTranscendence");
			
			btn_guardian1_remove.SetCallback(gameObject, "OnBtnGuardian1Remove");
			btn_guardian2_remove.SetCallback(gameObject, "OnBtnGuardian2Remove");
			
			btn_growth_transcendence.SetCallback( gameObject, "OnBtnGrowthTranscendence" );
			btn_growth_enchant.SetCallback( gameObject, "OnBtnGrowthEnchant" );
			btn_growth_exceed.SetCallback( gameObject, "OnBtnGrowthExceed" );
			// Both back buttons share OnBtnBack.
			btn_growth_back.SetCallback( gameObject, "OnBtnBack" );
		}
		
		void OnFadeEnd( bool is_fade_out )
		{
			if( is_fade_out == true )
			{
				gameObject.SetActive( false );
			}
			else
			{
				// Once the fade-in finishes, the popup's controls are bound to the current input
				// layer.
				BaseControl.SetInputLayer(transform, InputModule.layer);
			}
		}
		
		/// <summary>
		/// Fills slot 1 and picks the mode from the grade. At LEGEND or above, the mode becomes
		/// growth and the slot-1 tag and the description are hidden. Below LEGEND, the inner check
		/// is false, so the fusion button and the trade description are shown in fusion mode.
		/// </summary>
		public void SetTargetGuardian( Guardian g )
		{
			select_guardian_1 = g;
			cur_step = FusionStep.ReadyOne;
			// Only the slot-2 tag is hidden here. The select_guardian_2 value itself is left as it
			// was.
			guardian_tag_2.SetActive( false );
			
			txt_guardian1_name.SetText( g.GetName() );
			txt_guardian1_type.SetText( Guardian.GetGuardianTypeName( g.GetGuardianType() ) );
			ms_guardian1_type.SetTexture( Guardian.GetGuardianTypeFrame( g.GetGuardianType() ), TelteLor.Scene.AssetType.scene );
			txt_desc.gameObject.SetActive( true );
			
			UI_GuardianBox.instance.StartGuardianCameraLook( true );
			
			if( g.GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND )
			{
				guardian_tag_1.SetActive( false );
				enchant_mode = EnchantMode.ENC_Growth;
				txt_desc.gameObject.SetActive( false );
			}
			else // 초월 or 융합
			{
				guardian_tag_1.SetActive( true );
				
				if( g.GetGrade() == StaticDataType.Guardian.GuardianGrade.LEGEND )
				{
					btn_fusion.gameObject.SetActive( false );
					btn_transcendence.gameObject.SetActive( true );
					enchant_mode = EnchantMode.ENC_Transcendency;
					txt_desc.SetText( MultiLangTable.GetString( "GUARDIAN_ENCHANT_TRANSCENDENCE_DESC" ) );
				}
				else
				{
					btn_fusion.gameObject.SetActive( true );
					btn_transcendence.gameObject.SetActive( false );
					enchant_mode = EnchantMode.ENC_Fusion;
					txt_desc.SetText( MultiLangTable.GetString( "GUARDIAN_TRADE_DESC" ) );
				}
			}
			
			RefreshButtonState();
		}
		
		/// <summary>
		/// Puts the guardian into the first empty slot. When both slots are full, the guardian is
		/// ignored, but the buttons are still refreshed.
		/// </summary>
		public void SetMatGuardian( Guardian g )
		{
			if( select_guardian_1 == null )
			{
				select_guardian_1 = g;
				
				UI_GuardianBox.instance.SetDisplayFirstGuardian( g );
				// Uses the same LEGEND threshold as SetTargetGuardian to decide whether the slot-1
				// tag shows.
				if( select_guardian_1.GetGrade() < StaticDataType.Guardian.GuardianGrade.LEGEND )
				{
					guardian_tag_1.SetActive( true );
				}
				else
				{
					guardian_tag_1.SetActive( false );
				}
				txt_guardian1_name.SetText( g.GetName() );
				txt_guardian1_type.SetText( Guardian.GetGuardianTypeName( g.GetGuardianType() ) );
				ms_guardian1_type.SetTexture( Guardian.GetGuardianTypeFrame( g.GetGuardianType() ), TelteLor.Scene.AssetType.scene );
			}
			else if( select_guardian_2 == null )
			{
				select_guardian_2 = g;
				
				UI_GuardianBox.instance.SetDisplaySecondGuardian( g );
				guardian_tag_2.SetActive( true );
				txt_guardian2_name.SetText( g.GetName() );
				txt_guardian2_type.SetText( Guardian.GetGuardianTypeName( g.GetGuardianType() ) );
				ms_guardian2_type.SetTexture( Guardian.GetGuardianTypeFrame( g.GetGuardianType() ), TelteLor.Scene.AssetType.scene );
			}

			RefreshButtonState();
		}
		
		public override void Update()
		{
			base.Update();
		}
		
		/// <summary>
		/// Hides the chat and raises the input layer while the request runs. The fusion work
		/// happens only when both slots are set; otherwise the method just lowers the layer again.
		/// </summary>
		private IEnumerator OnBtnFusion( ButtonControl b )
		{		
			UI_Chat.instance.gameObject.SetActive(false);
			InputModule.LayerUp();

			if( select_guardian_1 != null && select_guardian_2 != null )
			{
				// The achievement update lock is held during the request. The failure branch
				// releases it, but the success path does not release it in this method.
				UI_Achievement_Completed.instance.SetUpdateLock( true );

				JsonDic result = new JsonDic();
				
				Debug.Log("Guardian 1: " + select_guardian_1.GuardianUid + ":: Guardian 2: " + select_guardian_2.GuardianUid );
				
				// 개명 코드를 위해 융합 전 정보 얻어놓기
				string guardian_name1 = select_guardian_1.GetName_en();
				string guardian_name2 = select_guardian_2.GetName_en();
				// The types are read here along with the names so the discard events can still use
				// them after a successful fuse.
				int guardian_type1 = select_guardian_1.GetGuardianType();
				int guardian_type2 = select_guardian_2.GetGuardianType();
				
				// The request fills result. A "result" value of "ok" means success, and any other
				// value is passed to the error popup as is.
				yield return GarriNexSandBox.instance.FuseGuardianReq( select_guardian_1.GuardianUid, select_guardian_2.GuardianUid, select_guardian_1.GetGrade(), result );
				
				if( result.GetString("result") == "ok" )
				{	
					GA_GarriNexEvent.WriteEvent_DiscardedGuardian( guardian_name1, guardian_type1, DiscardWhy._Fusion );
					GA_GarriNexEvent.WriteEvent_DiscardedGuardian( guardian_name2, guardian_type2, DiscardWhy._Fusion );
					GA_GarriNexEvent.WriteEvent_FusedGuardian( guardian_name1, guardian_name2 );
								
					// The trade script lines are looked up by each guardian's RefId and added to
					// result for StartFusionEffect. This has to happen before SetInitStep clears
					// the slots.
					result.Add( "guardian_say_1", RefGameText.GetDesc( (int)RefGuardian.GetInstance()._table_data[select_guardian_1.RefId].script_trade ) );
					result.Add( "guardian_say_2", RefGameText.GetDesc( (int)RefGuardian.GetInstance()._table_data[select_guardian_2.RefId].script_trade ) );
					
					UI_GuardianBox.instance.SetShowType( UI_GuardianBox.ShowType.Menu );
					UI_GuardianBox.instance.guardian.CheckOnlyRevision();
					
					// Clearing the slots and then hiding restores the summon panel and the deck
					// before the effect starts with the filled result.
					SetInitStep();
					Hide();
					
					UI_GuardianBox.instance.SendMessage( "StartFusionEffect", result );
				}
				else
				{						
					UI_Achievement_Completed.instance.SetUpdateLock( false );
					// The failure path lowers the layer itself and exits with yield break, so the
					// LayerDown at the end of the method does not run twice.
					InputModule.LayerDown();
					UI_Popup.Spawn_CommonSendReqError( result.GetString("result") );
					yield break;
				}
			}
			
			// The success path also reaches this line, which pairs with the LayerUp at the start.
			InputModule.LayerDown();
		}
		
		/// <summary>
		/// Reads GuardianUid from slot 1, so slot 1 must be set. The guardian is handed to the
		/// enchant screen with the Beyond type and marked in the list.
		/// </summary>
		private void OnBtnTranscendence( ButtonControl b )
		{
			Hide();
			UI_GuardianEnchant.instance.Show();
			UI_GuardianEnchant.instance.SetTargetGuardian( select_guardian_1, UI_GuardianEnchant.EnchantType.Beyond );
			UI_GuardianBox.instance.SetShowType( UI_GuardianBox.ShowType.Transcendence );
			UI_GuardianBox.instance.guardian.Check_FusionGuardian( select_guardian_1.GuardianUid, true );
		}
		
		/// <summary>
		/// Resets the list's selection state and the step, then hides the popup. The two slots are
		/// left as they are.
		/// </summary>
		private void OnBackSelect( ButtonControl b )
		{
			UI_GuardianBox.instance.guardian.OnSameSlotSelClicked();
			UI_GuardianBox.instance.guardian.ClearInactivateItem();
			UI_GuardianBox.instance.guardian.RefreshSlotItemState();
			cur_step = FusionStep.None;
			Hide();
		}
		
		
		/// <summary>
		/// Reads slot 1's GuardianUid before clearing the slot, so slot 1 must be set. When no
		/// guardian remains, the step is reset and the box returns to Menu. Otherwise the box stays
		/// in Fusion view and the other guardian is moved.
		/// </summary>
		private void OnBtnGuardian1Remove( ButtonControl b )
		{
			UI_GuardianBox.instance.SetDisplayFirstGuardian( null );
			guardian_tag_1.SetActive( false );
			UI_GuardianBox.instance.guardian.Check_FusionGuardian( select_guardian_1.GuardianUid, false );
			select_guardian_1 = null;
			
			if( select_guardian_1 == null && select_guardian_2 == null )
			{
				SetInitStep();
				UI_GuardianBox.instance.SetShowType( UI_GuardianBox.ShowType.Menu );
				Hide();
				return;
			}

			if( select_guardian_2 != null )
			{
				SetReadyTarget();
				RefreshButtonState();
			}
			
			UI_GuardianBox.instance.SetShowType( UI_GuardianBox.ShowType.Fusion );
			UI_GuardianBox.instance.MoveGuardian( 2, UI_GuardianBox.instance.guardian_stand_back, UI_GuardianBox.instance.guardian_stand );
		}
		
		/// <summary>
		/// Works like OnBtnGuardian1Remove, but for slot 2, which must be set.
		/// </summary>
		private void OnBtnGuardian2Remove( ButtonControl b )
		{
			UI_GuardianBox.instance.SetDisplaySecondGuardian( null );
			guardian_tag_2.SetActive( false );
			UI_GuardianBox.instance.guardian.Check_FusionGuardian( select_guardian_2.GuardianUid, false );
			select_guardian_2 = null;
			
			if( select_guardian_1 == null && select_guardian_2 == null )
			{
				SetInitStep();
				UI_GuardianBox.instance.SetShowType( UI_GuardianBox.ShowType.Menu );
				Hide();
				return;
			}
			
			if( select_guardian_1 != null )
			{
				SetReadyTarget();
				RefreshButtonState();
			}
			
			UI_GuardianBox.instance.SetShowType( UI_GuardianBox.ShowType.Fusion );
			UI_GuardianBox.instance.MoveGuardian( 1, UI_GuardianBox.instance.guardian_stand_front, UI_GuardianBox.instance.guardian_stand );
		}
		
		/// <summary>
		/// In fusion mode, the fusion button is enabled only when both slots are set. In growth
		/// mode, each growth button is checked against the target guardian. Enabled controls get
		/// the Basic shader and disabled ones the Grayscale shader.
		/// </summary>
		public void RefreshButtonState()
		{
			switch( enchant_mode )
			{
				case EnchantMode.ENC_Fusion:
					if( select_guardian_1 != null && select_guardian_2 != null )
					{
						frame_fusion.SetShader( Shader.Find( "DSCommon/UI/Basic" ) );
						btn_fusion.btn_enable = true;
					}
					else
					{
						frame_fusion.SetShader( Shader.Find( "DSCommon/UI/Grayscale" ) );
						btn_fusion.btn_enable = false;
					}
					break;
				case EnchantMode.ENC_Growth:
				{
					// The target is slot 1, or else slot 2, in the same order as
					// GetTargetGuardian. If both slots are empty, null is passed to the checks.
					Guardian target = null;
					if( select_guardian_1 != null )
						target = select_guardian_1;
					else if( select_guardian_2 != null )
						target = select_guardian_2;
					
					if( Guardian.CanLevelExceed( target ) == true )
					{
						btn_growth_exceed.btn_enable = true;
						board_btn_growth_exceed.SetShader( Shader.Find( "DSCommon/UI/Basic" ) );
					}
					else
					{
						btn_growth_exceed.btn_enable = false;
						board_btn_growth_exceed.SetShader( Shader.Find( "DSCommon/UI/Grayscale" ) );
					}
					
					// The enchant button is enabled when either check passes.
					if( Guardian.CanGarrinexBy( target ) == true ||
					    Guardian.CanEnchant( target ) == true )
					{
						btn_growth_enchant.btn_enable = true;
						board_btn_growth_enchant.SetShader( Shader.Find( "DSCommon/UI/Basic" ) );
					}
					else
					{
						btn_growth_enchant.btn_enable = false;
						board_btn_growth_enchant.SetShader( Shader.Find( "DSCommon/UI/Grayscale" ) );
					}
					
					if( Guardian.CanTranscendence( target ) == true )
					{
						btn_growth_transcendence.btn_enable = true;
						board_btn_growth_transcendence.SetShader( Shader.Find( "DSCommon/UI/Basic" ) );
					}
					else
					{
						btn_growth_transcendence.btn_enable = false;
						board_btn_growth_transcendence.SetShader( Shader.Find( "DSCommon/UI/Grayscale" ) );
					}
					break;
				}
			}
		}
		
		public FusionStep GetFusionStep() { return cur_step; }
		
		public void SetInitStep()
		{
			select_guardian_1 = null;
			select_guardian_2 = null;
			cur_step = FusionStep.None;
		}
		
		public void SetReadyTarget()
		{
			cur_step = FusionStep.ReadyOne;
		}
		
		public void SetReadyMaterial()
		{
			cur_step = FusionStep.ReadyTwo;
		}
		
		/// <summary>
		/// Prefers slot 1 and returns null only when both slots are empty.
		/// </summary>
		public Guardian GetTargetGuardian()
		{
			if( select_guardian_1 != null )
				return select_guardian_1;
			
			if( select_guardian_2 != null )
				return select_guardian_2;
			
			return null;
		}
		
		/// <summary>
		/// After delegating to the guardian box and hiding, the box returns to Menu focused on the
		/// remaining guardian, trying slot 1 first. If neither slot is set, SetShowType is not
		/// called.
		/// </summary>
		private void OnBtnBack( ButtonControl b )
		{
			UI_GuardianBox.instance.OnBtnBack( b );
			Hide();
			if( select_guardian_1 != null )
				UI_GuardianBox.instance.SetShowType( UI_GuardianBox.ShowType.Menu, select_guardian_1 );
			else if( select_guardian_2 != null )
				UI_GuardianBox.instance.SetShowType( UI_GuardianBox.ShowType.Menu, select_guardian_2 );
		}
		
		/// <summary>
		/// The three growth buttons differ only in the EnchantType they pass: Beyond, Normal or
		/// LevelExceed.
		/// </summary>
		private void OnBtnGrowthTranscendence( ButtonControl b )
		{
			Hide();
			UI_GuardianEnchant.instance.Show();
			UI_GuardianEnchant.instance.SetTargetGuardian( GetTargetGuardian(), UI_GuardianEnchant.EnchantType.Beyond );
		}
		
		private void OnBtnGrowthEnchant( ButtonControl b )
		{
			Hide();
			UI_GuardianEnchant.instance.Show();
			UI_GuardianEnchant.instance.SetTargetGuardian( GetTargetGuardian(), UI_GuardianEnchant.EnchantType.Normal );
		}
		
		private void OnBtnGrowthExceed( ButtonControl b )
		{
			Hide();
			UI_GuardianEnchant.instance.Show();
			UI_GuardianEnchant.instance.SetTargetGuardian( GetTargetGuardian(), UI_GuardianEnchant.EnchantType.LevelExceed );
		}
	} // class UI_GuardianFusion : PopupPanel
} // namespace GarriNex.MainUI

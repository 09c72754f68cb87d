/*
 * Shows a follow-up offer after a cash summon: it names the summoned guardian, offers a repeat
 * summon and may offer sharing. Show stores the guardian and picks the price text and share button
 * according to the "guardian_evolve" patch. The summon button checks the user's rubies against the
 * repeat price and hands off to the guardian box's second paid-summon effect. Sharing runs on
 * AppControl because the panel hides itself during the share flow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.SandBox;
using GarriNex.Popup;
using TelteLor.UI;
using TelteLor.MiniJSON;

namespace GarriNex.MainUI
{
	public class UI_CashSummonDC : TelteLor.UI.PopupPanel
	{
		public static UI_CashSummonDC instance = null;
		public TextLabel txt_guardian_name;
		public ButtonControl btn_close;
		public ButtonControl btn_cash_summon;
		public ButtonControl btn_share;
		public ButtonControl btn_share_fb;
		public TextLabel txt_summon_cash;
		public TextLabel txt_sale_case_percent;
		int summon_cost;			// 소환에 필요한 루비
		Guardian guardian = null;
		/// <summary>
		/// Starts the panel hidden. Both share buttons go to the same handler.
		/// </summary>
		private void InitSingleton()
		{
			UI_CashSummonDC.instance = this;
			this.gameObject.SetActive(false);
			btn_cash_summon.SetCallback(
				this.gameObject, "OnBtnSummonGuardian");
			btn_close.SetCallback(
				this.gameObject, "OnBtnClose");
			btn_share.SetCallback(this.gameObject, "OnBtnShare");
			btn_share_fb.SetCallback(this.gameObject, "OnBtnShare");
		}
		/// <summary>
		/// Stores the guardian but does not set the name label; SetGuardian does both. input_layer
		/// is applied to the whole panel hierarchy so that this panel takes input above the layer
		/// that opened it.
		/// </summary>
		public void Show(int input_layer, Guardian g)
		{
			guardian = g;
			this.gameObject.SetActive (true);
			TelteLor.UI.BaseControl.SetInputLayer ( this.transform, input_layer );
			int summon_cost_default = RefConfig.GetInstance().GetInt ("summon_guardian_by_cash_1");
			summon_cost = RefConfig.GetInstance().GetInt ("summon_guardian_by_cash_1_repeat");
			// The patched branch shows the default price but still keeps summon_cost at the repeat
			// price, and summon_cost is the value the ruby check in OnBtnSummonGuardian uses.
			if( VersionConfig.IsPatchApplied("guardian_evolve") )
			{
				txt_summon_cash.SetText(summon_cost_default.ToString("N0"));
				txt_sale_case_percent.gameObject.SetActive(false);
				btn_share.gameObject.SetActive(false);
				btn_share_fb.gameObject.SetActive(true);
			}
			else
			{
				txt_summon_cash.SetText (summon_cost.ToString ("N0"));
				txt_sale_case_percent.gameObject.SetActive(true);
				
				// The discount is cut to an int after the ratio is scaled. For example, a repeat
				// price of 80 against a default of 100 gives 100 - 80 = 20, shown as "20%".
				int percent = 100-(int)(((float)summon_cost / (float)summon_cost_default) * 100);
				txt_sale_case_percent.SetText(string.Format("{0}%",percent));
				btn_share.gameObject.SetActive(true);
				btn_share_fb.gameObject.SetActive(false);
			}
			
			// Sharing is visible in debug builds, and in release builds only for the global
			// version with a guardian of grade 5 or more. A review user hides it in every case.
			bool share_visible = false;
			if( Debug.isDebugBuild )
			{
				share_visible = true;
			}
			else
			{
				if( AppControl.instance.IsGlobalVersion() && g.GetGrade() >= 5 )
				{
					share_visible = true;
				}
			}
			
			if( GarriNexSandBox.instance.GetGameUserInfo().ReviewUser )
			{
				share_visible = false;
			}
			
			// Applies the share visibility to whichever share button the patch branch above turned on.
			btn_share.gameObject.SetActive( share_visible && btn_share.gameObject.activeSelf );
			btn_share_fb.gameObject.SetActive( share_visible && btn_share_fb.gameObject.activeSelf );
			
			FadeIn ();
		}
		/// <summary>
		/// Unlike the other panels, this one fades out without checking whether it is already
		/// hidden.
		/// </summary>
		public void Hide()
		{
			FadeOut ();
		}
		private void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				this.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// A null guardian is ignored, so the earlier name and guardian stay in place.
		/// </summary>
		public void SetGuardian(Guardian g)
		{
			if( g == null )
				return;
			txt_guardian_name.SetText(g.GetName());
			guardian = g;
		}
		
		/// <summary>
		/// When rubies are short, the shop popup opens and the panel stays open. Otherwise the
		/// guardian box starts its second cash-summon effect and this panel fades out.
		/// </summary>
		public IEnumerator OnBtnSummonGuardian(ButtonControl b)
		{
			if( GarriNexSandBox.instance.GetGameUserInfo().Cash < summon_cost )
			{
				UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), UI_CashShop.Category_Type.Ruby);
				yield break;
			}
			
			if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				UI_GuardianBoxV2.instance.StartPaidSummonEffect_Cash2();
			}
			else
			{
				UI_GuardianBox.instance.StartPaidSummonEffect_Cash2();
			}

			Hide ();
		}
		
		/// <summary>
		/// Closing also makes the guardian box restore its slide animation and refresh.
		/// </summary>
		void OnBtnClose(ButtonControl b)
		{
			Hide ();
			
			if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				UI_GuardianBoxV2.instance.RestoreSlideUIAnimationAndRefresh();
			}
			else
			{
				UI_GuardianBox.instance.RestoreSlideUIAnimationAndRefresh();
			}
		}
		/// <summary>
		/// The coroutine runs on AppControl because _OnBtnShare deactivates this GameObject, and
		/// Unity stops coroutines owned by an inactive object.
		/// </summary>
		public void OnBtnShare(ButtonControl b)
		{
			AppControl.instance.StartCoroutine( _OnBtnShare(b) );
		}
		
		/// <summary>
		/// The panel is hidden and the guardian-name UI is shown first, then a one-second wait,
		/// then the share UI is spawned. After the share UI returns, the name UI is hidden and the
		/// panel is shown again. With no stored guardian, the share text is empty.
		/// </summary>
		public IEnumerator _OnBtnShare( ButtonControl b )
		{
			this.gameObject.SetActive ( false );
			
			UI_GuardianName.instance.Show();
			
			yield return new WaitForSeconds(1.0f);
			
			string txt = string.Empty;
			if( guardian != null )
			{
				txt = MultiLangTable.GetString( "SHARE_TEXT_CASH_SUMMON", guardian.GetGrade().ToString(), guardian.GetName() );
			}
			Debug.Log("share : " + txt);
			yield return AppControl.instance.SpawnShareUI(txt);
			
			UI_GuardianName.instance.gameObject.SetActive(false);
			this.gameObject.SetActive ( true );
		}
	}
}

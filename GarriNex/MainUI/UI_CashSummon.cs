/*
 * Drives guardian summoning paid with rubies ("cash") or friendship points, from showing the
 * prices to playing the result. Show reads both prices from RefConfig and fades the panel in, and
 * the two buttons open a purchase-confirmation popup. ProcessResult is a coroutine that sends the
 * summon request through GarriNexSandBox and then updates whichever guardian box the
 * "renewal_guardian_ui" patch selects: the V2 box or the legacy one. During a single summon it
 * holds the input layer, the guardian refresh lock and the achievement update lock, and it
 * releases them at the end. The ten-pull path skips all three locks and shows the stones screen
 * instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GarriNex.SandBox;
using GarriNex.Popup;
using TelteLor.UI;
using TelteLor.MiniJSON;

namespace GarriNex.MainUI
{
	public class UI_CashSummon : TelteLor.UI.PopupPanel
	{
		public static UI_CashSummon instance = null;

		public ButtonControl btn_summon_guardian;
		public ButtonControl btn_summon_friend_point;
		public TextLabel txt_summon_friend_point;
		public TextLabel txt_summon_cash;
		public Transform cash_effect;
		int friend_point;			// 호감도로 소환할때 필요한 프렌드 포인트
		int cash_point;				// 캐시로 소환할때 필요한 루비
		/// <summary>
		/// Registers the singleton and starts the panel hidden. The buttons are bound by method
		/// name, so these strings must keep matching the handler names below.
		/// </summary>
		private void InitSingleton()
		{
			UI_CashSummon.instance = this;
			this.gameObject.SetActive(false);
			btn_summon_guardian.SetCallback(
				this.gameObject, "OnBtnSummonGuardian");
			btn_summon_friend_point.SetCallback(
				this.gameObject, "OnBtnSummonFriendPoint");
		}
		/// <summary>
		/// With the "guardian_evolve" patch the friend-point button is hidden and friend_point is
		/// not re-read, so its label keeps the earlier value (0 until an unpatched Show runs).
		/// Config prices come back as doubles and are cut to int. The cash button shows only once
		/// the guardian cash-summon function is open.
		/// </summary>
		public void Show()
		{
			this.gameObject.SetActive (true);
			if (VersionConfig.IsPatchApplied("guardian_evolve"))
			{
				btn_summon_friend_point.gameObject.SetActive(false);
			}
			else
			{
				btn_summon_friend_point.gameObject.SetActive(true);
				friend_point = (int)RefConfig.GetInstance().GetDouble ("summon_guardian_by_friendship_point_1");
			}
			cash_point = (int)RefConfig.GetInstance().GetDouble ("summon_guardian_by_cash_1");

			txt_summon_friend_point.SetText (friend_point.ToString ());
			txt_summon_cash.SetText (cash_point.ToString ());
			btn_summon_guardian.gameObject.SetActive(UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GaneFunc_GuardianCashSummon));
			FadeIn ();
		}
		/// <summary>
		/// Returns early when the panel is already hidden or fading out, so FadeOut is never
		/// started twice.
		/// </summary>
		public void Hide()
		{
			if( this.gameObject.activeSelf == false || this.IsFadingOut() == true )
				return;
			FadeOut ();
		}
		/// <summary>
		/// Deactivates the object only at the end of a fade-out. The end of a fade-in needs no
		/// action.
		/// </summary>
		private void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out == true)
			{
				this.gameObject.SetActive (false);
			}
			else
			{
			}
		}
		
		/// <summary>
		/// The chat UI is turned off for the whole coroutine and turned back on at each exit path,
		/// including the ten-pull early return. The caller must run this as a coroutine so that the
		/// request and effect waits finish before the locks are released.
		/// </summary>
		public IEnumerator ProcessResult(UI_Popup_ConfirmBuy.SummonType summon_type)
		{
			UI_Chat.instance.gameObject.SetActive(false);

			if( summon_type == UI_Popup_ConfirmBuy.SummonType.Cash_x10 )
			{
				JsonDic result = new JsonDic();
				// The request fills result in place. Only a "result" of "ok" triggers the ruby log
				// and the guardian display. On any other value, only the chat UI is restored.
				yield return GarriNexSandBox.instance.SummonMultipleGuardianReq(11, 0, result);
				if(result.GetString("result") == "ok")
				{
					// The logged amount is read from config again at this point, not taken from
					// the server reply.
					int cost_10 = (int)RefConfig.GetInstance().GetDouble ("summon_multiple_guardian_by_cash");	// 소환에 필요한 캐쉬
					GA_GarriNexEvent.WriteEvent_Economy_UseRuby(ContentsType.CashSummon_x10, string.Empty, cost_10);
					var guardians = result.GetArray("_guardians");
					List<Guardian> new_guardians = new List<Guardian>();
					foreach(var guardian_item in guardians)
					{
						JsonDic guardian_slot_data = (JsonDic)guardian_item;
						// Each returned uid is resolved against the user's local guardian slots,
						// so the reply must already be merged into the user info by the time this
						// loop runs.
						long guardian_uid = guardian_slot_data.GetLong("guardian_uid");
						// FindByUid can return null; the result is checked before its RefId is
						// used.
						Guardian g = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);

						// The event with argument 5 is raised only when the enchant event is not
						// yet recorded, the guardian is a Normal-usage type, and the user now
						// shows more than one guardian in its evolution group. For example, a
						// second copy of the same group gives a count of 2, which raises the
						// event.
						if (g != null && UserGameFunction.instance.IsContain (UserGameFunction.EventID.Guardian_CanEnchant, 0) == false) 
						{
							GarriNex.SandBox.RefGuardian.RefGuardian_Record temp_gdata = GarriNex.SandBox.RefGuardian.GetGuardian (g.RefId);
							if ((int)temp_gdata.usage_type == RefGuardian.UsageType.Normal) 
							{
								List<Guardian> temp_guardian = GarriNexSandBox.instance.GetGameUserInfo ().GetUserGuardianSlot ().GetDisplayListByGroupId (temp_gdata.evolution_group_id);
								if (temp_guardian.Count > 1)
									UserGameFunction.instance.RizeEventGuardian (5);
							}
						}

						if (g != null)
							new_guardians.Add(g);
					}
					// The guardian box is hidden before the stone-opening screen is shown with
					// every guardian that resolved. Uids that did not resolve are left out of the
					// array.
					if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
					{
						UI_GuardianBoxV2.instance.Hide();
					}
					else
					{
						UI_GuardianBox.instance.Hide();
					}
				
					UI_OpenGuardianStone.instance.Show(new_guardians.ToArray());
				}
				
				UI_Chat.instance.gameObject.SetActive(true);
				yield break;
			}
			
			// Everything from here on must be undone at the end of the coroutine: the input layer,
			// the guardian refresh lock and the achievement lock. An exit between these points
			// would leave the input blocked.
			TelteLor.InputModule.LayerUp();

			if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				UI_GuardianBoxV2.instance.ClearSelectedGuardian();
				UI_GuardianBoxV2.instance.guardian.SetRefreshLock(true);
			}
			else
			{
				UI_GuardianBox.instance.ClearSelectedGuardian();
				UI_GuardianBox.instance.guardian.SetRefreshLock(true);
			}
			UI_Achievement_Completed.instance.SetUpdateLock(true);
			
			JsonDic summon_result = new JsonDic();
			
			// If summon_type is neither Cash nor FriendPoint, no request is sent and summon_result
			// stays empty.
			if( summon_type == UI_Popup_ConfirmBuy.SummonType.Cash)
			{
				// 튜토 끝나기 전 첫 소환은 8번
				if( UI_GuardianBoxV2.instance.GetGuardianTutorialCallback() != null )
				{
					yield return GarriNexSandBox.instance.SummonGuardianReq(8, 1, summon_result);
				}
				else if (VersionConfig.IsPatchApplied("improve_summon"))
				{
					// The advanced request takes no type arguments. It is used only when no
					// tutorial callback is pending and "improve_summon" is applied.
					yield return GarriNexSandBox.instance.AdvancedSummonGuardianReq(summon_result);
				}
				else
				{
					yield return GarriNexSandBox.instance.SummonGuardianReq(3, 1, summon_result);	// 기존
				}
			}
			else if( summon_type == UI_Popup_ConfirmBuy.SummonType.FriendPoint )
			{
				yield return GarriNexSandBox.instance.SummonGuardianReq(4, 1, summon_result);
			}
			
			if(summon_result.GetString("result") == "ok")
			{	
				if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
				{
					// A single summon reads only the first entry of "_guardians". The server
					// ref_id is used directly here, unlike the ten-pull path, which looks the
					// guardian up by uid.
					if (UserGameFunction.instance.IsContain (UserGameFunction.EventID.Guardian_CanEnchant, 0) == false) 
					{
						var guardians = summon_result.GetArray("_guardians");
						JsonDic guardian_data = (JsonDic)guardians[0];
						int RefId = guardian_data.GetInt("ref_id");
						
						GarriNex.SandBox.RefGuardian.RefGuardian_Record temp_gdata = GarriNex.SandBox.RefGuardian.GetGuardian (RefId);
						if ((int)temp_gdata.usage_type == RefGuardian.UsageType.Normal) 
						{
							List<Guardian> temp_guardian = GarriNexSandBox.instance.GetGameUserInfo ().GetUserGuardianSlot ().GetDisplayListByGroupId (temp_gdata.evolution_group_id);
							if (temp_guardian.Count > 1)
								UserGameFunction.instance.RizeEventGuardian (5);
						}
					}

					if(summon_type == UI_Popup_ConfirmBuy.SummonType.Cash)
					{
						// Waits for the box's summon effect to finish. The effect leaves the new
						// guardian selected, and that selection is the source for the
						// obtained-guardian log.
						yield return StartCoroutine(UI_GuardianBoxV2.instance.StartPaidSummonEffect_Cash(summon_result));
						if (UI_GuardianBoxV2.instance.guardian.GetSelectedGuardianSlot() != null)
						{
							Guardian new_g = UI_GuardianBoxV2.instance.guardian.GetSelectedGuardianSlot().GetGuardian();
							GA_GarriNexEvent.WriteEvent_ObtainedGuardian(new_g.GetName_en(), new_g.GetGuardianType(), ObtainedWhere.Gacha_Cash);
						}
						
						// Ruby use is logged only for cash summons. Friend-point summons log the
						// obtained guardian but no economy event.
						int summon_cost = RefConfig.GetInstance().GetInt ("summon_guardian_by_cash_1");
						GA_GarriNexEvent.WriteEvent_Economy_UseRuby(ContentsType.CashSummon, string.Empty, summon_cost);
					}
					else
					{
						yield return StartCoroutine(UI_GuardianBoxV2.instance.StartPaidSummonEffect_Friend(summon_result));
						if (UI_GuardianBoxV2.instance.guardian.GetSelectedGuardianSlot() != null)
						{
							Guardian new_g = UI_GuardianBoxV2.instance.guardian.GetSelectedGuardianSlot().GetGuardian();
							GA_GarriNexEvent.WriteEvent_ObtainedGuardian(new_g.GetName_en(), new_g.GetGuardianType(), ObtainedWhere.Gacha_Friend);
						}
					}
					// The V2 path ends with Refresh(false) instead of the SetRefreshLock(false)
					// call that the legacy path makes.
					UI_GuardianBoxV2.instance.guardian.Refresh(false);
				}
				else
				{
					if(summon_type == UI_Popup_ConfirmBuy.SummonType.Cash)
					{
						yield return StartCoroutine(UI_GuardianBox.instance.StartPaidSummonEffect_Cash(summon_result));
						if (UI_GuardianBox.instance.guardian.GetSelectedGuardianSlot() != null)
						{
							Guardian new_g = UI_GuardianBox.instance.guardian.GetSelectedGuardianSlot().GetGuardian();
							GA_GarriNexEvent.WriteEvent_ObtainedGuardian(new_g.GetName_en(), new_g.GetGuardianType(), ObtainedWhere.Gacha_Cash);
						}
						
						int summon_cost = RefConfig.GetInstance().GetInt ("summon_guardian_by_cash_1");
						GA_GarriNexEvent.WriteEvent_Economy_UseRuby(ContentsType.CashSummon, string.Empty, summon_cost);
					}
					else
					{
						yield return StartCoroutine(UI_GuardianBox.instance.StartPaidSummonEffect_Friend(summon_result));
						if (UI_GuardianBox.instance.guardian.GetSelectedGuardianSlot() != null)
						{
							Guardian new_g = UI_GuardianBox.instance.guardian.GetSelectedGuardianSlot().GetGuardian();
							GA_GarriNexEvent.WriteEvent_ObtainedGuardian(new_g.GetName_en(), new_g.GetGuardianType(), ObtainedWhere.Gacha_Friend);
						}
					}
					// Legacy UI releases the refresh lock here on success; on failure it is
					// released below.
					UI_GuardianBox.instance.guardian.SetRefreshLock(false);
				}
			}
			else
			{
				// On failure no effect plays and the refresh lock taken above is released on
				// whichever box is active.
				if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
				{
					UI_GuardianBoxV2.instance.guardian.SetRefreshLock(false);
				}
				else
				{
					UI_GuardianBox.instance.guardian.SetRefreshLock(false);
				}
			}
			
			// These releases mirror the LayerUp and the achievement lock taken before the request,
			// and they run on both success and failure.
			UI_Achievement_Completed.instance.SetUpdateLock(false);
			TelteLor.InputModule.LayerDown();
			
			UI_Chat.instance.gameObject.SetActive(true);
		}
		
		public void OnBtnSummonGuardian(ButtonControl b)
		{
			// Only opens the confirmation popup. The actual summon runs later through
			// ProcessResult.
			UI_Popup_ConfirmBuy.Spawn_SummonGuardian( UI_Popup_ConfirmBuy.SummonType.Cash );
		}
		
		void OnBtnSummonFriendPoint(ButtonControl b)
		{
			UI_Popup_ConfirmBuy.Spawn_SummonGuardian( UI_Popup_ConfirmBuy.SummonType.FriendPoint );
		}
	}
}

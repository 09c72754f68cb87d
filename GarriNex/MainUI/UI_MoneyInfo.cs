/*
 * Shows the player's gold, cash and friendship points, and also energy and RP once a character is
 * known. The panel redraws only when the user's revision or the captured character's revision
 * changes. Update polls those revisions every frame unless SetUpdateLock has frozen it, and a
 * separate one-second timer keeps the gold booster countdown current. Show is the only place that
 * captures the character, so energy and RP appear only after it runs. The panel also rescales
 * itself whenever the camera aspect crosses 1.34, and its three buttons lead to the shop screens.
 */
using TelteLor.UI;
using GarriNex.Popup;
using GarriNex.Effect;
using GarriNex.SandBox;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.MainUI
{
    public class UI_MoneyInfo : PopupPanel
    {
		public NumberTextLabel coin;
		public NumberTextLabel cash;
		public TextLabel	   friend_point;
		public TextLabel	   energy;
        public TextLabel       rp;
		public TextLabel	   refill_time;
		public TextLabel	   refill_time_rp;
		public ButtonControl  btn_add_coin;
		public ButtonControl  btn_add_cash; 
		public ButtonControl  btn_charge_energy;

        public Transform booster_gold;
        public TextLabel remain_time_gold;
        public TextLabel gold_raito;

        public Transform rp_effect_pivot;
        public Transform energy_effect_pivot;

        public Effect_BasicParam ebp_rp;
        public Effect_BasicParam ebp_energy;

        public static UI_MoneyInfo instance;

		/// <summary>
		/// Starts at -1 so the first user revision differs and forces the first UpdateInfo;
		/// ResetRevision and a fresh user fetch set it back to -1 to force another redraw.
		/// </summary>
		private int 				   revision_id	 = -1;
		/// <summary>
		/// Zero keeps the booster countdown idle; RefreshRemainTime arms it one second ahead
		/// whenever an expiry string exists.
		/// </summary>
		private float				   next_update_time = 0;
		private GameUser			   user	= null;
        private PlayerCharacter        pc_data = null;
        private int                    pc_revision_id = -1;

        private System.DateTime		   end_time_gold;

        /// <summary>
        /// Holds the unshrunk scale, so switching between the two aspect modes always multiplies
        /// this value and the 0.84 factor never compounds.
        /// </summary>
        private Vector3                ori_localscale = new Vector3();

        /// <summary>
        /// Last aspect the scale was chosen for; Update compares against it so rescaling happens
        /// only when the aspect actually changes.
        /// </summary>
        private float                  screen_aspect;
        /// <summary>
        /// While true, Update skips revision-driven redraws, but the booster countdown and aspect
        /// handling keep running.
        /// </summary>
        private bool                   update_lock;

        public override void Awake() 
		{
			base.Awake();

			// Handlers are bound by method name string, so renaming OnBtnAddCoin, OnBtnAddCash or
			// OnBtnChargeEnergy requires changing these strings too.
			btn_add_coin.SetCallback(this.gameObject, "OnBtnAddCoin");
			btn_add_cash.SetCallback(this.gameObject, "OnBtnAddCash");
			btn_charge_energy.SetCallback(this.gameObject, "OnBtnChargeEnergy");

            // Copied before any shrink is applied, so later restores in Update go back to the
            // authored scale.
            ori_localscale.Set( scale_pivot.transform.localScale.x, scale_pivot.transform.localScale.y, scale_pivot.transform.localScale.z );
            screen_aspect = Camera.main.aspect;

            // For example, an aspect of 1.33 shrinks the pivot to 84% of its scale, while 1.78
            // keeps it unchanged.
            if (Camera.main.aspect <= 1.34f)
            {
                scale_pivot.transform.localScale = ori_localscale * 0.84f;
            }
		}

        public override void Update()
        {
            base.Update();
  
            // The user is fetched lazily; while it is still null nothing is drawn and the fetch is
            // retried next frame, and -1 guarantees a redraw once it arrives.
            if (user == null)
            {
                user = GarriNexSandBox.instance.GetGameUserInfo();
                revision_id = -1;
            }

            if (!update_lock)
            {
                // Either revision change alone triggers a redraw. pc_data is only set in Show and
                // may be null; then only the user's values are drawn.
                if (user != null && (revision_id != user.revision || pc_data != null && pc_revision_id != pc_data.revision))
                {
                    revision_id = user.revision;
                    if (pc_data != null)
                        pc_revision_id = pc_data.revision;
                    UpdateInfo();
                }
            }

            // Runs only after RefreshRemainTime has armed the timer and one second has passed;
            // each refresh re-arms it.
            if (  next_update_time > 0 
               && Time.time > next_update_time)
            {
                RefreshRemainTime();
            }

            // Re-applies the same 1.34 threshold as Awake, so rotating or resizing between wide
            // and narrow screens switches between the two scales.
            if (screen_aspect != Camera.main.aspect)
            {
                if (Camera.main.aspect <= 1.34f)
                {
                    scale_pivot.transform.localScale = ori_localscale * 0.84f;
                }
                else
                {
                    scale_pivot.transform.localScale = ori_localscale;
                }
                screen_aspect = Camera.main.aspect;
            }            
        }

		/// <summary>
		/// Forces UpdateInfo on the next Update in which a user is present and the panel is not
		/// locked.
		/// </summary>
		public void ResetRevision()
		{
			revision_id = -1;
		}

		/// <summary>
		/// Requires user to be non-null; when pc_data is null, the energy and RP labels keep
		/// whatever text they last showed.
		/// </summary>
		private void UpdateInfo()
		{
			coin.SetValue(user.Gold);
			cash.SetValue(user.Cash);
			
			// "N0" adds group separators with no decimals, e.g. 12345 becomes "12,345" under an
			// English culture.
			friend_point.SetText( user.FriendshipPoint.ToString( "N0" ) );

			if (pc_data != null)
			{
				energy.SetText(System.String.Format("{0}/{1}", pc_data.Energy, pc_data.GetMaxEnergy()));
				rp.SetText(System.String.Format("{0}/{1}", pc_data.Rp, pc_data.GetMaxRP()));
			}

			RefreshRemainTime();
		}

        /// <summary>
        /// Hides the booster when there is no gold record, when the expiry string is empty, or when
        /// the expiry has passed; otherwise it shows the ratio and remaining time.
        /// </summary>
        private void RefreshRemainTime()
        {
            UserTimeServiceData gold_data = user.GetUserTimeService().GetTimeService_Gold();
            if (gold_data == null)
            {
                // 사용 기록이 없다
                booster_gold.gameObject.SetActive(false);
            }
            else
            {
                if (gold_data.expired_date.Length > 0)
                {
                    // The parsed time is subtracted from UtcNow, so the stored string is treated
                    // as a UTC time.
                    end_time_gold = System.DateTime.Parse(gold_data.expired_date);
                    TimeSpan remain_time_span = end_time_gold - System.DateTime.UtcNow;
                    if (remain_time_span.TotalSeconds > 0)
                    {
                        booster_gold.gameObject.SetActive(true);
                        // "F1" gives one decimal, so a ratio of 1.5 shows "x1.5" and 2 shows
                        // "x2.0".
                        gold_raito.SetText(String.Format("x{0}", gold_data.ratio.ToString("F1")));
                        // Formats by size: 1 day 3 hours goes to the localized day/hour string
                        // with "1" and "3", 2h5m9s shows "2:05:09", and 4m7s shows "4:07".
                        if (remain_time_span.Days > 0)
                        {
                            remain_time_gold.SetText(MultiLangTable.GetString("MENU_DISPLAY_REMAIN_DAY_HOUR", 
                                remain_time_span.Days.ToString(), remain_time_span.Hours.ToString()));
                        }
                        else
                        {
                            if (remain_time_span.Hours > 0)
                            {
                                remain_time_gold.SetText(String.Format("{0}:{1}:{2}", remain_time_span.Hours.ToString("D"), remain_time_span.Minutes.ToString("D2"), remain_time_span.Seconds.ToString("D2")));
                            }
                            else
                            { 
                                remain_time_gold.SetText(String.Format("{0}:{1}", remain_time_span.Minutes.ToString("D"), remain_time_span.Seconds.ToString("D2")));
                            }
                        }
                    }
                    else
                    {
                        booster_gold.gameObject.SetActive(false);
                    }

                    // Re-armed whenever an expiry string exists, even an expired one, so an
                    // expired booster keeps being rechecked every second.
                    next_update_time = Time.time + 1.0f;
                }
                else
                {
                    booster_gold.gameObject.SetActive(false);
                }
            }
        }
        private void OnBtnAddCoin(ButtonControl b)
        {
			UI_CashShop.instance.Show();
            UI_CashShop.instance.ShowCategoryItem(UI_CashShop.Category_Type.Gold, 0);
        }
		
		private void OnBtnAddCash(ButtonControl b)
		{
            // The cash button does nothing until the goblin-shop game function is open; the patch
            // flag then picks premium shop tab 1 or the cash shop's ruby category.
            if (!UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_GoblineShop))
                return;

            if (VersionConfig.IsPatchApplied("goblin_shop"))
            {
                UI_PremiumShop.instance.ShowAndSelectTab(1);
            }
            else
	        { 
                UI_CashShop.instance.Show();
                UI_CashShop.instance.ShowCategoryItem(UI_CashShop.Category_Type.Ruby, 0);
            }
		}

        /// <summary>
        /// Needs the goblin_shop patch and a pc_data captured by Show; charge_amount serves only as
        /// a gate, so a full or overfull energy bar opens nothing.
        /// </summary>
        private void OnBtnChargeEnergy(ButtonControl b)
        {
            if (!VersionConfig.IsPatchApplied("goblin_shop"))
                return;


            int max = pc_data.GetMaxEnergy();
            int cur = pc_data.Energy;
            int charge_amount = max - cur;
            if (charge_amount <= 0)
                return;
            

            // When no matching premium record exists, the click silently does nothing.
            RefShopPremium.RefShopPremium_Record pre_product_data = RefShopPremium.GetInstance().
                FindRefData(40, 100);
            if (pre_product_data != null)
            {
                // Every record field is stored as long under a string key, which is the form the
                // buy popup receives.
                Dictionary<string, long> item = new Dictionary<string, long>();
                item["product_ref_id"] = pre_product_data.product_ref_id;
                item["cost"] = pre_product_data.price;
                item["coin_type"] = pre_product_data.coin_type;
                item["item_count"] = pre_product_data.count;
                item["product_type"] = pre_product_data.product_type;
                item["category"] = pre_product_data.category;
                UI_Popup_Buy.Spawn_BuyCashItem( UI_Popup_Buy.MsgBoxType.Cash_Shop, item );

            }


           
        }

        #region show and hide function

        /// <summary>
        /// Returns at once if the panel is already active, so the character is captured only on a
        /// hidden-to-shown transition, and only when MainControl exists.
        /// </summary>
        public void Show()
		{
            if (gameObject.activeSelf)
                return;
            
            if(MainControl.instance != null)
            {
                pc_data = MainControl.instance.GetCharModel().char_data;
                pc_revision_id = pc_data.revision;
            }
			
			gameObject.SetActive(true);
			FadeIn();
		}
		
		/// <summary>
		/// Ignored when the panel is already hidden or already fading out, so a second Hide does
		/// not restart the fade.
		/// </summary>
		public void Hide()
		{
			if(!gameObject.activeSelf || IsFadingOut())
				return;
			
			FadeOut();
		}
		
		/// <summary>
		/// The panel is deactivated only when a fade-out finishes, so the fade stays visible; the
		/// end of a fade-in leaves it active.
		/// </summary>
		private void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}
        #endregion
        /// <summary>
        /// Publishes the static instance and starts the panel hidden until Show is called.
        /// </summary>
        private void InitSingleton()
        {
            instance = this;

            gameObject.SetActive(false);
        }

        public void SetBtnInputLayer(int layer)
        {
            btn_add_cash.SetInputLayer(layer);
            btn_add_coin.SetInputLayer(layer);
            btn_charge_energy.SetInputLayer(layer);
        }

        /// <summary>
        /// eff_type 1 spawns the effect at the RP pivot and 2 at the energy pivot; any other value
        /// spawns nothing.
        /// </summary>
        public void ShowEnergyEffect(byte eff_type)
        {
            StartCoroutine(_ShowEnertyEffect(eff_type));
        }

        IEnumerator _ShowEnertyEffect(byte eff_type)
        {
            if (eff_type == 1)
            {
                Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
                // Yields until the asynchronous spawn fills ar, so effect_result is read only
                // after loading has finished.
                yield return Effect_BasicParam.Spawn("ui_potion_barcharge_blue", TelteLor.Scene.AssetType.etc, rp_effect_pivot, rp_effect_pivot, ar);
                ebp_rp = ar.effect_result;
            }
            else if (eff_type == 2)
            {
                Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
                yield return Effect_BasicParam.Spawn("ui_potion_barcharge_blue", TelteLor.Scene.AssetType.etc, energy_effect_pivot, energy_effect_pivot, ar);
                ebp_rp = ar.effect_result;
            }
        }

        /// <summary>
        /// Used to freeze the currency display, e.g. while values change during a sequence, without
        /// stopping the timers.
        /// </summary>
        public void SetUpdateLock(bool b)
        { 
            update_lock = b;
        }
    }
}

/*
 * Raid shortcut that shows how long the raid has left. CheckRaidInfo reads the user's raid info
 * and hides the icon in four cases: no info, a missing start or finish time, a cleared raid, or an
 * expired uncleared raid with no reward. An expired uncleared raid that has a reward is shown
 * greyed with the failed text; any other raid shows a live countdown. Update refreshes that
 * countdown each second and, when an uncleared raid runs out, reloads raid info from the server
 * and then hides the icon.
 */
using TelteLor.Scene;
using TelteLor.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using System;
using TelteLor;

namespace GarriNex.MainUI
{
	[RequireComponent(typeof(ButtonControl))]
	public class UI_MoveToRaid : PopupPanel
	{
		public static UI_MoveToRaid instance;
		
		public TextLabel remain_time;
        public TextLabel txt_failed;
		public MeshSprite icon_raid_monster;
        public MeshSprite bg_flag;

		private System.DateTime start_time;
		private System.DateTime end_time;
		/// <summary>
		/// Zero stops Update's countdown; the failed view and the expiry path both set it to zero.
		/// </summary>
		private float next_update_time;

        private UserRaidBattleInfo user_raid_info;
		
		#region init and update
		private void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
			GetComponent<ButtonControl>().SetCallback(gameObject, "OnBtnClick");
		}
		
		public override void Update()
		{
			base.Update();

			if(next_update_time > 0
				&& Time.time > next_update_time)
			{
				TimeSpan remainTime = end_time - System.DateTime.UtcNow;
                // Hours is the 0–23 component, so 26h3m5s shows "2:03:05" and any days are not
                // shown.
                if (remainTime.Hours > 0)
                {
                    remain_time.SetText(string.Format("{0}:{1}:{2}", remainTime.Hours.ToString("D"), remainTime.Minutes.ToString("D2"), remainTime.Seconds.ToString("D2")));
                }
                else
                {
                    remain_time.SetText(string.Format("{0}:{1}", remainTime.Minutes.ToString("D"), remainTime.Seconds.ToString("D2")));
                }
				next_update_time = Time.time + 1;
				
				// Fires only for an uncleared raid whose time has run out; zeroing the timer first
				// keeps the reload from starting twice.
				if(user_raid_info != null && remainTime.TotalSeconds < 0
					                         && (byte)user_raid_info.cleared == (byte)UserRaidBattleInfo.CLEAR_STATE.UNCLEARED )
				{
					// raid battle time end
					next_update_time = 0;

                    StartCoroutine(Load_N_Hide());
				}
			}
		}
		
		public void Show()
		{
			gameObject.SetActive(true);
			FadeIn();
		}
		
		public void Hide()
		{
			FadeOut();
		}

        /// <summary>
        /// The icon hides only after the raid-info request has finished, whatever its result.
        /// </summary>
        private IEnumerator Load_N_Hide()
        {
            yield return StartCoroutine(SendEndRaidBattle());

            Hide();
        }
		
		private void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}
		#endregion
		
		private void OnBtnClick(ButtonControl b)
		{
			UI_RaidBattle.instance.Show();
		}
		
		public void CheckRaidInfo()
		{
			user_raid_info = GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo();
			if(user_raid_info == null)
			{
				Hide();
				return; 
			}

			// Empty start or finish strings hide the icon before any parsing is attempted.
			if (user_raid_info.start_time.Length == 0 || user_raid_info.finish_time.Length == 0)
            {
                Hide();
                return;
            }
			
			start_time = System.DateTime.Parse(user_raid_info.start_time);
			end_time = System.DateTime.Parse(user_raid_info.finish_time);

			TimeSpan remainTime = end_time - System.DateTime.UtcNow;
            
            if (remainTime.Hours > 0)
            {
                remain_time.SetText(string.Format("{0}:{1}:{2}", remainTime.Hours, remainTime.Minutes.ToString("D2"), remainTime.Seconds.ToString("D2")));
            }
            else
            {
                remain_time.SetText(string.Format("{0}:{1}", remainTime.Minutes, remainTime.Seconds.ToString("D2")));
            }

			next_update_time = Time.time + 1;

            // A cleared raid hides the icon. An uncleared raid past its end with
            // reward_item_ref_id 0 also hides it.
            if ((byte)user_raid_info.cleared == (byte)UserRaidBattleInfo.CLEAR_STATE.CLEARED
                || ( (byte)user_raid_info.cleared == (byte)UserRaidBattleInfo.CLEAR_STATE.UNCLEARED
                && (System.DateTime.UtcNow.CompareTo(end_time) > 0 
                && (int)user_raid_info.reward_item_ref_id == 0) ) ) 
            {
                Hide();
                return;
            }

            // Reached only if the check above did not hide the icon, so an expired uncleared raid
            // here has a reward: it is greyed, labelled failed, and its countdown is stopped.
            if ((byte)user_raid_info.cleared == (byte)UserRaidBattleInfo.CLEAR_STATE.UNCLEARED
                && System.DateTime.UtcNow.CompareTo(end_time) > 0)
            {
                bg_flag.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                txt_failed.gameObject.SetActive(true);
                remain_time.gameObject.SetActive(false);
                next_update_time = 0;
                Show();                
            }
            else
            {
                txt_failed.gameObject.SetActive(false);
                remain_time.gameObject.SetActive(true);
                bg_flag.SetShader(Shader.Find("DSCommon/UI/Basic")); 
                Show();
            }

            // A missing monster data record leaves the previous icon texture in place and logs an
            // error.
            if (user_raid_info.ref_monster3_data != null)
            {
                icon_raid_monster.SetTexture(user_raid_info.ref_monster3_data.resource_title_image, AssetType.etc);
            }
            else
            {
                Debug.LogError("UI_MoveToRaid - CheckRaidInfo() (ref_monster3_data is NULL !)");
            }
		}
		
		private IEnumerator SendEndRaidBattle()
		{
			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.LoadRaidBattleInfoReq(result);
		}
	}
}

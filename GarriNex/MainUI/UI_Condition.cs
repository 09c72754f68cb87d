/*
 * Drives the character status HUD: name, level, HP and experience gauges, energy and RP refill
 * countdowns, and the experience booster badge. Show caches the game user that Update polls every
 * frame. When the current character or its revision changes, Update either refreshes the texts
 * directly or starts _StartExpChanged to animate the experience gauge through any levels gained.
 * About once a second UpdateRefillTime recomputes the countdowns and sends a charge request when a
 * timer has run out. Update also rescales the panel for narrow screens and shows the
 * remaining-experience label while it is held.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
    public class UI_Condition : PopupPanel
    {
        public SpriteGauge hp_gauge;
        public SpriteGauge exp_gauge;

        // text
        public TextLabel char_name;
        public TextLabel energy;
        public TextLabel rp;
        public TextLabel hp;
        public TextLabel next_level_exp;
        public TextLabel level;
        public TextLabel refill_time_rp;

        public Transform booster_xp;
        public TextLabel xp_ratio;
        public TextLabel remain_time_xp;

        public Collider next_exp_view_collider;

        private PlayerCharacter cur_char;
        /// <summary>
        /// Last character revision drawn; -1 forces a refresh on the next Update.
        /// </summary>
        private int revision_id = -1;
        /// <summary>
        /// Time of the last countdown refresh, used to throttle UpdateRefillTime to about once a
        /// second.
        /// </summary>
        private float last_update_time = 0.0f;

        private GameUser user = null;
        private DateTime end_time_xp;

        /// <summary>
        /// Scale captured in Awake before any shrinking, so the narrow-screen factor is always
        /// applied to the unscaled size and never compounds.
        /// </summary>
        private Vector3 ori_localscale = new Vector3();
        /// <summary>
        /// Aspect ratio last used to pick the scale; Update rescales only when the camera's aspect
        /// differs from it.
        /// </summary>
        private float screen_aspect = 0.0f;

        /// <summary>
        /// Level the experience gauge has been animated up to; it trails the character's real level
        /// while a garrinex animation runs.
        /// </summary>
        private short revision_character_level = -1;
        /// <summary>
        /// Cleared when the experience animation finishes; the property lets other code read and
        /// set it.
        /// </summary>
        private bool rev_update_lock = false;
        public bool UpdateLocked
        {
            get { return rev_update_lock; }
            set { rev_update_lock = value; }
        }
        /// <summary>
        /// True while no charge request is pending. The energy and RP requests share this flag, so
        /// while one awaits the server the other is not sent.
        /// </summary>
        private bool send_ready_msg = true;

        public static UI_Condition instance = null;


        public override void Awake()
        {
            base.Awake();
            ori_localscale.Set(transform.localScale.x, transform.localScale.y, transform.localScale.z);
            screen_aspect = Camera.main.aspect;
            if(!VersionConfig.IsPatchApplied( "renewal_guardian_ui" ))
            {
                // Only without the renewal_guardian_ui patch: an aspect of 1.333 is at or below
                // 1.34, so the panel is drawn at 84% of its original scale.
                if(Camera.main.aspect <= 1.34f) gameObject.transform.localScale = this.ori_localscale * 0.84f;
            }
        }

        public void Show()
        {
            // Update and UpdateRefillTime read this user, so Show has to run before they use it.
            user = GarriNexSandBox.instance.GetGameUserInfo();

            gameObject.SetActive(true);

            FadeIn();

            UI_Chat.instance.SetScenePos();
            UI_Chat.instance.ShowLineGroup(true);
        }

        public void Hide()
        {
            FadeOut();

            if( UI_Chat.instance != null )
                UI_Chat.instance.gameObject.SetActive( false );
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if( is_fade_out )
            {
                // The panel is disabled only after the fade-out ends, so the fade stays visible.
                gameObject.SetActive( false );
            }
        }

        public override void Update()
        {
            base.Update();

            if (GarriNexSandBox.instance == null)
                return;

            // 캐릭터가 바뀌면 캐릭터 text 정보를 갱신한다.
            PlayerCharacter new_char = user.GetCurCharacter();
            // On a character switch the gauge jumps to the new ratio without animation and the
            // animated level is aligned. Setting revision_id to -1 makes the check below run on
            // this same frame.
            if( cur_char != new_char && new_char != null )
            {
                cur_char = new_char;
                revision_character_level = cur_char.Level;
                exp_gauge.SetGaugeNow( cur_char.GetExpRatio() );
                revision_id = -1;
            }

            // 갱신 테스트
            if( cur_char != null &&
                cur_char.revision != revision_id )
            {
                revision_id = cur_char.revision;

                // Animate when the level drawn so far lags the real one or the gauge differs from
                // the current ratio; otherwise refresh the texts in place.
                if( revision_character_level != cur_char.Level || exp_gauge.cur_gauge != cur_char.GetExpRatio() )
                {
                    StartCoroutine( _StartExpChanged() );
                }
                else
                    UpdateCharInfo();
            }

            // 회복 대기 시간 text 정보 갱신
            if( Time.time - last_update_time > 1.0f )
            {
                // The countdown coroutine starts only while the panel is active, and the timer
                // resets either way.
                if( gameObject.activeSelf )
                {
                    StartCoroutine( UpdateRefillTime() );
                }
                last_update_time = Time.time;
            }

            if(!VersionConfig.IsPatchApplied( "renewal_guardian_ui" ))
            {
                if( screen_aspect != Camera.main.aspect )
                {
                    // Restores the original scale when the aspect widens past 1.34.
                    if(Camera.main.aspect <= 1.34f) gameObject.transform.localScale = this.ori_localscale * 0.84f;
                    else gameObject.transform.localScale = this.ori_localscale;

                    screen_aspect = Camera.main.aspect;
                }
            }

            // Only while the input layer matches the inventory shortcut button's layer. A touch
            // down on next_exp_view_collider shows the remaining-experience label and any touch
            // release hides it, so it is visible only while held.
            if( InputModule.layer == UI_MenuShortCut.instance.btn_inventory.input_layer )
            {
                TouchData touch = InputModule.SingleTouchDown();
                if (touch != null && this.next_exp_view_collider == InputModule.HitCollider(touch.pos))
                    next_level_exp.gameObject.SetActive(true);

                if (InputModule.SingleTouchUp() != null && next_level_exp.gameObject.activeSelf)
                    next_level_exp.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Animates the gauge from revision_character_level up to the real level. Example: drawn
        /// level 5, real level 7. The gauge fills to 1, the label shows 6 and the gauge resets to
        /// 0; it fills again and the label shows 7; then a linear pass moves it to the current
        /// ratio. The counter reaches 8 and the loop ends. If the drawn level is above the real
        /// one, the loop is skipped and the values are set directly.
        /// </summary>
        private IEnumerator _StartExpChanged()
        {
            char_name.SetTextBlocks(TextLabel.MakeTextBlocks(cur_char.Name));
            char_name.MakeLetters();
            char_name.SetTextEllipsis();
            hp_gauge.SetGauge(cur_char.GetHpRatio());

            hp.SetText(cur_char.Hp.ToString("N0"));

            while(revision_character_level <= cur_char.Level)
            {
                if(revision_character_level < cur_char.Level)
                {
                    // Whole levels use quadratic easing up to full; the final partial level moves
                    // linearly.
                    exp_gauge.update_type = SpriteGauge.UpdateType.Quadratic;
                    exp_gauge.SetGauge(1);
                }
                else
                {
                    exp_gauge.update_type = SpriteGauge.UpdateType.Linear;
                    exp_gauge.SetGauge(cur_char.GetExpRatio());
                }

                while (true)
                {
                    // Wait one frame at a time until the gauge reports that it has reached its
                    // target.
                    yield return 0;
                    if (exp_gauge.cur_gauge == exp_gauge.target_gauge)
                        break;
                }

                revision_character_level++;
                if(revision_character_level <= cur_char.Level)
                {
                    level.SetText(revision_character_level.ToString());
                    exp_gauge.SetGaugeNow(0);
                }
            }
            // The loop leaves the counter one past the real level, so the level and gauge are
            // pinned to their exact values here.
            revision_character_level = cur_char.Level;
            level.SetText(cur_char.Level.ToString());
            exp_gauge.SetGaugeNow(cur_char.GetExpRatio());

            next_level_exp.SetText(MultiLangTable.GetString("HUD_REMAIN_EXP_NEXT_LEVEL", new object[] { cur_char.GetRemainExpToNextLevel().ToString("N0") }));

            rev_update_lock = false;
        }

        /// <summary>
        /// Non-animated refresh used when level and gauge already match; SetGauge lets both gauges
        /// move toward the new ratios.
        /// </summary>
        private void UpdateCharInfo()
        {
            char_name.SetTextBlocks(TextLabel.MakeTextBlocks(cur_char.Name));
            char_name.MakeLetters();
            char_name.SetTextEllipsis();
            level.SetText(cur_char.Level.ToString());
            hp_gauge.SetGauge(cur_char.GetHpRatio());
            exp_gauge.SetGauge(cur_char.GetExpRatio());

            hp.SetText(cur_char.Hp.ToString("N0"));

            next_level_exp.SetText(MultiLangTable.GetString("HUD_REMAIN_EXP_NEXT_LEVEL", new object[] { cur_char.GetRemainExpToNextLevel().ToString("N0") }));
        }

        /// <summary>
        /// Both waits are config values in minutes. Example: last energy charge at 10:00:00 with a
        /// wait of 5 gives a next refill at 10:05:00; at 10:02:30 the diff is 2:30 and is shown as
        /// "2:30".
        /// </summary>
        private IEnumerator UpdateRefillTime()
        {
            double charge_energy_wait_time = RefConfig.GetInstance().GetDouble("charge_energy_wait_time");
            double charge_rp_wait_time = RefConfig.GetInstance().GetDouble("charge_rp_wait_time");

            DateTime now;
            // With sync_server_time, the device clock is shifted by the user's server offset so
            // the countdowns follow server time.
            if(VersionConfig.IsPatchApplied( "sync_server_time" )) now = DateTime.UtcNow.AddSeconds(user.DiffServerTime.TotalSeconds);
            else now = DateTime.UtcNow;

            DateTime next_refill_time = cur_char.LastEnergyChargedTime.AddMinutes(charge_energy_wait_time);
            DateTime next_refill_time_rp = cur_char.LastRpChargedTime.AddMinutes(charge_rp_wait_time);

            TimeSpan diff = next_refill_time.Subtract(now);
            // The countdown and charge button show only while energy is below full. At full the
            // text is blanked to " " once, and this comparison stops it being reset every second.
            if( cur_char.GetEnergyRatio() < 1.0f )
            {
                UI_MoneyInfo.instance.refill_time.SetText(diff.Minutes.ToString("D") + ":" + diff.Seconds.ToString("D2"));
                if (!UI_MoneyInfo.instance.btn_charge_energy.gameObject.activeSelf)
                    UI_MoneyInfo.instance.btn_charge_energy.gameObject.SetActive(true);
            }
            else if (UI_MoneyInfo.instance.refill_time.text != " ")
            {
                UI_MoneyInfo.instance.refill_time.SetText(" ");
                UI_MoneyInfo.instance.btn_charge_energy.gameObject.SetActive(false);
            }

            // Once the refill time has passed and energy is not full, ask the server to charge.
            // send_ready_msg keeps the next once-a-second run from sending a duplicate while the
            // request is pending.
            if (diff.TotalSeconds < 0 && cur_char.GetEnergyRatio() < 1.0f && send_ready_msg == true )
            {
                send_ready_msg = false;

                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.ChargeEnergyReq(result);

                send_ready_msg = true;
            }

            // The same countdown and charge sequence for RP, without a charge button.
            diff = next_refill_time_rp.Subtract(now);
            if(cur_char.GetRpRatio() < 1.0f)
            {
                UI_MoneyInfo.instance.refill_time_rp.SetText(diff.Minutes.ToString("D") + ":" + diff.Seconds.ToString("D2"));
            }
            else if(UI_MoneyInfo.instance.refill_time_rp.text != " ")
            {
                UI_MoneyInfo.instance.refill_time_rp.SetText(" ");
            }

            if (diff.TotalSeconds < 0 && cur_char.GetRpRatio() < 1.0f && send_ready_msg == true)
            {
                send_ready_msg = false;

                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.ChargeRpReq(result);

                send_ready_msg = true;
            }


            // 경험치 부스터 잔여 시간 보여주기
            UserTimeServiceData user_exp_time_serivce = user.GetUserTimeService().GetTimeService_Exp();
            // The booster badge is hidden when there is no experience time service, when its
            // expiry string is empty, or when the expiry has passed.
            if (user_exp_time_serivce == null)
            {
                booster_xp.gameObject.SetActive(false);
            }
            else if (user_exp_time_serivce.expired_date.Length > 0)
            {
                end_time_xp = DateTime.Parse(user_exp_time_serivce.expired_date);
                // Measured against the device's UTC clock, not the server-adjusted now used above.
                diff = end_time_xp.Subtract(DateTime.UtcNow);

                if (diff.TotalSeconds > 0)
                {
                    booster_xp.gameObject.SetActive(true);

                    // Example: ratio 1.5 shows "x1.5". 2 h 3 min 9 s left shows "2:03:09" and 45
                    // min 7 s shows "45:07"; a day or more uses the localized day-and-hour text.
                    xp_ratio.SetText(string.Format("x{0}", user_exp_time_serivce.ratio.ToString("F1")));
                    if (diff.Days > 0)
                        remain_time_xp.SetText(MultiLangTable.GetString("MENU_DISPLAY_REMAIN_DAY_HOUR", new object[] { diff.Days.ToString(), diff.Hours.ToString() }));
                    else if (diff.Hours > 0)
                        remain_time_xp.SetText(string.Format("{0}:{1}:{2}", diff.Hours.ToString("D"), diff.Minutes.ToString("D2"), diff.Seconds.ToString("D2")));
                    else
                        remain_time_xp.SetText(string.Format("{0}:{1}", diff.Minutes.ToString("D"), diff.Seconds.ToString("D2")));
                }
                else booster_xp.gameObject.SetActive(false);
            }
            else booster_xp.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Registers the static instance and starts the panel hidden.
        /// </summary>
        void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
        }

    }
}

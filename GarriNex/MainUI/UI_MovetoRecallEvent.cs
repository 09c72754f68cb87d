/*
 * Shows a popup button for the first still-available event returned by GetAvailableEvents(302),
 * and clicking it opens UI_RecallDormantUser. CheckAndShow is the entry point: it keeps the button
 * hidden for review users and skips it while the shortcut menu is spread, and Show does nothing if
 * the button is already active. Setup writes the remaining time and arms next_update_time. After
 * that, Update refreshes the text once per second and hides the button when the event stops being
 * available.
 */
using UnityEngine;
using System.Collections.Generic;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	[RequireComponent(typeof(ButtonControl))]
    public class UI_MovetoRecallEvent : PopupPanel
    {
        public ButtonControl btn = null;
        public MeshSprite icon = null;
        public TextLabel title = null;
        public TextLabel remain_time = null;

        public EventInfo cur_event = null;

        public static UI_MovetoRecallEvent instance = null;
        void InitSingleton ()
        {
            instance = this;
            btn.SetCallback(gameObject, "OnBtnClick");
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 0 means the countdown is stopped. Setup arms it, and Update resets it to 0 and hides the
        /// panel when the event ends.
        /// </summary>
        float next_update_time = 0.0f;
        public override void Update()
        {
            base.Update();

            if (next_update_time != 0.0f && next_update_time <= Time.time)
            {
                if (cur_event != null)
                {
                    if (!cur_event.IsAvailable())
                    {
                        next_update_time = 0.0f;
                        Hide();
                        return;
                    }

                    var span = cur_event.GetRemainTimeToClose();
                    remain_time.SetText(EventInfo.MakeTimeSpanString(span));
                }
                
                next_update_time = Time.time + 1.0f;
            }
        }

        void OnBtnClick(ButtonControl b)
        {
            UI_RecallDormantUser.instance.Show();
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Checks IsAvailable again on each returned event and picks the first that passes, or null
        /// when none do.
        /// </summary>
        public EventInfo GetNextEvent()
        {
            var events = EventManager.GetInstance().GetAvailableEvents(302);
            var filtered = new List<EventInfo>();
            foreach (var ev in events) {
                if (ev.IsAvailable()) {
                    filtered.Add(ev);
                }
            }

            if (filtered.Count == 0) return null;

            return filtered[0];
        }

        /// <summary>
        /// Needs cur_event set; Show calls it only after a non-null GetNextEvent.
        /// </summary>
        void Setup ()
        { 
            var span = cur_event.GetRemainTimeToClose();
            remain_time.SetText(EventInfo.MakeTimeSpanString(span));
            next_update_time = Time.time + 1.0f;
        }

        public void CheckAndShow ()
        {
            if (GarriNexSandBox.instance.GetGameUserInfo().ReviewUser == true)
            {
                gameObject.SetActive(false);
                return;
            }
            if (UI_MenuShortCut.instance.IsSpread() == true)
                return;
            
            cur_event = GetNextEvent();
            if (cur_event == null) return;

            Show();
        }

        void Show ()
        {
            if (gameObject.activeSelf == true) return;

            // Looks the event up again, replacing the one CheckAndShow picked with a fresh lookup.
            cur_event = GetNextEvent();
            if (cur_event == null) return;

            Setup();
            gameObject.SetActive(true);
            FadeIn();
        }

        public void Hide ()
        {
            FadeOut();
        }
    }
}

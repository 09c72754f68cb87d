/*
 * Runs the daily login-event popup, a lazily created singleton panel whose day slots show each
 * day's reward for the current event. Check_n_Show checks whether an event is running and, if so,
 * starts SendLoginEvent. SendLoginEvent asks the server for the login context and opens the panel
 * only when the login count or event id differs from what PlayerPrefs remember and today is not
 * yet rewarded. Show fills the slots with SetupSlot, marks the days already logged and fades in.
 * Hide fades out and asks UI_MenuShortCut to load messages.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;

using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_LoginEvent : PopupPanel
    {
        static UI_LoginEvent _instance;

        public ButtonControl btn_close;
        public Transform root_pivot;
        public UI_LoginEvent_Slot[] day_slots;

        /// <summary>
        /// Number of days marked in Show and again in OnFadeEnd; it must not exceed
        /// day_slots.Length.
        /// </summary>
        public int in_count;

        public Texture[] tex_item_grade;

        bool by_menu;

        /// <summary>
        /// Same lazy creation as the other panels: load, attach to the camera, activate, then
        /// InitSingleton switches it off until Show.
        /// </summary>
        public static UI_LoginEvent instance
        {
            get
            {
                if (_instance == null)
                {
                    var original = (GameObject)GameObject.Instantiate(Resources.Load("ui/UI_LoginEvent", typeof(GameObject)));
                    _instance = original.GetComponent<UI_LoginEvent>();
                    if (_instance != null)
                    {
                        MainUI_AttachData.AttachToCamera(_instance);
                        original.SetActive(true);
                        _instance.SendMessage("InitSingleton");
                    }
                }
                return _instance;
            }
        }

        void InitSingleton()
        {
            gameObject.SetActive(false);
            btn_close.SetCallback(gameObject, "OnBtnClose");
        }

        public void Show(int login_count, bool is_by_menu)
        {
            in_count = login_count;
            by_menu = is_by_menu;

            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);

            SetupSlot();
            // Days 1 to login_count are marked now with true, and again with false in OnFadeEnd
            // once the fade-in ends.
            for (int i = 0; i < in_count; i++)
            {
                day_slots[i].SetCheck(by_menu, true);
            }

            gameObject.SetActive(true);
            FadeIn();
        }

        public void Hide()
        {
            InputModule.LayerDown();
            FadeOut();

            // Closing the panel also triggers the menu's server message load.
            UI_MenuShortCut.instance.LoadMessageFromServer(true);
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
            else
            {
                for (int i = 0; i < in_count; i++)
                {
                    day_slots[i].SetCheck(by_menu, false);
                }
            }
        }

        public override void Update()
        {
            base.Update();
            Check_n_Refresh();
        }

        void Check_n_Refresh()
        {
        }

        void OnBtnClose(ButtonControl b)
        {
            Hide();
        }


        /// <summary>
        /// Host-independent coroutine that loads the login context and decides whether to open the
        /// panel. PlayerPrefs keep the last count and event id shown, so each new day or event
        /// opens the panel only once.
        /// </summary>
        public static IEnumerator SendLoginEvent(bool first_login)
        {
            JsonDic result = new JsonDic();

            // The V2 request is used when the patch is applied; otherwise first_login chooses
            // between the two older requests.
            if (VersionConfig.IsPatchApplied("renewal_daily_login_event"))
            {
                yield return GarriNexSandBox.instance.LoadEventDailyLoginV2Req(result);
            }
            else
            {
                if (first_login)
                    yield return GarriNexSandBox.instance.LoadEventDailyLoginReq(result);
                else
                    yield return GarriNexSandBox.instance.LoadEventDailyLoginV1Req(result);
            }

            if (result.GetString("result") != "ok")
            {
                yield break;
            }

            int LoginCount = GarriNexSandBox.instance.GetGameUserInfo().GetEventDaliyLoginContext().LoginCount;
            bool rewarded = GarriNexSandBox.instance.GetGameUserInfo().GetEventDaliyLoginContext().rewarded;
            int Ref_Event_id = GarriNexSandBox.instance.GetGameUserInfo().GetEventDaliyLoginContext().EventRefId;

            int last_day = RefEventDailyLoginReward.GetInstance().GetEventLastDay(Ref_Event_id);
            // LoginCount 0, or a count past the event's last day (for example 8 in a 7-day event),
            // means no active event, and the remembered count is cleared.
            if (LoginCount == 0 || LoginCount > last_day) 
            {
                //현재 활성화된 이벤트가 없을경우
                PlayerPrefs.SetInt("login_event_daily_count", 0);
                yield break;
            }
            int daily_count = PlayerPrefs.GetInt("login_event_daily_count", 0);
            int daily_event_id = PlayerPrefs.GetInt("login_event_dail_ref_id", 0);

            // With 2 remembered and 3 from the server for the same event, an unrewarded day opens
            // the panel with 3. The prefs then store 3, so the next call with 3 does nothing.
            if (LoginCount != daily_count || daily_event_id != Ref_Event_id )
            {
                if (!rewarded)
                {
                    instance.Show(LoginCount, false);
                }
                
                //재호출(?) 이 불필요할경우
                PlayerPrefs.SetInt("login_event_daily_count", LoginCount);
                PlayerPrefs.SetInt("login_event_dail_ref_id", Ref_Event_id);
            }
        }

        
        /// <summary>
        /// Resets every slot with its 1-based day, fills the slots that have rewards, and hides the
        /// slots past the last rewarded day.
        /// </summary>
        void SetupSlot()
        {
            for (int i = 0; i < day_slots.Length; i++)
            {
                day_slots[i].Reset(i + 1);  // 1 Base
            }

            RefEventDailyLoginReward table = (RefEventDailyLoginReward)RefData.GetInstance().GetRefTableData("ref_event_daily_login_reward");

            int ref_event_id = GarriNexSandBox.instance.GetGameUserInfo().GetEventDaliyLoginContext().EventRefId;
            int max_daily = 0;
            List < RefEventDailyLoginReward.RefEventDailyLoginReward_Record > l = table.GetRewards(ref_event_id);
            foreach (RefEventDailyLoginReward.RefEventDailyLoginReward_Record rel in l)
            {
                // Rewards for days outside 1 to day_slots.Length are skipped, so the slot index
                // days_to_reward - 1 stays in range.
                if (rel.days_to_reward < 1)
                {
                    continue;
                }
                if (rel.days_to_reward > day_slots.Length)
                {
                    continue;
                }
                day_slots[rel.days_to_reward - 1].Init(rel);
                if (max_daily < rel.days_to_reward)
                {
                    max_daily = rel.days_to_reward;
                }
            }
            // With rewards for days 1 to 5 and 7 slots, max_daily is 5, so slots at index 5 and 6
            // are hidden.
            for (int i = max_daily; i < day_slots.Length; i++)
            {
                day_slots[i].gameObject.SetActive(false);
            }
        }

        void CheckRewardItem()
        {
        }

        /// <summary>
        /// True while the configured event's end_date is still in the future, compared with local
        /// DateTime.Now. An id missing from the table returns false.
        /// </summary>
        public static bool CheckCurrentEvent()
        {
            int ref_id = RefConfig.GetInstance().GetInt("current_event_ref_id_of_daily_login");


            RefEventDailyLogin table = (RefEventDailyLogin)RefData.GetInstance().GetRefTableData("ref_event_daily_login");
            if (table._table_data.ContainsKey(ref_id.ToString()))
            {
                RefEventDailyLogin.RefEventDailyLogin_Record r = table._table_data[ref_id.ToString()];
                DateTime end_time = DateTime.Parse(r.end_date);

                Debug.Log("Event End Time : [ " + ref_id.ToString() + "] - " + end_time.ToString());

                TimeSpan t = end_time - DateTime.Now;

                if (t.TotalMinutes > 0)
                {
                    // While the event is running, the restart time is set to the next local
                    // midnight, DateTime.Today plus one day, as a culture-formatted string.
                    if (t.TotalDays > 0)
                    {
                        
                        string update_time = DateTime.Today.AddDays(1).ToString();

                        Debug.Log("App Restart Time : [ " + ref_id.ToString() + "] - " + update_time);
                        UI_MenuShortCut.instance.SetNextRestartTime(update_time);
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Review users never see the panel, and an existing instance is switched off. Outside an
        /// event the panel is switched off and the login_reward key is reset to 0.
        /// </summary>
        public static void Check_n_Show(bool first_login)
        {
            if (GarriNexSandBox.instance.GetGameUserInfo().ReviewUser)
            {
                //Close Check.
                if(_instance!= null)
                {
                    _instance.gameObject.SetActive(false);
                }
                //Spawn이 이루어진 후 Show를 할경우를 대비함.
                //리뷰어일 경우에는 동작 X
                return;
            }

            if (CheckCurrentEvent())
            {
                // The static coroutine runs on AppControl.instance, so it does not depend on this
                // panel existing or being active.
                AppControl.instance.StartCoroutine(SendLoginEvent(first_login));
            }
            else
            {
                //close Check
                if (_instance != null)
                {
                    _instance.gameObject.SetActive(false);
                }                
                //Login Event에서 사용하는 Key
                PlayerPrefs.SetInt("login_reward", 0);
            }
        }
    }
}

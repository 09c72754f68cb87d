/*
 * Special-dungeon shortcut that, once per second while active, counts the available events and
 * shows the count as a badge, hiding the badge at zero. Clicking opens the normal stage screen
 * with the argument true.
 */
using TelteLor.UI;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex.MainUI
{
    [RequireComponent(typeof(ButtonControl))]
    public class UI_MoveToEvent : PopupPanel
    {
        public static UI_MoveToEvent instance;
        
        public  TextLabel event_count;

        /// <summary>
        /// Starts at 0, so the first active Update refreshes at once unless Show has already pushed
        /// it one second ahead.
        /// </summary>
        private float next_update_time;

        private void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
            GetComponent<ButtonControl>().SetCallback(gameObject, "OnBtnClick");
        }

        public void Show()
        {
            // A closed special-dungeon function leaves the shortcut hidden.
            if (!UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_SpecialDungeon))
                return;
            event_count.gameObject.SetActive(false);
            // The badge stays hidden until the first refresh, one second after showing.
            next_update_time = Time.time + 1.0f;
            gameObject.SetActive(true);
            FadeIn();
        }

        public void Hide()
        {
            FadeOut();
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        private void OnBtnClick(ButtonControl b)
        {
            GarriNex.MainUI.UI_Stage_Normal.instance.Show(true);
        }

        public override void Update()
        {
            base.Update();

            if (Time.time > next_update_time)
            {
                Refresh_Event();
                next_update_time = Time.time + 1.0f;
            }
        }

        public void Refresh_Event()
        {
            EventInfo[] event_list = EventManager.GetInstance().GetAvailableEvents(0);
            int cnt = 0;

            // Only events reporting IsAvailable are counted, e.g. three returned with two
            // available shows "2".
            foreach (EventInfo info in event_list)
            {
                if (info.IsAvailable())
                    ++cnt;
            }
            if (cnt > 0)
            {
                event_count.gameObject.SetActive(true);
                event_count.SetText( cnt.ToString() ); 
            }
            else
            {
                event_count.gameObject.SetActive(false);
            }
        }
    }
}

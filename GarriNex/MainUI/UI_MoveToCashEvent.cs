/*
 * Shows a timed shop-event icon with a countdown, working through a list of started events sorted
 * by event id. CheckEventShopInfo rebuilds that list from the user's event shop and the event shop
 * reference table, then displays the selected entry. When an entry's end time passes, either there
 * or on Update's one-second tick, the entry is removed and SelectNextEventShop moves to the first
 * remaining one. The icon hides once the list is empty. Clicking it opens the cash shop on the
 * ruby category.
 */
using TelteLor.UI;
using GarriNex.SandBox;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor;

namespace GarriNex.MainUI
{
    [RequireComponent(typeof(ButtonControl))]
    public class UI_MoveToCashEvent : PopupPanel
    {
        public static   UI_MoveToCashEvent instance;

        private  System.DateTime end_time;
        /// <summary>
        /// Zero stops the countdown; it is set to one second ahead whenever a live entry is shown.
        /// </summary>
        private  float      next_update_time;
        private  int        revision;

        public   TextLabel  remain_time;
        public   TextLabel  txt_event_name;
        public   MeshSprite icon_event;
        
        private  GameUser   game_user;

        /// <summary>
        /// Rebuilt on every CheckEventShopInfo call and shrunk one entry at a time as entries
        /// expire.
        /// </summary>
        private List< sEventGroup > cur_event_group = new List<sEventGroup>();
        /// <summary>
        /// Index into cur_event_group; SelectNextEventShop always resets it to 0.
        /// </summary>
        private int selected_group_idx;


        private void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
            GetComponent<ButtonControl>().SetCallback(gameObject, "OnBtnClick");
        }

        public override void Update()
        {
            base.Update();

            // Ticks once per second while armed; on expiry the current entry is dropped and the
            // next one is selected in place of the countdown.
            if (next_update_time > 0
                && Time.time > next_update_time)
            {
                TimeSpan remainTime = end_time - System.DateTime.UtcNow;
                if (remainTime.TotalSeconds > 0)
                {
                    remain_time.SetText(EventInfo.MakeTimeSpanString(remainTime));
                    next_update_time = Time.time + 1;
                }
                else
                { 
                    // Guards the removal so an index beyond the list removes nothing before the
                    // next entry is selected.
                    if (cur_event_group.Count > selected_group_idx)
                        cur_event_group.Remove(cur_event_group[selected_group_idx]);
                    SelectNextEventShop();
                } 
            }

            if (revision != game_user.revision)
            {
                revision = game_user.revision;
            }
        }

        /// <summary>
        /// Needs a non-empty list with a valid selected index; the label key comes from the shop
        /// group id, e.g. group 3 uses "SHOP_EVENT_ICON_TEXT_3".
        /// </summary>
        public void Show()
        {
            txt_event_name.SetText(MultiLangTable.GetString("SHOP_EVENT_ICON_TEXT_" + cur_event_group[selected_group_idx].shop_group_id));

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
            UI_CashShop.instance.Show();
            UI_CashShop.instance.ShowCategoryItem(UI_CashShop.Category_Type.Ruby, 0);
        }

        /// <summary>
        /// When event_ref_id is 0, the end time is read from end_time in this struct rather than
        /// from the user's event shop data.
        /// </summary>
        public struct sEventGroup
        { 
            public int     shop_group_id;
            public int     event_ref_id;
            public bool    from_server;
            public string  end_time;
        }
       
        /// <summary>
        /// Orders entries by ascending event_ref_id; List.Sort is not stable, so entries with equal
        /// ids may come out in any order.
        /// </summary>
        public class Sort_By_EventShopID : IComparer< sEventGroup >
        {
            public int Compare(sEventGroup a, sEventGroup b)
            {
                if (a.event_ref_id < b.event_ref_id)
                    return -1;
                if (a.event_ref_id > b.event_ref_id)
                    return 1;

                return 0;
            }
        }

        /// <summary>
        /// Review accounts and a spread shortcut menu leave the icon untouched, and the user is
        /// fetched lazily on the first real call.
        /// </summary>
        public void CheckEventShopInfo()
        {
            // 검토용 테스트 계정은 아무런 게시물도 표시하지 않는다
            if (GarriNexSandBox.instance.GetGameUserInfo().ReviewUser)
                return;

            if (UI_MenuShortCut.instance.IsSpread())
                return;

            if (game_user == null)
                game_user = GarriNexSandBox.instance.GetGameUserInfo();

            cur_event_group.Clear();
            UserEventShop pusEventShop = game_user.GetUserEventShop();

            List<int> pusListEvent = pusEventShop.GetCurrentEventList();

            foreach( int event_id in pusListEvent )
            { 
                RefEventShop.RefEventShop_Record pREventShop = RefEventShop.GetInstance().GetRefData(event_id);
                // Events whose start time is still in the future are skipped, so only started
                // events are listed.
                DateTime startTime = System.DateTime.Parse(pREventShop.start_time);
                if (startTime > System.DateTime.UtcNow)
                    continue;

                sEventGroup tmp_event_shop = new sEventGroup();
                tmp_event_shop.from_server = true;

                RefEventShop.RefEventShop_Record pus_data  = RefEventShop.GetInstance().GetRefData(event_id);
                tmp_event_shop.shop_group_id = pus_data.shop_group_id;
                tmp_event_shop.event_ref_id = event_id;
                tmp_event_shop.end_time = pus_data.end_time;

                cur_event_group.Add(tmp_event_shop);
            }

            // Sorting happens before the guards, so selected_group_idx refers to the sorted order.
            cur_event_group.Sort(new Sort_By_EventShopID());
            if (cur_event_group.Count <= 0 )
                return;
            else if( cur_event_group.Count <= selected_group_idx)
                return;

            // A non-zero event id takes its end time from the user's event shop data; a zero id
            // uses the string copied from the reference table.
            if (cur_event_group[selected_group_idx].event_ref_id != 0)
            {
                UserEventShopData data = pusEventShop.GetEventShopData(cur_event_group[0].event_ref_id);
                end_time = System.DateTime.Parse(data.end_time);
            }
            else
            {
                end_time = System.DateTime.Parse(cur_event_group[selected_group_idx].end_time);
            }

            // A live entry shows its countdown and the icon; an expired one is removed and the
            // search moves on.
            TimeSpan remainTime = end_time - System.DateTime.UtcNow;
            if (remainTime.TotalSeconds > 0)
            {
                remain_time.SetText(EventInfo.MakeTimeSpanString(remainTime));
                next_update_time = Time.time + 1;
                Show();
            }
            else
            {
                cur_event_group.Remove(cur_event_group[selected_group_idx]);
                SelectNextEventShop();

            } 
            
        }

        /// <summary>
        /// Each recursive call removes one expired entry, so the depth is bounded by the list size.
        /// An empty list stops the countdown, hides the icon and resets the index.
        /// </summary>
        public void SelectNextEventShop()
        {
            if (cur_event_group.Count == 0)
            {
                next_update_time = 0;
                Hide();
                selected_group_idx = 0;
                return;
            }

            selected_group_idx = 0;
            UserEventShop pusEventShop = game_user.GetUserEventShop();

            if (cur_event_group[selected_group_idx].event_ref_id != 0)
            {
                UserEventShopData pusData = pusEventShop.GetEventShopData(cur_event_group[selected_group_idx].event_ref_id);
                end_time = System.DateTime.Parse(pusData.end_time);
            }
            else
            {
                end_time = System.DateTime.Parse(cur_event_group[selected_group_idx].end_time);
            }
            
            TimeSpan remainTime = end_time - System.DateTime.UtcNow;
            if (remainTime.TotalSeconds > 0)
            {
                remain_time.SetText(EventInfo.MakeTimeSpanString(remainTime));
                next_update_time = Time.time + 1;
                Show();
            }
            else
            {
                cur_event_group.Remove(cur_event_group[selected_group_idx]);
                SelectNextEventShop();

            }
            
        }
    }
}

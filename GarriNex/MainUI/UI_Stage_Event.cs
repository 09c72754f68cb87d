/*
 * Builds and drives the dungeon event list beside the stage map. Refresh asks EventManager for
 * each event type, spawns one pooled entry per event (or one merged entry for the rune day-of-week
 * events), and orders the list so the fixed entries come first. OnTouchDown and OnTouchUp give
 * press feedback on the entry under the finger. OnSelChanged closes the panel and tells
 * UI_Stage_Normal which maps and which reward info to show. Open and Close only set a target
 * position, which Update then eases the pivot toward. The Find methods scan the list that Refresh
 * built.
 */
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using System.Collections.Generic;
using GarriNex.SandBox;
using static GarriNex.SandBox.RefMap;
using static GarriNex.SandBox.UserGameFunction;
using UnityEngine;

namespace GarriNex.MainUI
{
    /// <summary>
    /// Side panel listing dungeon events. It slides its pivot between pos_open and pos_close and
    /// sends a selection on to the stage map.
    /// </summary>
    public class UI_Stage_Event : ScrollBoardControl
    {
        #region Variables
        /// <summary>
        /// Assigned in Awake, so it is null until this component has awakened.
        /// </summary>
        public static UI_Stage_Event instance;

        /// <summary>
        /// Template for every entry: MakeItem spawns copies of it from Pool, and Refresh hides the
        /// template itself so that only the copies show.
        /// </summary>
        public UI_Stage_Event_Item item_source;
        public Transform pivot;
        public Vector3 pos_open;
        public Vector3 pos_close;
        public ButtonControl btn_switch;
        public ButtonControl btn_help;
        #endregion

        #region Fields
        /// <summary>
        /// Update moves the pivot only while cur_pos and target_pos differ, so writing the same
        /// value to both freezes it in place.
        /// </summary>
        private Vector3 cur_pos;
        private Vector3 target_pos;
        private bool is_open;
        /// <summary>
        /// The one entry currently drawn as pressed. It is released on touch up or before a new
        /// press.
        /// </summary>
        private UI_Stage_Event_Item down_item;
        /// <summary>
        /// Available items sort before unavailable ones. Within a group they sort by remaining time
        /// to close when available, or to open when not.
        /// </summary>
        private class CompairStageItem : IComparer<UI_Stage_Event_Item>
        {
            /// <summary>
            /// A negative result puts i1 first. For example, if both are available and i1 closes in
            /// 0h30 (30) while i2 closes in 2h15 (215), then 30 - 215 = -185 and i1 sorts first.
            /// </summary>
            public int Compare(UI_Stage_Event_Item i1, UI_Stage_Event_Item i2)
            {
                if (i1.IsAvailable() == i2.IsAvailable())
                {
                    System.TimeSpan leftTime, rightTime;
                    // Only i1 is checked here, because this branch runs only when both items share
                    // the same availability.
                    if (i1.IsAvailable())
                    {
                        leftTime = i1.event_info.GetRemainTimeToClose();
                        rightTime = i2.event_info.GetRemainTimeToClose();
                    }
                    else
                    {
                        leftTime = i1.event_info.GetRemainTimeToOpen();
                        rightTime = i2.event_info.GetRemainTimeToOpen();
                    }

                    // Hours and minutes are packed into an HHMM number, so 1h05m becomes 105. Days
                    // and seconds are ignored, so times a whole day apart compare equal.
                    int le = int.Parse(string.Format("{0}{1}", leftTime.Hours.ToString("D2"), leftTime.Minutes.ToString("D2")));
                    int re = int.Parse(string.Format("{0}{1}", rightTime.Hours.ToString("D2"), rightTime.Minutes.ToString("D2")));

                    // Both packed values lie within 0..2359, so the subtraction cannot overflow.
                    return le - re;
                }
                else
                {
                    if (i1.IsAvailable())
                    {
                        // An available i1 against an unavailable i2 puts i1 first, and the next
                        // branch is the mirror case.
                        return -1;
                    }
                    else if (i2.IsAvailable())
                    {
                        return 1;
                    }
                    else
                    {
                        // Both items reach this branch only when their availability differs, so
                        // this case is never hit.
                        return 1;
                    }
                }
            }
        }
        #endregion

        public bool IsOpen()
        {
            return is_open;
        }

        /// <summary>
        /// target_pos keeps its default Vector3.zero until Open, Close or Refresh sets it.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            instance = this;
            btn_switch.SetCallback(this.gameObject, "OnBtnSwitch");
            btn_help.SetCallback(this.gameObject, "OnBtnHelp");
            // Seeding cur_pos from the pivot makes the first slide start from the pivot's real
            // position.
            cur_pos = pivot.localPosition;
        }

        public override void Update()
        {
            base.Update();

            if (target_pos != cur_pos)
            {
                // Speed is proportional to the distance left (10 per second), and the 0.01 floor
                // lets the pivot finish.
                float delta = (target_pos - cur_pos).magnitude * 10;
                if (delta < 0.01f) delta = 0.01f;
                // The floor is applied before the deltaTime scaling, so the slowest speed is 0.01
                // units per second. For example, 2 units away gives 20 per second, which is about
                // 0.33 per frame at 60 fps.
                cur_pos = Vector3.MoveTowards(cur_pos, target_pos, delta * Time.deltaTime);
                pivot.localPosition = cur_pos;
            }
        }

        /// <summary>
        /// Presses only count on available items inside the clipped area; the previously pressed
        /// item is released first.
        /// </summary>
        protected override void OnTouchDown()
        {
            if (items == null)
            {
                return;
            }

            // A touch that begins outside the visible, clipped area of the list is ignored.
            if (!clipper.IsTouchInside(first_touch))
            {
                return;
            }

            if (col_start == null)
            {
                return;
            }

            // The previous press is released before the hit test, so even a touch that hits
            // nothing clears the old pressed look.
            if (down_item != null)
            {
                down_item.OnUp();
                down_item = null;
            }

            // The hit test uses the position where the touch began, not where it is now.
            Collider c = InputModule.HitCollider(first_touch.pos);
            if (c == null)
            {
                return;
            }

            // Entries are matched by their collider. An unavailable entry under the finger leaves
            // down_item null, so it gets no press feedback.
            foreach (UI_Stage_Event_Item item in items)
            {
                if (item.col == c)
                {
                    if (item.IsAvailable())
                    {
                        down_item = item;
                        down_item.OnDown();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Releases whatever entry OnTouchDown pressed, whether or not the touch ended on it.
        /// </summary>
        protected override void OnTouchUp()
        {
            if (down_item != null)
            {
                down_item.OnUp();
                down_item = null;
            }
        }

        public void Open()
        {
            // The switch is turned 180 degrees about Y while the panel is open, and Close turns it
            // back to 0.
            btn_switch.transform.localRotation = Quaternion.Euler(0, 180, 0);
            // Starting from the pivot's current position lets a slide reverse mid-way without a
            // jump.
            cur_pos = pivot.localPosition;
            target_pos = pos_open;
            is_open = true;

            // Clearing the selection here means a later Close raises OnCloseEvent only after a new
            // entry has been picked.
            selected_item = null;
            UI_Stage_Normal.instance.OnOpenEvent();

            // The title root is shown only once a season is chosen, and Close applies the same
            // check.
            if (UI_Stage_Normal.instance.GetCurSeason() != null)
            {
                UI_Stage_Normal.instance.title_root.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// OnCloseEvent is only raised when an item is selected; Open clears the selection.
        /// </summary>
        public void Close()
        {
            btn_switch.transform.localRotation = Quaternion.Euler(0, 0, 0);
            // As in Open, the slide starts from wherever the pivot is now.
            cur_pos = pivot.localPosition;
            target_pos = pos_close;
            is_open = false;

            if (selected_item != null)
            {
                UI_Stage_Normal.instance.OnCloseEvent();
            }

            if (UI_Stage_Normal.instance.GetCurSeason() != null)
            {
                UI_Stage_Normal.instance.title_root.gameObject.SetActive(true);
            }
        }

        private UI_Stage_Event_Item MakeItem()
        {
            // Entries come from Pool rather than fresh instances. DeleteItem hands them back, so a
            // later Refresh reuses them.
            Transform item = Pool.Spawn(item_source.transform);
            item.gameObject.SetActive(true);
            ChildAttachData.AttachToParent(scroll_root, item);

            UI_Stage_Event_Item control = item.GetComponent<UI_Stage_Event_Item>();
            // owner is set to this panel on every spawn, because a pooled entry may have come from
            // an earlier build.
            control.owner = this;
            return control;
        }

        public override void DeleteItem(ScrollBoardItem item)
        {
            Pool.Despawn(item.transform);
        }

        /// <summary>
        /// Rebuilds the list. Gold and guardian dungeons are sorted together, and the fixed rune
        /// and infinite entries always come before them.
        /// </summary>
        public void Refresh()
        {
            // Setting both positions to the same value stops any slide in progress.
            cur_pos = target_pos = transform.localPosition; // Cancel sliding.

            // Old entries go back to the pool before the new list is built.
            RemoveAllItems();
            HideItem(item_source.transform);

            // normalEventItems holds the fixed entries, and specialEventItems is sorted on its own
            // and then appended after them.
            List<UI_Stage_Event_Item> normalEventItems = new List<UI_Stage_Event_Item>();
            List<UI_Stage_Event_Item> specialEventItems = new List<UI_Stage_Event_Item>();

            #region Dungeon
            UI_Stage_Event_Item temp;

            #region GoldDungeon
            // Each gold dungeon event gets its own entry, locked behind the gold dungeon game
            // function.
            EventInfo[] eventInfoArr = EventManager.GetInstance().GetAvailableEvents(EventManager.EventType.NORMAL);
            foreach (var info in eventInfoArr)
            {
                temp = MakeItem();
                temp.Setup(info);
                temp.SetLockState(GameFunc.GameFunc_DungeonGold);
                specialEventItems.Add(temp);
            }
            #endregion

            #region GuardianDungeon
            eventInfoArr = EventManager.GetInstance().GetAvailableEvents(EventManager.EventType.KNIGHT);
            foreach (var info in eventInfoArr)
            {
                temp = MakeItem();
                temp.Setup(info);
                temp.SetLockState(GameFunc.GameFunc_SpecialDungeon);
                specialEventItems.Add(temp);
            }
            #endregion

            // Only the gold and guardian entries are sorted, with available ones first by time to
            // close, then unavailable ones by time to open.
            specialEventItems.Sort(new CompairStageItem());

            #region RuneDayOfWeekDungeon
            // Fight and collect day-of-week events are merged into one entry, and events without
            // event_week_dungeon are dropped. If none remain, no rune entry is added.
            List<EventInfo> dayOfWeekDungeonInfo = new List<EventInfo>();
            eventInfoArr = EventManager.GetInstance().GetAvailableEvents(EventManager.EventType.DAY_OF_WEEK_FIGHT);
            foreach (var info in eventInfoArr)
            {
                if (info.event_week_dungeon != null)
                {
                    dayOfWeekDungeonInfo.Add(info);
                }
            }

            eventInfoArr = EventManager.GetInstance().GetAvailableEvents(EventManager.EventType.DAY_OF_WEEK_COLLECT);
            foreach (var info in eventInfoArr)
            {
                if (info.event_week_dungeon != null)
                {
                    dayOfWeekDungeonInfo.Add(info);
                }
            }

            if (dayOfWeekDungeonInfo.Count != 0)
            {
                temp = MakeItem();
                temp.SetupDayOfWeekDungeon(dayOfWeekDungeonInfo.ToArray());
                temp.SetLockState(GameFunc.GameFunc_DungeonRune);
                normalEventItems.Add(temp);
            }
            #endregion

            #region InfiniteDungeon
            // The infinite dungeon entry is always added and carries no event_info, which
            // FindTreasureDungeon and FindItem rely on.
            temp = MakeItem();
            temp.SetupInfiniteDungeon();
            temp.SetLockState(GameFunc.GameFunc_DungeonTreasure);
            normalEventItems.Add(temp);
            #endregion

            #endregion
            // Final order: rune entry if any, infinite entry, then the sorted gold and guardian
            // entries.
            normalEventItems.AddRange(specialEventItems.ToArray());
            items = normalEventItems.ToArray();
            PostBuildItemList();
        }

        private void OnBtnSwitch(ButtonControl b)
        {
            // Closing is refused while no season is chosen; opening has no such check.
            if (is_open)
            {
                // The panel cannot be closed while no season is selected, which keeps it from
                // leaving an empty map.
                if (UI_Stage_Normal.instance.GetCurSeasonID() < 0)
                {
                    return;
                }
                Close();
            }
            else
            {
                Open();
            }
        }

        private void OnBtnHelp(ButtonControl b)
        {
            UI_ContentsGuide.instance.ShowDirectGuide(6, 1, 0, 0);
        }

        /// <summary>
        /// Selecting an unavailable item does nothing; the event type decides which maps the stage
        /// map loads.
        /// </summary>
        protected override void OnSelChanged(ScrollBoardItem new_item)
        {
            // The cast requires every entry to be a UI_Stage_Event_Item, which MakeItem ensures.
            UI_Stage_Event_Item item = (UI_Stage_Event_Item)new_item;
            if (!item.IsAvailable())
                return;

            // The base selection handling runs only for available entries, because the check above
            // returns first.
            base.OnSelChanged(new_item);

            switch (item.GetEventStageType())
            {
                // Each case closes the panel before loading maps, so the stage map is revealed
                // with its new content.
                case UI_Stage_Event_Item.EventStageType.INFINITE_DUNGEON:
                    {
                        Close();
                        UI_Stage_Normal.instance.SetInfiniteDungeonMaps();
                    }
                    break;
                case UI_Stage_Event_Item.EventStageType.DAYOFWEEK_DUNGEON:
                    {
                        Close();
                        UI_Stage_Normal.instance.SetDayOfWeekDungeonMaps(item.lnked_event_infos);
                    }
                    break;
                default:
                    {
                        if (!item.IsAvailable())
                            return;

                        Close();
                        UI_Stage_Normal.instance.SetEventMaps(item.event_info);
                    }
                    break;
            }

            // 뽑히는 stage_reward_event UI의 정보는 event_info를 따름.
            EventInfo eventInfo = item.event_info;



            // 편의상 ItemBase내에 타입관련 함수는 넣지 않고, 관련된 곳에서 조건처리.
            if (eventInfo == null)
            {
                // Entries without an event, such as the infinite dungeon, get the plain dungeon
                // reward view.
                UI_Stage_Normal.instance.stage_reward_event.RefreshEventInfos(UI_Stage_Reward_Event.MapType.dungeon_non_event);
            }
            else if (eventInfo.event_type == EventManager.EventType.NORMAL)
            {
                RefEventScheduled.RefEventScheduled_Record ref_floor;

                // For gold-type events the schedule record's floor picks the reward view. A
                // missing record or any other floor falls back to the plain dungeon view.
                if (RefEventScheduled.GetInstance()._table_data.TryGetValue(eventInfo.event_ref_id, out ref_floor))
                {
                    switch (ref_floor.floor)
                    {
                        case (int)EventManager.SubType.FLOOR_11_GOLD_CRYSTAL:
                            UI_Stage_Normal.instance.stage_reward_event.RefreshEventInfos(UI_Stage_Reward_Event.MapType.dungeon_gold);
                            break;
                        case (int)EventManager.SubType.FLOOR_13_SOULSTONE:
                            UI_Stage_Normal.instance.stage_reward_event.RefreshEventInfos(UI_Stage_Reward_Event.MapType.dungeon_soul_stone);
                            break;
                        default:
                            UI_Stage_Normal.instance.stage_reward_event.RefreshEventInfos(UI_Stage_Reward_Event.MapType.dungeon_non_event);
                            break;
                    }
                }
                else
                {
                    UI_Stage_Normal.instance.stage_reward_event.RefreshEventInfos(UI_Stage_Reward_Event.MapType.dungeon_non_event);
                }
            }
            else
            {
                UI_Stage_Normal.instance.stage_reward_event.RefreshEventInfos(UI_Stage_Reward_Event.MapType.dungeon_non_event);
            }
        }

        /// <summary>
        /// Lets other code select an entry through the same checks and map loading as a touch
        /// selection.
        /// </summary>
        public void SelectEventItem(ScrollBoardItem select_item)
        {
            OnSelChanged(select_item);
        }

        //! 이벤트 던전 잠금 처리를 위한 테스트 코드
        public UI_Stage_Event_Item FindEventItem(int refEventid)
        {
            // These scans read items without a null check, so Refresh must have built the list
            // first.
            for (int i = 0; i < this.items.Length; i++)
            {
                UI_Stage_Event_Item et = (UI_Stage_Event_Item)items[i];

                EventInfo eventInfo = et.event_info;

                if (eventInfo != null && eventInfo.event_ref_id == refEventid)
                {
                    return et;
                }
            }

            return null;
        }

        //! 이벤트 던전 잠금 처리를 위한 테스트 코드
        public UI_Stage_Event_Item FindFirstEventItemByType(int event_type)
        {
            for (int i = 0; i < this.items.Length; i++)
            {
                UI_Stage_Event_Item et = (UI_Stage_Event_Item)items[i];

                EventInfo eventInfo = et.event_info;

                // event_type is compared to the int argument directly, and the first match in list
                // order wins.
                if (eventInfo != null && eventInfo.event_type == event_type)
                {
                    return et;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every entry of that type in list order, and returns an empty array when none
        /// match.
        /// </summary>
        public UI_Stage_Event_Item[] FindFirstEventItemsByType(int event_type)
        {
            List<UI_Stage_Event_Item> result = new List<UI_Stage_Event_Item>();

            for (int i = 0; i < this.items.Length; i++)
            {
                UI_Stage_Event_Item et = (UI_Stage_Event_Item)items[i];

                EventInfo eventInfo = et.event_info;

                if (eventInfo != null && eventInfo.event_type == event_type)
                {
                    result.Add(et);
                }
            }

            return result.ToArray();
        }

        public UI_Stage_Event_Item FindActivedEventItem(int[] map_types)
        {
            List<int> type_list = new List<int>();
            type_list.AddRange(map_types);

            for (int i = 0; i < this.items.Length; i++)
            {
                UI_Stage_Event_Item et = (UI_Stage_Event_Item)items[i];

                EventInfo eventInfo = et.event_info;

                // The type is read from the first map of the event's first floor, and the event
                // must be available to match.
                if (eventInfo != null && eventInfo.IsAvailable() && type_list.Contains((et.event_info.stage_floor_list[0].GetFirstMap().map_type)))
                {
                    return et;
                }
            }

            return null;
        }

        /// <summary>
        /// The infinite dungeon entry is the only item built without event_info, so the first null
        /// event_info identifies it.
        /// </summary>
        public UI_Stage_Event_Item FindTreasureDungeon()
        {
            // Because Refresh adds exactly one entry without an event, the first null found is
            // that infinite dungeon entry.
            for (int i = 0; i < this.items.Length; i++)
            {
                UI_Stage_Event_Item et = (UI_Stage_Event_Item)items[i];

                EventInfo eventInfo = et.event_info;

                if (eventInfo == null)
                {
                    return et;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on an exact season and floor. Day-of-week events match on season alone, and the
        /// entry with no event matches the infinite season.
        /// </summary>
        public ScrollBoardItem FindItem(int season, int floor)
        {
            // Entries are checked in list order and the first match returns, so the fixed entries
            // take priority over the sorted ones.
            for (int i = 0; i < this.items.Length; i++)
            {
                EventInfo ei = ((UI_Stage_Event_Item)items[i]).event_info;

                if (ei != null)
                {
                    List<EventStageInfo> stages = ei.stageinfo_list;
                    foreach (EventStageInfo stage in stages)
                    {
                        if (stage.season_id == season && stage.floor == floor)
                        {
                            return items[i];
                        }
                        else
                        {
                            if (stage.season_id == season)
                            {
                                // A day-of-week event matches on season alone, whatever floor was
                                // asked for.
                                if (ei.event_type == EventManager.EventType.DAY_OF_WEEK_COLLECT
                                || ei.event_type == EventManager.EventType.DAY_OF_WEEK_FIGHT)
                                {
                                    return items[i];
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The entry without an event stands for the infinite dungeon, so it matches
                    // the infinite season.
                    int currentSeason = RefMap.GetInstance()._infinite_season.season;
                    if (currentSeason == season)
                    {
                        return items[i];
                    }
                }

            }

            return null;
        }
    }

}

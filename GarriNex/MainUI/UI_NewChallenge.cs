/*
 * Runs the boss-challenge carousel screen. The lazy singleton loads the prefab, and InitSingleton
 * scales the scroll root to the screen aspect and works out the scroll bounds. Awake clones three
 * boss boards under that root. Show fills the boards as previous, current and next around the
 * chosen challenge, raises the input layer, and starts a coroutine that requests challenge data
 * before the boss info is shown. Each frame, Update drives ProcessSwipe, which drags the root and
 * on release may rotate the three boards by one slot, so only three boards are ever alive. Hide
 * clears their models and lowers the input layer again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
    public class UI_NewChallenge : PopupPanel 
    {
        private static UI_NewChallenge _instance;
        public static UI_NewChallenge instance 
        {  
            get
            {
                // Created on first access: the prefab is cloned from Resources, attached to the
                // camera, activated, and sent InitSingleton, which deactivates it again until Show
                // is called.
                if (_instance == null)
                {
                    GameObject new_o = GameObject.Instantiate(Resources.Load("ui/UI_NewChallenge", typeof(GameObject))) as GameObject;
                    _instance = new_o.GetComponent<UI_NewChallenge>();

                    if (_instance != null)
                    {
                        MainUI_AttachData.AttachToCamera(_instance);
                        new_o.SetActive(true);
                        _instance.SendMessage("InitSingleton");
                    }
                }

                return _instance;
            }
        }

        public MeshSprite back_image;
        public ButtonControl btn_close;
        public ButtonControl btn_rank_reward;

        public UI_Challenge_BossInfo boss_info;

        public Light char_light;

        public Collider scroll_col;
        public Transform scroll_root;
        /// <summary>
        /// Gesture state for ProcessSwipe: first_touch is the press that began the gesture, and
        /// last_touch is the latest touch, used for per-frame drag deltas.
        /// </summary>
        TouchData last_touch = null;
        TouchData first_touch = null;
        bool scroll_down = false;
        /// <summary>
        /// Screen-space depth of the scroll root, used to project touch positions back into world
        /// points on the root's plane.
        /// </summary>
        float scroll_depth;
        float scroll_start;
        float scroll_end;
        /// <summary>
        /// The bounce bounds let a drag overshoot the resting range by one page on each side; the
        /// glide later pulls the root back inside scroll_start..scroll_end.
        /// </summary>
        float scroll_start_bounce;
        float scroll_end_bounce;
        float scroll_page_size;
        bool smooth_scroll = false;
        float smooth_scroll_target;
        float last_diff;
        float last_pos;
        Collider col_start;
        float swipe_width;
        float swipe_page_margin;
        bool swipe_enable;

        public UI_NewChallenge_BossBoard source_board;

        /// <summary>
        /// Slot 0 holds the previous boss, slot 1 the current one and slot 2 the next. ProcessSwipe
        /// rotates these references instead of building new boards.
        /// </summary>
        UI_NewChallenge_BossBoard[] cur_boards = new UI_NewChallenge_BossBoard[3];

        /// <summary>
        /// Each board reads this when its model loads and applies it as a uniform scale to its
        /// model anchor.
        /// </summary>
        public float boss_scale = 1.0f;

        void InitSingleton()
        {
            gameObject.SetActive(false);

            btn_close.SetCallback(gameObject, "OnBtnClose");
            btn_rank_reward.SetCallback(gameObject, "OnBtnRankReward");

            // Scales the horizontal layout by the screen aspect relative to 1.775. For example, an
            // aspect of 1.775 leaves positions unchanged, while 1.333 gives about 0.751 and pulls
            // the root's x toward the centre.
            float margine = Camera.main.aspect / 1.775f;

            Vector3 root_pos = scroll_root.localPosition;
            root_pos.x = root_pos.x * margine;
            scroll_root.localPosition = root_pos;

            scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;
            scroll_page_size = scroll_col.transform.lossyScale.x * margine;

            // The resting range runs from 0 to the root's scaled starting x, so the root's
            // authored position decides how far the carousel can scroll.
            scroll_start = 0; 
            scroll_end = scroll_root.localPosition.x;
            
            scroll_start_bounce = scroll_start - scroll_page_size;
            scroll_end_bounce = scroll_end + scroll_page_size;

            smooth_scroll = false;
            // The board spacing used by the swipe test is the board width plus 0.1. The page
            // margin is one tenth of the page size, so a page of 10 gives a margin of 1.
            swipe_width = source_board.width + 0.1f;
            swipe_page_margin = scroll_page_size / 2.0f / 5.0f; 

            // The source board stays as an inactive template that Awake clones.
            source_board.gameObject.SetActive(false);
            boss_info.Init();
        }

        public override void Awake()
        {
            base.Awake();

            // Three clones are enough because only the previous, current and next bosses are shown
            // at once.
            for (byte i = 0; i < 3; ++i)
            {
                GameObject new_o = Instantiate(source_board.gameObject) as GameObject;
                UI_NewChallenge_BossBoard new_board = new_o.GetComponent<UI_NewChallenge_BossBoard>();
                new_board.transform.parent = scroll_root;
                new_board.gameObject.SetActive(true);

                cur_boards[i] = new_board;
            }
        }

        public override void Update()
        {
            base.Update();

            // Swipe handling is tied to input layer 1. Show raises the layer and Hide lowers it,
            // so no swipe is read at any other layer value.
            if (InputModule.layer == 1)
                ProcessSwipe();
        }
        
        public void Show()
        {  
            gameObject.SetActive(true);

            GarriNex.SandBox.EventInfo[] eis = GarriNex.SandBox.EventManager.GetInstance().GetAvailableEvents(101); // boss

            // Each available event overwrites the id, so the last available one in the returned
            // order wins. If none is available, the id from earlier use is kept.
            foreach (GarriNex.SandBox.EventInfo ei in eis)
            {
                if (ei.IsAvailable())
                {
                    cur_challeng_id = ei.event_ref_id;
                }
            }

            GarriNex.SandBox.RefNewChallengeMode.RefNewChallengeMode_Record now_cb =
                GarriNex.SandBox.RefNewChallengeMode.GetInstance().Get(cur_challeng_id);

            GarriNex.SandBox.RefNewChallengeMode.RefNewChallengeMode_Record next_cb =
                GarriNex.SandBox.RefNewChallengeMode.GetInstance().GetNext(cur_challeng_id);

            GarriNex.SandBox.RefNewChallengeMode.RefNewChallengeMode_Record prev_cb =
                GarriNex.SandBox.RefNewChallengeMode.GetInstance().GetPrev(cur_challeng_id);

            // The centre board always gets a record. Neighbours are set up only when a record
            // exists, but all three boards are snapped to their slots, 1.118 units apart.
            cur_boards[1].Setup(now_cb);
            cur_boards[1].SnapToInit();

            if (next_cb != null)
                cur_boards[2].Setup(next_cb);

            if (prev_cb != null)
                cur_boards[0].Setup(prev_cb);

            cur_boards[2].SnapToNext(1.118f);
            cur_boards[0].SnapToPrev(1.118f);
            
            // Paired with the LayerDown in Hide; the controls under this panel are tagged with the
            // new layer value.
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);

            StartCoroutine(CheckChallengeModeInfo());
            
            FadeIn();
        }
        
        IEnumerator CheckChallengeModeInfo()
        {
            // The first request's result is not read, and the boss info is shown once that request
            // completes. The reward-list request reuses the cleared dictionary and raises an alert
            // with the result text when it is not "ok".
            JsonDic result = new JsonDic();
            yield return GarriNex.SandBox.GarriNexSandBox.instance.LoadNewChallengeModeInfoReq(result);

            ShowBossInfo();

            result.Clear();
            yield return GarriNex.SandBox.GarriNexSandBox.instance.GetChallengeModeRewardList(result);

            if (result.GetString("result") != "ok")
            {
                GarriNex.Popup.UI_Popup.Spawn_CommonAlert(result.GetString("result"));
                yield break;
            }
        }

        public void Hide()
        {
            boss_info.Hide();
            
            // Every board drops its loaded model, neighbours included, so the next Show reloads
            // all three.
            foreach (UI_NewChallenge_BossBoard board
                                in cur_boards)
            {
                board.ClearModel();
            }
            
            InputModule.LayerDown();

            FadeOut();
        }

        /// <summary>
        /// Called at the end of a fade. Only a finished fade-out deactivates the panel; a fade-in
        /// leaves it active.
        /// </summary>
        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {   
                gameObject.SetActive(false);
            }
        }

        public void OnBtnClose(ButtonControl b) {
            
            // With the patch flag set, the background ends the challenge animation and jumps to
            // the square section. Otherwise a swipe transition runs and the shortcut menu, if
            // present, is shown again. The panel hides in both cases.
            if (GarriNex.SandBox.VersionConfig.IsPatchApplied("new_challenge_mode"))
            {
                BgManager.instance.EndNewChallengeAni();
                BgManager.instance.ForceSwipe(SectionPos.Square);
            }
            else
            {
                BgManager.instance.Start_Transition(BgManager.Step.Swipe);

                if (UI_MenuShortCut.instance != null)
                    UI_MenuShortCut.instance.Show();
            }

            Hide();
        }

        public void OnBtnRankReward(ButtonControl b)
        {
            UI_NewChallenge_Grade.instance.Show();
        }

        public void ShowDeckInfo(string account_id, string account_type, int pc_uid)
        {
            // Only hides the boss info; the arguments are not read.
            boss_info.Hide();
        }

        public void ShowBossInfo()
        {
            boss_info.Show();
        }

        /// <summary>
        /// Runs in stages each frame: a press on scroll_col starts a drag, moves shift the root,
        /// and a release may switch boss and sets a glide target. The upper bound is then enforced,
        /// and any active glide eases the root toward its target.
        /// </summary>
        void ProcessSwipe() 
        {
            swipe_enable = true;

            if (swipe_enable == true)
            {
                TouchData t = InputModule.SingleTouchDown();
                if (t != null)
                {
                    first_touch = last_touch = t;
                    smooth_scroll = false;
                    scroll_down = false;

                    // Only a press that lands on the scroll collider starts a drag. A press
                    // anywhere else still stops any running glide.
                    col_start = InputModule.HitCollider(t.pos);
                    if (col_start == scroll_col) {
                        scroll_down = true;
                    }
                }

                t = InputModule.SingleTouchMove();
                if (t != null && scroll_down == true)
                {
                    // Both touches are projected at the root's depth and converted into the root's
                    // local space, so the delta is in the same units as localPosition.x.
                    Vector3 last_p = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
                    Vector3 current_p = scroll_root.InverseTransformPoint(t.ToWorldPoint(scroll_depth));

                    Vector3 diff = current_p - last_p;
                    diff *= 0.2f; // optimise. (drag sensitive)

                    // fix direction
                    if ((t.pos.x - last_touch.pos.x > 0) != (diff.x > 0))
                        diff.x = -diff.x;

                    // The drag may overshoot by up to one page. For example, with a page of 10 and
                    // scroll_end 4, the root can move anywhere from -10 to 14.
                    float v = Mathf.Clamp(scroll_root.localPosition.x + diff.x,
                                          scroll_start_bounce, scroll_end_bounce);
                    scroll_root.localPosition = new Vector3(v, scroll_root.localPosition.y, scroll_root.localPosition.z);

                    // Keeps the last frame's delta so the release can add momentum.
                    last_diff = diff.x;
                    last_touch = t;
                }

                t = InputModule.SingleTouchUp();
                if (t != null)
                {
                    bool cancel_up = false;

                    if (first_touch != null)
                    {
                        Vector3 dir = t.pos - first_touch.pos;
                        dir *= 0.2f; // optimise. (drag sensitive)

                        if (dir.magnitude < (Screen.width / 10f) / Camera.main.aspect)
                            cancel_up = false; // could not move. its touch event!
                    }

                    if (scroll_down == true)
                    {
                        if (cancel_up == false)
                        {
                            // The release position is applied as one more drag step before the
                            // momentum and page tests.
                            Vector3 last_p = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
                            Vector3 current_p = scroll_root.InverseTransformPoint(t.ToWorldPoint(scroll_depth));

                            Vector3 diff = current_p - last_p;
                            diff *= 0.2f; // optimise. (drag sensitive)
                            
                            float v = Mathf.Clamp(scroll_root.localPosition.x + diff.x,
                                                  scroll_start_bounce, scroll_end_bounce);
                            scroll_root.localPosition = new Vector3(v, scroll_root.localPosition.y, scroll_root.localPosition.z);
                            
                            // The glide target projects ten times the final drag delta ahead. For
                            // example, v 0.5 with last_diff 0.03 gives 0.8, which is then clamped
                            // into scroll_start..scroll_end.
                            smooth_scroll_target = Mathf.Clamp(v + last_diff * 10, scroll_start, scroll_end);

                            if (smooth_scroll_target != v)
                                smooth_scroll = true;
                            else
                                smooth_scroll = false;
                            
                            float width = swipe_width;
                            
                            // Here d_left = D + v - width and d_right = D - width - v. A ratio
                            // reaches 1 once its distance is at least twice swipe_page_margin.
                            // Example: a page of 10 gives D 5 and margin 1; with width 1.2 and v
                            // 0, d_left is 3.8, and its ratio of 2.8 clamps to 1.
                            float D = scroll_page_size / 2;

                            float p_left = -width + v;
                            float p_right = width + v;

                            float d_left = D - -p_left;
                            float d_right = D - p_right;

                            float ratio_left = d_left / swipe_page_margin - 1;
                            float ratio_right = d_right / swipe_page_margin - 1;

                            ratio_left = Mathf.Clamp(ratio_left, 0, 1f);
                            ratio_right = Mathf.Clamp(ratio_right, 0, 1f);
                            
                            // The left test is checked first, so when both ratios reach 1 the move
                            // goes to the previous boss.
                            if (ratio_left >= 1f && CanMovePrev())
                            {
                                GarriNex.SandBox.RefNewChallengeMode.RefNewChallengeMode_Record cb = 
                                    GetPrevBoss();

                                if (cb != null)
                                {
                                    // Rotating right makes the old previous board the centre.
                                    // Shifting the root left by the 1.118 spacing keeps that board
                                    // in the same place on screen once it snaps to 0; the glide
                                    // then carries the root to scroll_start.
                                    UI_NewChallenge_BossBoard tmp_b = cur_boards[2];
                                    cur_boards[2] = cur_boards[1];
                                    cur_boards[1] = cur_boards[0];
                                    cur_boards[0] = tmp_b;

                                    cur_challeng_id = cb.ref_id;

                                    Vector3 new_pos = new Vector3(scroll_root.localPosition.x - 1.118f,
                                                                  scroll_root.localPosition.y, 0);
                                    scroll_root.localPosition = new_pos;

                                    smooth_scroll_target = scroll_start;
                                    smooth_scroll = true;

                                    boss_info.Refresh();
                                }

                                // After a move, the id points at the new centre, so this fetches
                                // the boss beyond it. The recycled slot 0 loads that boss, or has
                                // its model cleared at the end of the list.
                                cb = GetPrevBoss();
                                cur_boards[2].SnapToNext(1.118f);
                                cur_boards[1].SnapToInit();

                                if (cb != null)
                                {
                                    cur_boards[0].Setup(cb);
                                    cur_boards[0].SnapToPrev(1.118f);
                                }
                                else
                                {
                                    cur_boards[0].ClearModel();
                                }
                            }
                            else if (ratio_right >= 1f && CanMoveNext())
                            {
                                GarriNex.SandBox.RefNewChallengeMode.RefNewChallengeMode_Record cb = 
                                    GetNextBoss();

                                if (cb != null)
                                {
                                    // Mirror of the previous-boss case: slot 1 becomes slot 0,
                                    // slot 2 becomes the centre, and the root moves right by 1.118
                                    // and glides to scroll_end.
                                    UI_NewChallenge_BossBoard tmp_b = cur_boards[0];
                                    cur_boards[0] = cur_boards[1];
                                    cur_boards[1] = cur_boards[2];
                                    cur_boards[2] = tmp_b;

                                    cur_challeng_id = cb.ref_id;

                                    Vector3 new_pos = new Vector3(scroll_root.localPosition.x + 1.118f,
                                                                  scroll_root.localPosition.y, 0);
                                    scroll_root.localPosition = new_pos;

                                    smooth_scroll_target = scroll_end;
                                    smooth_scroll = true;

                                    boss_info.Refresh();
                                }

                                // Fetches the boss after the new centre into the recycled slot 2,
                                // or clears that board's model when there is none.
                                cb = GetNextBoss();
                                cur_boards[0].SnapToPrev(1.118f);
                                cur_boards[1].SnapToInit();

                                if (cb != null)
                                {
                                    cur_boards[2].Setup(cb);
                                    cur_boards[2].SnapToNext(1.118f);
                                }
                                else
                                {
                                    cur_boards[2].ClearModel();
                                }
                            }
                        }

                        // A release always ends the drag, whether or not a page switch happened.
                        scroll_down = false;
                    }
                }

                // Outside a drag only the upper bound is enforced here: a root past scroll_end
                // glides back, and a glide aimed past it is retargeted to scroll_end.
                if (scroll_down == false)
                {
                    if (smooth_scroll == false)
                    {
                        if (scroll_root.localPosition.x > scroll_end)
                        {
                            smooth_scroll_target = scroll_end;
                            smooth_scroll = true;
                        }
                    }
                    else
                    {
                        if (smooth_scroll_target > scroll_end)
                            smooth_scroll_target = scroll_end;
                    }
                }

            }

            if (smooth_scroll == true)
            {
                // The glide eases out: speed is ten times the remaining distance per second, with
                // a 0.01 floor per frame so it always arrives. For example, 1 unit left at 0.016 s
                // per frame moves 0.16 this frame.
                float speed = Mathf.Abs(smooth_scroll_target - scroll_root.localPosition.x) * 10 * Time.deltaTime;

                if (speed < 0.01f)
                    speed = 0.01f;

                float v = Mathf.MoveTowards(scroll_root.localPosition.x, smooth_scroll_target, speed);
                scroll_root.localPosition = new Vector3(v, scroll_root.localPosition.y, scroll_root.localPosition.z);

                if (smooth_scroll_target != v)
                    smooth_scroll = true;
                else
                    smooth_scroll = false;
            }
        }

        bool CanMovePrev()
        {
            return true;
        }

        bool CanMoveNext()
        {
            return true;
        }

        /// <summary>
        /// Neighbours are looked up relative to cur_challeng_id, so the id must be updated before
        /// asking for the new neighbour.
        /// </summary>
        GarriNex.SandBox.RefNewChallengeMode.RefNewChallengeMode_Record GetPrevBoss()
        {
            return GarriNex.SandBox.RefNewChallengeMode.GetInstance().GetPrev(cur_challeng_id);
        }

        GarriNex.SandBox.RefNewChallengeMode.RefNewChallengeMode_Record GetNextBoss()
        {
            return GarriNex.SandBox.RefNewChallengeMode.GetInstance().GetNext(cur_challeng_id);
        }

        /// <summary>
        /// Set by Show from the available events and changed by each page switch; other code reads
        /// it through GetCurChallengeID.
        /// </summary>
        int cur_challeng_id;

        public int GetCurChallengeID()
        {
            return cur_challeng_id;
        }
    }
}

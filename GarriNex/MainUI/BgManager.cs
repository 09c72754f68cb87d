/*
 * Drives the main menu's 3D background with a per-frame state machine keyed on step, which decides
 * whether touches scroll the camera between the sections in swipe_paths, drag into the pub or new
 * challenge view, or wait out a zoom before a UI panel opens. Horizontal drags move the fractional
 * scroll_pos, which Swipe_ApplyToCamera turns into a blend between two adjacent section cameras,
 * and releases snap it to a whole section. MoveTo* methods switch step and aim main_camera, and
 * the matching Process_* handler or OnScreenFaderEnd finishes the change on later frames. The
 * static instance, set in Awake and cleared in OnDestroy, lets other screens call in, and the
 * swipable_path_* setters bound the scroll range according to which game functions are open.
 */
using TelteLor;
using TelteLor.Audio;
using TelteLor.Scene;
using GarriNex.SandBox;
using UnityEngine;
using System.Collections;

namespace GarriNex.MainUI
{
    public class BgManager : MonoBehaviour
    {
        public static BgManager instance;
        public MainUI_Camera main_camera;

        /// <summary>
        /// Indices into swipe_paths: a whole-number scroll_pos equal to one of these means the
        /// camera rests on that section, and a value between two of them means it is between their
        /// cameras.
        /// </summary>
        public const int swipe_index_doc = 0;
        public const int swipe_index_house = 1;
        public const int swipe_index_square = 2;
        public const int swipe_index_forge = 3;
        public const int swipe_index_goblin_shop = 4;

        /// <summary>
        /// Backing value for swipable_path_min; the clamped copy that scrolling actually uses is
        /// scroll_min.
        /// </summary>
        private int _swipable_path_min = 0;

        /// <summary>
        /// Read by Process_Swipe through _swipable_pvp; when true, a vertical drag at the square
        /// whose y falls by more than 30 pixels can open the pub view.
        /// </summary>
        [HideInInspector]
        public bool swipable_path_pvp
        {
            get { return _swipable_pvp; }
            set { _swipable_pvp = value; }
        }

        /// <summary>
        /// When true, a vertical drag at the square whose y rises by more than 30 pixels heads to
        /// the new challenge view; RefreshSwipeState changes it only while the "new_challenge_mode"
        /// patch is applied.
        /// </summary>
        [HideInInspector]
        public bool swipable_path_new_challenge
        {
            get
            {
                return _swipable_new_challenge;
            }
            set
            {
                _swipable_new_challenge = value;
            }
        }

        /// <summary>
        /// Setting this also sets scroll_min, raised to at least 0, which bounds every drag window;
        /// a value of -2 leaves scroll_min at 0.
        /// </summary>
        [HideInInspector]
        public int swipable_path_min
        {
            get { return _swipable_path_min; }
            set { _swipable_path_min = value; scroll_min = Mathf.Max(0, value); }
        }
        /// <summary>
        /// Starts at the last named section; Awake resets it from swipe_paths.Length.
        /// </summary>
        private int _swipable_path_max = swipe_index_goblin_shop;
        /// <summary>
        /// Setting this also sets scroll_max, capped at swipe_paths.Length - 1, so swipe_paths must
        /// already be assigned when the setter runs; with five paths, a value of 7 gives scroll_max
        /// 4.
        /// </summary>
        [HideInInspector]
        public int swipable_path_max
        {
            get { return _swipable_path_max; }
            set { _swipable_path_max = value; scroll_max = Mathf.Min(swipe_paths.Length - 1, value); }
        }

        /// <summary>
        /// Multiplies drag distance measured as a fraction of screen width or height; at 2.0, a
        /// drag across half the screen width moves scroll_pos by one whole section.
        /// </summary>
        public float scroll_speed = 2.0f;
        private bool _swipable_pvp = false;
        private bool _swipable_new_challenge;

        /// <summary>
        /// Sets swipe_dir_locked: a positive value discards rightward finger movement, a negative
        /// one discards leftward movement, and any non-zero value also blocks the vertical pub and
        /// challenge drags at the square.
        /// </summary>
        public void LockSwipeDir(int l)
        {
            swipe_dir_locked = l;
        }

        /// <summary>
        /// With no EnterToMain instance the view starts at the first section; arriving with a map
        /// or challenge hint starts it at the square; any other hint leaves scroll_pos at its
        /// default of 0.
        /// </summary>
        void Awake()
        {
            instance = this;
            if (EnterToMain.instance == null)
            {
                scroll_pos = 0;
            }
            else
            {
                if ((EnterToMain.instance.hint == SceneChangeHint.MoveToMain_Map) ||
                    (EnterToMain.instance.hint == SceneChangeHint.MoveToMain_Challenge))
                    scroll_pos = swipe_index_square;
            }
            // The setters are used instead of the fields so that scroll_max and scroll_min are set
            // too; this opens the full range until RefreshSwipeState narrows it.
            swipable_path_max = swipe_paths.Length - 1;
            swipable_path_min = 0;
            swipable_path_pvp = false;

            // Puts each section's setup clip on animation layer 1 so it takes precedence over
            // layer-0 clips, and caches each idle clip's name for the CrossFade calls in
            // PlayIdleAnimation.
            foreach (var si in swipe_paths)
            {
                if (si.setup_ani != null)
                    ds_ani.animation[si.setup_ani.name].layer = 1;
                if (si.idle_ani != null)
                    si.idle_ani_name = si.idle_ani.name;
            }
            // The tagged objects found here are the ones Process_Swipe, Process_Login and the
            // transition methods toggle as the camera reaches the house or passes the square.
            cullout_in_house = GameObject.FindGameObjectsWithTag("cullout_in_house");
            cullout_in_square = GameObject.FindGameObjectsWithTag("cullout_in_square");
            blacksmith_bighammer_effects = blacksmith_bighammer_effect.GetComponentsInChildren<ParticleSystem>();
            model_fader = GetComponent<ModelFader>();
        }


        /// <summary>
        /// Narrows the scroll range to the sections whose game functions are open. For example,
        /// with skill training and guardian doc closed, blacksmith open and goblin shop closed, the
        /// range becomes house (1) through forge (3). The pvp flag is copied on every call; the new
        /// challenge flag changes only while its patch is applied and otherwise keeps its last
        /// value.
        /// </summary>
        public void RefreshSwipeState()
        {
            if (UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_SkillTraning) ||
                UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_GuardianDoc))
            {
                swipable_path_min = swipe_index_doc;
            }
            else
            {
                swipable_path_min = swipe_index_house;
            }

            if (UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_GoblineShop))
            {
                swipable_path_max = swipe_index_goblin_shop;
            }
            else if (UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_BlackSmith))
            {
                swipable_path_max = swipe_index_forge;
            }
            else
            {
                swipable_path_max = swipe_index_square;
            }

            swipable_path_pvp = UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_Pvp);

            if (VersionConfig.IsPatchApplied("new_challenge_mode"))
            {
                swipable_path_new_challenge = UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_Challenge);
            }
        }

        /// <summary>
        /// Enables each building's tap collider only when its game function is open; col_shop is
        /// also switched per frame by Process_Swipe while the view rests on the goblin shop.
        /// </summary>
        public void RefreshColliderState()
        {
            col_guardian.gameObject.SetActive(
                UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_GuardianDoc));
            col_trainning.gameObject.SetActive(
                UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_SkillTraning));
            col_enchant.gameObject.SetActive(
                UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_BlackSmith));
            col_shop.gameObject.SetActive(
                UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_GoblineShop));
        }

        /// <summary>
        /// Hands the guardian UI its reference transforms, using the renewed box when the
        /// "renewal_guardian_ui" patch is applied, and starts with both book colliders hidden.
        /// </summary>
        void Start()
        {
            if (UI_GuardianBoxV2.IsValidateInterface() || UI_GuardianBox.IsValidateInterface())
            {
                if (GarriNex.SandBox.VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                {
                    UI_GuardianBoxV2.instance.SetRefGuardianTransform();
                }else{
                    UI_GuardianBox.instance.SetRefGuardianTransform();
                }
                
            }

            UI_OpenGuardianStone.instance.SetRefGuardianTransform();
            col_mix_book.gameObject.SetActive(false);
            col_info_book.gameObject.SetActive(false);
        }

        /// <summary>
        /// Dispatches on step once per frame; steps whose case only breaks get no per-frame work
        /// here and stay put until a MoveTo*, End* or Start_Transition call changes step.
        /// </summary>
        void Update()
        {
            switch (step)
            {
                case Step.Login:
                    Process_Login();
                    break;
                case Step.Swipe:
                    Process_Swipe();
                    break;
                case Step.Pub:
                    Process_Pub();
                    break;
                case Step.Training:
                    Process_Training();
                    break;
                case Step.CreateChar:
                    Process_CreateChar();
                    break;
                case Step.Guardian:
                    Process_Guardian();
                    break;
                case Step.Craft:
                    Process_Craft();
                    break;
                case Step.Enchant:
                    Process_Enchant();
                    break;
                case Step.Transition:
                    Process_Transition();
                    break;
                case Step.Quest:
                    Process_Quest();
                    break;
                case Step.SummonGuardian:
                    break;
                case Step.Challenge:
                    break;
                case Step.NewChallenge:
                    Process_NewChallenge();
                    break;
                case Step.SelectBook:
                    Process_SelectBook();
                    break;
                case Step.GuardianBook:
                    break;
                case Step.MixBook:
                    break;
                case Step.Raid:
                    break;
                case Step.Pvp:
                    Process_Pvp();
                    break;
            }
        }

        void OnDestroy()
        {
            instance = null;
        }

        public Step GetStep()
        {
            return step;
        }

        /// <summary>
        /// Handles free roaming. It runs only while MainControl is in its main step and otherwise
        /// returns before any camera or animation update. Touches are read only on input layer 0,
        /// so calls that raise the layer with LayerUp freeze scrolling until it is lowered again.
        /// </summary>
        private void Process_Swipe()
        {
            if (MainControl.instance.GetStep() != MainControl.Step.Main)
                return;

            if (InputModule.layer == 0)
            {
                TouchData t = InputModule.SingleTouchDown();
                if (t != null)
                {
                    // Remembers where the drag started and limits it to one section each way.
                    // Example: scroll_pos 2 with range 0..4 gives begin 1 and end 3; scroll_pos
                    // 2.4 gives floor(1.4) = 1 and floor(3.4) = 3.
                    scroll_start_pos = scroll_pos;

                    single_scroll_begin = Mathf.Clamp(Mathf.Floor(scroll_pos - 1.0f), scroll_min, scroll_max);
                    single_scroll_end = Mathf.Clamp(Mathf.Floor(scroll_pos + 1.0f), scroll_min, scroll_max);
                    first_touch = last_touch = t;
                    scroll_dir = -1; //undefined
                    // The camera is refreshed from scroll_pos before its poses are read, so
                    // inter_from and inter_to, which CalcInterpolationRatio measures against,
                    // match the camera pair the drag starts from.
                    Swipe_ApplyToCamera();
                    main_camera.GetInterpolationPoses(out inter_from, out inter_to);
                    // Re-arms the setup animation for this drag; PlaySetupAnimation sets the flag
                    // again once it plays the clip or rules it out.
                    if (scroll_pos < 5)
                        spawn_setup_ani = false;

                    // The section comes from the start position, so a tap is judged against what
                    // was on screen when the finger went down.
                    scroll_start_section = GetSwipeSectionPos(scroll_start_pos);
                    swipe_down = true;
                    main_camera.SetInterSpeed(5, 5);

                    col_down = null;
                    if (IsClickableSection(scroll_start_section))
                        col_down = InputModule.HitCollider(t.pos);

                    // A touch that lands on a collider tagged "mainuihud_button" clears
                    // swipe_down, so that touch neither scrolls nor snaps on release.
                    if (col_down != null && col_down.CompareTag("mainuihud_button")) swipe_down = false;
                }

                t = InputModule.SingleTouchMove();
                if (t != null && swipe_enable && swipe_down)
                {
                    // Only a drag that begins at the square can turn vertical. While scroll_dir is
                    // 0, a mostly vertical move whose y fell by more than 30 pixels picks the pub
                    // if pvp is allowed, or one whose y rose by more than 30 picks the new
                    // challenge view if that is allowed; either way scroll_pos resets to the
                    // square and pub_scroll_pos to 0.
                    if (GetSwipeSectionPos(scroll_start_pos) == SectionPos.Square)
                    {
                        Vector2 diff = t.pos - first_touch.pos;
                        if (scroll_dir == -1)
                            scroll_dir = 0;
                        if (scroll_dir == 0 && Mathf.Abs(diff.y) > Mathf.Abs(diff.x) && swipe_dir_locked == 0)
                        {
                            if (_swipable_pvp && diff.y < -30)
                            {
                                scroll_dir = 1; //pub
                                scroll_pos = swipe_index_square;
                                pub_scroll_pos = 0;
                            }
                            else
                                if (_swipable_new_challenge && diff.y > 30)
                                {
                                    scroll_dir = 2; // new challenge
                                    scroll_pos = swipe_index_square;
                                    pub_scroll_pos = 0;
                                }
                        }
                    }
                    else
                    {
                        // Outside the square every move counts as horizontal.
                        scroll_dir = 0;
                    }

                    if (last_touch != null)
                    {
                        if (scroll_dir == 0)
                        {
                            // Horizontal move as a fraction of screen width times scroll_speed,
                            // subtracted so a leftward drag advances. Example: on a
                            // 1080-pixel-wide screen a 108-pixel move left gives diff =
                            // -108/1080*2 = -0.2, so scroll_pos grows by 0.2 before being clamped
                            // to the touch-down window.
                            float diff = (t.pos.x - last_touch.pos.x) / Screen.width * scroll_speed;

                            if (swipe_dir_locked > 0)
                            {
                                if (diff > 0) diff = 0;
                            }
                            else if (swipe_dir_locked < 0)
                            {
                                if (diff < 0) diff = 0;
                            }

                            scroll_pos += -diff;

                            scroll_pos = Mathf.Clamp(scroll_pos, single_scroll_begin, single_scroll_end);
                        }
                        else
                        {
                            // Vertical mode moves pub_scroll_pos instead, scaled by screen height
                            // and clamped to -1..1; Pub_ApplyToCamera reads it while scroll_dir is
                            // 1 or 2.
                            float diff = (t.pos.y - last_touch.pos.y) / Screen.height * scroll_speed;
                            pub_scroll_pos += -diff;

                            pub_scroll_pos = Mathf.Clamp(pub_scroll_pos, -1, 1);
                        }
                    }
                    last_touch = t;
                }

                t = InputModule.SingleTouchUp();
                if (t != null)
                {
                    // Stamping the release time makes UpdateCharPos wait more than 0.1 s before
                    // moving the character to a new section.
                    last_char_change_pos_time = Time.time;
                    // A release on the same collider the touch went down on, within a tenth of the
                    // screen height of the start and not in a vertical drag, counts as a tap:
                    // scroll_pos returns to the drag start and Process_Click runs. On a
                    // 1080-pixel-tall screen the finger must stay within 108 pixels. The return
                    // skips this frame's animation and camera updates.
                    if (IsClickableSection(scroll_start_section))
                    {
                        Collider new_col = InputModule.HitCollider(t.pos);
                        if (col_down != null && new_col == col_down)
                        {

                            float diff = (t.pos - first_touch.pos).magnitude;
                            if (diff < Screen.height / 10f && scroll_dir < 1)
                            {
                                scroll_pos = scroll_start_pos;
                                Process_Click();
                                return;
                            }
                        }
                    }

                    if (swipe_enable)
                    {
                        if (swipe_down)
                        {
                            if (scroll_dir == 0)
                            {
                                // Snaps a horizontal drag: more than 0.06 of a section back rounds
                                // down, more than 0.06 forward rounds up, and anything smaller
                                // returns to the start and marks the setup animation as done.
                                // Example: start 2 released at 2.3 gives Ceil 3; released at 1.97
                                // the diff is -0.03, so it goes back to 2. The clamp keeps the
                                // result inside the touch-down window.
                                float diff = scroll_pos - scroll_start_pos;
                                Debug.Log("touch up diff :" + diff + ":" + Time.frameCount);
                                if (diff < -0.06f)
                                {
                                    scroll_pos = Mathf.Floor(scroll_pos);
                                }
                                else
                                    if (diff > 0.06f)
                                    {
                                        scroll_pos = Mathf.Ceil(scroll_pos);
                                    }
                                    else
                                    {
                                        scroll_pos = scroll_start_pos;
                                        spawn_setup_ani = true;
                                    }

                                scroll_pos = Mathf.Clamp(scroll_pos, single_scroll_begin, single_scroll_end);

                                // Back to undecided so the next touch picks its direction afresh.
                                scroll_dir = -1;
                            }
                            else if (scroll_dir == 1)
                            {
                                // A vertical drag commits on release however far it went:
                                // direction 1 enters the pub and direction 2 the new challenge
                                // view, returning before the swipe updates below.
                                first_touch = t;
                                MoveToPub();
                                return;
                            }
                            else if (scroll_dir == 2) //new challenge
                            {
                                first_touch = t;
                                MoveToNewChallenge();
                                return;
                            }
                        }
                    }
                }
            }
            // These run every frame in the swipe state even without touch input, so animations,
            // character placement and the camera keep following scroll_pos.
            PlaySetupAnimation();
            PlayIdleAnimation();
            UpdateCharPos();
            UpdateHudUI();

            // Undecided or horizontal directions place the camera along swipe_paths; directions 1
            // and 2 hand it to Pub_ApplyToCamera.
            if (scroll_dir < 1)
            {
                Swipe_ApplyToCamera();
            }
            else
            {
                Pub_ApplyToCamera();
            }

            // Objects tagged "cullout_in_house" are switched off only while scroll_pos is exactly
            // the house index and main_camera reports a ratio under 0.2, and back on otherwise;
            // the status flag makes each switch happen once per change instead of every frame.
            if (scroll_pos == swipe_index_house && main_camera.GetInterpolationRatio() < 0.2f)
            {
                if (cullout_in_house_status == false)
                {
                    foreach (var go in cullout_in_house)
                        go.SetActive(false);
                    cullout_in_house_status = true;
                }
            }
            else
            {
                if (cullout_in_house_status == true)
                {
                    foreach (var go in cullout_in_house)
                        go.SetActive(true);
                    cullout_in_house_status = false;
                }
            }

            // At the goblin shop its collider is enabled only once main_camera reports a ratio of
            // at least 1, so it cannot be tapped while the camera is still moving there.
            if (scroll_pos == swipe_index_goblin_shop)
            {
                if (main_camera.GetInterpolationRatio() >= 1)
                {
                    col_shop.gameObject.SetActive(true);
                }
                else
                {
                    col_shop.gameObject.SetActive(false);
                }
            }

            // Square cullout objects hide once scroll_pos reaches 1.19, a little past the house
            // toward the square, and reappear below that.
            if (scroll_pos >= 1.19f)
            {
                if (cullout_in_square_status == false)
                {
                    foreach (var go in cullout_in_square)
                        go.SetActive(false);
                    cullout_in_square_status = true;
                }
            }
            else
            {
                if (cullout_in_square_status == true)
                {
                    foreach (var go in cullout_in_square)
                        go.SetActive(true);
                    cullout_in_square_status = false;
                }
            }

        }

        /// <summary>
        /// Jumps the scroll state to a section without a drag; it is ignored unless the step is
        /// Swipe or Pub, and from Pub it returns to Swipe with pub_scroll_pos left as it was. The
        /// camera then follows through Swipe_ApplyToCamera in Process_Swipe.
        /// </summary>
        public void ForceSwipe(SectionPos target_pos)
        {
            if ((step != Step.Swipe) && (step != Step.Pub))
                return;
            step = Step.Swipe;
            scroll_pos = (int)target_pos;
            scroll_dir = -1;
        }

        public SectionPos GetSwipeSectionPos()
        {
            return GetSwipeSectionPos(GetSwipeScrollPos());
        }

        /// <summary>
        /// Truncates a scroll position to a section, capped at the last path. Example with five
        /// paths: 2.7 gives 2, 4.0 gives 4, 5.3 gives 4. Values below 0 are not raised.
        /// </summary>
        public SectionPos GetSwipeSectionPos(float pos)
        {
            int index = ((int)Mathf.Floor(pos));
            if (index > swipe_paths.Length - 1) index = swipe_paths.Length - 1;
            return (SectionPos)index;
        }

        /// <summary>
        /// Indexes swipe_paths by the enum's numeric value.
        /// </summary>
        public Transform GetCharPosition(SectionPos pos)
        {
            return swipe_paths[(int)pos].char_pos;
        }

        public float GetSwipeScrollPos()
        {
            return scroll_pos;
        }

        /// <summary>
        /// Runs at most ten times a second and only acts when the section under scroll_pos changes;
        /// it then shows the money bar everywhere but the world map, runs that area's quest check
        /// and plays its sound. last_section_pos_hudui starts as Square, so starting at the square
        /// triggers nothing. Until UI_MoneyInfo exists it returns before setting the next time, so
        /// it retries every frame.
        /// </summary>
        void UpdateHudUI()
        {
            if (Time.time < next_update_hudui) return;
            if (UI_MoneyInfo.instance == null) return;
            next_update_hudui = Time.time + 0.1f;

            SectionPos pos = GetSwipeSectionPos(scroll_pos);
            if (pos != last_section_pos_hudui)
            {
                last_section_pos_hudui = pos;
                if (pos != SectionPos.WorldMap) UI_MoneyInfo.instance.Show();
                else UI_MoneyInfo.instance.Hide();

                switch (pos)
                {
                    case SectionPos.WorldMap:
                        UserQuest.Check_n_Complete(200);
                        SoundEffectModule.Play(a_effect_default_area_worldmap);
                        break;
                    case SectionPos.Dock:
                        UserQuest.Check_n_Complete(210);
                        SoundEffectModule.Play(a_effect_default_area_training);
                        break;
                    case SectionPos.House:
                        UserQuest.Check_n_Complete(211);
                        SoundEffectModule.Play(a_effect_default_area_home);
                        break;
                    case SectionPos.Shop:
                        UserQuest.Check_n_Complete(212);
                        SoundEffectModule.Play(a_effect_default_area_shop);
                        break;
                    case SectionPos.Blacksmith:
                        UserQuest.Check_n_Complete(213);
                        SoundEffectModule.Play(a_effect_default_area_blacksmith);
                        break;
                    case SectionPos.Square:
                        UserQuest.Check_n_Complete(214);
                        SoundEffectModule.Play(a_effect_default_area_town);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Enters the pub with pub_scroll_pos at 1, the pub end of the square-to-pub blend;
        /// scroll_dir -1 lets Process_Pub's tap test pass.
        /// </summary>
        public void MoveToPub()
        {
            ds_ani.animation.Stop("dock");

            step = Step.Pub;
            pub_scroll_pos = 1;
            scroll_dir = -1;
            main_camera.SetInterpolation(swipe_paths[swipe_index_square].target_camera,
                            section_pub.target_camera, pub_scroll_pos);
            UserQuest.Check_n_Complete(215);
        }

        /// <summary>
        /// Stops the "dock" clip, sets the camera to follow the pvp section with false as its
        /// second argument, switches music and opens the PvP panel; EndPvp returns to the pub.
        /// </summary>
        public void MoveToPvp()
        {
            ds_ani.animation.Stop("dock");
            step = Step.Pvp;
            main_camera.SetFollow(section_pvp.target_camera, false);
            BGMModule.Play("pvp@pub", true);

            UI_PvP.instance.Show();
        }

        /// <summary>
        /// Restores the pub state that MoveToPub sets up, without its quest check, and restarts the
        /// main music.
        /// </summary>
        public void EndPvp()
        {
            step = Step.Pub;
            pub_scroll_pos = 1;
            scroll_dir = -1;
            main_camera.SetInterpolation(swipe_paths[swipe_index_square].target_camera,
                            section_pub.target_camera, pub_scroll_pos);

            MainControl.instance.PlayMainBGM();
        }

        /// <summary>
        /// Pub input: vertical drags move pub_scroll_pos within 0..1 with the same height scaling
        /// as Process_Swipe. On release a short tap on the same collider goes to Process_Click;
        /// otherwise any net rise in y since touch down leaves for the square. Camera and character
        /// are updated every frame afterwards.
        /// </summary>
        private void Process_Pub()
        {
            if (InputModule.layer == 0)
            {
                TouchData t = InputModule.SingleTouchDown();
                if (t != null)
                {
                    first_touch = last_touch = t;

                    col_down = InputModule.HitCollider(t.pos);
                    if (col_down != null && col_down.CompareTag("mainuihud_button")) swipe_down = false;
                }
                t = InputModule.SingleTouchMove();
                if (t != null)
                {
                    if (swipe_down)
                    {
                        float diff = (t.pos.y - last_touch.pos.y) / Screen.height * scroll_speed;

                        pub_scroll_pos += -diff;

                        pub_scroll_pos = Mathf.Clamp(pub_scroll_pos, 0, 1);
                    }
                }
                t = InputModule.SingleTouchUp();
                if (t != null)
                {
                    Collider new_col = InputModule.HitCollider(t.pos);
                    float diff = 0;
                    if (col_down != null && new_col == col_down)
                    {
                        diff = (t.pos - first_touch.pos).magnitude;
                        if (diff < Screen.height / 10f && scroll_dir < 1)
                        {
                            scroll_pos = scroll_start_pos;
                            Process_Click();
                            return;
                        }
                    }

                    diff = (t.pos.y - first_touch.pos.y) / Screen.height * scroll_speed;
                    if (diff > 0)
                    {
                        first_touch = t;
                        MoveToSquare(false);
                        return;
                    }
                }
            }

            main_camera.SetInterpolation(swipe_paths[swipe_index_square].target_camera,
                            section_pub.target_camera, pub_scroll_pos);
            UpdateCharPos();
        }

        /// <summary>
        /// Picks the idle clip from the section under scroll_pos: doc and house crossfade their
        /// idle clip, forge runs the blacksmith idle with its hammer effect, and other sections
        /// keep what is playing.
        /// </summary>
        void PlayIdleAnimation()
        {
            int index = (int)Mathf.Floor(scroll_pos);
            if (index > swipe_paths.Length - 1) index = swipe_paths.Length - 1;
            if (swipe_paths[index].idle_ani != null)
            {
                if (index == swipe_index_doc ||
                    index == swipe_index_house)
                {
                    ds_ani.ani.CrossFade(swipe_paths[index].idle_ani_name);
                }
                else
                if (index == swipe_index_forge)
                {
                    PlayBlackSmithIdleAnimation();
                }
            }
        }

        /// <summary>
        /// Crossfades the forge idle clip each frame and fires the hammer particles and sound when
        /// the clip's time crosses 1.6666666 seconds between two frames. Example: 1.65 last frame
        /// and 1.68 now fires once; the next frame starts from 1.68, so it does not fire again.
        /// </summary>
        void PlayBlackSmithIdleAnimation()
        {
            int index = swipe_index_forge;
            ds_ani.ani.CrossFade(swipe_paths[index].idle_ani_name);
            float ani_cur_time = ds_ani.ani[swipe_paths[index].idle_ani_name].time;
            if (blacksmith_ani_last_time < 1.6666666f &&
                ani_cur_time >= 1.6666666f)
            {
                foreach (var ef in blacksmith_bighammer_effects)
                {
                    ef.Play();
                }

                SoundEffectModule.Play(a_hit_bigironforge);
            }
            blacksmith_ani_last_time = ani_cur_time;
        }

        /// <summary>
        /// Fraction of the straight-line way the camera has moved from inter_from toward inter_to,
        /// clamped to 0..1. Example: with to 10 units from from and the camera 4 units from from,
        /// the ratio is 0.4. The poses come from touch down, so the value refers to the drag's
        /// starting camera pair.
        /// </summary>
        float CalcInterpolationRatio()
        {
            float distance = (main_camera.tr.position - inter_from).magnitude;
            float distance_total = (inter_to - inter_from).magnitude;
            float ratio = distance / distance_total;

            ratio = Mathf.Clamp(ratio, 0, 1);

            return ratio;
        }

        /// <summary>
        /// Queues the next section's setup clip once per drag; moving back below the start cancels
        /// it. The target is the section after the start, with the start index capped at Length - 2
        /// so index + 1 stays in range. For the forge and goblin shop indices it fires when the
        /// ratio falls below setup_ani_start, elsewhere when it rises above it. Example: start at
        /// house (1) with square's setup_ani_start 0.5 fires once the ratio passes 0.5.
        /// </summary>
        void PlaySetupAnimation()
        {
            if (scroll_pos < scroll_start_pos)
            {
                spawn_setup_ani = true;
                return;
            }

            int index = (int)Mathf.Floor(scroll_start_pos);
            if (index > swipe_paths.Length - 2) index = swipe_paths.Length - 2;
            SectionInfo ts = swipe_paths[index + 1];
            if (ts.setup_ani != null && spawn_setup_ani == false)
            {
                bool spawn = false;
                if (index == swipe_index_forge ||
                    index == swipe_index_goblin_shop)
                {
                    if (CalcInterpolationRatio() < ts.setup_ani_start)
                    {
                        spawn = true;
                    }
                }
                else
                {
                    if (CalcInterpolationRatio() > ts.setup_ani_start)
                    {
                        spawn = true;
                    }
                }
                if (spawn)
                {
                    spawn_setup_ani = true;
                    ds_ani.CrossFadeQueued(ts.setup_ani.name, 0f);
                }
            }
            else
            {
                spawn_setup_ani = true;
            }
        }

        /// <summary>
        /// Returns to swipe on the section scroll_pos is on, dropping any fraction by int
        /// truncation, and has the camera follow that section immediately.
        /// </summary>
        public void MoveToCurrentSwipe()
        {
            step = Step.Swipe;
            scroll_pos = (int)scroll_pos;
            pub_scroll_pos = 0;
            scroll_dir = -1;
            main_camera.SetFollow(swipe_paths[(int)scroll_pos].target_camera, true);
        }

        /// <summary>
        /// Like MoveToCurrentSwipe but for the house; the caller chooses whether the camera follow
        /// is immediate.
        /// </summary>
        public void MoveToHouse(bool immediate_update)
        {
            step = Step.Swipe;
            scroll_pos = swipe_index_house;
            pub_scroll_pos = 0;
            scroll_dir = -1;
            main_camera.SetFollow(swipe_paths[swipe_index_house].target_camera, immediate_update);
        }

        /// <summary>
        /// Returns to the square. When not immediate, the camera is set through the square-to-pub
        /// interpolation at 0 instead of a follow; quest 214 is checked either way.
        /// </summary>
        public void MoveToSquare(bool move_immediately)
        {
            step = Step.Swipe;
            scroll_pos = swipe_index_square;
            pub_scroll_pos = 0;
            scroll_dir = -1;
            if (move_immediately)
            {
                main_camera.SetFollow(swipe_paths[swipe_index_square].target_camera, true);
            }
            else
            {
                main_camera.SetInterpolation(swipe_paths[swipe_index_square].target_camera,
                                 section_pub.target_camera, pub_scroll_pos);
            }
            UserQuest.Check_n_Complete(214);
        }

        /// <summary>
        /// Stops every clip and restarts the setup clip of the section at the truncated scroll_pos,
        /// marking it spawned so PlaySetupAnimation does not queue it again.
        /// </summary>
        public void ResetAni()
        {
            ds_ani.animation.Stop();
            int index = (int)scroll_pos;
            SectionInfo si = swipe_paths[index];
            if (si.setup_ani != null)
            {
                spawn_setup_ani = true;
                ds_ani.CrossFadeQueued(si.setup_ani.name, 0f);
            }
        }

        /// <summary>
        /// Jumps to the shop section and plays its setup clip directly; scroll_start_pos and
        /// spawn_setup_ani are set so PlaySetupAnimation does not queue another setup clip.
        /// </summary>
        public void MoveToGoblinShop()
        {
            if (scroll_pos == swipe_index_goblin_shop)
            {
                return;
            }
            ds_ani.animation.Stop();
            ForceSwipe(SectionPos.Shop);
            scroll_start_pos = swipe_index_goblin_shop;
            SectionInfo shop_info = swipe_paths[swipe_index_goblin_shop];
            spawn_setup_ani = true;
            ds_ani.CrossFadeQueued(shop_info.setup_ani.name, 0f);
        }

        /// <summary>
        /// Waits 0.7 s of scaled time in a coroutine before calling MoveToTraining.
        /// </summary>
        public void MoveToTrainingDelay()
        {
            StartCoroutine(_MoveToTrainingDelay());
        }

        IEnumerator _MoveToTrainingDelay()
        {
            yield return new WaitForSeconds(0.7f);
            MoveToTraining();
        }

        /// <summary>
        /// Ignored while a guardian stone selection from MoveToGuardianDelay is pending, because
        /// that uid is cleared only once Process_Guardian opens the guardian box. Otherwise hides
        /// the bottom HUD, raises the input layer so swiping stops, starts a 0.5 s zoom that
        /// Process_Training finishes, and turns the house cullout objects back on.
        /// </summary>
        public void MoveToTraining()
        {
            if (selected_guardian_stone_uid != 0)
                return;

            step = Step.Training;
            training_step = TrainingStep.ZoomIn;
            HideMainHud_Bottom();
            training_step_end_time = Time.time + 0.5f;
            InputModule.LayerUp();
            main_camera.SetFollow(training_info.target_camera, false);
            SoundEffectModule.Play(a_effect_agit_scarecrow_touch);

            if (cullout_in_house_status == true)
            {
                foreach (var go in cullout_in_house)
                    go.SetActive(true);
                cullout_in_house_status = false;
            }

        }

        /// <summary>
        /// ZoomIn waits for training_step_end_time, then lowers the input layer, opens the skill
        /// box and moves to Idle; Idle does nothing until End_Training returns to Swipe.
        /// </summary>
        private void Process_Training()
        {
            switch (training_step)
            {
                case TrainingStep.ZoomIn:
                    if (Time.time >= training_step_end_time)
                    {
                        training_step = TrainingStep.Idle;
                        InputModule.LayerDown();
                        UI_SkillBox.instance.Show();
                    }
                    break;
                case TrainingStep.Idle:
                    break;
            }
        }

        public void End_Training()
        {
            step = Step.Swipe;
        }

        /// <summary>
        /// Maps scroll_pos to a blend between two adjacent section cameras. Example: 2.25 blends
        /// paths[2] to paths[3] at 0.25. The last index has no next camera, so it uses the last
        /// pair at 1; with five paths, 4.0 gives paths[3] to paths[4] at 1.
        /// </summary>
        void Swipe_ApplyToCamera()
        {
            int index = (int)Mathf.Floor(scroll_pos);
            float alpha = scroll_pos % 1.0f;
            if (index == swipe_paths.Length - 1)
            {
                index = swipe_paths.Length - 2;
                alpha = 1;
            }
            Transform from = swipe_paths[index].target_camera;
            Transform to = swipe_paths[index + 1].target_camera;
            main_camera.SetInterpolation(from, to, alpha);
        }

        /// <summary>
        /// Moves the player character to the resting section's char_pos only when scroll_pos is
        /// whole (in the pub, when pub_scroll_pos is whole), the spot differs from the current one,
        /// and more than 0.1 s have passed since the last move or release. Nothing happens without
        /// a MainControl instance or character model.
        /// </summary>
        void UpdateCharPos()
        {
            if (MainControl.instance == null) return;
            if (MainControl.instance.GetCharModel() == null) return;

            if (step == Step.Swipe)
            {
                if (scroll_pos % 1.0f == 0)
                {
                    SectionPos pos = GetSwipeSectionPos(scroll_pos);
                    SectionInfo this_path = swipe_paths[(int)pos];

                    float current_time = Time.time;

                    if (this_path.char_pos != null &&
                        this_path.char_pos != MainControl.instance.GetCharModel().GetCurPos() &&
                        (current_time - last_char_change_pos_time > 0.1f))
                    {
                        MainControl.instance.GetCharModel().Start_Appear(this_path.char_pos);
                        last_char_change_pos_time = current_time;
                    }
                }
            }
            else if (step == Step.Pub)
            {
                float current_time = Time.time;

                if (pub_scroll_pos % 1.0f == 0 && section_pub.char_pos != null &&
                    section_pub.char_pos != MainControl.instance.GetCharModel().GetCurPos() &&
                    ((current_time - last_char_change_pos_time) > 0.1f))
                {
                    MainControl.instance.GetCharModel().Start_Appear(section_pub.char_pos);
                    last_char_change_pos_time = current_time;
                }
            }
        }

        /// <summary>
        /// Blends along the vertical drag by pub_scroll_pos: square to pub for direction 1, new
        /// challenge camera to square for direction 2.
        /// </summary>
        void Pub_ApplyToCamera()
        {
            if (scroll_dir == 1)
            {
                main_camera.SetInterpolation(swipe_paths[swipe_index_square].target_camera,
                                section_pub.target_camera, pub_scroll_pos);
            }
            else if (scroll_dir == 2)
            {
                main_camera.SetInterpolation(section_new_challenge.target_camera,
                                swipe_paths[swipe_index_square].target_camera, pub_scroll_pos);
            }
        }

        /// <summary>
        /// Returns true for every section, so each touch down runs the hit test and each release
        /// can count as a tap.
        /// </summary>
        private bool IsClickableSection(SectionPos pos)
        {
            return true;
        }

        /// <summary>
        /// Acts on the collider recorded at touch down. The section switch handles the dock's
        /// training collider; the rest are compared by identity with the building colliders, only
        /// while a character model exists, and the first match wins. SnapToStartPos undoes a
        /// partial horizontal scroll before a panel opens. The pvp collider does nothing while
        /// ContentConfig.pvp is off and shows a locked popup when no character reaches
        /// "pvp_required_level".
        /// </summary>
        private void Process_Click()
        {
            SoundEffectModule.Play(a_skill_button_touch);
            switch (scroll_start_section)
            {
                case SectionPos.WorldMap:
                    break;
                case SectionPos.Dock:
                    if (training_info.col == col_down)
                    {
                        UserQuest.Check_n_Complete(310);
                        UI_SpeechList.instance.SetClick(UI_SpeechList.SpeechType.Skill);
                        MoveToTraining();
                    }
                    break;
            }

            if (MainControl.instance.GetCharModel() != null)
            {
                if (col_down == MainControl.instance.GetCharModel().col)
                {
                    UserQuest.Check_n_Complete(300);
                    UI_Inventory.instance.Show();
                    MainUI.UI_Equip.instance.Show();
                    SnapToStartPos();
                }
                else
                    if (col_down == col_chest)
                    {
                        SnapToStartPos();
                    }
                    else
                        if (col_down == col_shop)
                        {
                            UserQuest.Check_n_Complete(320);

                            UI_SpeechList.instance.SetClick(UI_SpeechList.SpeechType.Shop);
                            if (VersionConfig.IsPatchApplied("goblin_shop"))
                            {
                                UI_Shop.instance.Show();
                            }
                            else
                            {
                                UI_CashShop.instance.Show();
                            }
                            SnapToStartPos();
                        }
                        else
                            if (col_down == col_craft)
                            {
                                UI_SpeechList.instance.SetClick(UI_SpeechList.SpeechType.GuardianBook);

                                Start_Transition(Step.GuardianBook);
                            }
                            else
                                if (col_down == col_enchant)
                                {
                                    UserQuest.Check_n_Complete(330);
                                    UI_SpeechList.instance.SetClick(UI_SpeechList.SpeechType.Smith);
                                    SnapToStartPos();
                                    MoveToEnchant();
                                }
                                else
                                    if (col_down == col_guardian)
                                    {
                                        UI_SpeechList.instance.SetClick(UI_SpeechList.SpeechType.Guardian);
                                        MoveToGuardian();
                                    }
                                    else if (col_down == col_pvp)
                                    {
                                        if (ContentConfig.pvp)
                                        {
                                            int max_level = GarriNexSandBox.instance.GetGameUserInfo().GetMaxLevelOfAllCharacters();
                                            if (max_level < RefConfig.GetInstance().GetInt("pvp_required_level"))
                                            {
                                                GarriNex.Popup.UI_Popup.Spawn_PvP_Locked();
                                                return;
                                            }
                                            UI_SpeechList.instance.SetClick(UI_SpeechList.SpeechType.Pvp);
                                            MoveToPvp();
                                        }
                                    }
                                    else if (col_down == col_mix_book)
                                    {
                                        Start_Transition(Step.MixBook);
                                    }
                                    else if (col_down == col_info_book)
                                    {
                                        Start_Transition(Step.GuardianBook);
                                    }
            }
        }

        /// <summary>
        /// Only a horizontal scroll is undone; during a vertical drag or an undecided touch
        /// scroll_pos stays.
        /// </summary>
        public void SnapToStartPos()
        {
            if (scroll_dir == 0)
                scroll_pos = scroll_start_pos;
        }

        /// <summary>
        /// Login view: the camera follows the login section immediately, and Process_Login then
        /// hides the square cullout objects once.
        /// </summary>
        public void MoveToLogin()
        {
            step = Step.Login;
            main_camera.SetFollow(section_login.target_camera, true);
        }

        private void Process_Login()
        {
            if (cullout_in_square_status == false)
            {
                foreach (var go in cullout_in_square)
                    go.SetActive(false);
                cullout_in_square_status = true;
            }
        }

        /// <summary>
        /// Aims the camera at the character creation section; Process_CreateChar does no per-frame
        /// work.
        /// </summary>
        public void MoveToCreateChar()
        {
            step = Step.CreateChar;
            main_camera.SetFollow(section_create_char.target_camera, false);
        }

        private void Process_CreateChar()
        {

        }

        /// <summary>
        /// Starts the craft zoom: Process_Craft opens the recipe board and craft tables 0.5 s
        /// later. A craft_zoom_end_time of 0 means no zoom is pending.
        /// </summary>
        public void MoveToCraft()
        {
            step = Step.Craft;
            main_camera.SetFollow(section_craft.target_camera, false);
            craft_zoom_end_time = Time.time + 0.5f;
            SoundEffectModule.Play(a_effect_agit_craft_table_touch);
        }

        /// <summary>
        /// Hides the craft panels and reads the current touch-down into first_touch before
        /// returning to swipe.
        /// </summary>
        public void EndCraft()
        {
            UI_Craft_RecipeBoard.instance.Hide();
            UI_Craft_Tables.instance.Hide();
            first_touch = InputModule.SingleTouchDown();
            step = Step.Swipe;
        }

        /// <summary>
        /// Queues the craft section's setup clip, waits the time CrossFadeQueued returns, then
        /// starts the next extra clip; with no setup clip it does nothing.
        /// </summary>
        public System.Collections.IEnumerator StartCraftAni()
        {
            if (section_craft.setup_ani != null)
            {
                float end_time = ds_ani.CrossFadeQueued(section_craft.setup_ani.name, 0f);
                yield return new WaitForSeconds(end_time);
                StartCraftExtraAni();
            }
        }

        /// <summary>
        /// Slot in section_craft.extra_ani for the next StartCraftExtraAni call, wrapped by the
        /// array length after each call.
        /// </summary>
        byte craft_extra_ani_idx;
        /// <summary>
        /// Crossfades the current extra clip if it is set, then advances the slot cyclically; with
        /// three clips the order is 0, 1, 2, 0.
        /// </summary>
        public void StartCraftExtraAni()
        {
            if (section_craft.extra_ani.Length > 0 && section_craft.extra_ani[craft_extra_ani_idx] != null)
            {
                ds_ani.animation.CrossFade(section_craft.extra_ani[craft_extra_ani_idx].name);
            }
            craft_extra_ani_idx++;
            craft_extra_ani_idx %= (byte)section_craft.extra_ani.Length;
        }

        /// <summary>
        /// char_class is 1-based: class 1 uses class_infos[0]. For class 0 the byte subtraction
        /// wraps to 255, which the length check rejects for any array shorter than 256. start picks
        /// the start clip, otherwise the reset clip.
        /// </summary>
        public void StartTrainingCharacter(byte char_class, bool start)
        {
            byte class_index = (byte)(char_class - 1);
            if (training_info.class_infos.Length <= class_index) return;

            if (start)
            {
                if (training_info.class_infos[class_index].start != null)
                    ds_ani.animation.CrossFade(training_info.class_infos[class_index].start.name);
            }
            else
            {
                if (training_info.class_infos[class_index].reset != null)
                    ds_ani.animation.CrossFade(training_info.class_infos[class_index].reset.name);
            }
        }

        /// <summary>
        /// Same indexing as StartTrainingCharacter, but start picks the idle clip.
        /// </summary>
        public void StartTrainingCharacterIdle(byte char_class, bool start)
        {
            byte class_index = (byte)(char_class - 1);
            if (training_info.class_infos.Length <= class_index) return;

            if (start)
            {
                if (training_info.class_infos[class_index].idle != null)
                    ds_ani.animation.CrossFade(training_info.class_infos[class_index].idle.name);
            }
            else
            {
                if (training_info.class_infos[class_index].reset != null)
                    ds_ani.animation.CrossFade(training_info.class_infos[class_index].reset.name);
            }
        }

        /// <summary>
        /// Waits for the time set in MoveToCraft, opens both craft panels, then clears the time so
        /// they open once.
        /// </summary>
        void Process_Craft()
        {
            if (craft_zoom_end_time != 0)
            {
                if (Time.time >= craft_zoom_end_time)
                {
                    craft_zoom_end_time = 0;

                    UI_Craft_RecipeBoard.instance.Show();
                    UI_Craft_Tables.instance.Show();
                }
            }
        }

        /// <summary>
        /// Enters the enchant view after 0.5 s without MoveToEnchant's camera-ratio check.
        /// </summary>
        public void MoveToEnchantDelay()
        {
            StartCoroutine(_MoveToEnchantDelay());
        }

        IEnumerator _MoveToEnchantDelay()
        {
            yield return new WaitForSeconds(0.5f);

            step = Step.Enchant;
            main_camera.SetFollow(section_enchant.target_camera, false);
            enchant_zoom_end_time = Time.time + 0.5f;
            InputModule.LayerUp();
            HideMainHud_Bottom();
        }

        /// <summary>
        /// Refuses, with a log, while the step is not already Enchant and main_camera reports a
        /// ratio above 0.03. Otherwise raises the input layer, hides the bottom HUD and starts a
        /// 0.5 s zoom that Process_Enchant finishes.
        /// </summary>
        public void MoveToEnchant()
        {
            if (step != Step.Enchant && main_camera.GetInterpolationRatio() > 0.03f)
            {
                Debug.Log("Enchant Not Ready Scroll !! : " + main_camera.GetInterpolationRatio());
                return;
            }

            step = Step.Enchant;
            main_camera.SetFollow(section_enchant.target_camera, false);
            enchant_zoom_end_time = Time.time + 0.5f;
            InputModule.LayerUp();
            HideMainHud_Bottom();
        }

        /// <summary>
        /// Closes the enchant panel, reads the current touch-down into first_touch and returns to
        /// swipe; the HUD is not shown again here.
        /// </summary>
        public void EndEnchant()
        {
            UI_Enchant.instance.Hide();
            first_touch = InputModule.SingleTouchDown();
            step = Step.Swipe;
        }

        /// <summary>
        /// Once the zoom ends, lowers the input layer and opens the forge box in equipment mode;
        /// the forge idle and hammer effect run every frame in this state.
        /// </summary>
        void Process_Enchant()
        {
            if (enchant_zoom_end_time != 0)
            {
                if (Time.time >= enchant_zoom_end_time)
                {
                    InputModule.LayerDown();
                    UI_ForgeItemBox.instance.SetItemForgeBoxType((int)GAME_DEFINE.SMITH_TYPE.EQUIP);
                    UI_ForgeItemBox.instance.Show();
                    enchant_zoom_end_time = 0;
                }
            }

            PlayBlackSmithIdleAnimation();
        }

        /// <summary>
        /// Switches each direct child of this object on or off.
        /// </summary>
        public void ShowBackground(bool b)
        {
            foreach (Transform tr in transform)
                tr.gameObject.SetActive(b);
        }

        /// <summary>
        /// Completes Start_Transition. It reacts only in the Transition step and only when
        /// is_fade_out is false: the Swipe, House and CurrentSwipe targets re-show the background
        /// and HUD, and the other targets open their screen, some after lowering the input layer.
        /// The fader is hidden for every target, including ones with no branch here.
        /// </summary>
        public void OnScreenFaderEnd(bool is_fade_out)
        {
            if (step != Step.Transition) return;

            if (!is_fade_out)
            {
                if (transition_target == Step.Swipe)
                {
                    ShowBackground(true);
                    MoveToSquare(true);
                    ShowMainHud();
                }
                else if (transition_target == Step.House)
                {
                    ShowBackground(true);
                    MoveToHouse(true);
                    ShowMainHud();
                }
                else if (transition_target == Step.CurrentSwipe)
                {
                    ShowBackground(true);
                    MoveToCurrentSwipe();
                    ShowMainHud();
                }
                else if (transition_target == Step.Challenge)
                {
                    MoveToChallenge();
                }
                else if (transition_target == Step.GuardianBook)
                {
                    InputModule.LayerDown();
                    MoveToGuardianBook(1);
                }
                else if (transition_target == Step.MixBook)
                {
                    InputModule.LayerDown();
                    MoveToGuardianBook(2);
                }
                else if (transition_target == Step.Raid)
                {
                    InputModule.LayerDown();
                    MoveToRaidBattle();
                }
                else if (transition_target == Step.SummonGuardian)
                {
                    InputModule.LayerDown();
                    MoveToSummonGuardian();
                }
                UI_ScreenFader.instance.Hide();
            }
        }

        /// <summary>
        /// Waits for guardian_zoom_end_time, which StartNewChallengeAni sets only when the first
        /// extra clip exists, then lowers the input layer and opens the new or old challenge panel
        /// according to the "new_challenge_mode" patch. The same timer serves the guardian step.
        /// </summary>
        public void Process_NewChallenge()
        {
            if (guardian_zoom_end_time != 0)
            {
                if (Time.time >= guardian_zoom_end_time)
                {
                    InputModule.LayerDown();
                    if (VersionConfig.IsPatchApplied("new_challenge_mode"))
                    {
                        UI_NewChallenge.instance.Show();
                    }
                    else
                    {
                        UI_Challenge.instance.Show();
                    }

                    guardian_zoom_end_time = 0;
                }
            }
        }

        /// <summary>
        /// Reached by a vertical drag from the square; raises the input layer, hides the bottom HUD
        /// and starts StartNewChallengeAni, which arms the 0.5 s timer.
        /// </summary>
        public void MoveToNewChallenge()
        {
            step = Step.NewChallenge;
            main_camera.SetFollow(section_new_challenge.target_camera, false);
            InputModule.LayerUp();
            StartCoroutine(StartNewChallengeAni());
            HideMainHud_Bottom();
        }

        /// <summary>
        /// Queues the first extra clip and sets the timer; without that clip the timer is not set
        /// here.
        /// </summary>
        public IEnumerator StartNewChallengeAni()
        {
            if (section_new_challenge.extra_ani.Length > 0 && section_new_challenge.extra_ani[0] != null)
            {
                guardian_zoom_end_time = Time.time + 0.5f;
                ds_ani.CrossFadeQueued(section_new_challenge.extra_ani[0].name, 0f);
                yield return 0;
            }
        }

        public void EndNewChallengeAni()
        {
            StartCoroutine(_EndNewChallengeAni());
        }

        /// <summary>
        /// Returns to swipe, plays the second extra clip and re-shows the bottom HUD, all only when
        /// the array is non-empty and its second entry is set.
        /// </summary>
        private IEnumerator _EndNewChallengeAni()
        {
            if (section_new_challenge.extra_ani.Length > 0 && section_new_challenge.extra_ani[1] != null)
            {
                step = Step.Swipe;
                ds_ani.CrossFadeQueued(section_new_challenge.extra_ani[1].name, 0f);
                ShowMainHud_Bottom();
                yield return 0;
            }
        }


        /// <summary>
        /// Has the camera follow the pub section immediately, stops all clips, hides the whole HUD
        /// and the background children, and opens the challenge panel matching the patch state.
        /// </summary>
        public void MoveToChallenge()
        {
            step = Step.Challenge;
            main_camera.SetFollow(section_pub.target_camera, true);
            ds_ani.animation.Stop();
            HideMainHud();
            if (VersionConfig.IsPatchApplied("new_challenge_mode"))
            {
                UI_NewChallenge.instance.Show();
            }
            else
            {
                UI_Challenge.instance.Show();
            }
            ShowBackground(false);
        }


        /// <summary>
        /// book_type 1 opens the guardian book and 2 the mix panel; other values open neither,
        /// though step and camera still change.
        /// </summary>
        public void MoveToGuardianBook(byte book_type)
        {
            step = Step.GuardianBook;
            main_camera.SetFollow(section_guardian_book.target_camera, true);

            UI_SelectBook.instance.Hide();
            if (book_type == 1)
                UI_GuardianBook.instance.Show();
            else if (book_type == 2)
                UI_GuardianMix.instance.Show();
        }

        /// <summary>
        /// Select-book taps are read on input layer 1 and sent to Process_Click on touch down
        /// rather than release, where they are matched against the book colliders.
        /// </summary>
        public void Process_SelectBook()
        {
            if ((InputModule.layer == 1))
            {
                TouchData click = InputModule.SingleTouchDown();
                if (click != null)
                {
                    col_down = InputModule.HitCollider(click.pos);
                    Process_Click();
                }
            }
        }

        /// <summary>
        /// Stops clips, hides the bottom HUD, aims at section_isabelle and opens the book
        /// selection; Process_SelectBook then handles taps.
        /// </summary>
        public void MoveToSelectBook()
        {
            step = Step.SelectBook;
            main_camera.SetFollow(section_isabelle.target_camera, false);
            ds_ani.animation.Stop();
            HideMainHud_Bottom();
            UI_SelectBook.instance.Show();
        }


        /// <summary>
        /// Shows the fader, has the camera follow the guardian section immediately, starts the
        /// summon clip and hands off to the guardian box's mix summon; it also turns the square
        /// cullout objects back on and clears their flag so later checks can hide them again.
        /// </summary>
        public void MoveToSummonGuardian()
        {
            UI_ScreenFader.instance.Show();
            step = Step.SummonGuardian;
            main_camera.SetFollow(section_guardian.target_camera, true);

            StartCoroutine(StartGuardianSummonAni());

            foreach (var go in cullout_in_square)
            {
                go.SetActive(true);
            }
            cullout_in_square_status = false;

            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                UI_GuardianBoxV2.instance.StartSummonGuardianByMix();
            else
                UI_GuardianBox.instance.StartSummonGuardianByMix();
        }

        /// <summary>
        /// Has the camera follow the pub section immediately as MoveToChallenge does, stops clips,
        /// hides the bottom HUD and background, and opens the raid panel.
        /// </summary>
        public void MoveToRaidBattle()
        {
            step = Step.Raid;
            main_camera.SetFollow(section_pub.target_camera, true);
            ds_ani.animation.Stop();
            HideMainHud_Bottom();
            UI_RaidBattle.instance.Show();
            ShowBackground(false);
        }

        private void Process_Transition()
        {

        }

        /// <summary>
        /// Start_Transition skips its camera check while this is set, then clears it, so it covers
        /// one transition.
        /// </summary>
        bool tutorial_mode = false;
        public void SetTutorialMode(bool b)
        {
            tutorial_mode = b;
        }

        /// <summary>
        /// Begins a fade-based change to target_step that OnScreenFaderEnd completes. Outside
        /// tutorial mode, targets other than Swipe, MixBook, GuardianBook and CurrentSwipe are
        /// refused while the camera ratio is strictly between 0.03 and 0.97; for example a Raid
        /// target at ratio 0.5 logs and returns with step unchanged. Challenge hides the whole HUD;
        /// book and raid targets raise the input layer and hide only the bottom HUD.
        /// </summary>
        public void Start_Transition(Step target_step)
        {
            if ((!tutorial_mode) && (target_step != BgManager.Step.Swipe) 
                && (target_step != BgManager.Step.MixBook) 
                && (target_step != BgManager.Step.GuardianBook) 
                && (target_step != BgManager.Step.CurrentSwipe)){

                if (this.main_camera.GetInterpolationRatio() > 0.03f &&
                    this.main_camera.GetInterpolationRatio() < 0.97f)
                {
                    Debug.Log("Transition Not Ready Scroll!! : " + main_camera.GetInterpolationRatio());
                    return;
                }
            }
            tutorial_mode = false;

            UI_ScreenFader.instance.Show();
            step = Step.Transition;
            transition_target = target_step;
            if (transition_target == Step.Challenge) HideMainHud();
            else if ((transition_target == Step.GuardianBook) || 
                (transition_target== Step.MixBook) || 
                (transition_target== Step.Raid))
            {
                InputModule.LayerUp();
                HideMainHud_Bottom();
            }
        }

        /// <summary>
        /// Gates drag movement and release snapping in Process_Swipe; taps still work when false.
        /// The field starts false until this is called.
        /// </summary>
        public void EnableSwipe(bool b)
        {
            swipe_enable = b;
        }

        /// <summary>
        /// The quest step has no per-frame work, so swiping stops until End_Quest.
        /// </summary>
        public void Start_Quest()
        {
            step = Step.Quest;
        }

        public void End_Quest()
        {
            step = Step.Swipe;
        }

        void Process_Quest()
        {
        }

        /// <summary>
        /// Stores the stone uid and box type that Process_Guardian passes to the guardian box after
        /// the zoom; a non-zero uid also makes MoveToTraining return early until then.
        /// </summary>
        public void MoveToGuardianDelay(long item_uid = 0, int type = 0)
        {
            selected_guardian_stone_uid = item_uid;
            guardian_box_select_type = type;
            StartCoroutine(_MoveToGuardianDelay());
        }

        IEnumerator _MoveToGuardianDelay()
        {
            yield return new WaitForSeconds(0.7f);
            MoveToGuardian();
        }

        /// <summary>
        /// Starts a 0.5 s zoom to the guardian camera with the input layer raised; Process_Guardian
        /// opens the box when it ends.
        /// </summary>
        public void MoveToGuardian()
        {
            step = Step.Guardian;
            guardian_zoom_end_time = Time.time + 0.5f;
            InputModule.LayerUp();
            main_camera.SetFollow(section_guardian.target_camera, false);
            SoundEffectModule.Play(a_effect_agit_scarecrow_touch);
        }

        /// <summary>
        /// Opens the renewed or old guardian box with the stored uid and type, then zeroes them and
        /// the timer so the box opens once.
        /// </summary>
        public void Process_Guardian()
        {
            if (guardian_zoom_end_time != 0)
            {
                if (Time.time >= guardian_zoom_end_time)
                {
                    InputModule.LayerDown();
                    if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                    {
                        UI_GuardianBoxV2.instance.Show(selected_guardian_stone_uid, guardian_box_select_type);
                    }
                    else
                    {
                        UI_GuardianBox.instance.Show(selected_guardian_stone_uid, guardian_box_select_type);
                    }

                    selected_guardian_stone_uid = 0;
                    guardian_box_select_type = 0;
                    guardian_zoom_end_time = 0;
                }
            }
        }


        /// <summary>
        /// Returns to swipe and hides whichever guardian box the patch selects.
        /// </summary>
        public void End_Guardian()
        {
            step = Step.Swipe;
            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                UI_GuardianBoxV2.instance.Hide();
            }
            else
            {
                UI_GuardianBox.instance.Hide();
            }
        }


        /// <summary>
        /// Each guardian coroutine here queues one section_guardian extra clip by a fixed slot (0
        /// summon start, 1 summon end, 3 fusion, 4 ten-summon, 5 evolve), waits the time
        /// CrossFadeQueued returns, then stops all clips.
        /// </summary>
        public IEnumerator StartGuardianSummonAni()
        {
            if (section_guardian.extra_ani.Length > 0 && section_guardian.extra_ani[0] != null)
            {
                float end_time = ds_ani.CrossFadeQueued(section_guardian.extra_ani[0].name, 0f);
                yield return new WaitForSeconds(end_time);
                ds_ani.animation.Stop();
            }
        }

        public IEnumerator EndGuardianSummonAni()
        {
            if (section_guardian.extra_ani.Length > 0 && section_guardian.extra_ani[1] != null)
            {
                float end_time = ds_ani.CrossFadeQueued(section_guardian.extra_ani[1].name, 0f);
                yield return new WaitForSeconds(end_time);
                ds_ani.animation.Stop();
            }
        }

        public IEnumerator StartGuardianFusionAni()
        {
            if (section_guardian.extra_ani.Length > 0 && section_guardian.extra_ani[3] != null)
            {
                float end_time = ds_ani.CrossFadeQueued(section_guardian.extra_ani[3].name, 0f);
                yield return new WaitForSeconds(end_time);
                ds_ani.animation.Stop();
            }
        }

        /// <summary>
        /// Setting the fusion clip's speed to 0 holds it on its current frame;
        /// ResumeGuardianFusionAni sets it back to 1.
        /// </summary>
        public void PauseGuardianFusionAni()
        {
            ds_ani.ani[section_guardian.extra_ani[3].name].speed = 0.0f;
        }

        public void ResumeGuardianFusionAni()
        {
            ds_ani.ani[section_guardian.extra_ani[3].name].speed = 1.0f;
        }

        public IEnumerator StartGuardianSummon10()
        {
            if (section_guardian.extra_ani.Length > 0 && section_guardian.extra_ani[4] != null)
            {
                // The ten-summon has its own camera transform, followed immediately before the
                // clip is queued.
                main_camera.SetFollow(camera_guardian_summon_10, true);

                float end_time = ds_ani.CrossFadeQueued(section_guardian.extra_ani[4].name, 0f);
                yield return new WaitForSeconds(end_time);
                ds_ani.animation.Stop();
            }
        }

        public IEnumerator StartGuardianEvolveAni()
        {
            if (section_guardian.extra_ani.Length > 0 && section_guardian.extra_ani[5] != null)
            {
                float end_time = ds_ani.CrossFadeQueued(section_guardian.extra_ani[5].name, 0f);
                yield return new WaitForSeconds(end_time);
                ds_ani.animation.Stop();
            }
        }
        /// <summary>
        /// Static, so callers need no instance; it includes the bottom set, and the chat window is
        /// re-shown only when one exists.
        /// </summary>
        public static void ShowMainHud()
        {
            UI_Condition.instance.Show();
            UI_MoneyInfo.instance.Show();
            ShowMainHud_Bottom();
            if (UI_Chat.instance != null) UI_Chat.instance.gameObject.SetActive(true);
        }
        /// <summary>
        /// Hides the top bars and the bottom set; the chat window is left as it is.
        /// </summary>
        public static void HideMainHud()
        {
            UI_Condition.instance.Hide();
            UI_MoneyInfo.instance.Hide();
            HideMainHud_Bottom();
        }
        /// <summary>
        /// Some entries decide for themselves whether to appear (CheckAndShow, CheckRaidInfo,
        /// CheckEventShopInfo) instead of being shown outright.
        /// </summary>
        public static void ShowMainHud_Bottom()
        {
            UI_MenuShortCut.instance.Show();
            UI_MoveToWorld.instance.Show();
            UI_MoveToChallenge.instance.Show();
            UI_MoveToEvent.instance.Show();
            UI_MovetoRecallEvent.instance.CheckAndShow();
            UI_MoveToGoblin.instance.Show();
            UI_QuestList.instance.Show();
            UI_Notification.instance.Show();
            UI_MoveToRaid.instance.CheckRaidInfo();
            UI_EventNotifier.CheckAndShow();
            UI_SpeechList.instance.Show();
            UI_HSPCGP_Button.instance.Show();
            UI_MoveToCashEvent.instance.CheckEventShopInfo();
            UI_Menu.instance.Show();
        }

        public static void HideMainHud_Bottom()
        {
            UI_MenuShortCut.instance.Hide();
            UI_MoveToWorld.instance.Hide();
            UI_MoveToChallenge.instance.Hide();
            UI_MoveToEvent.instance.Hide();
            UI_MoveToRaid.instance.Hide();
            UI_MoveToCashEvent.instance.Hide();
            UI_MovetoRecallEvent.instance.Hide();
            UI_Notification.instance.Hide();
            UI_EventNotifier.instance.Hide();
            UI_Menu.instance.Hide();
            UI_MoveToGoblin.instance.Hide();
            UI_QuestList.instance.Hide();
            UI_SpeechList.instance.Hide();
            UI_HSPCGP_Button.instance.Hide();
        }

        /// <summary>
        /// Per-section setup: target_camera is where the camera goes, setup_ani plays when
        /// scrolling into the section once the ratio passes setup_ani_start, idle_ani plays while
        /// resting, and char_pos is where the player character appears. camera_name lets Cam2String
        /// and String2Cam store and restore target_camera by GameObject name; idle_ani_name is
        /// filled in Awake.
        /// </summary>
        [System.Serializable]
        public class SectionInfo
        {
            public SectionPos pos;
            public string camera_name;
            public Transform target_camera;

            public AnimationClip idle_ani;
            public AnimationClip setup_ani;
            public AnimationClip[] extra_ani;
            public float setup_ani_start;
            public Transform char_pos;

            public string idle_ani_name;
        }

        public Transform[] ref_guardian_tr;

        // Property of Map
        public SectionInfo section_pub;
        public SectionInfo section_login;
        public SectionInfo section_create_char;
        public SectionInfo section_craft;
        public SectionInfo section_isabelle;
        public SectionInfo section_enchant;
        public SectionInfo section_map;
        public Transform camera_guardian_summon_10;
        public SectionInfo section_guardian;
        public SectionInfo section_guardian_book;
        public SectionInfo section_pvp;
        public SectionInfo section_new_challenge;
        /// <summary>
        /// Sections the horizontal swipe moves through, in order; indices match the swipe_index_*
        /// constants and scroll_pos.
        /// </summary>
        public SectionInfo[] swipe_paths;
        public TrainingInfo training_info;

        // Characters and Objects of Map
        public AniModule ds_ani;
        public Collider col_chest;
        public Collider col_shop;
        public Collider col_craft;
        public Collider col_enchant;
        public Collider col_guardian;
        public Collider col_trainning;
        public Collider col_pvp;

        public Collider col_mix_book;
        public Collider col_info_book;

        /// <summary>
        /// Earliest Time.time for the next UpdateHudUI check.
        /// </summary>
        float next_update_hudui;
        private SectionPos last_section_pos_hudui = SectionPos.Square;
        /// <summary>
        /// Camera poses at the two ends of the blend, captured on touch down for
        /// CalcInterpolationRatio.
        /// </summary>
        Vector3 inter_from = Vector3.zero, inter_to = Vector3.zero;
        float craft_zoom_end_time;
        float enchant_zoom_end_time;
        GameObject[] cullout_in_house;
        /// <summary>
        /// True while the house cullout objects are hidden, so SetActive runs only when the state
        /// changes.
        /// </summary>
        bool cullout_in_house_status;
        GameObject[] cullout_in_square;
        bool cullout_in_square_status;

        bool swipe_enable;

        public Transform blacksmith_bighammer_effect;
        ParticleSystem[] blacksmith_bighammer_effects;

        #region INPUT_VALS
        Step step;
        /// <summary>
        /// Fractional index into swipe_paths: the whole part is the section and the fraction how
        /// far toward the next one.
        /// </summary>
        float scroll_pos;
        float scroll_max;
        float scroll_min;
        float camera_inter_ratio;

        /// <summary>
        /// One-section window computed on touch down that bounds a single drag.
        /// </summary>
        float single_scroll_begin;
        float single_scroll_end;

        /// <summary>
        /// scroll_pos when the current touch went down; taps restore it and snapping measures from
        /// it.
        /// </summary>
        float scroll_start_pos;

        TouchData first_touch, last_touch;

        /// <summary>
        /// Drag direction: -1 undecided, 0 horizontal, 1 vertical toward the pub, 2 vertical toward
        /// the new challenge view.
        /// </summary>
        int scroll_dir = 0;

        /// <summary>
        /// Vertical blend position for the pub and new challenge camera blends; in the
        /// square-to-pub blend 0 is the square end and 1 the pub end.
        /// </summary>
        float pub_scroll_pos = 0;

        /// <summary>
        /// True once the setup clip for the current drag has played or been ruled out.
        /// </summary>
        bool spawn_setup_ani = false;
        /// <summary>
        /// False for a touch that starts on a HUD button, so it neither scrolls nor snaps.
        /// </summary>
        bool swipe_down;
        Collider col_down;
        SectionPos scroll_start_section;
        #endregion

        #region TRANSITION_VALS
        /// <summary>
        /// See LockSwipeDir; 0 allows both horizontal directions and the vertical drags.
        /// </summary>
        int swipe_dir_locked = 0;
        #endregion

        /// <summary>
        /// Both fades delegate to the ModelFader fetched in Awake.
        /// </summary>
        public void FadeIn()
        {
            model_fader.FadeIn();
        }

        public void FadeOut()
        {
            model_fader.FadeOut();
        }


        public AudioClip a_effect_default_area_worldmap;
        public AudioClip a_effect_default_area_training;
        public AudioClip a_effect_default_area_home;
        public AudioClip a_effect_default_area_shop;
        public AudioClip a_effect_default_area_blacksmith;
        public AudioClip a_effect_default_area_town;
        public AudioClip a_hit_bigironforge;
        public AudioClip a_effect_agit_scarecrow_touch;
        public AudioClip a_skill_button_touch;
        public AudioClip a_effect_agit_craft_table_touch;

        ModelFader model_fader;

        long selected_guardian_stone_uid;
        int guardian_box_select_type;

        /// <summary>
        /// Stores the target camera's GameObject name; String2Cam restores it with GameObject.Find,
        /// which searches active objects, and leaves target_camera unchanged when nothing matches.
        /// </summary>
        public void Cam2String(SectionInfo si)
        {
            if (si.target_camera != null)
                si.camera_name = si.target_camera.gameObject.name;
        }

        public void String2Cam(SectionInfo si)
        {
            if (si.camera_name != null)
            {
                GameObject go = GameObject.Find(si.camera_name);
                if (go != null) si.target_camera = go.transform;
            }
        }

        public void Cam2String(TrainingInfo si)
        {
            if (si.target_camera != null)
                si.camera_name = si.target_camera.gameObject.name;
        }

        public void String2Cam(TrainingInfo si)
        {
            if (si.camera_name != null)
            {
                GameObject go = GameObject.Find(si.camera_name);
                if (go != null) si.target_camera = go.transform;
            }
        }

        /// <summary>
        /// Covers swipe_paths and the sections named below; any section not named keeps its current
        /// camera_name.
        /// </summary>
        public void Cam2String()
        {
            foreach (SectionInfo si in swipe_paths)
                Cam2String(si);
            Cam2String(section_pub);
            Cam2String(section_login);
            Cam2String(section_create_char);
            Cam2String(section_craft);
            Cam2String(section_enchant);
            Cam2String(section_map);
            Cam2String(section_guardian);
            Cam2String(section_guardian_book);
            Cam2String(training_info);
        }

        public void String2Cam()
        {
            foreach (SectionInfo si in swipe_paths)
                String2Cam(si);
            String2Cam(section_pub);
            String2Cam(section_login);
            String2Cam(section_create_char);
            String2Cam(section_craft);
            String2Cam(section_enchant);
            String2Cam(section_map);
            String2Cam(section_guardian);
            String2Cam(section_guardian_book);
            String2Cam(training_info);
        }

        [System.Serializable]
        public class TrainingInfo
        {
            public Collider col;
            public string camera_name;
            public Transform target_camera;
            /// <summary>
            /// Indexed by character class minus one in StartTrainingCharacter and
            /// StartTrainingCharacterIdle.
            /// </summary>
            public ClassTypeInfo[] class_infos;

            [System.Serializable]
            public class ClassTypeInfo
            {
                public AnimationClip start;
                public AnimationClip idle;
                public AnimationClip reset;
            }
        }

        TrainingStep training_step;
        float training_step_end_time;

        /// <summary>
        /// ZoomIn waits out the camera move; Idle lasts until End_Training.
        /// </summary>
        private enum TrainingStep
        {
            ZoomIn, Idle
        }

        int training_cur_index;

        /// <summary>
        /// Time of the last character move or swipe release; UpdateCharPos waits more than 0.1 s
        /// after it.
        /// </summary>
        float last_char_change_pos_time;
        /// <summary>
        /// States Update dispatches on; House and CurrentSwipe are used as transition targets
        /// resolved in OnScreenFaderEnd and have no case in Update.
        /// </summary>
        public enum Step
        {
            Login, Swipe, Pub
            , Training, CreateChar, Craft, Enchant
            , Transition, Quest, Guardian, SummonGuardian, Challenge, NewChallenge, SelectBook
            , GuardianBook, MixBook, Raid
            , House, CurrentSwipe, Pvp
        }

        /// <summary>
        /// Target of the running Start_Transition, read when the fade ends.
        /// </summary>
        Step transition_target;

        /// <summary>
        /// Forge idle clip time seen last frame, used to detect the hammer moment.
        /// </summary>
        float blacksmith_ani_last_time;
        /// <summary>
        /// Shared by the guardian and new challenge zooms; 0 means no zoom is pending.
        /// </summary>
        float guardian_zoom_end_time;

        public void Process_Pvp()
        {

        }
    }
}

/*
 * Runs a scrollable guardian collection book that lists guardians from RefGuardian in sections and
 * marks which ones the user has unlocked. When the guardian_evolve patch is applied, the sections
 * group evolution groups by class type; otherwise they group single records by grade. The lazily
 * created singleton is built from a resource, and InitSingleton wires the button callbacks. Show
 * rebuilds the rows through RefreshDatas and fades in, and Hide clears the selection, despawns the
 * pooled rows and fades out. Tapping a slot goes through Process_ItemClick to OnSelChanged, which
 * sets load_model_target, fills the stat and skill panels and flags a deferred load. Update then
 * runs one load coroutine at a time and swaps in the finished model, dropping results from a stale
 * refresh by comparing data_revision_id with load_revision_id.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;
using System;

using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

using GarriNex.SandBox;

using GarriNex.Effect;

namespace GarriNex.MainUI
{
    /// <summary>
    /// InitSingleton fetches the PopupPanel from this same object, and Show and Hide fade through
    /// it, so the attribute keeps that lookup from coming back empty.
    /// </summary>
    [RequireComponent(typeof(PopupPanel))]
    public class UI_GuardianBook : ScrollBoardControl
    {
        /// <summary>
        /// Created lazily by the instance getter from the ui/UI_GuardianBook resource.
        /// </summary>
        public static UI_GuardianBook _instance;
        /// <summary>
        /// Level that MakeForBook gets for every list entry, and for the evolve-state previews.
        /// Recommended partners are built with level 0 instead.
        /// </summary>
        public int guardian_level = 20;
        /// <summary>
        /// Enchant level that MakeForBook gets in the grade-keyed builders. The evolution-group
        /// builder and the evolve-state buttons pass 0 instead.
        /// </summary>
        public int guardian_enchanted_level = 5;
        public ButtonControl btn_close;
        /// <summary>
        /// Template row copied from the pool by MakeRow. Its slots.Length also sets how many
        /// guardians share one row in RefreshDatas. InitSingleton hides it, so only the spawned
        /// copies are seen.
        /// </summary>
        public UI_Guardian_Row row_source;
        /// <summary>
        /// Template for section headers, spawned once per grade or class section. RefreshDatas
        /// fills its sub_title and item_count.
        /// </summary>
        public UI_Guardian_Row row_separator;
        /// <summary>
        /// Set to the Book description type once, then hidden again on every refresh, on every
        /// selection change and on Hide.
        /// </summary>
        public UI_Guardian_Desc desc;
        /// <summary>
        /// The one selection marker. It is reparented under whichever slot is selected and centred
        /// there, then moved back under scroll_root on deselect.
        /// </summary>
        public MeshSprite ms_select_slot;
        /// <summary>
        /// Shown while _LoadModel runs and hidden once the model and effect have been handled.
        /// </summary>
        public UI_LoadingIndicator ui_loading;
        /// <summary>
        /// Parent of the preview model. Its local rotation is what Process_RotateModel turns,
        /// starting from or_rotation.
        /// </summary>
        public Transform model_pos;
        /// <summary>
        /// Spawn point and parent of the selection effect that _LoadModel creates on each load.
        /// </summary>
        public Transform effect_pos;
        public Transform guardian_info;
        public Transform guardian_skills;
        public Transform guardian_recommand;
        /// <summary>
        /// Shown only with the guardian_evolve patch. guardian_recommand is shown only without it,
        /// and only when a recommendation exists.
        /// </summary>
        public Transform guardian_evolution_control;
        public ButtonControl btn_init_evolve_state;
        public ButtonControl btn_back_evolve_state;
        public ButtonControl btn_front_evolve_state;
        /// <summary>
        /// Has no callback. Process_GuardianFrom compares its collider with the one under each new
        /// touch.
        /// </summary>
        public ButtonControl btn_how_to_get;
        /// <summary>
        /// A drag turns the model only if its touch-down lands inside this collider.
        /// </summary>
        public Collider rotate_area;

        /// <summary>
        /// Shows the overall "unlocked/total" figure written by CheckUnlockGuardianCount on each
        /// Show.
        /// </summary>
        public TextLabel guardian_unlock_count;
        public TextLabel txt_guardian_name;
        public TextLabel txt_max_level;
        public TextLabel txt_attack;
        public TextLabel txt_attack_add;
        public TextLabel txt_shield;
        public TextLabel txt_shield_add;
        public MeshSprite ms_guardian_type;
        public MeshSprite ms_guardian_grade;
        public TextLabel txt_cost;
        public TextLabel txt_guardian_type;
        public TextLabel txt_enchant_level;
        /// <summary>
        /// Leader marker. It follows whether skill slot 1 is in use.
        /// </summary>
        public MeshSprite ms_leader;
        /// <summary>
        /// Entries 0 to 2 stand for skill slots 1 to 3. Clicks on any entry go to OnBtnSkillItem.
        /// </summary>
        public UI_Challenge_Skill_Icon[] skill_slots;
        public UI_Challenge_Desc_Skill desc_skill;
        /// <summary>
        /// Two recommendation tiles, filled from the guardian1 and guardian2 fields of a
        /// recommendation record.
        /// </summary>
        public UI_Guardian_Item[] recommend_guardian;
        /// <summary>
        /// Clicks land in OnBtnRecommendGuardian, which reads a UI_Guardian_Item from the clicked
        /// button's object.
        /// </summary>
        public ButtonControl[] recommend_guardian_btn;

        /// <summary>
        /// Popup holding the acquisition text. Process_GuardianFrom opens it on touch-down over
        /// btn_how_to_get and closes it on release.
        /// </summary>
        public Transform root_guardian_from;
        public TextLabel txt_guardian_From;

        /// <summary>
        /// Fetched in InitSingleton. It is used for FadeIn, FadeOut and the back-button link.
        /// </summary>
        PopupPanel popup_panel;
        /// <summary>
        /// Zero-based tab index. MakeData and MakeDataByGrade compare cur_tab + 1 with each
        /// record's type.
        /// </summary>
        int cur_tab;

        /// <summary>
        /// The slot currently selected. RemoveAllItems clears it because its row goes back to the
        /// pool.
        /// </summary>
        UI_Guardian_Item selected_slot_item;
        /// <summary>
        /// Row that holds the selected slot. OnSelChanged also copies it into the base class's
        /// selected_item.
        /// </summary>
        UI_Guardian_Row selected_row;
        /// <summary>
        /// Slot in the pressed state between OnTouchDown and the next OnTouchDown or OnTouchUp.
        /// </summary>
        UI_Guardian_Item down_item;

        /// <summary>
        /// The first access builds the popup, so callers can just use instance.Show(). Unity's ==
        /// null is also true for a destroyed object, so a destroyed popup is built again on the
        /// next access.
        /// </summary>
        static public UI_GuardianBook instance
        {
            get
            {
                if (_instance == null)
                {
                    // Loads the prefab from Resources and instantiates a copy. The copy, not the
                    // prefab, is what gets configured.
                    GameObject o = UnityEngine.Object.Instantiate(Resources.Load("ui/UI_GuardianBook", typeof(GameObject))) as GameObject;
                    _instance = o.GetComponent<UI_GuardianBook>();

                    if (_instance != null)
                    {
                        // Attaches the popup to the UI camera before it is activated and
                        // initialised.
                        MainUI_AttachData.AttachToCamera(_instance);
                        o.SetActive(true);
                        // InitSingleton is reached by SendMessage because it is private. It must
                        // run after SetActive(true), because SendMessage does not reach inactive
                        // objects.
                        _instance.SendMessage("InitSingleton");
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// One-time wiring called from the instance getter. SetCallback gets the handler names as
        /// strings, so they must match the method names below exactly.
        /// </summary>
        void InitSingleton()
        {
            // Kept hidden until a model load starts.
            ui_loading.gameObject.SetActive(false);

            // Saved before any drag happens, and used as the base for every yaw in
            // Process_RotateModel.
            or_rotation = model_pos.localRotation;
            // Has to be fetched before the last line, which sets the back button on it.
            popup_panel = GetComponent<PopupPanel>();
            // The object starts inactive. Show activates it, and OnFadeEnd deactivates it after a
            // fade-out.
            gameObject.SetActive(false);
            // The template row, separator and description are hidden, so only pooled copies take
            // part in the list.
            desc.SetDescType(UI_Guardian_Desc.GuardianDescType.Book);
            HideItem(row_source.transform);
            HideItem(row_separator.transform);
            HideItem(desc.transform);
            // Each skill icon and recommendation button shares one handler. The handler works out
            // which control was hit from the ButtonControl it receives.
            btn_close.SetCallback(gameObject, "OnBtnClose");

            foreach (var e in skill_slots)
            {
                e.SetCallback(gameObject, "OnBtnSkillItem");
            }

            foreach (var e in recommend_guardian_btn)
            {
                e.SetCallback(gameObject, "OnBtnRecommendGuardian");
            }

            btn_init_evolve_state.SetCallback(gameObject, "OnBtnInitEvolveState");
            btn_back_evolve_state.SetCallback(gameObject, "OnBtnBackEvolveState");
            btn_front_evolve_state.SetCallback(gameObject, "OnBtnEvolveState");
            // Links the popup's back-button handling to btn_close.
            popup_panel.synced_back_button = btn_close;
        }

        /// <summary>
        /// Rebuilds everything on each open, so unlocks gained since the last visit show up. The
        /// selection info panels start hidden until a guardian is tapped.
        /// </summary>
        public void Show()
        {
            CheckUnlockGuardianCount();

            guardian_info.gameObject.SetActive(false);
            guardian_skills.gameObject.SetActive(false);
            // Runs before the object is activated, so the rows already exist when the popup
            // becomes visible.
            RefreshDatas();

            // Raises the input layer and assigns it to this popup. Each Show therefore needs
            // exactly one matching Hide, whose LayerDown undoes it.
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);
            gameObject.SetActive(true);

            popup_panel.FadeIn();
            BgManager.HideMainHud_Bottom();
            // Hides the main character model while the book is open. Hide turns it back on.
            MainControl.instance.GetCharModel().gameObject.SetActive(false);

            BgManager.instance.FadeIn();

            // Logs one analytics event per opening of the book.
            UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.TownGuardianBook());
        }

        /// <summary>
        /// Order matters: the selection is cleared first so the marker is parked under scroll_root,
        /// then the description is hidden, and only then are the rows despawned.
        /// </summary>
        public void Hide()
        {
            OnSameGuardianSelClicked();
            HideItem(desc.transform);
            // Returns every row to the pool and resets the scroll position.
            RemoveAllItems();

            // Balances the LayerUp in Show.
            InputModule.LayerDown();
            popup_panel.FadeOut();
            // Shows the main character model again, which Show had hidden.
            MainControl.instance.GetCharModel().gameObject.SetActive(true);

            // Starts the background transition and fades the background out, the opposite of the
            // FadeIn in Show.
            BgManager.instance.Start_Transition(BgManager.Step.CurrentSwipe);
            BgManager.instance.FadeOut();
        }

        /// <summary>
        /// Only the end of a fade-out deactivates the object. The end of a fade-in leaves it as it
        /// is.
        /// </summary>
        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
                gameObject.SetActive(false);
        }

        void OnBtnClose(ButtonControl b)
        {
            Hide();
        }

        /// <summary>
        /// Writes the overall progress text. For example, 12 unlocked records out of 40 in the
        /// table gives "12/40".
        /// </summary>
        void CheckUnlockGuardianCount()
        {
            int count = 0;

            // Counts evolution groups when the patch is applied, and single records otherwise.
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                count = UserGuardianBook.instance.GetUnlockGroupCount();
                // With evolution enabled, progress is counted in evolution groups rather than
                // individual records.
                guardian_unlock_count.SetText(string.Format("{0}/{1}", count, RefGuardian.GetInstance()._table_data_by_evolution_group.Count));
            }
            else {
                // Legacy path: counts each table record whose ref_id passes
                // UserGuardianBook.Check.
                foreach (var r in RefGuardian.GetInstance()._table_data.Values)
                {
                    if (UserGuardianBook.instance.Check((int)r.ref_id))
                    {
                        count++;
                    }
                }
                guardian_unlock_count.SetText(string.Format("{0}/{1}", count, RefGuardian.GetInstance()._table_data.Count));
            }
        }

        /// <summary>
        /// Takes a row from the pool, activates it, puts it under scroll_root and sets this book as
        /// its owner.
        /// </summary>
        UI_Guardian_Row MakeRow()
        {
            Transform t = Pool.Spawn(row_source.transform);
            t.gameObject.SetActive(true);
            ChildAttachData.AttachToParent(scroll_root, t);

            UI_Guardian_Row story_row = t.GetComponent<UI_Guardian_Row>();
            story_row.owner = this;

            return story_row;
        }

        /// <summary>
        /// Same steps as MakeRow, but uses the separator template that serves as a section header.
        /// </summary>
        UI_Guardian_Row MakeSeparator()
        {
            Transform t = Pool.Spawn(row_separator.transform);
            t.gameObject.SetActive(true);
            ChildAttachData.AttachToParent(scroll_root, t);

            UI_Guardian_Row separator = t.GetComponent<UI_Guardian_Row>();
            separator.owner = this;

            return separator;
        }

        /// <summary>
        /// Builds a flat array of the guardians whose type matches the current tab, sorted with
        /// CompareGuardian.
        /// </summary>
        Guardian[] MakeData()
        {
            List<Guardian> data_list = new List<Guardian>();
            foreach (var r in RefGuardian.GetInstance()._table_data.Values)
            {
                // Tabs are 0-based and the type values are 1-based.
                if ((int)r.type != cur_tab + 1)
                    continue;

                Guardian g = new Guardian();
                g.MakeForBook((int)r.ref_id, guardian_level, guardian_enchanted_level);
                data_list.Add(g);
            }
            data_list.Sort(new CompareGuardian());

            return data_list.ToArray();
        }

        /// <summary>
        /// Groups the guardians of the current tab by grade. The lists are not sorted here.
        /// </summary>
        Dictionary<int, List<Guardian>> MakeDataByGrade()
        {
            Dictionary<int, List<Guardian>> data_list_by_grade = new Dictionary<int, List<Guardian>>();
            foreach (var r in RefGuardian.GetInstance()._table_data.Values)
            {
                if ((int)r.type != cur_tab + 1)
                    continue;

                Guardian g = new Guardian();
                g.MakeForBook((int)r.ref_id, guardian_level, guardian_enchanted_level);

                if (!data_list_by_grade.ContainsKey((int)r.grade))
                {
                    List<Guardian> list = new List<Guardian>();
                    list.Add(g);
                    data_list_by_grade.Add((int)r.grade, list);
                }
                else {
                    data_list_by_grade[(int)r.grade].Add(g);
                }

            }

            return data_list_by_grade;
        }

        /// <summary>
        /// Builds one flat array of every table record, sorted with CompareGuardian. No tab filter
        /// or grouping is applied.
        /// </summary>
        Guardian[] MakeDataByGradeAll()
        {
            List<Guardian> data_list = new List<Guardian>();
            foreach (var r in RefGuardian.GetInstance()._table_data.Values)
            {
                Guardian g = new Guardian();
                g.MakeForBook((int)r.ref_id, guardian_level, guardian_enchanted_level);
                data_list.Add(g);
            }
            data_list.Sort(new CompareGuardian());

            return data_list.ToArray();
        }

        /// <summary>
        /// Produces one book entry per evolution group, using the group's lowest stored grade. For
        /// example, a group with grades 2, 3 and 4 is shown as its grade 2 record. Entries are
        /// keyed by class_type.
        /// </summary>
        Dictionary<int, List<Guardian>> MakeDataByGradeEvolveList()
        {
            // Maps each evolution group id to a dictionary of grade to record.
            var evolve_list = RefGuardian.GetInstance()._table_data_by_evolution_group;

            Dictionary<int, List<Guardian>> data_list_by_grade = new Dictionary<int, List<Guardian>>();
            foreach (var evolve in evolve_list.Values)
            {
                int grade = 1;
                // Scans grades 1 to 6 for the lowest grade the group holds. If none of them is
                // present the loop ends with grade 7, and the lookup below then throws unless the
                // group has a grade 7 entry.
                for (; grade < 7; grade++)
                {
                    if (evolve.ContainsKey(grade))
                        break;
                }

                var evolve_grade = evolve[grade];

                // Groups whose book registration time is still in the future are left out of the
                // book. DateTime.Parse reads the string with the current culture, and the result
                // is compared against UtcNow, so the stored time is treated as UTC.
                DateTime book_reg = DateTime.Parse((string)evolve_grade.book_reg_time);
                if (book_reg > DateTime.UtcNow)
                    continue;

                Guardian g = new Guardian();
                // Evolution-group entries are built with enchant level 0, unlike the legacy path,
                // which uses guardian_enchanted_level.
                g.MakeForBook((int)evolve_grade.ref_id, guardian_level, 0);

                // Keyed by class_type, so RefreshDatas titles these sections with the class type
                // name rather than a star grade.
                if (!data_list_by_grade.ContainsKey((int)evolve_grade.class_type))
                {
                    List<Guardian> list = new List<Guardian>();
                    list.Add(g);
                    data_list_by_grade.Add((int)evolve_grade.class_type, list);
                }
                else {
                    data_list_by_grade[(int)evolve_grade.class_type].Add(g);
                }
            }

            return data_list_by_grade;
        }

        /// <summary>
        /// Legacy builder: every table record grouped by grade, with no tab or registration-time
        /// filter.
        /// </summary>
        Dictionary<int, List<Guardian>> MakeDataByGradeList()
        {
            Dictionary<int, List<Guardian>> data_list_by_grade = new Dictionary<int, List<Guardian>>();
            foreach (var r in RefGuardian.GetInstance()._table_data.Values)
            {
                Guardian g = new Guardian();
                g.MakeForBook((int)r.ref_id, guardian_level, guardian_enchanted_level);

                if (!data_list_by_grade.ContainsKey((int)r.grade))
                {
                    List<Guardian> list = new List<Guardian>();
                    list.Add(g);
                    data_list_by_grade.Add((int)r.grade, list);
                }
                else {
                    data_list_by_grade[(int)r.grade].Add(g);
                }
            }

            return data_list_by_grade;
        }

        /// <summary>
        /// Clears and rebuilds every row. A section header comes first for each key, then
        /// ceil(count / slots per row) rows of slots.
        /// </summary>
        void RefreshDatas()
        {
            // Bumped before anything else, so a model load already under way is marked stale and
            // is destroyed when it finishes.
            data_revision_id++;

            // The description is hidden before its row may be despawned.
            HideItem(desc.transform);
            RemoveAllItems();

            List<UI_Guardian_Row> item_list = new List<UI_Guardian_Row>();
            Dictionary<int, List<Guardian>> data_list_by_grade = null;
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                data_list_by_grade = MakeDataByGradeEvolveList();
            }
            else {
                data_list_by_grade = MakeDataByGradeList();
            }
            // Dictionary order is not sorted, so the keys are sorted here and the dictionary
            // rebuilt to make sections appear in ascending grade or class order.
            var keys = data_list_by_grade.Keys.ToList();
            keys.Sort();
            Dictionary<int, List<Guardian>> sorted_data_list_by_grade = new Dictionary<int, List<Guardian>>();
            int count = 0;

            // sort dictionary
            foreach (var key in keys)
            {
                count += data_list_by_grade[key].Count;
                // Each section's guardians are sorted by grade, type and name before they are laid
                // into slots.
                data_list_by_grade[key].Sort(new CompareGuardian());
                sorted_data_list_by_grade.Add(key, data_list_by_grade[key]);
            }
            // The lists now live only in the sorted dictionary. Clearing the source drops its
            // references to them.
            data_list_by_grade.Clear();

            foreach (var data_list_by_grade_pair in sorted_data_list_by_grade)
            {
                var separator_row = MakeSeparator();
                item_list.Add(separator_row);


                // One row per slots.Length guardians, rounded up. For example, 7 guardians with 3
                // slots gives 3 rows, and the last two slots are hidden.
                int row_count = (int)Mathf.Ceil((float)data_list_by_grade_pair.Value.Count / (float)row_source.slots.Length);
                // Unlocked guardians in this section, shown in the header. For example, 2 unlocked
                // out of 7 gives "2/7".
                int unlock_guardian = 0;

                for (int i = 0; i < row_count; i++)
                {
                    UI_Guardian_Row story_row = MakeRow();
                    for (int j = 0; j < row_source.slots.Length; j++)
                    {
                        // Index into the section list. For example, with 3 slots per row, row 1
                        // and slot 2 give index 5.
                        int item_idx = i * (row_source.slots.Length) + j;
                        if (item_idx >= data_list_by_grade_pair.Value.Count)
                        {
                            // Pooled rows may come back with slots active, so each slot is set
                            // active or inactive in both branches.
                            story_row.slots[j].gameObject.SetActive(false);
                        }
                        else {
                            bool is_book_unlocked = false;
                            story_row.slots[j].gameObject.SetActive(true);
                            if (VersionConfig.IsPatchApplied("guardian_evolve"))
                            {
                                // With the patch, unlock is checked per evolution group, not per
                                // record.
                                is_book_unlocked = UserGuardianBook.instance.CheckGroup(data_list_by_grade_pair.Value[item_idx].GetEvolutionGroupID());
                                story_row.slots[j].SetupForBook(data_list_by_grade_pair.Value[item_idx], is_book_unlocked);
                            }
                            else {
                                is_book_unlocked = UserGuardianBook.instance.Check(data_list_by_grade_pair.Value[item_idx].RefId);
                                story_row.slots[j].SetupForBook(data_list_by_grade_pair.Value[item_idx], is_book_unlocked);
                            }

                            if (is_book_unlocked) unlock_guardian++;
                        }
                    }

                    item_list.Add(story_row);
                }

                string key_text;
                if (VersionConfig.IsPatchApplied("guardian_evolve"))
                {
                    // Header text is the class type name for the key.
                    key_text = Guardian.GetGuardianClassTypeName(data_list_by_grade_pair.Key);
                }
                else {
                    // Builds a localisation key such as GUARDIAN_GRADE_INFO_STAR_3 for grade 3,
                    // and looks it up in MultiLangTable below.
                    key_text = string.Format("GUARDIAN_GRADE_INFO_STAR_{0}", data_list_by_grade_pair.Key);
                }
                separator_row.sub_title.SetText(MultiLangTable.GetString(key_text));
                separator_row.item_count.SetText(string.Format("{0}/{1}", unlock_guardian, data_list_by_grade_pair.Value.Count));
            }

            // The new rows, separators included, go to the base class's list in order.
            items = item_list.ToArray();
            PostBuildItemList();
        }

        /// <summary>
        /// Clears the selection reference, resets the scroll position to init_scroll_pos when one
        /// was recorded, and stops any forced scroll. It then despawns the rows. If items is
        /// already null, only the selection and scroll state are reset.
        /// </summary>
        public override void RemoveAllItems()
        {
            selected_slot_item = null;

            if (init_scroll_pos_set)
            {
                scroll_root.localPosition = new Vector3(
                    scroll_root.localPosition.x,
                    init_scroll_pos,
                    scroll_root.localPosition.z
                    );
            }

            smooth_scroll = false;
            force_scroll_to_item = null;
            if (items != null)
            {
                foreach (var e in items)
                {
                    Pool.Despawn(e.transform);
                }
                items = null;

                PostBuildItemList();
            }
        }

        /// <summary>
        /// Puts the slot whose collider the touch started on into the pressed state, after
        /// releasing any slot pressed before.
        /// </summary>
        protected override void OnTouchDown()
        {
            if (items == null) return;

            // Touches outside the clipped list area are ignored.
            if (!clipper.IsTouchInside(first_touch))
                return;

            // Nothing is pressed unless the touch started on a collider.
            if (col_start == null) return;

            if (down_item != null)
            {
                down_item.OnUp();
                down_item = null;
            }
            // Separator rows are scanned as well, since they are UI_Guardian_Row objects with
            // their own slots array.
            foreach (UI_Guardian_Row e in items)
            {
                foreach (var item in e.slots)
                {
                    if (item.col == col_start)
                    {
                        down_item = item;
                        down_item.OnDown();
                    }
                }
            }
        }

        /// <summary>
        /// Releases the pressed slot when any touch ends.
        /// </summary>
        protected override void OnTouchUp()
        {
            if (down_item != null)
            {
                down_item.OnUp();
                down_item = null;
            }
        }

        /// <summary>
        /// A click counts only if it ends on the same collider it started on, and inside the
        /// clipped list area.
        /// </summary>
        protected override void Process_ItemClick(TouchData touch)
        {
            if (items == null) return;

            Collider col = InputModule.HitCollider(touch.pos);
            if (col_start == null || col != col_start) return;

            if (!clipper.IsTouchInside(touch))
            {
                return;
            }
            UI_Guardian_Item new_item = null;
            foreach (UI_Guardian_Row e in items)
            {
                foreach (var item in e.slots)
                {
                    if (item.col == col)
                    {
                        new_item = item;
                        break;
                    }
                }
            }
            if (new_item == null) return;

            // Tapping the selected slot again deselects it.
            if (new_item != selected_slot_item)
            {
                OnSelChanged(new_item);
            }
            else {
                OnSameGuardianSelClicked();
            }

        }

        /// <summary>
        /// Moves the selection to new_item: detaches the old row's description, deselects the old
        /// slot, moves the marker, asks the list to scroll the new row to the top, and shows the
        /// info panel for the new guardian.
        /// </summary>
        public void OnSelChanged(UI_Guardian_Item new_item)
        {
            if (selected_row != null)
            {
                selected_row.DetachDesc();
            }
            if (selected_slot_item != null)
            {
                selected_slot_item.OnDeselected();
                selected_slot_item = null;
            }
            HideItem(desc.transform);

            selected_slot_item = new_item;
            // The base class's selected_item is the row, not the slot.
            this.selected_item = selected_row = new_item.owner;

            selected_slot_item.select = ms_select_slot;
            ms_select_slot.transform.parent = selected_slot_item.transform;
            ms_select_slot.transform.localPosition = Vector3.zero;

            // The forced scroll targets the row that holds the slot, so the whole row lines up at
            // the top.
            force_scroll_to_item = selected_row;
            force_scroll_to_top = true;

            new_item.OnSelected();

            // The model is reloaded only when the tapped guardian differs from the one currently
            // loaded.
            if (load_model_target == null || load_model_target.RefId != new_item.GetGuardian().RefId)
            {
                deferred_load_model = true;
                // selected_guardian stays the guardian picked from the list. The evolve buttons
                // only move load_model_target, and OnBtnInitEvolveState returns to
                // selected_guardian.
                selected_guardian = new_item.GetGuardian();
                load_model_target = selected_guardian;
            }

            // ShowGuardianInfo reads load_model_target. When the tapped guardian has the same
            // RefId as the loaded one, the panel shows the guardian already being previewed.
            ShowGuardianInfo(true);
        }

        /// <summary>
        /// Clears the selection. It does nothing when nothing is selected, so Hide can call it
        /// every time.
        /// </summary>
        public void OnSameGuardianSelClicked()
        {
            if (selected_row == null || selected_slot_item == null)
                return;

            selected_slot_item.OnDeselected();

            // Only the info panels are hidden. The preview model and load_model_target stay as
            // they are.
            guardian_info.gameObject.SetActive(false);
            guardian_skills.gameObject.SetActive(false);
            selected_slot_item = null;
            this.selected_item = selected_row = null;

            // The selection sprite is parked under scroll_root so it is not despawned along with a
            // pooled row.
            ms_select_slot.transform.parent = scroll_root.transform;
            ms_select_slot.transform.localPosition = Vector3.zero;

            force_scroll_to_item = null;
            force_scroll_to_top = true;
        }

        // Model_preview
        Guardian selected_guardian;
        /// <summary>
        /// Guardian that the info panel and the next model load use. It can differ from
        /// selected_guardian after the evolve-step buttons are used.
        /// </summary>
        Guardian load_model_target;
        /// <summary>
        /// True from the start of _LoadModel until its effect has spawned.
        /// </summary>
        bool model_loading;
        /// <summary>
        /// Set when a loaded model waits in loaded_g_model. Update clears it once the model is
        /// swapped in or destroyed.
        /// </summary>
        bool model_loading_completed;
        /// <summary>
        /// The model on display under model_pos. It is destroyed when the next fresh load is
        /// swapped in.
        /// </summary>
        GuardianModel g_model;
        /// <summary>
        /// A finished but still hidden model waiting for Update.
        /// </summary>
        GuardianModel loaded_g_model;

        /// <summary>
        /// Requests a load of load_model_target as soon as no other load is running or waiting.
        /// </summary>
        bool deferred_load_model;
        /// <summary>
        /// Desired yaw in degrees, changed by drags and reset to 0 after each load.
        /// </summary>
        float target_angle;
        /// <summary>
        /// Yaw last applied to model_pos. It is compared with target_angle each frame.
        /// </summary>
        float cur_angle;

        /// <summary>
        /// True from a touch-down inside rotate_area until any touch-up.
        /// </summary>
        bool rotating;
        Quaternion or_rotation;

        // load revision
        int data_revision_id;
        /// <summary>
        /// Value of data_revision_id when the running load began.
        /// </summary>
        int load_revision_id;
        /// <summary>
        /// Successful loads since the last UnloadUnusedAssets call.
        /// </summary>
        int load_model_count;
        /// <summary>
        /// Runs the base scroll handling first, then the load queue, the model swap, rotation and
        /// the acquisition popup, once per frame.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (deferred_load_model)
            {
                // A new load starts only when no load is running and no finished load is waiting
                // to be swapped in. This means at most one model loads at a time, and the newest
                // target wins because load_model_target is read only at this point.
                if (!model_loading && !model_loading_completed)
                {
                    deferred_load_model = false;
                    // Uses whatever load_model_target holds at this moment.
                    LoadModel(load_model_target);
                }
            }
            if (model_loading_completed)
            {
                // This is cleared before the swap so the finished result is handled exactly once.
                model_loading_completed = false;

                // A load that began before the last RefreshDatas belongs to a stale list, so its
                // model is destroyed instead of shown. data_revision_id is bumped on every
                // refresh, and _LoadModel captures it when loading starts.
                if (load_revision_id != data_revision_id)
                {
                    if (loaded_g_model != null)
                    {
                        UnityEngine.Object.Destroy(loaded_g_model.gameObject);
                        loaded_g_model = null;
                    }
                }
                else {
                    if (g_model != null)
                    {
                        UnityEngine.Object.Destroy(g_model.gameObject);
                        g_model = null;
                    }

                    // The previously shown model is destroyed first, so only one preview model
                    // stays under model_pos.
                    g_model = loaded_g_model;
                    // Activated only here, after the earlier model is gone.
                    g_model.gameObject.SetActive(true);

                    loaded_g_model = null;
                }
            }

            Process_RotateModel();
            Process_GuardianFrom();
        }

        /// <summary>
        /// Polls single-touch down, move and up each frame to turn the preview around its vertical
        /// axis.
        /// </summary>
        void Process_RotateModel()
        {
            TouchData touch = InputModule.SingleTouchDown();
            if (touch != null)
            {
                if (InputModule.HitCollider(rotate_area, touch.pos))
                {
                    rotating = true;
                    last_touch = touch;
                }
            }

            touch = InputModule.SingleTouchMove();
            if (touch != null)
            {
                if (rotating)
                {
                    float force = touch.pos.x - last_touch.pos.x;
                    // Dragging across the full screen width turns the model 720 degrees. For
                    // example, on a 1080-pixel-wide screen a 540-pixel drag changes the angle by
                    // 360 degrees. Dragging left turns it positive.
                    target_angle -= (force * 360 * 2) / Screen.width;
                }
                // last_touch is updated on every move, even when not rotating, so a drag that
                // starts later measures only its own movement.
                last_touch = touch;
            }

            touch = InputModule.SingleTouchUp();
            if (touch != null)
            {
                rotating = false;
            }

            // model_pos is written only when the angle changed since the last frame.
            if (target_angle != cur_angle)
            {
                cur_angle = target_angle;
                // The rotation always comes from the original rotation plus the yaw, so no error
                // builds up from repeated incremental rotations.
                this.model_pos.localRotation = or_rotation * Quaternion.Euler(0, cur_angle, 0);
            }
        }

        /// <summary>
        /// Starts the asynchronous load of g's model.
        /// </summary>
        void LoadModel(Guardian g)
        {
            // This runs on MainControl's coroutine host, so the load keeps going even after this
            // object is deactivated when it fades out.
            MainControl.instance.StartCoroutine(_LoadModel(g));
        }

        /// <summary>
        /// Loads g's model and parks it hidden under model_pos for Update to swap in, then spawns
        /// the selection effect and clears the loading state.
        /// </summary>
        System.Collections.IEnumerator _LoadModel(Guardian g)
        {
            // Captured at the start, so a RefreshDatas during the load makes the result stale.
            load_revision_id = data_revision_id;

            model_loading = true;
            ui_loading.gameObject.SetActive(true);
            if (Application.isEditor)
            {
                // Adds a 0.8 second wait in the editor only.
                yield return new WaitForSeconds(0.8f);
            }

            AssetLoadResult ar = new AssetLoadResult();
            // Waits for CreateModel to finish and fill ar. When obj_result is null, no model is
            // staged and model_loading_completed stays false.
            yield return MainControl.instance.StartCoroutine(GuardianModel.CreateModel(g, ar));
            if (ar.obj_result != null)
            {
                GameObject new_o = ar.obj_result as GameObject;
                GuardianModel gm = new_o.GetComponent<GuardianModel>();

                // Reparenting can change the scale, so the prefab's own local scale is saved and
                // put back afterwards.
                Vector3 local_scale_back = gm.transform.localScale;
                gm.transform.parent = model_pos;
                // Places the model half a unit below the pivot, facing the default direction.
                gm.transform.localPosition = new Vector3(0, -0.5f, 0);
                gm.transform.localScale = local_scale_back;
                gm.transform.localRotation = Quaternion.Euler(0, 0, 0);

                // The model is kept hidden until Update swaps it in, so an outdated load never
                // flashes on screen.
                gm.gameObject.SetActive(false);

                loaded_g_model = gm;
                model_loading_completed = true;

                load_model_count++;
                // 메모리 정리 타이밍 잡기 위해..
                if (load_model_count >= 5)
                {
                    // Loads one to four only raise the counter. The fifth resets it to 0 and calls
                    // Resources.UnloadUnusedAssets.
                    load_model_count = 0;
                    Resources.UnloadUnusedAssets();
                }
            }
            // The selection effect spawns on every load, even when no model was produced.
            Effect_BasicParam.AsyncSpawnResult asr = new Effect_BasicParam.AsyncSpawnResult();
            yield return Effect_BasicParam.Spawn("guardianbook_select", AssetType.etc, effect_pos, effect_pos, asr);
            Effect_BasicParam ebp = asr.effect_result;

            ChildAttachData.AttachToParent(effect_pos, ebp.gameObject);

            // Cleared only after the effect has spawned, so Update does not start the next queued
            // load before this one is fully done.
            model_loading = false;
            ui_loading.gameObject.SetActive(false);

            // The rotation is reset so each newly loaded model faces forward. Process_RotateModel
            // then applies the reset on the next frame.
            target_angle = 0;

            yield return null;
        }

        /// <summary>
        /// Skill ids of one higher grade in an evolution group. skill_ref[0] to skill_ref[2] stand
        /// for skill slots 1 to 3.
        /// </summary>
        public class EvolveSkill
        {
            public int grade;
            public int[] skill_ref = new int[3];
        }
        /// <summary>
        /// Keyed by grade. BuildEvolvSkill refills it for load_model_target, and GetGuardianNext
        /// reads it.
        /// </summary>
        Dictionary<int, EvolveSkill> evolvable_akills = new Dictionary<int, EvolveSkill>();

        /// <summary>
        /// Returns true, with the next skill and its grade, when some stored higher grade has a
        /// different skill id in slotid. Otherwise next_skill is null and grade is 0. An empty
        /// current slot passes 0, so any nonzero stored id in that slot counts.
        /// </summary>
        bool GetGuardianNext(Guardian g, int slotid, long cur_skill_id, out SkillActive next_skill, out int grade)
        {
            foreach (EvolveSkill evolve in evolvable_akills.Values)
            {
                // Returns the first stored higher grade whose skill in this slot differs from the
                // current one. Dictionary enumeration order is not guaranteed to follow grade
                // order. slotid is 1-based, from 1 to 3.
                if (evolve.skill_ref[slotid - 1] != cur_skill_id)
                {
                    grade = evolve.grade;
                    // The preview skill is built for g at level 1.
                    next_skill = new SkillActive(g);
                    next_skill.Init(evolve.skill_ref[slotid - 1], 1);
                    return true;
                }
            }

            next_skill = null;
            grade = 0;

            return false;
        }

        /// <summary>
        /// Collects the three skill ids for every grade above g's grade in its evolution group.
        /// Collection stops at the first missing grade, so a gap hides any grades after it.
        /// </summary>
        public void BuildEvolvSkill(Guardian g)
        {
            int current_grade = g.GetGrade();

            // Cleared so grades from a guardian shown earlier do not remain. Add would also throw
            // on a grade key left over from a previous call.
            evolvable_akills.Clear();
            int evolve_grade = g.GetGrade() + 1;
            while (true)
            {
                // Asks for successive grades of the same evolution group until the lookup returns
                // null.
                RefGuardian.RefGuardian_Record evolve = RefGuardian.GetInstance().GetGuardianByEvolutionGroup(g.GetEvolutionGroupID(), evolve_grade);
                if (evolve == null)
                    break;

                EvolveSkill ev = new EvolveSkill();
                ev.grade = evolve_grade;
                ev.skill_ref[0] = (int)evolve.skill_id1;
                ev.skill_ref[1] = (int)evolve.skill_id2;
                ev.skill_ref[2] = (int)evolve.skill_id3;

                evolvable_akills.Add(evolve_grade, ev);

                evolve_grade++;
            }
        }

        /// <summary>
        /// Fills or hides the info and skill panels for load_model_target. With true it also
        /// decides between the evolution controls and the recommendation tiles.
        /// </summary>
        void ShowGuardianInfo(bool b)
        {
            if (b)
            {
                txt_guardian_name.SetText(load_model_target.GetName());
                txt_max_level.SetText(MultiLangTable.GetString("RAID_BATTLE_MONSTER_LEVEL",
                    load_model_target.Level.ToString()));
                // "N0" formats with group separators and no decimals, following the current
                // culture.
                txt_attack.SetText(load_model_target.GetGuardianBaseAttack().ToString("N0"));
                if (load_model_target.GetGuardianEnchantedAttack() > 0)
                {
                    txt_attack_add.SetText(string.Format("+{0}", load_model_target.GetGuardianEnchantedAttack().ToString("N0")));
                    txt_attack_add.gameObject.SetActive(true);
                }
                else {
                    txt_attack_add.gameObject.SetActive(false);
                }

                txt_shield.SetText(load_model_target.GetGuardianBaseShield().ToString("N0"));
                if (load_model_target.GetGuardianEnchantedShield() > 0)
                {
                    txt_shield_add.SetText(string.Format("+{0}", load_model_target.GetGuardianEnchantedShield().ToString("N0")));
                    txt_shield_add.gameObject.SetActive(true);
                }
                else {
                    txt_shield_add.gameObject.SetActive(false);
                }

                txt_cost.SetText(load_model_target.GetCost().ToString());

                if (VersionConfig.IsPatchApplied("guardian_evolve"))
                {
                    txt_guardian_type.SetText(Guardian.GetGuardianClassTypeName(load_model_target.GetGuardianClassType()));
                    ms_guardian_type.SetTexture(Guardian.GetGuardianClassTypeFrame(load_model_target.GetGuardianClassType()), AssetType.etc);
                }
                else {
                    txt_guardian_type.SetText(Guardian.GetGuardianTypeName(load_model_target.GetGuardianType()));
                    ms_guardian_type.SetTexture(Guardian.GetGuardianTypeFrame(load_model_target.GetGuardianType()), AssetType.etc);
                }
                // The grade is shown as that many repeated star sprites.
                ms_guardian_grade.SetRepeatCount(load_model_target.GetGrade());

                // skill_slot
                foreach (var e in skill_slots)
                {
                    // Every slot starts hidden, so slots that are never set up below stay hidden.
                    e.gameObject.SetActive(false);
                }

                if (VersionConfig.IsPatchApplied("guardian_evolve"))
                {
                    // Must run before GetGuardianNext, which reads the grades it stores.
                    BuildEvolvSkill(load_model_target);
                    int open_grade;
                    int index_count = 0;
                    // Skill slots are numbered 1 to 3. A slot is shown if it has a current skill
                    // or a later evolution changes it. The leader mark follows slot 1.
                    for (int k = 1; k < 4; k++)
                    {
                        SkillActive next_skill;
                        SkillActive c_skill = load_model_target.GetSkill(k);
                        long c_skill_id = 0;
                        bool is_slot_in_use = false;
                        if (c_skill != null)
                        {
                            c_skill_id = c_skill.GetSkillID();
                            // SetupNext(null, 0) clears any next-skill hint left from an earlier
                            // guardian, before one may be set below.
                            skill_slots[k - 1].Setup(c_skill);
                            skill_slots[k - 1].SetupNext(null, 0);

                            is_slot_in_use = true;
                        }
                        else {
                            skill_slots[k - 1].MakeEmpty();
                        }

                        // Even an empty current slot is shown when a higher grade fills it.
                        if (GetGuardianNext(load_model_target, k, c_skill_id, out next_skill, out open_grade))
                        {
                            skill_slots[k - 1].SetupNext(next_skill, open_grade);
                            is_slot_in_use = true;
                        }
                        skill_slots[k - 1].gameObject.SetActive(is_slot_in_use);
                        if (is_slot_in_use)
                        {
                            index_count++;
                        }

                        if (k == 1)
                        {
                            ms_leader.gameObject.SetActive(is_slot_in_use);
                        }
                    }

                    // Hides any slots beyond the three skill slots handled above.
                    for (int s = 3; s < skill_slots.Length; s++)
                    {
                        skill_slots[s].gameObject.SetActive(false);
                    }
                }
                else {
                    // Slots that are filled are packed to the left using skill_slot_index. An
                    // empty source slot is cleared at its own index.
                    int skill_slot_index = 0;
                    // Example: skills only in slots 1 and 3. skill_slots[0] gets skill 1,
                    // skill_slots[1] is emptied at i = 1 and then filled with skill 3 at i = 2,
                    // and skill_slots[2] is emptied and stays hidden.
                    for (int i = 0; i < skill_slots.Length; i++)
                    {
                        SkillActive g_skill = load_model_target.GetSkill(i + 1);
                        if (i == 0)
                        {
                            if (g_skill != null)
                            {
                                ms_leader.gameObject.SetActive(true);
                            }
                            else {
                                ms_leader.gameObject.SetActive(false);
                            }
                        }

                        if (g_skill != null)
                        {
                            skill_slots[skill_slot_index].Setup(g_skill);
                            skill_slots[skill_slot_index].gameObject.SetActive(true);

                            skill_slot_index++;
                        }
                        else {
                            skill_slots[i].MakeEmpty();
                        }
                    }
                }

                // Any open skill description is hidden whenever the panel is refreshed.
                desc_skill.gameObject.SetActive(false);
                guardian_info.gameObject.SetActive(true);
                guardian_skills.gameObject.SetActive(true);

                if (VersionConfig.IsPatchApplied("guardian_evolve"))
                {
                    guardian_recommand.gameObject.SetActive(false);
                    guardian_evolution_control.gameObject.SetActive(true);
                }
                else {
                    guardian_evolution_control.gameObject.SetActive(false);

                    // Recommend
                    recommend_guardian[0].gameObject.SetActive(false);
                    recommend_guardian[1].gameObject.SetActive(false);

                    bool is_recommend = false;

                    // Looks up the recommendation for this guardian with a second key of 1. A zero
                    // ref id in either field leaves that tile hidden.
                    RefGuardianRecommendation.RefGuardianRecommendation_Record record = RefGuardianRecommendation.GetInstance().Get(load_model_target.RefId, 1);
                    if (record != null)
                    {
                        if (record.guardian1_ref_id != 0)
                        {
                            recommend_guardian[0].gameObject.SetActive(true);

                            Guardian g = new Guardian();
                            g.MakeForBook(record.guardian1_ref_id, 0, 0);
                            recommend_guardian[0].SetupForBook(g, true);
                            // Both recommendation tiles use the board texture for grade 1.
                            recommend_guardian[0].board.SetTexture(GameItem.GetGradeTexture_Board(1), AssetType.etc);

                            is_recommend = true;
                        }
                        if (record.guardian2_ref_id != 0)
                        {
                            recommend_guardian[1].gameObject.SetActive(true);

                            Guardian g = new Guardian();
                            g.MakeForBook(record.guardian2_ref_id, 0, 0);
                            recommend_guardian[1].SetupForBook(g, true);
                            recommend_guardian[1].board.SetTexture(GameItem.GetGradeTexture_Board(1), AssetType.etc);

                            is_recommend = true;
                        }
                    }
                    // The recommendation area is shown only when at least one tile was filled.
                    if (is_recommend)
                    {
                        guardian_recommand.gameObject.SetActive(true);
                    }
                    else {
                        guardian_recommand.gameObject.SetActive(false);
                    }
                }

            }
            else {
                // With false, only the info and skill panels are hidden.
                guardian_info.gameObject.SetActive(false);
                guardian_skills.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Skill icon whose description is open. A second click on it closes the description.
        /// </summary>
        UI_Challenge_Skill_Icon selected_skill_slot = null;
        /// <summary>
        /// Toggles the skill description: clicking the open slot fades it out, and clicking another
        /// slot selects that one and shows its current and next skill.
        /// </summary>
        void OnBtnSkillItem(ButtonControl b)
        {
            UI_Challenge_Skill_Icon item = b.GetComponent<UI_Challenge_Skill_Icon>();
            int click_slotid = 0;
            for (int i = 0; i < skill_slots.Length; i++)
            {
                if (skill_slots[i] == item)
                {
                    click_slotid = i + 1;
                }
                // Every slot is unselected first, and the clicked one is selected again below.
                skill_slots[i].SetSelect(false);
            }
            if (item == selected_skill_slot)
            {
                if (desc_skill.gameObject.activeSelf)
                {
                    desc_skill.FadeOut();
                }
                selected_skill_slot.SetSelect(false);
                selected_skill_slot = null;
            }
            else {
                selected_skill_slot = item;
                selected_skill_slot.SetSelect(true);

                if (VersionConfig.IsPatchApplied("guardian_evolve"))
                {
                    bool is_leader = false;
                    if (item.skill_data != null)
                    {
                        // Leader status comes from the current skill when there is one. Otherwise
                        // it comes from the next-grade skill and the grade it opens at.
                        is_leader = load_model_target.IsLeaderSkill(item.skill_data.GetSkillID());
                    }
                    else if (item.next_skill_data != null)
                    {
                        is_leader = load_model_target.IsEvolveLeaderSkill(item.next_skill_data.GetSkillID(), item.next_open_grade);
                    }

                    // A slot with neither a current nor a next skill opens no description, though
                    // it stays selected.
                    if (item.skill_data != null || item.next_skill_data != null)
                    {
                        desc_skill.Setup(item.skill_data, item.next_skill_data, item.next_open_grade, is_leader);
                        desc_skill.gameObject.SetActive(true);
                        desc_skill.FadeIn();
                    }
                }
                else {
                    if (item.skill_data != null)
                    {
                        desc_skill.Setup(item.skill_data);
                        desc_skill.gameObject.SetActive(true);
                        desc_skill.FadeIn();
                    }
                }
            }

        }

        /// <summary>
        /// Returns the first slot in the list whose guardian has ref_id, or null when there is
        /// none.
        /// </summary>
        public UI_Guardian_Item FindGuardianSlot(int ref_id)
        {
            foreach (UI_Guardian_Row e in items)
            {
                foreach (var item in e.slots)
                {
                    Guardian g = item.GetGuardian();
                    if (g != null && g.RefId == ref_id)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Selects, in the list, the slot of the recommended guardian.
        /// </summary>
        void OnBtnRecommendGuardian(ButtonControl b)
        {
            UI_Guardian_Item item = b.GetComponent<UI_Guardian_Item>();
            OnSelChanged(FindGuardianSlot(item.GetGuardian().RefId));
        }

        /// <summary>
        /// Only the target changes here. The deferred flag makes Update reload the model for it.
        /// </summary>
        void OnBtnInitEvolveState(ButtonControl b)
        {
            // Returns the preview to the guardian that was picked from the list.
            load_model_target = selected_guardian;
            deferred_load_model = true;
            ShowGuardianInfo(true);
        }

        /// <summary>
        /// Steps the preview one grade down within selected_guardian's group. For example, a grade
        /// 3 preview looks up grade 2.
        /// </summary>
        void OnBtnBackEvolveState(ButtonControl b)
        {
            int current_guardian_grade = load_model_target.GetGrade();
            int new_guardian_grade = current_guardian_grade - 1;

            Dictionary<int, RefGuardian.RefGuardian_Record> ev_list = null;
            RefGuardian.RefGuardian_Record ev_grade;

            // Evolution steps always look up within the originally selected guardian's group.
            // Nothing changes when the next or previous grade does not exist.
            if (RefGuardian.GetInstance()._table_data_by_evolution_group.TryGetValue(selected_guardian.GetEvolutionGroupID(), out ev_list) &&
                ev_list.TryGetValue(new_guardian_grade, out ev_grade))
            {
                load_model_target = new Guardian();
                // The evolved previews are built at guardian_level with enchant level 0.
                load_model_target.MakeForBook((int)ev_grade.ref_id, guardian_level, 0);

                deferred_load_model = true;
                ShowGuardianInfo(true);
            }
        }

        /// <summary>
        /// Steps the preview one grade up. From grade 3 it looks up grade 4 in the same group and
        /// does nothing if there is none.
        /// </summary>
        void OnBtnEvolveState(ButtonControl b)
        {
            int current_guardian_grade = load_model_target.GetGrade();
            int new_guardian_grade = current_guardian_grade + 1;

            Dictionary<int, RefGuardian.RefGuardian_Record> ev_list = null;
            RefGuardian.RefGuardian_Record ev_grade;

            if (RefGuardian.GetInstance()._table_data_by_evolution_group.TryGetValue(selected_guardian.GetEvolutionGroupID(), out ev_list) &&
                ev_list.TryGetValue(new_guardian_grade, out ev_grade))
            {
                load_model_target = new Guardian();
                load_model_target.MakeForBook((int)ev_grade.ref_id, guardian_level, 0);

                deferred_load_model = true;
                ShowGuardianInfo(true);
            }
        }

        /// <summary>
        /// Opens the acquisition text while btn_how_to_get is held, and closes it on any touch
        /// release.
        /// </summary>
        void Process_GuardianFrom()
        {
            TouchData touch = InputModule.SingleTouchDown();
            if (touch != null)
            {
                Collider col = InputModule.HitCollider(touch.pos);
                if (btn_how_to_get.col == col)
                {
                    // Uses the group of the guardian being previewed, so the text follows the
                    // grade shown.
                    int group_id = load_model_target.GetEvolutionGroupID();

                    List<TextLabel.TextBlock> blocks = new List<TextLabel.TextBlock>();
                    List<RefGuardianAcquisition.RefGuardianAcquisition_Record> text_table = RefGuardianAcquisition.GetInstance().Get(group_id);
                    // With no acquisition rows the method returns, which also skips the touch-up
                    // check for this frame.
                    if (text_table == null)
                    {
                        return;
                    }

                    // The colour is given as bytes converted to the 0–1 range.
                    Color back_color = new Color(0x56 / 255f, 0x3f / 255f, 0x3b / 255f);

                    foreach (var table in text_table)
                    {
                        // Each row's type is turned into display text. Rows with no text are
                        // skipped.
                        string text = RefGameText.GetName(table.type);
                        if (string.IsNullOrEmpty(text))
                            continue;

                        // A newline block goes between entries, so there is none before the first
                        // and none after the last.
                        if (blocks.Count != 0)
                        {
                            TextLabel.TextBlock block_enter = new TextLabel.TextBlock();
                            block_enter.text = "\n";
                            blocks.Add(block_enter);
                        }

                        TextLabel.TextBlock block = new TextLabel.TextBlock();
                        block.color = back_color;
                        block.text = text;
                        blocks.Add(block);
                    }

                    if (blocks.Count != 0)
                    {
                        // Activates the popup and raises the input layer if it is not already
                        // active.
                        if (!gameObject.activeSelf)
                        {
                            InputModule.LayerUp();
                            BaseControl.SetInputLayer(transform, InputModule.layer);
                            gameObject.SetActive(true);
                        }

                        txt_guardian_From.SetTextBlocks(blocks.ToArray());
                        root_guardian_from.gameObject.SetActive(true);
                    }
                }
            }

            // Any touch release closes the acquisition popup, so it stays visible only while the
            // button is held.
            touch = InputModule.SingleTouchUp();
            if (touch != null)
            {
                if (root_guardian_from.gameObject.activeSelf)
                {
                    root_guardian_from.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Opens the separate UI_GuardianFrom popup for the guardian being previewed.
        /// </summary>
        void OnBtnWhereFrom(ButtonControl b)
        {
            UI_GuardianFrom.instance.Show(load_model_target);
        }

        /// <summary>
        /// Orders guardians for the book. For example, a grade 2 guardian comes before a grade 3
        /// one. string.Compare on the names follows the current culture.
        /// </summary>
        public class CompareGuardian : IComparer<Guardian>
        {
            public int Compare(Guardian a, Guardian b)
            {
                // Sorts by grade ascending, then guardian type, then name. The subtraction is fine
                // for small enum and grade values.
                if (a.GetGrade() != b.GetGrade())
                    return a.GetGrade() - b.GetGrade();

                if (a.GetGuardianType() != b.GetGuardianType())
                    return a.GetGuardianType() - b.GetGuardianType();

                return string.Compare(a.GetName(), b.GetName());
            }
        }
    }
}

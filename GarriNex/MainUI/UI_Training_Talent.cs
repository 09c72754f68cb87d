/*
 * Drives a scrolling board of talent rows, each holding talent slots, plus one description panel
 * attached under the selected row. Touches are matched to slots by collider. A touch down presses
 * the slot under col_start, and a click on the collider where the touch began either selects that
 * slot or, if it is already selected, deselects it. Every frame Check_n_Refresh compares cached
 * revision ids with the current character, its passive skills and the selected slot's skill, and
 * refreshes only what changed. selected_talent_item, selected_row and the board's selected_item
 * are set and cleared together.
 */
using UnityEngine;
using TelteLor;

using GarriNex.SandBox;
using GarriNex.Popup;

using TelteLor.UI;
using Scene = TelteLor.Scene;

namespace GarriNex.MainUI
{
    public class UI_Training_Talent : ScrollBoardControl
    {
        public UI_Training_Talent_Row row_source;

        public UI_Training_Talent_Desc desc;

        public TextLabel point_value;
        public ButtonControl btn_reset;

        /// <summary>
        /// Selected slot, null when nothing is selected; its row is selected_row.
        /// </summary>
        protected UI_Training_Talent_Item selected_talent_item;
        protected UI_Training_Talent_Row selected_row;

        /// <summary>
        /// Slot currently drawn as pressed; it is released on touch up or before another press.
        /// </summary>
        protected UI_Training_Talent_Item down_item;

        PlayerCharacter cur_character;
        PcSkillPassive cur_passive;

        /// <summary>
        /// Cached revisions; -1 forces a refresh on the next Check_n_Refresh unless the live
        /// revision is also -1.
        /// </summary>
        int revision_id = -1;
        int char_revision_id = -1;
        int select_item_revision_id = -1;

        public override void Start()
        {
            base.Start();

            btn_reset.SetCallback(gameObject, "OnBtnReset");
        }

        protected override void OnTouchDown()
        {
            if (items == null)
                return;

            if (!clipper.IsTouchInside(first_touch))
                return;

            // Releases a press left over from an earlier touch before looking for a new one.
            if (down_item != null)
            {
                down_item.OnUp();
                down_item = null;
            }

            foreach (ScrollBoardItem item in items)
            {
                // The exact-type check skips reset items and any subclass of the row type.
                if (item.GetType() == typeof(UI_Training_Talent_Row))
                {
                    UI_Training_Talent_Row row = (UI_Training_Talent_Row)item;

                    // start_col 이 속하는 슬롯을 찾는다.
                    foreach (UI_Training_Talent_Item talent in row.slots)
                    {
                        if (talent.col == col_start)
                        {
                            talent.OnDown();
                            down_item = talent;

                            break;
                        }
                    }

                    if (down_item != null)
                        break;
                }
            }
        }

        protected override void OnTouchUp()
        {
            if (down_item != null)
            {
                down_item.OnUp();
                down_item = null;
            }
        }

        protected override void Process_ItemClick(TouchData touch)
        {
            if (items == null)
                return;

            if (!clipper.IsTouchInside(touch))
                return;

            Collider touched_col = InputModule.HitCollider(touch.pos);

            // A click counts only when the release lands on the collider where the touch began, so
            // a drag that ends elsewhere selects nothing.
            if (col_start == null || touched_col != col_start)
                return;

            UI_Training_Talent_Item talent_item = null;
            foreach (ScrollBoardItem item in items)
            {
                if (item.GetType() == typeof(UI_Training_Talent_Row))
                {
                    UI_Training_Talent_Row row = (UI_Training_Talent_Row)item;

                    // touched_col 이 속하는 슬롯을 찾는다.
                    foreach (UI_Training_Talent_Item talent in row.slots)
                    {
                        if (talent.col == touched_col)
                        {
                            talent_item = talent;
                            break;
                        }
                    }

                    if (talent_item != null)
                        break;
                }
            }

            if (talent_item != null)
            {
                if (talent_item != selected_talent_item)
                {
                    OnSlotSelChanged(talent_item);
                }
                else
                {
                    // Clicking the selected slot again closes its description.
                    OnSameSlotSelClicked();
                }
            }
        }

        protected virtual UI_Training_Talent_Row MakeNewRow()
        {
            GameObject row_object = Scene.Pool.Spawn(row_source.transform).gameObject;
            row_object.gameObject.SetActive(true);
            Scene.ChildAttachData.AttachToParent(scroll_root, row_object);

            UI_Training_Talent_Row new_row = row_object.GetComponent<UI_Training_Talent_Row>();
            // The pooled row is activated and parented under the scroll root before its link back
            // to this board is set.
            new_row.owner = this;

            return new_row;
        }

        public virtual void OnSlotSelChanged(UI_Training_Talent_Item new_slot)
        {
            if (selected_talent_item != null)
                selected_talent_item.OnDeselected();

            if (selected_row != null)
            {
                // Only shrinks the old row back to its own height; the desc object moves when the
                // new row attaches it.
                selected_row.DetachDesc();
            }

            new_slot.OnSelected();
            selected_talent_item = new_slot;

            // The slot's owner row becomes the selected row on both levels, and the board is told
            // to scroll that row to the top.
            selected_item = selected_row = new_slot.owner;
            force_scroll_to_item = selected_row;
            force_scroll_to_top = true;

            desc.Setup(new_slot);
            selected_row.AttachDesc(desc);

            // Setting the panel faded out first makes it fade in from transparent even if it was
            // already visible.
            desc.SetFadeOut();
            desc.FadeIn();

            // Stored so Check_n_Refresh can tell when this skill changes and rebuild the panel by
            // calling this method again with the same slot.
            select_item_revision_id = new_slot.GetSkill().revision;
        }

        public virtual void OnSameSlotSelClicked()
        {
            HideItem(desc);

            // Reached only when the clicked slot is the selected one, so selected_row is set here.
            selected_row.DetachDesc();

            selected_talent_item.OnDeselected();
            selected_talent_item = null;
            selected_item = selected_row = null;

            select_item_revision_id = -1;
        }

        public override void RemoveAllItems()
        {
            if (items != null)
            {
                foreach (ScrollBoardItem item in items)
                {
                    // Reset items are hidden, not returned to the pool.
                    if (item.GetType() == typeof(UI_Training_Talent_Reset))
                    {
                        HideItem(item.transform);
                        continue;
                    }
                    
                    Scene.Pool.Despawn(item.transform);
                }

                items = null;
                // Runs the base post-build step with the item list now empty.
                base.PostBuildItemList();
            }

            selected_row = null;
            selected_talent_item = null;

            down_item = null;
        }

        public virtual void OnShow()
        {
            if (scroll_root != null && clipper != null)
                Clipper.Setup_R(scroll_root.gameObject, clipper);

            Check_n_Refresh();
        }

        override public void Update()
        {
            base.Update();

            Check_n_Refresh();
        }

        public virtual void Check_n_Refresh()
        {
            // Does nothing until the main character model and its data exist.
            if (MainControl.instance.GetCharModel() == null)
                return;
            if (MainControl.instance.GetCharModel().char_data == null)
                return;

            if (cur_character != MainControl.instance.GetCharModel().char_data)
            {
                cur_character = MainControl.instance.GetCharModel().char_data;
                cur_passive = cur_character.GetSkillPassive();

                // A new character clears both caches, so its talents and points are refreshed
                // below.
                revision_id = -1;
                char_revision_id = -1;
            }

            // 패시브 스킬 리비전이 바뀌면 리프레시를 합니다.
            if (revision_id != cur_passive.revision)
            {
                revision_id = cur_passive.revision;
                RefreshTalents();
            }

            // 선택된 슬롯의 내용이 변경됐으면 Setup을 다시 합니다.
            else if (selected_talent_item != null &&
                    (selected_talent_item.GetSkill().revision != select_item_revision_id))
            {
                select_item_revision_id = selected_talent_item.GetSkill().revision;
                OnSlotSelChanged(selected_talent_item);
            }

            if (char_revision_id != cur_character.revision)
            {
                char_revision_id = cur_character.revision;
                RefreshRemainSkillPoints();
            }
        }

        public void RefreshRemainSkillPoints()
        {
            point_value.SetText(cur_character.PassiveSkillPoint.ToString());
        }

        public void RefreshTalents()
        {
        }

        /// <summary>
        /// Needs a selected slot.
        /// </summary>
        public void StartSkillUpgradeEffect()
        {
            selected_talent_item.StartEffect();
        }

        void OnBtnReset(ButtonControl b)
        {
            // Opens the same popup as the reset row's button.
            UI_Popup_Buy.Spawn_ResetPassiveSkills();
        }
    }
}

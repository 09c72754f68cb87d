/*
 * Draws the quest icons and their container on the main screen. Each UI_QuestList_Icon polls
 * UserQuest every frame for the quest of its type_index. It redraws only when the quest object or
 * its revision changes, and shows one of three states. UI_QuestList shows and hides the icons with
 * a fade, but only while the quest feature is open. It passes icon clicks to
 * UI_Quest.instance.Show when the background is in the right state.
 */
using UnityEngine;

using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    // Quest Icon
    // ------------------------------
    public class UI_QuestList_Icon : ButtonControl
    {
        public Transform pivot;
        public MeshSprite board;
        public MeshSprite icon;
        public Texture[] texs;
        public TextLabel[] status;
        public byte type_index;

        [HideInInspector]
        public QuestMainData qmd;
        /// <summary>
        /// The last qmd.revision drawn; -1 forces a redraw after the quest object changes.
        /// </summary>
        int revision_id = 0;


        public override void Awake()
        {
            base.Awake();

            // The icon stays disabled and hidden until Update finds a visible quest.
            btn_enable = false;

            // hide icon status until enable button
            pivot.gameObject.SetActive(false);
        }

        public override void Update()
        {
            QuestMainData new_qmd = UserQuest.GetInstance().GetQuestMainData(type_index);
            // A different quest object resets the cached revision; a null quest disables and hides
            // the icon.
            if (this.qmd != new_qmd)
            {
                // initialize data
                this.qmd = new_qmd;

                revision_id = -1;

                if (this.qmd == null)
                {
                    btn_enable = false;
                    pivot.gameObject.SetActive(false);
                }
                else
                    btn_enable = this.qmd.IsVisible();
            }

            if (this.qmd != null)
            {
                RefreshData();
            }

            base.Update();
        }

        public void RefreshData()
        {
            // Skips redrawing while the revision is unchanged; qmd must not be null here, which
            // Update checks before calling.
            if (revision_id == qmd.revision)
                return;

            revision_id = qmd.revision;
                
            pivot.gameObject.SetActive(qmd.IsVisible());

            // set icon
            icon.SetTexture(qmd._ref_quest_main.npc_icon, AssetType.etc);

            btn_enable = qmd.IsVisible();

            //board
            if (false == qmd.IsPerforming())
            {
                // Three states: a quest not being performed uses texs[0] and status[0], a
                // performed and completed quest uses index 1, and a performed but unfinished quest
                // uses index 2.
                board.SetTexture(texs[0]);
                status[0].gameObject.SetActive(true);
                status[1].gameObject.SetActive(false);
                status[2].gameObject.SetActive(false);
            }
            else if (qmd.IsCompleted())
            {
                board.SetTexture(texs[1]);
                status[0].gameObject.SetActive(false);
                status[1].gameObject.SetActive(true);
                status[2].gameObject.SetActive(false);
            }
            else
            {
                board.SetTexture(texs[2]);
                status[0].gameObject.SetActive(false);
                status[1].gameObject.SetActive(false);
                status[2].gameObject.SetActive(true);
            }
        }
    }

    // ------------------------------
    public class UI_QuestList : AlphaFader
    {
        public static UI_QuestList instance;

        public UI_QuestList_Icon[] icons;

        /// <summary>
        /// Every icon reports its clicks to OnBtnIcon on this object.
        /// </summary>
        void InitSingleton()
        {
            instance = this;

            gameObject.SetActive(false);

            foreach (UI_QuestList_Icon item in icons)
            {
                item.SetCallback(gameObject, "OnBtnIcon");
            }
        }

        /// <summary>
        /// Does nothing while the quest feature is closed or the list is already shown.
        /// </summary>
        public void Show()
        {
            // 기능 열려있나 체크
            if (UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_Quest) == false)
                return;

            // already on
            if (gameObject.activeSelf == true)
                return;

            gameObject.SetActive(true);

            // 데일리 퀘스트 열려있으면 보여주기
            ActiveDailyQuest(UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_DailyQuest));

            FadeIn();
        }

        /// <summary>
        /// Icons with type_index 1 are left as they are; every other icon is shown or hidden
        /// according to active.
        /// </summary>
        public void ActiveDailyQuest(bool active)
        {
            // DIALY
            foreach (UI_QuestList_Icon icon in icons)
            {
                if (icon.type_index != 1)
                {
                    icon.gameObject.SetActive(active);
                }
            }
        }

        public void Hide()
        {
            // Ignored when the list is already hidden or fading out, so repeated calls don't
            // restart the fade.
            if (gameObject.activeSelf == false || IsFadingOut())
                return;

            FadeOut();
        }

        public void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// The quest popup opens only while the background is on the Square section with the swipe
        /// step active; clicks at other times are dropped.
        /// </summary>
        void OnBtnIcon(UI_QuestList_Icon icon)
        {
            // avoid bug because of ignore input system
            if (BgManager.instance.GetSwipeSectionPos() == SectionPos.Square
                && BgManager.instance.GetStep() == BgManager.Step.Swipe)
            {
                UI_Quest.instance.Show(icon);
            }
        }
        
    }

}

/*
 * Fills one pooled grade row: Setup writes the record's score range and rank, then builds two rows
 * of reward slots from lookups keyed by the record's league and rank. Each slot row is emptied by
 * ClearSlots before SetupRewardItems appends fresh clones of the hidden template, so a reused row
 * never keeps the previous grade's slots. Slots are plain instantiated copies, not pooled, and are
 * destroyed when the row is set up again.
 */
using UnityEngine;
using System.Collections.Generic;

using GarriNex.SandBox;

using GarriNex.Field;

using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
    /// <summary>
    /// One grade row: its score range and rank, with reward and attainment slots laid out in a row.
    /// </summary>
    public class UI_NewChallenge_Grade_Item : ScrollBoardItem 
    {

        public TextLabel user_name;

        public TextLabel rank;
        public TextLabel min_score;
        public TextLabel max_score;

        public UI_Booties_Item source_slot;

        public Transform root_reward;
        public Transform root_attainment;

        RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record grade_data;

        public void Awake()
        {
            // The slot template stays hidden; only clones are shown.
            source_slot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Ends any alpha fade on this row's transform when the pool despawns it.
        /// </summary>
        void OnPool_Despawn()
        {
            RenderBase.EndAlphaFading(transform);
        }

        void OnBtnReward(ButtonControl b)
        {
            
        }

        public override void Update()
        {
            base.Update();
        }

        public void Setup(SandBox.RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record rmg)
        {
            grade_data = rmg;

            // "N0" prints whole numbers with group separators in the current culture, so 12345
            // shows as 12,345 under an English culture.
            min_score.SetText(grade_data.min_score.ToString("N0"));
            max_score.SetText(grade_data.max_score.ToString("N0"));

            rank.SetText(grade_data.rank.ToString("N0"));

            // Regular rewards are looked up by league and rank; attainment rewards come from the
            // best-score table.
            List<SandBox.RefNewChallengeModeReward.RefNewChallengeModeReward_Record> rewards = SandBox.RefNewChallengeModeReward.GetInstance().GetByScore(rmg.league, rmg.rank);

            // reward rewards
            ClearSlots(root_reward);
            SetupRewardItems(root_reward, rewards);

            List<SandBox.RefNewChallengeModeReward.RefNewChallengeModeReward_Record> attainments = SandBox.RefNewChallengeModeReward.GetInstance().GetByBestScore(rmg.league, rmg.rank);

            // attainment rewards
            ClearSlots(root_attainment);
            SetupRewardItems(root_attainment, attainments);
        }

        private UI_Booties_Item MakeNewItem(Transform tr_root)
        {
            // The template was deactivated in Awake, so the clone starts inactive and must be
            // switched on here.
            GameObject new_slot = GameObject.Instantiate(source_slot.gameObject) as GameObject;
            new_slot.gameObject.SetActive(true);
            ChildAttachData.AttachToParent(tr_root, new_slot.transform);

            return new_slot.GetComponent<UI_Booties_Item>();
        }

        private void ClearSlots(Transform tr_root)
        {
            // Walks the children from last to first and only inspects each one, leaving non-slot
            // children such as labels in place.
            for (int i = tr_root.childCount - 1; i >= 0; i--)
            {
                Transform child = tr_root.GetChild(i);
                // The template itself may sit under tr_root and is kept, since MakeNewItem clones
                // it for every later setup.
                if (child != source_slot.transform && child.GetComponent<UI_Booties_Item>() != null)
                {
                    // Destroy only takes effect at the end of the frame, so the slot is hidden at
                    // once to keep it from showing beside the new slots for this frame.
                    child.gameObject.SetActive(false);
                    GameObject.Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// Appends slots to tr_root without removing any already there.
        /// </summary>
        public void SetupRewardItems(Transform tr_root, List<SandBox.RefNewChallengeModeReward.RefNewChallengeModeReward_Record> list_reward)
        {
            // A null list adds nothing, so after ClearSlots the row is simply left empty.
            if (list_reward != null)
            {
                // setup rewards
                float cur_width = 0;
                foreach (SandBox.RefNewChallengeModeReward.RefNewChallengeModeReward_Record reward in list_reward)
                {
                    UI_Booties_Item new_slot = MakeNewItem(tr_root);
                    // cur_width starts at 0, so the first slot sits at the root's origin, and each
                    // later slot is shifted left by the scaled width of the one before.
                    new_slot.transform.localPosition = new Vector3(cur_width, 0, 0);
                    // Slots are placed leftward; two slots of width 1 at scale 1 sit at x 0 and
                    // -1.
                    cur_width -= new_slot.width * new_slot.transform.localScale.x;

                    // Reward types not listed still get an empty slot.
                    switch (reward.reward_param_type)
                    {
                        // Item rewards use both parameters to build a GameItem, while ruby, coin
                        // and friendship rewards pass only reward_param1 as the amount.
                        case (int)RefRewardSet.RefRewardSet_Record.ParameterType.Item:
                            GameItem item = new GameItem();
                            item.Parse(reward.reward_param1, reward.reward_param2);
                            new_slot.Setup(item);
                            break;
                        case (int)RefRewardSet.RefRewardSet_Record.ParameterType.Ruby:
                            new_slot.SetupRuby(reward.reward_param1);
                            break;
                        case (int)RefRewardSet.RefRewardSet_Record.ParameterType.Coin:
                            new_slot.SetupCoin(reward.reward_param1);
                            break;
                        case (int)RefRewardSet.RefRewardSet_Record.ParameterType.Friendship:
                            new_slot.SetupFriendshipPoint(reward.reward_param1);
                            break;
                    }
                }
            }
        }
    }
}

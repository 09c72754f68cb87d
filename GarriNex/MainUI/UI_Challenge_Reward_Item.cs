/*
 * Fills in one row of the challenge reward board. It does the same job as the reward-info row, but
 * it reads icons from UI_Challenge_Reward.instance.reward_icon. The challenge overload takes a
 * ChallengeModeReward record, whose fields are capitalised. Both overloads write straight into
 * txt_rank rather than through a local string. As a result, an unknown rank type leaves the
 * previous text in place instead of clearing it. The PvP overload shares the currency-to-icon
 * mapping, so reward_icon needs at least five entries.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_Challenge_Reward_Item : ScrollBoardItem
    {
        public TextLabel txt_rank;
        public TextLabel txt_reward;
        public TextLabel txt_item_count;
        public TextLabel txt_item_name;
        public ButtonControl btn_reward;
        // 플레이 재화 타입에 따라 다르게 등록
        public MeshSprite icon_reward;
        public MeshSprite ms_item_icon;
        public MeshSprite ms_item_base;

        /// <summary>
        /// Rank_Type 1 and 2 choose between the single and range strings by comparing Rank_Min with
        /// Rank_Max. For example, a top-percent tier of 10 to 10 uses TOPRATE_1 with 10.
        /// </summary>
        public void Setup(ChallengeModeReward.ChallengeModeReward_Record cmr)
        {
            switch (cmr.Rank_Type)
            {
                case 1: // 순위
                    if (cmr.Rank_Min == cmr.Rank_Max)
                        txt_rank.SetText(string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_RANKING_1"), cmr.Rank_Max));
                    else
                        txt_rank.SetText(string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_RANKING_2"), cmr.Rank_Min, cmr.Rank_Max));
                    break;
                case 2: // 상위 %
                    if (cmr.Rank_Min == cmr.Rank_Max)
                        txt_rank.SetText(string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_TOPRATE_1"), cmr.Rank_Max));
                    else
                        txt_rank.SetText(string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_TOPRATE_2"), cmr.Rank_Min, cmr.Rank_Max));
                    break;
                case 3: // 플레이 횟수
                    // The play-count format gets only Rank_Min. Rank_Max is ignored here.
                    txt_rank.SetText(string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_JOIN_COUNT"), cmr.Rank_Min));
                    break;
            }

            // Reward_Type 1 maps to reward_icon[0] and 2 maps to reward_icon[1]. Other values
            // leave the icon unchanged.
            switch (cmr.Reward_Type)
            {
                case 1:
                    icon_reward.SetTexture(UI_Challenge_Reward.instance.reward_icon[0]);
                    break;
                case 2:
                    icon_reward.SetTexture(UI_Challenge_Reward.instance.reward_icon[1]);
                    break;
            }
            
            // Always written, whatever Reward_Type is. N0 formats 2500 as 2,500 under an English
            // culture.
            txt_reward.SetText(cmr.Reward_Value.ToString("N0"));
        }

        public void Setup(RefPvpReward.RefPvpReward_Record rprr)
        {
            switch (rprr.rank_type)
            {
                case 1: // 순위
                    if (rprr.rank_min == rprr.rank_max)
                        txt_rank.SetText(string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_RANKING_1"), rprr.rank_max));
                    else
                        txt_rank.SetText(string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_RANKING_2"), rprr.rank_min, rprr.rank_max));
                    break;
                case 2: // 상위 %
                    if (rprr.rank_min == rprr.rank_max)
                        txt_rank.SetText(string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_TOPRATE_1"), rprr.rank_max));
                    else
                        txt_rank.SetText(string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_TOPRATE_2"), rprr.rank_min, rprr.rank_max));
                    break;
                case 3: // 플레이 횟수
                    txt_rank.SetText(string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_JOIN_COUNT"), rprr.rank_min));
                    break;
            }

            // Hidden up front so only the branch that matches reward_type brings its label back.
            txt_reward.gameObject.SetActive(false);
            txt_item_name.gameObject.SetActive(false);
            // Texture Hard Coding
            switch (rprr.reward_type)
            {
                // Currency rewards show reward_param1 as the amount, with reward_icon indices
                // Money 1, Ruby 2, Pvp_Point 0, Leaf 3 and StarMily 4.
                case (int)RefPvpReward.RewardType.Money: // 골드
                    txt_reward.gameObject.SetActive(true);
                    txt_reward.SetText(rprr.reward_param1.ToString("N0"));
                    icon_reward.SetTexture(UI_Challenge_Reward.instance.reward_icon[1]);
                    break;
                case (int)RefPvpReward.RewardType.Ruby: // 루비
                    txt_reward.gameObject.SetActive(true);
                    txt_reward.SetText(rprr.reward_param1.ToString("N0"));
                    icon_reward.SetTexture(UI_Challenge_Reward.instance.reward_icon[2]);
                    break;
                case (int)RefPvpReward.RewardType.Pvp_Point: // 포인트
                    txt_reward.gameObject.SetActive(true);
                    txt_reward.SetText(rprr.reward_param1.ToString("N0"));
                    icon_reward.SetTexture(UI_Challenge_Reward.instance.reward_icon[0]);
                    break;
                case (int)RefPvpReward.RewardType.Leaf: // 잎사귀
                    txt_reward.gameObject.SetActive(true);
                    txt_reward.SetText(rprr.reward_param1.ToString("N0"));
                    icon_reward.SetTexture(UI_Challenge_Reward.instance.reward_icon[3]);
                    break;
                case (int)RefPvpReward.RewardType.StarMily: // 마일리지
                    txt_reward.gameObject.SetActive(true);
                    txt_reward.SetText(rprr.reward_param1.ToString("N0"));
                    icon_reward.SetTexture(UI_Challenge_Reward.instance.reward_icon[4]);
                    break;
                default: // 아이템
                    // reward_param1 doubles as an item reference id here. A null lookup leaves
                    // both labels hidden.
                    RefItems.RefItems_Record ref_item = RefItems.GetRefItem(rprr.reward_param1);
                    if (ref_item != null)
                    {
                        txt_item_name.gameObject.SetActive(true);
                        txt_item_name.SetText(RefGameText.GetName(ref_item.ref_id));
                        ms_item_icon.SetTexture(ref_item.item_icon, TelteLor.Scene.AssetType.etc);
                        ms_item_base.SetTexture(GameItem.GetGradeTexture_Board((int)ref_item.grade), TelteLor.Scene.AssetType.etc);
                        // A quantity is shown only when it is greater than 1, so a single item
                        // shows just its icon and name.
                        if (rprr.reward_param2 > 1)
                        {
                            txt_item_count.gameObject.SetActive(true);
                            txt_item_count.SetText(rprr.reward_param2.ToString());
                        }
                        else
                        {
                            txt_item_count.gameObject.SetActive(false);
                        }
                    }
                    break;
            }
        }
    }
}

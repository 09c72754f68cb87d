/*
 * Fills in one row of the reward-info popup, from either a challenge reward record or a PvP reward
 * record. Both overloads build the rank label from rank_type: 1 is a ranking, 2 is a top
 * percentage, and 3 is a play count. Any other value leaves the label empty. Reward icons come
 * from UI_Challenge_Reward_Info.instance.tex_reward, so that popup must be initialised and its
 * array must be long enough. The challenge overload uses indices 0 and 1, and the PvP overload
 * uses indices 0 to 4.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_Challenge_Reward_Info_Item : ScrollBoardItem
    {
        public TextLabel txt_rank;
        public TextLabel txt_reward;
        public TextLabel txt_item_count;
        public TextLabel txt_item_name;
        public MeshSprite ms_reward;

        public MeshSprite ms_item_icon;
        public MeshSprite ms_item_base;

        /// <summary>
        /// Example: rank_type 1 with min 3 and max 3 formats RANKING_1 with 3. With min 4 and max
        /// 10 it formats RANKING_2 with {0}=4 and {1}=10.
        /// </summary>
        public void Setup(RefChallengeReward.RefChallengeReward_Record crr)
        {
            string desc = string.Empty;

            switch (crr.rank_type)
            {
                case 1: // 순위
                    if (crr.rank_min == crr.rank_max)
                        desc = string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_RANKING_1"), crr.rank_max);
                    else
                        desc = string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_RANKING_2"), crr.rank_min, crr.rank_max);
                    break;
                case 2: // 상위 %
                    if (crr.rank_min == crr.rank_max)
                        desc = string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_TOPRATE_1"), crr.rank_max);
                    else
                        desc = string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_TOPRATE_2"), crr.rank_min, crr.rank_max);
                    break;
                // Play-count tiers use only rank_min as the threshold.
                case 3: // 플레이 횟수
                    desc = string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_JOIN_COUNT"), crr.rank_min);
                    break;
            }

            // An unrecognised rank_type still writes the empty string, so a pooled row does not
            // keep text from an earlier record.
            txt_rank.SetText(desc);

            // For challenge records, reward_type 1 maps to tex_reward[0] and 2 maps to
            // tex_reward[1]. Any other value keeps whatever texture the row already had. Index 1
            // is also the PvP Money icon, so reordering tex_reward affects both overloads.
            switch (crr.reward_type)
            {
                case 1:
                    ms_reward.SetTexture(UI_Challenge_Reward_Info.instance.tex_reward[0]);
                    break;
                case 2:
                    ms_reward.SetTexture(UI_Challenge_Reward_Info.instance.tex_reward[1]);
                    break;
            }
            
            // N0 adds group separators and drops decimals using the current culture. For example,
            // 12500 shows as 12,500 under an English culture.
            txt_reward.SetText(crr.reward_value.ToString("N0"));
        }

        public void Setup(RefPvpReward.RefPvpReward_Record prr)
        {
            string desc = string.Empty;

            switch (prr.rank_type)
            {
                case 1: // 순위
                    if (prr.rank_min == prr.rank_max)
                        desc = string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_RANKING_1"), prr.rank_max);
                    else
                        desc = string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_RANKING_2"), prr.rank_min, prr.rank_max);
                    break;
                case 2: // 상위 %
                    if (prr.rank_min == prr.rank_max)
                        desc = string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_TOPRATE_1"), prr.rank_max);
                    else
                        desc = string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_TOPRATE_2"), prr.rank_min, prr.rank_max);
                    break;
                case 3: // 플레이 횟수
                    desc = string.Format(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_JOIN_COUNT"), prr.rank_min);
                    break;
            }

            txt_rank.SetText(desc);
            // Both labels start hidden, and only the matching branch turns one back on. This way a
            // reused row never shows a stale amount or item name.
            txt_reward.gameObject.SetActive(false);
            txt_item_name.gameObject.SetActive(false);
            // Texture HardCoding
            switch (prr.reward_type)
            {
                // Currency cases show reward_param1 as the amount. Their icon indices are Money 1,
                // Ruby 2, Pvp_Point 0, Leaf 3 and StarMily 4.
                case (int)RefPvpReward.RewardType.Money: // 골드
                    txt_reward.gameObject.SetActive(true);
                    txt_reward.SetText(prr.reward_param1.ToString("N0"));
                    ms_reward.SetTexture(UI_Challenge_Reward_Info.instance.tex_reward[1]);
                    break;
                case (int)RefPvpReward.RewardType.Ruby: // 루비
                    txt_reward.gameObject.SetActive(true);
                    txt_reward.SetText(prr.reward_param1.ToString("N0"));
                    ms_reward.SetTexture(UI_Challenge_Reward_Info.instance.tex_reward[2]);
                    break;
                case (int)RefPvpReward.RewardType.Pvp_Point: // 포인트
                    txt_reward.gameObject.SetActive(true);
                    txt_reward.SetText(prr.reward_param1.ToString("N0"));
                    ms_reward.SetTexture(UI_Challenge_Reward_Info.instance.tex_reward[0]);
                    break;
                case (int)RefPvpReward.RewardType.Leaf: // 잎사귀
                    txt_reward.gameObject.SetActive(true);
                    txt_reward.SetText(prr.reward_param1.ToString("N0"));
                    ms_reward.SetTexture(UI_Challenge_Reward_Info.instance.tex_reward[3]);
                    break;
                case (int)RefPvpReward.RewardType.StarMily: // 마일리지
                    txt_reward.gameObject.SetActive(true);
                    txt_reward.SetText(prr.reward_param1.ToString("N0"));
                    ms_reward.SetTexture(UI_Challenge_Reward_Info.instance.tex_reward[4]);
                    break;
                // Any other reward_type treats reward_param1 as an item reference id and
                // reward_param2 as a count. If the item lookup returns null, no reward label is
                // shown.
                default:
                    RefItems.RefItems_Record ref_item = RefItems.GetRefItem(prr.reward_param1);
                    if (ref_item != null)
                    {
                        txt_item_name.gameObject.SetActive(true);
                        txt_item_name.SetText(RefGameText.GetName(ref_item.ref_id));
                        ms_item_icon.SetTexture(ref_item.item_icon, TelteLor.Scene.AssetType.etc);
                        ms_item_base.SetTexture(GameItem.GetGradeTexture_Board((int)ref_item.grade), TelteLor.Scene.AssetType.etc);
                        // The count label appears only for more than one item. A count of 1 hides
                        // it, and a count of 3 shows "3".
                        if (prr.reward_param2 > 1)
                        {
                            txt_item_count.gameObject.SetActive(true);
                            txt_item_count.SetText(prr.reward_param2.ToString());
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

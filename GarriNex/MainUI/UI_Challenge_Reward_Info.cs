/*
 * Shows a popup list of reward tiers for either challenge mode or PvP. Show calls Setup, which
 * hides both row templates, clears the list and spawns one pooled row per matching reference
 * record. Setup then stores the rows in items and calls PostBuildItemList. After that Show
 * activates the panel, fades it in and raises the input layer. Hide lowers the layer and fades
 * out, and OnFadeEnd deactivates the object once the fade-out ends. The static instance is what
 * the row class reads tex_reward from, so InitSingleton must run before any row is set up.
 */
using System.Collections.Generic;
using UnityEngine;

using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    [RequireComponent(typeof(PopupPanel))]
    public class UI_Challenge_Reward_Info : ScrollBoardControl
    {
        public static UI_Challenge_Reward_Info instance;

        public enum RewardType
        {
            Challenge,
            PvP,
        }

        public ButtonControl btn_close;
        public UI_Challenge_Reward_Info_Item item_source;

        public UI_Challenge_Reward_Info_Item item_source_pvp;

        public TextLabel txt_title_desc;
        public TextLabel txt_reward_desc;

        public Texture[] tex_reward;

        PopupPanel popup_panel;

        /// <summary>
        /// Caches popup_panel, which Show and Hide use, so this must run before either is called.
        /// The close button is bound by the method name string, so renaming OnBtnClose breaks the
        /// binding.
        /// </summary>
        void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
            popup_panel = GetComponent<PopupPanel>();

            btn_close.SetCallback(gameObject, "OnBtnClose");
        }

        public void Show(RewardType reward_type)
        {
            Setup(reward_type);
            gameObject.SetActive(true);
            popup_panel.FadeIn();
            // The layer is raised before SetInputLayer so this popup's transform gets the new top
            // layer. Each Show needs one matching Hide to keep the layer count balanced.
            InputModule.LayerUp();
            SetInputLayer(transform, InputModule.layer);
        }

        public void Hide()
        {
            InputModule.LayerDown();
            popup_panel.FadeOut();
        }

        /// <summary>
        /// Deactivation waits for the end of the fade-out so the animation stays visible. A fade-in
        /// end leaves the object active.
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
        /// Both templates carry the same row component, so MakePvPItem differs only in which
        /// template it spawns. The spawned copy is activated because Setup hides the template it
        /// was copied from.
        /// </summary>
        UI_Challenge_Reward_Info_Item MakeItem()
        {
            Transform tr = Pool.Spawn(item_source.transform);
            tr.gameObject.SetActive(true);

            var item = tr.GetComponent<UI_Challenge_Reward_Info_Item>();
            item.owner = this;
            ChildAttachData.AttachToParent(scroll_root, tr.transform);

            return item;
        }

        UI_Challenge_Reward_Info_Item MakePvPItem()
        {
            Transform tr = Pool.Spawn(item_source_pvp.transform);
            tr.gameObject.SetActive(true);

            var item = tr.GetComponent<UI_Challenge_Reward_Info_Item>();
            item.owner = this;
            ChildAttachData.AttachToParent(scroll_root, tr.transform);

            return item;
        }

        public void Setup(RewardType reward_type)
        {
            // The templates sit in the scene hierarchy, so they are hidden to keep them from
            // showing up as extra rows.
            HideItem(item_source.transform);
            HideItem(item_source_pvp.transform);

            RemoveAllItems();

            if (reward_type == RewardType.Challenge)
            {
                List<UI_Challenge_Reward_Info_Item> item_list_challenge = new List<UI_Challenge_Reward_Info_Item>();
                RefChallengeReward.RefChallengeReward_Record[] challenge_reward_ary = RefChallengeReward.GetInstance().GetRewardList();

                long ref_challenge_id = -1;
                EventInfo[] event_ary = EventManager.GetInstance().GetAvailableEvents((int)RefEvent.Type.ChallengeMap);
                RefChallengeModeV1.RefChallengeModeV1_Record ref_challenge_mode = null;
                // Only the first available challenge-map event is used. Later events are ignored
                // because of the break.
                foreach (var info in event_ary)
                {
                    if (info.IsAvailable())
                    {
                        ref_challenge_mode = RefChallengeModeV1.GetInstance().GetChallengeModeInfo(info.event_ref_id);
                        ref_challenge_id = ref_challenge_mode.ref_id;
                        break;
                    }
                }
                // No available event was found, so the reward table is keyed by the user's own
                // challenge mode id instead.
                if(ref_challenge_mode == null)
                {
                    // 이벤트챌린지에서 일반챌린지 보상으로 넘어올 경우
                    ref_challenge_id = GarriNexSandBox.instance.GetGameUserInfo().GetChallengeModeInfo().RefId;
                }

                // Only records for the chosen challenge are shown. For example, with id 5, only
                // records whose ref_challenge_id is 5 become rows. If none match, the list is
                // empty.
                foreach (var info in challenge_reward_ary)
                {
                    if (info.ref_challenge_id != ref_challenge_id)
                        continue;

                    var item = MakeItem();
                    item.Setup(info);
                    item_list_challenge.Add(item);
                }

                items = item_list_challenge.ToArray();

                txt_title_desc.SetText(MultiLangTable.GetString("CHALLENGE_REWARD_INFO_TITLE_DESC"));
                txt_reward_desc.SetText(MultiLangTable.GetString("CHALLENGE_REWARD_INFO_NOTICE"));
            }
            else if (reward_type == RewardType.PvP)
            {
                List<UI_Challenge_Reward_Info_Item> item_list_pvp = new List<UI_Challenge_Reward_Info_Item>();
                // The PvP list takes every record of RankType.All unfiltered.
                RefPvpReward.RefPvpReward_Record[] pvp_reward_ary = RefPvpReward.GetInstance().GetRewardList(RefPvpReward.RankType.All);

                foreach (var info in pvp_reward_ary)
                {
                    var item = MakePvPItem();
                    item.Setup(info);
                    item_list_pvp.Add(item);
                }

                items = item_list_pvp.ToArray();

                txt_title_desc.SetText(MultiLangTable.GetString("PVP_REWARD_INFO_TITLE_DESC"));
                txt_reward_desc.SetText(MultiLangTable.GetString("PVP_REWARD_INFO_NOTICE"));
            }

            // Runs for both reward types, after items has been assigned.
            PostBuildItemList();
        }
    }
}

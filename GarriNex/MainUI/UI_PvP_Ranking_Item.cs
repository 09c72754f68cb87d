/*
 * One row of the PvP ranking board showing rank, score, name and a picture or class icon for a
 * PvpRankerInfo. Setup picks the rank label scale from UI_PvP's ranking board. It then chooses the
 * display source: in the editor, the class icon and stored name. Otherwise, an app friend's
 * profile, then the local SNS user if the row is the player's own account, and otherwise the class
 * icon and stored name. The info button opens the ranker's deck view through UI_PvP.
 */
using UnityEngine;
using TelteLor.UI;
using TelteLor.MiniJSON;

using GarriNex.SNS;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_PvP_Ranking_Item : ScrollBoardItem
    {
        public MeshSprite icon_char;
        public PictureControl picture;
        public TextLabel user_name;
        public TextLabel ranking;
        public TextLabel score;
        public ButtonControl btn_info;

        public PvpRankerInfo rank_data;

        /// <summary>
        /// Time.time after which the info button may send another request; set 2 seconds ahead on
        /// each accepted press.
        /// </summary>
        float send_ready_time = 0;

        public void Awake()
        {
            btn_info.SetCallback(gameObject, "OnBtnInfo");
        }

        private void OnPool_Despawn()
        {
            // Ends any alpha fading under this row's transform.
            RenderBase.EndAlphaFading(transform);
        }

        void OnBtnInfo(ButtonControl b)
        {
            // Presses are ignored with no rank data or within 2 seconds of the last accepted
            // press.
            if (rank_data != null && send_ready_time < Time.time)
            {
                UI_PvP.instance.ShowDeckInfo((string)rank_data._account_id, (string)rank_data._account_type, (int)rank_data._pc_uid);
                send_ready_time = Time.time + 2f;
            }
        }

        public override void Update()
        {
            base.Update();
        }

        public void Setup(PvpRankerInfo pri)
        {
            rank_data = pri;
            score.SetText(rank_data.Score.ToString("N0"));
            ranking.SetText(rank_data.Rank.ToString("N0"));
            // Example: rank 1,500 uses rank_size[1], rank 100,000 uses rank_size[2], and rank 999
            // or less uses rank_size[0].
            if (rank_data.Rank > 99999)
            {
                ranking.transform.localScale = UI_PvP.instance.root_ranking.rank_size[2];
            }
            else if (rank_data.Rank > 999)
            {
                ranking.transform.localScale = UI_PvP.instance.root_ranking.rank_size[1];
            }
            else
            {
                ranking.transform.localScale = UI_PvP.instance.root_ranking.rank_size[0];
            }
            // In the editor, SNS lookups are skipped. _class_type is 1-based here, so class 1 uses
            // tex_char[0].
            if (Application.isEditor)
            {
                icon_char.SetTexture(UI_PvP.instance.root_ranking.tex_char[((byte)rank_data._class_type) - 1]);
                user_name.SetTextBlocks(TextLabel.MakeTextBlocks((string)rank_data._name));
                user_name.MakeLetters();
                user_name.SetTextEllipsis();
                return;
            }

            // A matching app friend supplies the profile picture and nickname instead of the
            // stored name.
            SNSFriend friend = SNSFriends.GetAppFriend((string)rank_data._account_id);
            if (friend != null)
            {
                picture.Setup(friend.GetProfileImageUrl(), friend.GetProfileImageFilePath());
                user_name.SetTextBlocks(TextLabel.MakeTextBlocks(friend.GetNickname()));
                user_name.MakeLetters();
                user_name.SetTextEllipsis();
            }
            else
            {
                // 1. 페이스북 로그인 상태일 때 재생성 했을 경우
                // 2. 페이스북 로그인 상태가 아닐경우
                if (SNSLocalUser.IsValid() && (string)pri._account_id == MainControl.instance.GetCharModel().char_data.AccountId)
                {
                    picture.Setup(SNSLocalUser.GetProfileImageUrl(), SNSLocalUser.GetProfileImageFilePath());
                    user_name.SetTextBlocks(TextLabel.MakeTextBlocks(SNSLocalUser.GetNickname()));
                    user_name.MakeLetters();
                    user_name.SetTextEllipsis();
                }
                else
                {
                    // Falls back to the class icon and the name stored with the ranking entry.
                    icon_char.SetTexture(UI_PvP.instance.root_ranking.tex_char[((byte)rank_data._class_type) - 1]);
                    user_name.SetTextBlocks(TextLabel.MakeTextBlocks((string)rank_data._name));
                    user_name.MakeLetters();
                    user_name.SetTextEllipsis();
                }
            }
        }
    }
}

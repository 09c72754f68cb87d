/*
 * Builds the rows of the PvP revenge list and the detail panel tied to a row. Each
 * UI_PvP_Revenge_Item is a pooled scroll row that Setup fills from a PvpRevengeOpponentInfo. It
 * takes the name and picture from the SNS friend list, the local user or the server data. Its info
 * button opens the opponent's deck and reports the click to UI_PvP.instance.root_revenge, while
 * OnSelected and OnDeselected swap the row's board texture. UI_PvP_Revenge_Desc receives its
 * owning row in Setup, and its revenge button starts a PvP battle against that row's opponent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.Scene;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Popup;
using GarriNex.SNS;

namespace GarriNex.MainUI{
    public class UI_PvP_Revenge_Desc : AlphaFader
    {
        public TextLabel challenge_point;
        public TextLabel success_score;

        public ButtonControl btn_revenge;

        public float base_height;

        private UI_PvP_Revenge_Item parent_item = null;

        public override void Awake()
        {
            base.Awake();

            // The callback is bound by method name, so OnBtnRevenge must keep this exact name.
            btn_revenge.SetCallback(gameObject, "OnBtnRevenge");

        }

        public void Setup(UI_PvP_Revenge_Item item)
        {
            // Stored so OnBtnRevenge knows which opponent to fight; until Setup runs, the revenge
            // button does nothing.
            parent_item = item;

            // The additional point from RefConfig is passed as the argument of the localized
            // PVP_REVENGE_SCORE text.
            int point = RefConfig.GetInstance().GetInt("pvp_revenge_additional_point");
            success_score.SetText(MultiLangTable.GetString("PVP_REVENGE_SCORE", point.ToString()));

            challenge_point.SetText(RefConfig.GetInstance().GetInt("pvp_rp_to_revenge").ToString());

			Clipper.Setup_R(gameObject, UI_PvP.instance.root_revenge.clipper);
        }

        public float GetHeight()
        {
            return base_height;
        }


        /// <summary>
        /// Runs as a coroutine from the button callback and waits for TryToStartPvPBattle, passing
        /// the opponent's account id and type and a fresh JsonDic for the reply.
        /// </summary>
        IEnumerator OnBtnRevenge(ButtonControl b)
        {
            if (parent_item != null)
            {
                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.TryToStartPvPBattle(parent_item.opponent_data._account_id, parent_item.opponent_data._account_type, result);
            }
        }
    }

    public class UI_PvP_Revenge_Item : ScrollBoardItem
    {
        public FrameBoard board;

        public MeshSprite icon_char;

		public PictureControl picture;

        public TextLabel user_name;
        public TextLabel ranking;
        public TextLabel score;

        public ButtonControl btn_info;

        public float item_height;

        public PvpRevengeOpponentInfo opponent_data;

        /// <summary>
        /// Earliest Time.time at which another deck-info request may be sent; the start value of 0
        /// lets the first click through.
        /// </summary>
        private float send_ready_time = 0;

        public void Awake()
        {
            btn_info.SetCallback(gameObject, "OnBtnInfo");
        }

        /// <summary>
        /// Called when the row goes back to the pool: it resets the target height and stops any
        /// alpha fade, so a reused row does not keep old state.
        /// </summary>
        void OnPool_Despawn()
        {
            target_height = item_height;

            RenderBase.EndAlphaFading(transform);
        }

        void OnBtnInfo(ButtonControl b)
        {
            // Throttle: after a request, clicks within the next 2 seconds skip ShowDeckInfo, so a
            // click at 10.0 s blocks further requests until 12.0 s.
            if (opponent_data != null && send_ready_time < Time.time)
            {
                UI_PvP.instance.ShowDeckInfo(opponent_data._account_id, opponent_data._account_type, (int)opponent_data._pc_uid);
                send_ready_time = Time.time + 2.0f; // UI제어가 힘들어서 뜨는 시간동안 2초 더 버티기. ;;
            }
           // Selection reporting runs on every click, throttled or not: first the same-selection
           // notice, then the change to this row.
           UI_PvP.instance.root_revenge.CallSameSelClicked();

            UI_PvP.instance.root_revenge.CallSelChanged(this);
        }

        public override void Update()
        {
            base.Update();
        }

        public void Setup(PvpRevengeOpponentInfo pro)
        {
            opponent_data = pro;

			// N0 adds group separators and drops decimals, so 1234567 shows as 1,234,567 where the
			// culture uses commas.
			score.SetText ( opponent_data._user_pvp_info.score.ToString("N0") );
			ranking.SetText( opponent_data._user_pvp_info.rank.ToString("N0") );

			// Longer ranks get a different scale: above 99999 (six or more digits) uses
			// rank_size[2], 1000 to 99999 uses rank_size[1], and 999 or less uses rank_size[0].
			if( opponent_data._user_pvp_info.rank > 99999 )
			{
				ranking.transform.localScale = UI_PvP.instance.root_ranking.rank_size[2];
			}else if( opponent_data._user_pvp_info.rank > 999 )
			{
				ranking.transform.localScale = UI_PvP.instance.root_ranking.rank_size[1];
			}else{
				ranking.transform.localScale = UI_PvP.instance.root_ranking.rank_size[0];
			}

            // In the editor the SNS lookup is bypassed, and the class icon and server name are
            // used.
            if (Application.isEditor)
            {
                // _class_type is treated as 1-based, so class 1 maps to tex_char[0].
                icon_char.SetTexture(UI_PvP.instance.root_ranking.tex_char[opponent_data._class_type - 1]);
                // The name label is built in three steps: text blocks, then letters, then ellipsis
                // trimming.
                user_name.SetTextBlocks(TextLabel.MakeTextBlocks(opponent_data._name));
                user_name.MakeLetters();
                user_name.SetTextEllipsis();
            }
            else
            {
                // Outside the editor, the name and picture come from the first match in this
                // order: app friend, then the local user, then server data.
                SNSFriend friend = SNSFriends.GetAppFriend(opponent_data._account_id);

                if (friend != null)
				{
					picture.Setup (friend.GetProfileImageUrl (), friend.GetProfileImageFilePath ());

                    user_name.SetTextBlocks(TextLabel.MakeTextBlocks(friend.GetNickname()));
					user_name.MakeLetters();
                    user_name.SetTextEllipsis();
                }
                else if (SNSLocalUser.IsValid() && pro._account_id == MainControl.instance.GetCharModel().char_data.AccountId) //local user
                {
					// Reached when the opponent account is the player's own, so the local SNS
					// profile picture and nickname are shown.
					picture.Setup(SNSLocalUser.GetProfileImageUrl(), SNSLocalUser.GetProfileImageFilePath());
                    user_name.SetTextBlocks(TextLabel.MakeTextBlocks(SNSLocalUser.GetNickname()));
					user_name.MakeLetters();
                    user_name.SetTextEllipsis();
                }
                else
                {
                    icon_char.SetTexture(UI_PvP.instance.root_ranking.tex_char[opponent_data._class_type - 1]);
                    user_name.SetTextBlocks(TextLabel.MakeTextBlocks(opponent_data._name));
					user_name.MakeLetters();
                    user_name.SetTextEllipsis();
                }
            }
        }

        public override void OnSelected()
        {
            // The height target is the same whether the row is selected or not; only the board
            // texture marks the selection, index 1 here and 0 when deselected.
            target_height = item_height;

            board.SetTexture(UI_PvP.instance.root_revenge.board_texs[1]);
        }

        public override void OnDeselected()
        {
            target_height = item_height;

            board.SetTexture(UI_PvP.instance.root_revenge.board_texs[0]);
        }

    }
}

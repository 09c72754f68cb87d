/*
 * A scroll row that shows one user message and takes its board, icon and reward textures from
 * UI_Message by message type. Tapping get opens UI_Message's detail panel for notices and update
 * messages. Other types are confirmed on the server, with the V1 request used when the "item_time"
 * patch is applied. On success the row removes itself from UI_Message and returns its transform to
 * the pool, and send_result reports whether the last confirm succeeded.
 */
using UnityEngine;
using System.Collections;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	// One postbox row: notices open the detail panel, rewards are claimed on the server.
	public class UI_Message_Item : ScrollBoardItem
	{
		public enum Message_Type
		{
			Msg_Notice,
			Msg_Reward,
			Msg_Rp,
			Msg_Update,
		}

		public MeshSprite board;
		public MeshSprite icon;
		public MeshSprite reward_icon;
		public TextLabel txt_title;
		public TextLabel txt_message;
		public ButtonControl btn_get;

		[HideInInspector]
		public bool send_result = false;

		Message_Type msg_type;
		UserMessage user_message;

		void Awake()
		{
			btn_get.SetCallback(gameObject, "OnBtnGet");
		}

		public void Setup(Message_Type type, UserMessage m)
		{
			msg_type = type;
			user_message = m;
			send_result = false;

			// The panel's texture arrays are indexed by Message_Type.
			int idx = (int)type;
			UI_Message ui = UI_Message.instance;
			board.SetTexture(ui.board_texs[idx]);
			icon.SetTexture(ui.msg_icon_texs[idx]);
			// The reward icon shows only for reward and Rp messages, yet its texture is set for
			// every type, so reward_tex needs an entry for each type.
			reward_icon.gameObject.SetActive(type == Message_Type.Msg_Reward || type == Message_Type.Msg_Rp);
			reward_icon.SetTexture(ui.reward_tex[idx]);

			txt_title.SetText((string)m.title);
			txt_message.SetText((string)m.message_text);
		}

		public int GetUserMessageType()
		{
			return (int)(byte)user_message.message_type;
		}

		public IEnumerator SendGetMessage()
		{
			send_result = false;

			JsonDic result = new JsonDic();
			if (VersionConfig.IsPatchApplied("item_time")) {
				yield return GarriNexSandBox.instance.ConfirmUserMessageV1Req((long)user_message.message_uid, result);
			} else {
				yield return GarriNexSandBox.instance.ConfirmUserMessageReq((long)user_message.message_uid, result);
			}

			// On failure the row stays in the list and send_result remains false.
			if (result.GetString("result") != "ok") {
				UI_Popup.Spawn_CommonAlert(result.GetString("result"));
				yield break;
			}

			send_result = true;
			UI_Message.instance.RemoveItem(this);
			Pool.Despawn(transform);
		}

		IEnumerator OnBtnGet(ButtonControl b)
		{
			// Notices and update messages carry nothing to claim; they open the detail panel.
			if (msg_type == Message_Type.Msg_Notice || msg_type == Message_Type.Msg_Update) {
				UI_Message.instance.ui_detail.SetUserMessage(user_message);
				UI_Message.instance.ui_detail.SetRewardItem(null);
				UI_Message.instance.ui_detail.Show();
				yield break;
			}

			InputModule.LayerUp();
			yield return StartCoroutine(SendGetMessage());
			InputModule.LayerDown();
		}
	}
}

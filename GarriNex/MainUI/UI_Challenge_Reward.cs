/*
 * Popup listing either the challenge rewards held in ChallengeModeReward or the PvP reward table
 * from RefPvpReward, built as pooled rows in the scroll board. Show rebuilds the list, fades the
 * PopupPanel in and raises the input layer; Hide lowers that layer and fades out, and OnFadeEnd
 * deactivates the object when the fade-out ends. The get button sends the claim request and
 * rebuilds the challenge list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	// Challenge rewards waiting to be claimed, or the PvP reward table.
	[RequireComponent(typeof(PopupPanel))]
	public class UI_Challenge_Reward : ScrollBoardControl
	{
		public static UI_Challenge_Reward instance;

		public enum RewardType
		{
			Challenge,
			PvP,
		}

		public ButtonControl btn_close;
		public ButtonControl btn_get;
		public UI_Challenge_Reward_Item item_source;
		public Texture[] reward_icon;

		PopupPanel popup_panel;

		void InitSingleton()
		{
			instance = this;
			// Stored as instance, then hidden at once, so it stays invisible until Show.
			gameObject.SetActive(false);
			popup_panel = GetComponent<PopupPanel>();

			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_get.SetCallback(gameObject, "OnBtnGet");
		}

		public void Show(RewardType reward_type)
		{
			Setup(reward_type);
			gameObject.SetActive(true);
			popup_panel.FadeIn();
			// LayerUp runs before SetInputLayer so the popup's controls sit on the new top layer;
			// Hide's LayerDown undoes it.
			InputModule.LayerUp();
			SetInputLayer(transform, InputModule.layer);
		}

		public void Hide()
		{
			InputModule.LayerDown();
			popup_panel.FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
				gameObject.SetActive(false);
		}

		void OnBtnClose(ButtonControl b)
		{
			Hide();
		}

		// Claims every waiting challenge reward at once; the list empties when the server accepts.
		IEnumerator OnBtnGet(ButtonControl b)
		{
			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.GetChallengeModeRewardReq(result);

			if (result.GetString("result") != "ok")
			{
				UI_Popup.Spawn_CommonAlert(result.GetString("result"));
				// On failure the list is left as it was and the popup stays open.
				yield break;
			}

			// Rebuilding also hides the get button when no rows remain.
			Setup(RewardType.Challenge);
		}

		UI_Challenge_Reward_Item MakeItem()
		{
			Transform tr = Pool.Spawn(item_source.transform);
			tr.gameObject.SetActive(true);

			var item = tr.GetComponent<UI_Challenge_Reward_Item>();
			item.owner = this;
			ChildAttachData.AttachToParent(scroll_root, tr.transform);

			return item;
		}

		public void Setup(RewardType reward_type)
		{
			// Old rows are removed before new ones spawn, so calling Setup again never doubles the
			// list.
			HideItem(item_source.transform);
			RemoveAllItems();

			List<UI_Challenge_Reward_Item> list = new List<UI_Challenge_Reward_Item>();
			if (reward_type == RewardType.Challenge)
			{
				foreach (var info in ChallengeModeReward.GetInstance().reward_list)
				{
					var item = MakeItem();
					item.Setup(info);
					list.Add(item);
				}
			}
			else
			{
				foreach (var info in RefPvpReward.GetInstance().GetRewardList(RefPvpReward.RankType.All))
				{
					var item = MakeItem();
					item.Setup(info);
					list.Add(item);
				}
			}
			// Only a non-empty challenge list shows the get button; the PvP table is view-only,
			// e.g. PvP with 5 rows or Challenge with 0 rows both hide it.
			btn_get.gameObject.SetActive(reward_type == RewardType.Challenge && list.Count > 0);

			items = list.ToArray();
			PostBuildItemList();
		}
	}
}

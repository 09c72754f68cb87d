/*
 * Builds a scrolling list of challenge ranking rows from the cached ChallengeRanking data, asking
 * the server first only when need_refresh is set. Setup stores the filter and starts LoadRanks,
 * which clears the old rows, sorts the rank keys, skips non-friends in Friend mode and spawns
 * pooled copies of item_source under scroll_root. Each row keeps its ChallengeModeInfo so its info
 * button can ask UI_Challenge for that player's deck.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	// Challenge ranking tab: all entries or friends only.
	public class UI_Challenge_Ranking : ScrollBoardControl
	{
		public static UI_Challenge_Ranking instance;

		public enum RankType
		{
			All,
			Friend,
		}

		public UI_Challenge_Ranking_Item item_source;

		RankType rank_type;
		/// <summary>
		/// Starts true, so the first Setup always fetches before building rows.
		/// </summary>
		bool need_refresh = true;

		// The next Setup reloads the ranking from the server.
		public void SetRefresh()
		{
			need_refresh = true;
		}

		public void Setup(RankType type)
		{
			rank_type = type;
			StartCoroutine(LoadRanks());
		}

		public override void DeleteItem(ScrollBoardItem item)
		{
			// Rows come from Pool.Spawn, so they go back to the pool here.
			Pool.Despawn(item.transform);
		}

		IEnumerator LoadRanks()
		{
			// The template row is hidden so it serves only as the spawn source and never shows as
			// an entry.
			HideItem(item_source.transform);

			if (need_refresh)
			{
				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.LoadChallengeModeRankingReq(1, result);
				// On any result other than "ok" the coroutine ends before RemoveAllItems, so the
				// old rows stay and need_refresh stays true for a retry on the next Setup.
				if (result.GetString("result") != "ok")
				{
					UI_Popup.Spawn_CommonAlert(result.GetString("result"));
					yield break;
				}
				need_refresh = false;
			}

			RemoveAllItems();

			List<int> ranks = new List<int>(ChallengeRanking.GetInstance()._ranking_data.Keys);
			// Ascending sort puts the lowest rank number at the top, e.g. keys 3, 1, 2 become rows
			// 1, 2, 3.
			ranks.Sort();

			List<UI_Challenge_Ranking_Item> list = new List<UI_Challenge_Ranking_Item>();
			int my_user_uid = GarriNexSandBox.instance.GetGameUserInfo().UserUid;
			foreach (int rank in ranks)
			{
				ChallengeModeInfo info = ChallengeRanking.GetInstance().GetRankingData(rank);
				// Friend mode keeps the player's own row plus any row whose account Friends
				// resolves to a character.
				if (rank_type == RankType.Friend && info.UserUid != my_user_uid
					&& Friends.instance.GetPlayerCharacterByAccountId(info.AccountId) == null)
				{
					continue;
				}

				Transform tr = Pool.Spawn(item_source.transform);
				tr.gameObject.SetActive(true);
				ChildAttachData.AttachToParent(scroll_root, tr);

				UI_Challenge_Ranking_Item item = tr.GetComponent<UI_Challenge_Ranking_Item>();
				item.owner = this;
				item.Setup(info);
				list.Add(item);
			}

			// The item array is replaced as a whole before PostBuildItemList, so only the new rows
			// are laid out.
			items = list.ToArray();
			PostBuildItemList();
		}
	}

	// One challenge ranking row; the info button opens that player's deck.
	public class UI_Challenge_Ranking_Item : ScrollBoardItem
	{
		public TextLabel txt_rank;
		public TextLabel txt_name;
		public TextLabel txt_score;
		public ButtonControl btn_info;

		ChallengeModeInfo rank_data;

		void Awake()
		{
			btn_info.SetCallback(gameObject, "OnBtnInfo");
		}

		public void Setup(ChallengeModeInfo info)
		{
			rank_data = info;
			// "N0" adds group separators, e.g. 12345 shows as 12,345 under a culture that uses
			// commas.
			txt_rank.SetText(info.Rank.ToString("N0"));
			txt_name.SetText(info.PcName);
			txt_score.SetText(info.AccumulatedScore.ToString("N0"));
		}

		void OnBtnInfo(ButtonControl b)
		{
			UI_Challenge.instance.ShowDeckInfo(rank_data.AccountId, rank_data.AccountType, rank_data.PcUid);
		}
	}
}

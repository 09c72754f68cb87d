/*
 * The challenge-mode screen: a singleton popup created on first use, holding a ranking list with
 * tabs, a reward-count badge and two subpanels where only one of boss info or deck info is visible
 * at a time. The instance getter loads the prefab, attaches it to the camera and triggers
 * InitSingleton, which wires the buttons by method name, publishes the ranking component and
 * initializes both subpanels. Show reapplies the stored tab, switches to boss info and starts a
 * server request for the reward list that updates the badge. Hide fades out, and OnFadeEnd
 * deactivates the object once the fade-out ends.
 */
using TelteLor.MiniJSON;
using TelteLor.Scene;
using GarriNex.Popup;
using GarriNex.SandBox;
using TelteLor.UI;
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_Challenge : PopupPanel
	{
		private static UI_Challenge _instance = null;

		public static UI_Challenge instance {
			get {
				if(_instance == null) {
					GameObject go = (GameObject)Instantiate(Resources.Load("ui/UI_Challenge", typeof(GameObject)));
					if(go != null) {
						_instance = go.GetComponent<UI_Challenge>();
						if(_instance != null) {
							MainUI_AttachData.AttachToCamera(_instance);
							go.SetActive(true);
							// InitSingleton is private, so it is reached by name; it deactivates
							// the object again, so the panel stays hidden until Show is called.
							_instance.SendMessage("InitSingleton");
						}
					}
				}
				return _instance;
			}
		}
		
		public MeshSprite back_image;
		public ButtonControl btn_close;
		public ButtonControl btn_reward_info;
		public ButtonControl btn_reward;
		public UI_Challenge_Ranking ranking;
		public UI_Stage_Tab[]		btn_tabs;

		public UI_Challenge_DeckInfo deck_info;
		public UI_Challenge_BossInfo boss_info;

		public TextLabel reward_count;
		
		public Light char_light;

		/// <summary>
		/// Defaults to 0 and is kept between Show calls, so reopening the screen restores the last
		/// tab chosen.
		/// </summary>
		private int 				cur_tab;

		void InitSingleton()
		{
			gameObject.SetActive(false);

			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_reward_info.SetCallback(gameObject, "OnBtnRewardInfo");
			btn_reward.SetCallback(gameObject, "OnBtnReward");

			// Publishes this screen's ranking component through the ranking class's static field.
			UI_Challenge_Ranking.instance = ranking;

			foreach (UI_Stage_Tab tab in btn_tabs)
				tab.SetCallback(gameObject, "OnBtnTab");

			deck_info.Init();
			boss_info.Init();
		}
		
		public void Show() 
		{
			ranking.SetRefresh();

			SetTab(cur_tab);
			
			gameObject.SetActive(true);
			ShowBossInfo();

			StartCoroutine(CheckChallengeModeReward());
			FadeIn();
		}

		System.Collections.IEnumerator CheckChallengeModeReward()
		{
			var result = new JsonDic();
			// The request fills result; any value other than "ok" is shown as an alert and the
			// badge keeps its previous state.
			yield return GarriNexSandBox.instance.GetChallengeModeRewardList(result);
			if (result.GetString("result") != "ok")
			{
				UI_Popup.Spawn_CommonAlert(result.GetString("result"));
				yield break;
			}

			// The badge reads the shared reward list after the request, and is hidden when that
			// list is empty.
			if (ChallengeModeReward.GetInstance().reward_list.Count > 0)
			{
				reward_count.gameObject.SetActive(true);
				reward_count.SetText(ChallengeModeReward.GetInstance().reward_list.Count.ToString());
			}
			else
			{
				reward_count.gameObject.SetActive(false);
			}
		}

		public void Hide()
		{
			boss_info.Hide();
			FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
				gameObject.SetActive(false);
		}

		public void OnBtnClose(ButtonControl b)
		{
			// Closing starts a swipe transition and brings back the shortcut menu, if one exists,
			// before fading out.
			BgManager.instance.Start_Transition(BgManager.Step.Swipe);

			if (UI_MenuShortCut.instance != null)
				UI_MenuShortCut.instance.Show();

			Hide();
		}


		private void SetTab(int t) {
			cur_tab = t;
			
			for (int i = 0; i < btn_tabs.Length; i++) {
				btn_tabs[i].SetSelect(i == cur_tab);
			}
			
			// The tab index is cast straight to RankType, so tab order must match the enum's
			// values: tab_index 2 selects the RankType whose value is 2.
			ranking.Setup((UI_Challenge_Ranking.RankType)cur_tab);
		}

		private void OnBtnTab(UI_Stage_Tab t) {
			SetTab(t.tab_index);
		}

		
		private void OnBtnRewardInfo(ButtonControl b) {
			UI_Challenge_Reward_Info.instance.Show(UI_Challenge_Reward_Info.RewardType.Challenge);
		}
		
		private void OnBtnReward(ButtonControl b) {
			UI_Challenge_Reward.instance.Show(UI_Challenge_Reward.RewardType.Challenge);
		}



		public void ShowDeckInfo(string account_id, string account_type, int pc_uid)
		{
            boss_info.Hide();
			deck_info.Show(account_id, account_type, pc_uid, UI_Challenge_DeckInfo.ShowType.Challenge);
		}


		public void ShowBossInfo()
		{
			// The guardian info root inside the deck panel is hidden directly before the boss
			// panel is shown and the deck panel hidden.
			deck_info.root_guardian_info.gameObject.SetActive(false);
			boss_info.Show();
			deck_info.Hide();
		}



	}
}

/*
 * Fills one achievement row from a record and shrinks it while pressed. Setup keeps the record for
 * GetData and writes the texts and gauge; OnDown and OnUp scale from the size saved in Awake.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	// One achievement row; a completed row shows its claim mark.
	public class UI_Achievement_Item : ScrollBoardItem
	{
		public TextLabel txt_name;
		public TextLabel txt_level;
		public TextLabel txt_desc;
		public TextLabel txt_progress;
		public SpriteGauge gauge;
		public MeshSprite ms_completed;

		/// <summary>
		/// Null until Setup runs, so GetData returns null before then.
		/// </summary>
		UserAchievementData data;
		Vector3 or_scale = Vector3.one;

		void Awake()
		{
			or_scale = transform.localScale;
		}

		public UserAchievementData GetData()
		{
			return data;
		}

		public void Setup(UserAchievementData uad)
		{
			data = uad;

			txt_name.SetText(uad.GetName());
			txt_level.SetText(string.Format("Lv.{0}", uad.sequence));
			txt_desc.SetTextBlocks(uad.GetDesc());
			txt_desc.MakeLetters();

			// Progress is shown capped at the goal, e.g. 9 of 4 shows 4/4.
			int goal = uad.GetGoalCount();
			txt_progress.SetText(string.Format("{0}/{1}", Mathf.Min((int)uad.repeated_count, goal), goal));
			gauge.SetGaugeNow(uad.GetCurrentRatio());

			ms_completed.gameObject.SetActive(uad.IsCompleted());
		}

		public void OnDown()
		{
			// Scaling from the saved size keeps repeated presses from compounding: a scale of 1
			// goes to 0.95 and back to 1.
			transform.localScale = or_scale * 0.95f;
		}

		public void OnUp()
		{
			transform.localScale = or_scale;
		}
	}
}

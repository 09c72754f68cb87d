/*
 * Base class for one tutorial step. Subclasses override Start, Update and End and call EndActor to
 * hand control to the next step, while the helpers forward to UI_Tutorial.instance and look up
 * text ids through RefGameText. Start locks swipe and collision input for the step. End unlocks
 * swipe, hides the tip guide and clears collider filters, and restores collision input only after
 * the last step.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;
using static GarriNex.SandBox.RefTutorial;

namespace GarriNex.MainUI
{
	public class UI_Tutorial_Actor
	{
		public virtual void Start()
		{
			if(BgManager.instance != null)
			{
				BgManager.instance.EnableSwipe(false);
			}

			TelteLor.InputModule.enable_collision = false;
		}

		public virtual void RefreshByTutorialData(RefTutorial_Record tutorial_Data)
		{

		}

		/// <summary>
		/// UI_Tutorial adds this to the saved step when resuming, so a step can send a resume to
		/// another index; 0 keeps the saved step.
		/// </summary>
		public virtual int GetStartOffset()
		{
			return 0;
		}

		public virtual void Update()
		{

		}

		public virtual void End(bool last_actor)
		{
			if(BgManager.instance != null)
			{
				BgManager.instance.EnableSwipe(true);
			}

			HideTipGuide();

			if(last_actor)
			{
				TelteLor.InputModule.enable_collision = true;
			}

			TelteLor.InputModule.col_filters = null;
		}

		public virtual void EndActor()
		{
			UI_Tutorial.instance.MoveNext();
		}

		/// <summary>
		/// An id of 0 shows the guide with no text.
		/// </summary>
		public void ShowTipGuide(int id, Transform tr)
		{
			if(id != 0)
				UI_Tutorial.instance.ShowTipGuide(RefGameText.GetDesc(id), tr);
			else
				UI_Tutorial.instance.ShowTipGuide(tr);
		}

		public void ShowTipGuide(string strmsg, Transform tr)
		{
			UI_Tutorial.instance.ShowTipGuide(strmsg, tr);
		}

		/// <summary>
		/// Besides showing the guide, turns collision input back on and makes this collider the
		/// only entry in the filter; End clears the filter again.
		/// </summary>
		public void ShowTipGuide(int id, Collider c)
		{
			if(id != 0)
				UI_Tutorial.instance.ShowTipGuide(RefGameText.GetDesc(id), c);
			else
				UI_Tutorial.instance.ShowTipGuide(c);

			TelteLor.InputModule.enable_collision = true;
			TelteLor.InputModule.col_filters = new Collider[]{c};
		}

		public void ShowTipGuide(string str, Collider c)
		{
			if(!string.IsNullOrEmpty(str))
				UI_Tutorial.instance.ShowTipGuide(str, c);
			else
				UI_Tutorial.instance.ShowTipGuide(c);

			TelteLor.InputModule.enable_collision = true;
			TelteLor.InputModule.col_filters = new Collider[]{c};
		}

		public void ShowTipGuide(Transform tr)
		{
			UI_Tutorial.instance.ShowTipGuide(tr);
		}

		public void ShowTipGuide(Collider c)
		{
			UI_Tutorial.instance.ShowTipGuide(c);

			TelteLor.InputModule.enable_collision = true;
			TelteLor.InputModule.col_filters = new Collider[]{c};
		}

		public void HideTipGuide()
		{
			UI_Tutorial.instance.HideTipGuide();
		}

		public void ShowSwipeEffect(bool dir_left)
		{
			UI_Tutorial.instance.ShowSwipeEffect(dir_left);
		}

		public void HideSwipeEffect()
		{
			UI_Tutorial.instance.HideSwipeEffect();
		}

		public void ShowNpcMessage(int id)
		{
			UI_Tutorial.instance.ShowNpcMessage(RefGameText.GetDesc(id));
		}

		public void ShowSideMessage(int id, int side)
		{
			UI_Tutorial.instance.ShowSideMessage(RefGameText.GetDesc(id), side);
		}

		public void HideNpcMessage()
		{
			UI_Tutorial.instance.HideNpcMessage();
		}

		public void HideSideMessage()
		{
			UI_Tutorial.instance.HideSideMessage();
		}

		public void ShowSwipeMessage(int id)
		{
			UI_Tutorial.instance.ShowSwipeMessage(RefGameText.GetDesc(id));
		}

		public void HideSwipeMessage()
		{
			UI_Tutorial.instance.HideSwipeMssage();
		}

		public void ShowNpc()
		{
			UI_Tutorial.instance.ShowNpc();
		}

		/// <summary>
		/// A null or empty name falls back to the default NPC texture.
		/// </summary>
		public void ShowNpc(string npc_name)
		{
			if(string.IsNullOrEmpty(npc_name))
				UI_Tutorial.instance.ShowNpc();
			else
				UI_Tutorial.instance.ShowNpc(npc_name);
		}

		public void HideNpc()
		{
			UI_Tutorial.instance.HideNpc();
		}

		/// <summary>
		/// True only when the component has a PopupPanel that is active and no longer fading in; a
		/// missing panel counts as closed.
		/// </summary>
		public bool IsPopupPanel_Opened(Component c)
		{
			PopupPanel pp = c.GetComponent<PopupPanel>();

			if(pp == null)
				return false;

			if(!pp.IsFadingIn() && pp.gameObject.activeSelf)
				return true;

			return false;
		}
	}
}

/*
 * Runs a step-by-step tutorial overlay. One scene instance finds the actor list for the running or
 * newly raised event, starts the actor at the saved step, and advances whenever an actor calls
 * MoveNext. Actors drive the NPC, side, swipe and tip-guide panels and the input locks through the
 * Show/Hide helpers here. Progress is kept in the user's TutorialStep and saved after each
 * advance; when an event's last actor ends, the event is marked guided and the next raised event
 * starts at step 0. InitSingleton must run first, since it sets instance and game_user.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;
using static GarriNex.SandBox.RefTutorial;

namespace GarriNex.MainUI
{
	public class UI_Tutorial : MonoBehaviour
	{
		/// <summary>
		/// A message panel whose root is shown whenever a message is set; the array below is
		/// indexed by side_right or side_left.
		/// </summary>
		[System.Serializable]
		public class SideMsgBoard
		{
			public Transform root;
			public TextLabel txt_msg;

			public void SetActive(bool act)
			{
				root.gameObject.SetActive(act);
			}

			public void ActMsg(string msg)
			{
				SetActive(true);
				txt_msg.SetText(msg);
			}
		};

		public const int side_right = 0;
		public const int side_left = 1;

		public static UI_Tutorial instance;

		public Transform npc_msg_root;
		public TextLabel npc_msg;
		public Transform swipe_msg_root;
		public TextLabel swipe_msg;
		public SideMsgBoard[] side_msg_boards;
		public Animation swipe_effect_left, swipe_effect_right;
		public MeshSprite image_npc;
		public UI_Tutorial_TipGuide tip_guide;

		public AudioClip a_touch;

		/// <summary>
		/// Key of the event whose actors are running; set by GetActors and cleared to an empty
		/// string once that event's last actor ends.
		/// </summary>
		string rized_event;

		UI_Tutorial_Actor[] actors;
		UI_Tutorial_Actor cur_actor;
		GameUser game_user;

		/// <summary>
		/// Index in actors of the running actor; -1 until GetActors first sets it.
		/// </summary>
		int cur_index = -1;

		public string Runing_Event
		{
			get
			{
				return rized_event;
			}
		}

		/// <summary>
		/// Every panel starts hidden so each actor reveals only what it needs; the overlay itself
		/// stays off until StartTutorial calls Show.
		/// </summary>
		public void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
			npc_msg_root.gameObject.SetActive(false);
			swipe_msg_root.gameObject.SetActive(false);

			for(int i=0; i<side_msg_boards.Length; ++i)
			{
				side_msg_boards[i].SetActive(false);
			}

			swipe_effect_left.gameObject.SetActive(false);
			swipe_effect_right.gameObject.SetActive(false);
			image_npc.gameObject.SetActive(false);

			npc_msg_root.gameObject.SetActive(false);

			swipe_msg_root.gameObject.SetActive(false);

			tip_guide.gameObject.SetActive(false);
			tip_guide.Init();


			game_user = GarriNexSandBox.instance.GetGameUserInfo();
		}

		void Start()
		{
		}

		public void Update()
		{
			if(cur_actor != null)
				cur_actor.Update();
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// White blocks are recolored to a fixed near-black tone and every other color becomes red,
		/// so marked words stand out from the plain text.
		/// </summary>
		public TextLabel.TextBlock[] MakeTextBlocks(string text)
		{
			TextLabel.TextBlock[] blocks = TextLabel.MakeTextBlocks(text);

			foreach(TextLabel.TextBlock block in blocks)
			{
				if((Color)block.color == Color.white)
				{
					block.color = new Color(0.15294118f, 0.11372549f, 0.11372549f, 1f);
				}
				else
				{
					block.color = Color.red;
				}
			}

			return blocks;
		}


		public void ShowNpcMessage(string text)
		{
			npc_msg_root.gameObject.SetActive(true);
			npc_msg.SetTextBlocks(MakeTextBlocks(text));
		}

		public void ShowSideMessage(string text, int side)
		{
			side_msg_boards[side].ActMsg(text);
		}

		public void HideNpcMessage()
		{
			npc_msg_root.gameObject.SetActive(false);
		}

		public void HideSideMessage()
		{
			foreach(SideMsgBoard board in side_msg_boards)
				board.SetActive(false);
		}

		public void ShowSwipeMessage(string text)
		{
			swipe_msg_root.gameObject.SetActive(true);
			swipe_msg.SetTextBlocks(MakeTextBlocks(text));
		}

		public void HideSwipeMssage()
		{
			swipe_msg_root.gameObject.SetActive(false);
		}

		public void ShowTipGuide(string text, Transform tr)
		{
			tip_guide.Setup(tr, text);
			tip_guide.gameObject.SetActive(true);
		}

		public void ShowTipGuide(string text, Collider c)
		{
			tip_guide.Setup(c, text);
			tip_guide.gameObject.SetActive(true);
		}

		public void ShowTipGuide(Transform tr)
		{
			tip_guide.Setup(tr, null);
			tip_guide.gameObject.SetActive(true);
		}

		public void ShowTipGuide(Collider c)
		{
			tip_guide.Setup(c, null);
			tip_guide.gameObject.SetActive(true);
		}

		public void HideTipGuide()
		{
			tip_guide.gameObject.SetActive(false);
		}

		public void ShowSwipeEffect(bool dir_left)
		{
			swipe_effect_left.gameObject.SetActive(dir_left);
			swipe_effect_right.gameObject.SetActive(!dir_left);
		}

		public void HideSwipeEffect()
		{
			swipe_effect_left.gameObject.SetActive(false);
			swipe_effect_right.gameObject.SetActive(false);
		}

		/// <summary>
		/// Runs only while the NPC image is hidden, so a later call with another name keeps the
		/// first texture. The first call also puts the main character in quest mode and makes the
		/// main camera follow its "Camera01" and "Camera01.Target" children.
		/// </summary>
		public void ShowNpc(string npc_name)
		{
			if(!image_npc.gameObject.activeSelf)
			{
				image_npc.gameObject.SetActive(true);
				image_npc.SetTexture(npc_name, AssetType.etc);

				CharModel main_char = MainControl.instance.GetCharModel();
				main_char.Start_Quest();

				Transform vcam_tr = main_char.FindChild("Camera01");
				Transform vcam_target = main_char.FindChild("Camera01.Target");

				BgManager.instance.main_camera.SetFollowActionTarget(vcam_tr, vcam_target);
				BgManager.instance.Start_Quest();
			}
		}

		public void ShowNpc()
		{
			if(!image_npc.gameObject.activeSelf)
			{
				image_npc.gameObject.SetActive(true);
				image_npc.SetTexture("npc_03", AssetType.etc);

				CharModel main_char = MainControl.instance.GetCharModel();
				main_char.Start_Quest();

				Transform vcam_tr = main_char.FindChild("Camera01");
				Transform vcam_target = main_char.FindChild("Camera01.Target");

				BgManager.instance.main_camera.SetFollowActionTarget(vcam_tr, vcam_target);
				BgManager.instance.Start_Quest();
			}
		}

		/// <summary>
		/// Undoes ShowNpc, but only if the image was visible: ends background quest mode and
		/// returns the main character to standing.
		/// </summary>
		public void HideNpc()
		{
			if(image_npc.gameObject.activeSelf)
			{
				image_npc.gameObject.SetActive(false);
				BgManager.instance.End_Quest();
				MainControl.instance.GetCharModel().Start_Stand();
			}
		}

		public void SwipeLock(bool enable)
		{
			if(BgManager.instance != null)
			{
				BgManager.instance.EnableSwipe(enable);
			}
		}

		/// <summary>
		/// Passing true turns collision input off; passing false turns it back on and also clears
		/// any collider filter.
		/// </summary>
		public void LockInput(bool enable)
		{
			InputModule.enable_collision = !enable;

			if(InputModule.enable_collision)
			{
				InputModule.col_filters = null;
			}
		}

		public void SetLockInputByFilter(Collider[] filter)
		{
			InputModule.col_filters = filter;
		}

		/// <summary>
		/// Resumes the running event at the saved TutorialStep when it has actors. Otherwise resets
		/// the step to 0, takes the next raised event, marks it opened, saves step 0 and returns
		/// its actors. Returns null when no event is raised. Sets rized_event and cur_index as a
		/// side effect.
		/// </summary>
		public UI_Tutorial_Actor[] GetActors()
		{
			UI_Tutorial_Actor[] actors = null;

			rized_event = UserGameFunction.instance.GetRuningEvent();

			if(!string.IsNullOrEmpty(rized_event))
			{
				actors = UI_Tutorial_ActorDatas.GetEventActor(rized_event);

				if(actors != null)
				{
					cur_index = game_user.TutorialStep;
					return actors;
				}
			}

			game_user.TutorialStep = cur_index = 0;

			int event_id;
			rized_event = UserGameFunction.instance.GetRizedEvent(out event_id);

			if(!string.IsNullOrEmpty(rized_event))
			{
				UserGameFunction.instance.EventGuideStateChanged(rized_event, UserGameProfile.ContentEventState.OPENED);
				AppControl.instance.SaveTutorialStep(cur_index);
				return UI_Tutorial_ActorDatas.GetEventActor(rized_event);
			}

			return null;
		}

		public void InitEnvState()
		{
			BgManager.HideMainHud();
			BgManager.HideMainHud_Bottom();

			BgManager.instance.RefreshSwipeState();
			BgManager.instance.RefreshColliderState();

			BgManager.ShowMainHud();
			BgManager.ShowMainHud_Bottom();
		}

		public void StartTutorial()
		{
			if(gameObject.activeSelf)
				return;

			Show();
			StartCoroutine(Check_n_StartTutorial());
		}

		/// <summary>
		/// Hides the overlay and stops when there is nothing to run. A saved step at or past the
		/// end means the event was finished, so it is marked guided and the next event starts at 0.
		/// Otherwise the saved actor's start offset shifts the index; for example, a saved step of
		/// 3 with an offset of -2 starts actor 1.
		/// </summary>
		public IEnumerator Check_n_StartTutorial()
		{
			if(UI_Chat.instance.root.gameObject)
				UI_Chat.instance.OnBtnMinus(null);

			actors = GetActors();

			if(actors == null)
			{
				Hide();
				yield break;
			}

			if(cur_index >= actors.Length)
			{
				UserGameFunction.instance.EventGuideStateChanged(rized_event, UserGameProfile.ContentEventState.isGuided);
				rized_event = "";
				game_user.TutorialStep = cur_index = 0;
				actors = null;
				actors = GetActors();

				AppControl.instance.SaveTutorialStep(cur_index);

				if(actors != null)
				{
					cur_actor = actors[cur_index];
					cur_actor.Start();
				}
				else
				{
					Hide();
					yield break;
				}
			}
			else
			{
				cur_index += actors[cur_index].GetStartOffset();
				cur_actor = actors[cur_index];
				cur_actor.Start();
			}

			Show();
		}

		/// <summary>
		/// Ends the current actor first and tells it whether it is the last; with 4 actors and
		/// cur_index 3 it receives true. If more actors remain, the index advances and is stored
		/// and saved. Otherwise the event is marked guided, the step resets to 0 and the next
		/// event's actors start, or the overlay hides when there are none.
		/// </summary>
		public void MoveNext()
		{
			if(cur_actor != null)
				cur_actor.End(cur_index+1 >= actors.Length);

			if(cur_index +1 < actors.Length)
			{
				++cur_index;
				game_user.TutorialStep = cur_index;
				cur_actor = actors[cur_index];
				cur_actor.Start();
				AppControl.instance.SaveTutorialStep(cur_index);
			}
			else
			{
				UserGameFunction.instance.EventGuideStateChanged(rized_event, UserGameProfile.ContentEventState.isGuided);
				game_user.TutorialStep = cur_index = 0;
				cur_actor = null;
				rized_event = "";

				actors = GetActors();
				AppControl.instance.SaveTutorialStep(cur_index);

				if(actors != null)
				{
					cur_actor = actors[cur_index];
					cur_actor.Start();
				}
				else
				{
					cur_actor = null;
					Hide();
				}
			}
		}
	}
}

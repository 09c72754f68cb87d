/*
 * Shows a speech bubble of monster lines anchored to a FieldMonster's screen position. With step
 * 0, the bubble follows the monster every frame and raises the input layer. It advances a line on
 * each touch up or, in auto-select mode, every 3 seconds, and after the last line it hides and
 * reports the step to FieldControl. Any other step keeps the monster's position from Show and
 * hides after 3.5 seconds.
 */
using UnityEngine;
using System.Collections;

using GarriNex;
using TelteLor;
using TelteLor.UI;

namespace GarriNex.Field
{
	public class UI_MonsterSpeech : PopupPanel
	{
		public static UI_MonsterSpeech instance = null;

		public TextLabel message;

		private int msg_index;
		private string[] msgs;

		private float z_depth = 0;
		
		private Transform target_tr = null;

		private Transform tr = null;
		private Vector3 target_pos;

		private Vector3 message_init_pos;

		// 0 : battle start
		private int step = 0;

		// 탭해서 넘기지 않을 경우
		private float auto_end_time = 0;

		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
			// Screen-space depth of the panel, kept so UpdatePosition can project the monster to
			// the screen and back at this depth.
			z_depth = Camera.main.WorldToScreenPoint(transform.position).z;
			message_init_pos = message.transform.localPosition;
		}

		public void 
			OnDestroy()
		{
			instance = null;
		}

		public void Show(FieldMonster m, string[] ms, int s)
		{
			tr = transform;

			target_tr = m.transform;
			msgs = ms;
			msg_index = 0;
			// ms must hold at least one line, since the first line is shown immediately.
			message.SetText(msgs[msg_index]);
			
			step = s;

			target_pos = m.transform.position;

			UpdatePosition ();
			gameObject.SetActive(true);
			FadeIn();

			if (step == 0)
			{
				if (UI_SelectBattleEnv.instance.IsAutoSelect)
				{
					auto_end_time = Time.time + 3;
				}
				else
				{
					auto_end_time = 0;
				}
				InputModule.LayerUp ();
			}
			else
			{
				StartCoroutine (AutoHide ());
			}
		}

		IEnumerator AutoHide()
		{
			yield return new WaitForSeconds (3.5f);
			Hide ();
		}

		public void Hide()
		{
			if (step == 0)
			{
				InputModule.LayerDown ();
			}
			FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}

		public void UpdatePosition()
		{
			if (target_tr != null)
			{
				Vector3 screen_pos = Camera.main.WorldToScreenPoint (target_pos);
				screen_pos.z = z_depth;
				Vector3 utility_pos = Camera.main.ScreenToWorldPoint (screen_pos);
				tr.position = utility_pos;

				// 텍스트상자 크기를 재고 회전하기 힘드니, 스케일을 왼쪽 기준으로 키운다고 생각하고 오른쪽 좌표를 안쪽으로 당겨주자.
				Vector3 total_begin = message.GetTotalBegin ();
				Vector3 total_end = message.GetTotalEnd ();
				Vector3 person_t_size = total_end - total_begin;

				Transform mt = message.transform;
				// The shift equals the text's width times its x scale, so a 2-unit-wide text at
				// scale 1.5 moves 3 units left of message_init_pos.
				mt.localPosition = message_init_pos + new Vector3 (-person_t_size.x * mt.localScale.x, 0, 0);
			}
		}

		// Update is called once per frame
		public override void Update ()
		{
			base.Update();

			if (target_tr != null)
			{
				if (step == 0)
				{
					target_pos = target_tr.position;
				}

				UpdatePosition ();

				if (step == 0)
				{
					if ((InputModule.SingleTouchUp () != null) || 
						(auto_end_time != 0 && Time.time >= auto_end_time))
					{
						TelteLor.Audio.SoundEffectModule.PlayDefaultButtonTouch ();

						msg_index++;
						if (msg_index >= msgs.Length)
						{
							// Clearing target_tr stops all further processing in Update, so the
							// end is reported to FieldControl once.
							target_tr = null;
							Hide ();

							FieldControl.instance.OnMonsterSpeechEnd (step);
						}
						else
						{
							message.SetText (msgs [msg_index]);
							if (auto_end_time != 0)
							{
								auto_end_time = Time.time + 3;
							}
						}
					}
				}
			}
		}
	}
}

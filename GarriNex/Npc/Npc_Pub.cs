/*
 * Runs the pub NPC's idle loop: stand01 for a random 2 to 3 seconds, then a queued stand02 for the
 * time CrossFadeQueued returns, then back to stand01.
 */
using UnityEngine;
using TelteLor.Scene;

namespace GarriNex.Npc
{
	[RequireComponent(typeof(RigManager))]
	[RequireComponent(typeof(AniModule))]
	public class Npc_Pub : MonoBehaviour
	{
		public enum Step
		{
			Stand = 0,
			Idle,
		}

		/// <summary>
		/// step starts at Stand and step_end_time at 0, so the first Update switches to Idle at
		/// once.
		/// </summary>
		Step step;
		float step_end_time;

		Animation ani;
		AniModule ds_ani;

		void Start()
		{
			// stand01 plays through the legacy Animation component, while stand02 is queued
			// through AniModule.
			ani = animation;
			ds_ani = GetComponent<AniModule>();
		}
	
		void Update()
		{
			switch (step)
			{
			case Step.Stand: Process_Stand(); break;
			case Step.Idle: Process_Idle(); break;
			}
		}

		public void Start_Stand()
		{
			step = Step.Stand;
			step_end_time = Time.time + Random.Range(2f, 3f);
		}

		public void Process_Stand()
		{
			if (Time.time >= step_end_time)
			{
				Start_Idle();
			}
			else
			{
				ani.CrossFade("stand01", 0.1f);
			}
		}

		public void Start_Idle()
		{
			step = Step.Idle;
			step_end_time = Time.time + ds_ani.CrossFadeQueued("stand02", 0.05f);
		}

		public void Process_Idle()
		{
			if (Time.time >= step_end_time)
			{
				Start_Stand();
			}
		}
	}	
}

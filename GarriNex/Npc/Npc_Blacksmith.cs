/*
 * Loops the blacksmith NPC between stand01, held for a random 1 to 2 seconds, and a queued stand02
 * that lasts as long as CrossFadeQueued reports, then returns to stand01. Animation events named
 * "hit" play the firework and the event's sound only while the background is swiped to the
 * blacksmith section or is in the enchant step.
 */
using UnityEngine;
using TelteLor.Scene;
using TelteLor.Audio;
using GarriNex.MainUI;
using TelteLor;

namespace GarriNex.Npc
{
	[RequireComponent(typeof(RigManager))]
	[RequireComponent(typeof(AniModule))]

	public class Npc_Blacksmith : MonoBehaviour
	{
		public ParticleSystem firework;

		AniModule ds_ani;
		
		enum Step
		{
			Stand = 0,
			Idle,
		}
		
		Step step;
		float step_end_time;
		
		void Awake()
		{
			ds_ani = GetComponent<AniModule>();
			// step_end_time is still 0 here, so the first Update moves straight to Idle.
			step = Step.Stand;
		}
		
		// Use this for initialization
		void Start()
		{
		}
		
		// Update is called once per frame
		void Update()
		{
			switch (step)
			{
			case Step.Stand: Process_Stand(); break;
			case Step.Idle: Process_Idle(); break;
			}
		}
		
		void Start_Stand()
		{
			step = Step.Stand;
			step_end_time = Time.time + Random.Range(1f, 2f);
		}
		
		void Process_Stand()
		{
			if (Time.time >= step_end_time)
			{
				Start_Idle();
			}
			else
			{
				// The stand01 crossfade is requested every frame until the timer runs out.
				ds_ani.ani.CrossFade("stand01", 0.1f);
			}
		}
		
		void Start_Idle()
		{
			step = Step.Idle;
			// The value returned by CrossFadeQueued is added to the current time to set when Idle
			// ends.
			step_end_time = Time.time + ds_ani.CrossFadeQueued("stand02", 0.05f);
		}

		void Process_Idle()
		{
			if (Time.time >= step_end_time)
			{
				Start_Stand();
			}
		}

		void OnDSAni_Event(AniModule.EventInstance ei)
		{
			if ((BgManager.instance.GetStep() == BgManager.Step.Swipe && 
				BgManager.instance.GetSwipeSectionPos() == SectionPos.Blacksmith) ||
				BgManager.instance.GetStep() == BgManager.Step.Enchant)
			{
				if (ei.key.name == "hit")
				{
					firework.Play();
					SoundEffectModule.Play(ei.key.u_audio);
				}
			}
		}
	}
}

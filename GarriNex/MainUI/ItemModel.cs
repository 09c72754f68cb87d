/*
 * Plays an item model's animations through a per-frame state machine: Update calls the Process
 * method for the current step, and each Start method sets step and step_end_time, the deadline
 * that Process compares with Time.time. Stand plays "stand" for a random 2–3 seconds and then
 * begins a new stand period. Appear and Destroy queue a clip on the AniModule and end 0.1 s before
 * it does, moving on to Stand or destroying the object. CreateModel separately loads and clones an
 * asset into an AssetLoadResult and activates the clone.
 */
using UnityEngine;
using System.Collections;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	[RequireComponent(typeof(RigManager))]
	[RequireComponent(typeof(AniModule))]
	public class ItemModel : MonoBehaviour 
	{
		private enum Step
		{
			Stand,
			Idle,
			Appear,
			Destroy,
		}

		private AniModule ds_ani = null;
		public string destroy_ani_name = "destroy";
		 
		/// <summary>
		/// Starts as Stand with step_end_time 0, so the first Update at once begins a new 2–3 s
		/// stand period.
		/// </summary>
		private Step step;
		private float step_end_time;
		private float ani_end_time;

		void Awake()
		{
			ds_ani = GetComponent<AniModule>();
		}

		// Use this for initialization
		void Start()
		{}

		// Update is called once per frame
		void Update()
		{
			switch(step)
			{
				case Step.Stand:
					Process_Stand();
					break;
				case Step.Idle:
					Process_Idle();
					break;
				case Step.Appear:
					Process_Appear();
					break;
				case Step.Destroy:
					Process_Destory();
					break;
			}
		}

		public static IEnumerator CreateModel(string obj_path, AssetLoadResult ar)
		{
			// Load_n_Clone fills ar, and the caller reads the clone from ar.obj_result.
			yield return AssetManager.Load_n_Clone(obj_path, AssetType.etc, ar);
			if(ar.obj_result == null)
			{
				yield break;
			}

			GameObject new_obj = ar.obj_result as GameObject;
			if(new_obj == null)
			{
				yield break;
			}
			
			new_obj.SetActive(true);
		}

		public void Start_Stand()
		{
			step = Step.Stand;
			// Example: at Time.time 10 the deadline falls between 12 and 13.
			step_end_time = Time.time + Random.Range(2.0f, 3.0f);
		}

		private void Process_Stand()
		{
			if(Time.time >= step_end_time)
			{
				Start_Idle();
				return;
			}

			animation.CrossFade("stand", 0.1f);
		}

		private void Start_Idle()
		{
			Start_Stand();
		}

		private void Process_Idle()
		{
			if(Time.time >= step_end_time)
			{
				Start_Stand();
			}
		}

		public void Start_Appear()
		{
			step = Step.Appear;

			// Covers a call that arrives before Awake has cached the module.
			if(ds_ani == null)
			{
				ds_ani = GetComponent<AniModule>();
			}
			// The returned clip length is added as seconds. Length 1.5 at time 10 gives a deadline
			// of 11.4, so the next step begins 0.1 s before the clip ends.
			step_end_time = Time.time + ds_ani.CrossFadeQueued("appear") - 0.1f;
		}

		private void Process_Appear()
		{
			if(Time.time >= step_end_time)
			{
				Start_Stand();
			}
		}

		public void Start_Destroy()
		{
			step = Step.Destroy;

			step_end_time = Time.time + ds_ani.CrossFadeQueued(destroy_ani_name) - 0.1f;
		}

		private void Process_Destory()
		{
			if(Time.time >= step_end_time)
			{
				Destroy(gameObject);
			}
		}
	}
}

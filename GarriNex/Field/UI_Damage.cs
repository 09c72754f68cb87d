/*
 * Shows a floating number or text at a world position and destroys itself once its animation step
 * ends. The static Spawn_* helpers load a prefab from Resources, place it, and call SetupSingle or
 * SetupSingleText. SetupOverlap and AddValue instead build a running total through the Start, Plus
 * and End steps. Update destroys the object once a SingleEffect or End step's time has passed, and
 * after Plus it switches to End and plays the closing clip. LateUpdate turns the object each frame
 * toward the main camera around the vertical axis only.
 */
using UnityEngine;
using System.Collections;

namespace GarriNex.Field {
	public class UI_Damage : MonoBehaviour {

		public TelteLor.UI.TextLabel text_label;
		public TelteLor.UI.TextLabel text_damage_type;
		
		/// <summary>
		/// Localized labels looked up on the first SetupSingle that has a damage-type label, then
		/// shared by every instance.
		/// </summary>
		private static string strong_text = null;
		private static string weak_text;

		[System.Serializable]
		public class AniData
		{
			public TelteLor.Scene.AniModule ani ;
			public AnimationClip[] clips ;
		}

		public AniData[] anis ;

		private Transform tr ;

		/// <summary>
		/// Start has no timeout in Update, so after SetupOverlap the object stays until AddValue
		/// moves it to Plus.
		/// </summary>
		private enum Step
		{
			SingleEffect = 0 ,
			Start = 1 ,
			Plus ,
			End	
		}
		
		private Step step ;
		/// <summary>
		/// Absolute Time.time at which the current step is over.
		/// </summary>
		private float step_end_time ;
		private int cur_value ;
		

		void Start () 
		{
			// Cached for LateUpdate, which rotates it every frame.
			tr = transform;
		}
		
		void Update () 
		{
			if( step == Step.SingleEffect || step == Step.End )
			{
				if( Time.time >= step_end_time )
				{
					Destroy(gameObject);
				}
			}
			else 
			if( step == Step.Plus )
			{
				if( Time.time >= step_end_time )
				{
					step = Step.End ;
					// The end time becomes the closing clip's time from now, after which the End
					// branch destroys the object.
					step_end_time = Time.time + PlayAni(3) ;
				}
			}
		}

		public void SetupSingle(int value, byte damage_type)
		{
			step = Step.SingleEffect ;
			step_end_time = Time.time + PlayAni(0) ;

			// "N0" groups thousands by the current culture, so 12345 shows as "12,345" under
			// en-US.
			if( text_label != null ) text_label.SetText( value.ToString("N0") );

			if(text_damage_type != null)
			{
				// The table is queried only while the cached string is still null.
				if(strong_text == null)
				{
					strong_text = TelteLor.UI.MultiLangTable.GetString("BATTLE_STRONG");
				}

				if(weak_text == null)
				{
					weak_text = TelteLor.UI.MultiLangTable.GetString("BATTLE_WEAK");
				}

				// A damage_type matching none of the cases leaves the label's current text
				// unchanged.
				switch(damage_type)
				{
				case (byte)enum_damage_text_type.normal:
					text_damage_type.SetText(string.Empty);
					break;
				case (byte)enum_damage_text_type.up:
					text_damage_type.SetText(strong_text);
					break;
				case (byte)enum_damage_text_type.down:
					text_damage_type.SetText(weak_text);
					break;
				}
			}

			cur_value = value ;			
		}

		public void SetupSingleText(string t)
		{
			step = Step.SingleEffect ;
			step_end_time = Time.time + PlayAni(0) ;

			if( text_label != null ) text_label.SetText( t );
	 
			cur_value = 0;			
		}

		/// <summary>
		/// Queues the clip on every AniModule with no fade and returns the largest value
		/// CrossFadeQueued reports, never below 0. Callers add it to Time.time as the step's end,
		/// so with no anis the step ends on the next Update.
		/// </summary>
		public float PlayAni( int clip_index )
		{
			float t = 0 ;
			foreach( var a in anis )
			{
				float lt = a.ani.CrossFadeQueued(a.clips[clip_index].name, 0);
				if( lt >= t )
				{
					t = lt ;
				}
			}

			return t ;
		}

		public void SetupOverlap(int value)
		{
			step = Step.Start ;
			step_end_time = Time.time + PlayAni(1);
	
			if( text_label != null ) text_label.SetText( value.ToString("N0") );
			cur_value = value ;
		}

		/// <summary>
		/// Adds to the total and replays clip 2. Unless is_last is true, the end is pushed 100
		/// seconds out so the next call comes before the switch to End. For example, 120 followed
		/// by AddValue(30, false) shows 150 and waits; AddValue(20, true) then shows 170 and moves
		/// to End when clip 2 finishes.
		/// </summary>
		public void AddValue(int value, bool is_last)
		{
			cur_value += value ;
			if( text_label != null ) text_label.SetText( cur_value.ToString("N0") );
			step = Step.Plus ;
			step_end_time = Time.time + PlayAni(2);
			if( is_last == false ) 
				step_end_time += 100f ;
		}

		void LateUpdate()
		{
			// Keeps only the yaw of a rotation pointing back along the camera's view, so the
			// object turns toward the camera while staying upright.
			Quaternion rotation = Quaternion.LookRotation(-Camera.main.transform.forward);
			tr.rotation = Quaternion.Euler(0, rotation.eulerAngles.y, 0);
		}

		public static void Spawn_SkillGarriNex(Vector3 pos)
		{
			// Each helper runs its coroutine on AppControl.instance, so it can be started from a
			// static method without any UI_Damage in the scene.
			AppControl.instance.StartCoroutine( _Spawn_SkillGarriNex(pos) );
		}

		public static IEnumerator _Spawn_SkillGarriNex(Vector3 pos)
		{
			var new_o = (GameObject)Instantiate(Resources.Load("etc/ui/UI_Skill_Upgrade_Text", typeof(GameObject)));
			if( new_o == null ) yield break ;

			new_o.gameObject.SetActive( true );
			new_o.transform.position = pos;
			UI_Damage script = new_o.GetComponent<UI_Damage>();
			script.SetupSingle(0, (byte)enum_damage_text_type.normal);
		}

		public static void Spawn_HealHp(Vector3 pos, int hp)
		{
			AppControl.instance.StartCoroutine( _Spawn_HealHp(pos, hp) );
		}

		public static IEnumerator _Spawn_HealHp(Vector3 pos, int hp)
		{
			// Negative amounts are shown with the plain damage prefab instead of the heal prefab.
			if( hp < 0 ){
				AppControl.instance.StartCoroutine( _Spawn_Normal(pos, hp, (byte)enum_damage_text_type.normal) );
				yield break ;
			}
			var new_o = (GameObject)Instantiate(Resources.Load("etc/ui/UI_heal_hp", typeof(GameObject)));
			if( new_o == null ) yield break ;

			new_o.gameObject.SetActive( true );
			new_o.transform.position = pos;
			UI_Damage script = new_o.GetComponent<UI_Damage>();
			script.SetupSingle(hp, (byte)enum_damage_text_type.normal);
		}
		
		public static void Spawn_ChargeShield(Vector3 pos, int sh)
		{
			AppControl.instance.StartCoroutine( _Spawn_ChargeShield(pos, sh) );
		}

		public static IEnumerator _Spawn_ChargeShield(Vector3 pos, int sh)
		{
			// As with healing, a negative amount falls back to the plain damage prefab.
			if( sh < 0 ){
				AppControl.instance.StartCoroutine( _Spawn_Normal(pos, sh, (byte)enum_damage_text_type.normal) );
				yield break ;
			}
			var new_o = (GameObject)Instantiate(Resources.Load("etc/ui/UI_heal_shield", typeof(GameObject)));
			if( new_o == null ) yield break ;

			new_o.gameObject.SetActive( true );
			new_o.transform.position = pos;
			UI_Damage script = new_o.GetComponent<UI_Damage>();
			script.SetupSingle(sh, (byte)enum_damage_text_type.normal);
		}
		
		public static void Spawn_Defence(Vector3 pos)
		{
			AppControl.instance.StartCoroutine( _Spawn_Defence(pos) );
		}

		public static IEnumerator _Spawn_Defence(Vector3 pos)
		{
			var new_o = (GameObject)Instantiate(Resources.Load("etc/ui/UI_Damage_protact", typeof(GameObject)));
			if( new_o == null ) yield break ;

			new_o.gameObject.SetActive( true );
			new_o.transform.position = pos;
			UI_Damage script = new_o.GetComponent<UI_Damage>();
			// The marker prefabs take no value; SetupSingle writes "0" into text_label only if the
			// prefab has one.
			script.SetupSingle(0, (byte)enum_damage_text_type.normal);
		}

		public static void Spawn_Miss(Vector3 pos)
		{
			AppControl.instance.StartCoroutine( _Spawn_Miss(pos) );
		}

		public static IEnumerator _Spawn_Miss(Vector3 pos)
		{
			var new_o = (GameObject)Instantiate(Resources.Load("etc/ui/UI_Damage_Miss", typeof(GameObject)));
			if( new_o == null ) yield break ;
			
			new_o.gameObject.SetActive( true );
			new_o.transform.position = pos;
			UI_Damage script = new_o.GetComponent<UI_Damage>();
			script.SetupSingle(0, (byte)enum_damage_text_type.normal);
		}

		public static void Spawn_NoBarrier(Vector3 pos)
		{
			AppControl.instance.StartCoroutine( _Spawn_NoBarrier(pos) );
		}

		public static void Spawn_Resist(Vector3 pos)
		{
			AppControl.instance.StartCoroutine( _Spawn_Resist(pos) );
		}

		public static IEnumerator _Spawn_NoBarrier(Vector3 pos)
		{
			var new_o = (GameObject)Instantiate(Resources.Load("etc/ui/UI_Damage_nobarrier", typeof(GameObject)));
			if( new_o == null ) yield break ;
			
			new_o.gameObject.SetActive( true );
			new_o.transform.position = pos;
			UI_Damage script = new_o.GetComponent<UI_Damage>();
			script.SetupSingle(0, (byte)enum_damage_text_type.normal);
		}

		public static IEnumerator _Spawn_Resist(Vector3 pos)
		{
			var new_o = (GameObject)Instantiate(Resources.Load("etc/ui/UI_Damage_immunity", typeof(GameObject)));
			if( new_o == null ) yield break ;
			
			new_o.gameObject.SetActive( true );
			new_o.transform.position = pos;
			UI_Damage script = new_o.GetComponent<UI_Damage>();
			script.SetupSingle(0, (byte)enum_damage_text_type.normal);
		}

		public static void Spawn_Normal(Vector3 pos, int damage, byte damage_type)
		{
			AppControl.instance.StartCoroutine( _Spawn_Normal(pos, damage, damage_type) );
		}

		public static IEnumerator _Spawn_Normal(Vector3 pos, int damage, byte damage_type)
		{
			var new_o = (GameObject)Instantiate(Resources.Load("etc/ui/UI_Damage_Normal", typeof(GameObject)));
			if( new_o == null ) yield break ;
			
			new_o.gameObject.SetActive( true );
			new_o.transform.position = pos;
			UI_Damage script = new_o.GetComponent<UI_Damage>();
			script.SetupSingle(damage, damage_type);
		}

		public static void Spawn_AttackEnd(Vector3 pos)
		{
			AppControl.instance.StartCoroutine(_Spawn_AttackEnd(pos));
		}

		public static IEnumerator _Spawn_AttackEnd(Vector3 pos)
		{
			var new_o = (GameObject)Instantiate(Resources.Load("etc/ui/UI_Damage_Normal", typeof(GameObject)));

			if(new_o == null) yield break;

			new_o.gameObject.SetActive(true);
			new_o.transform.position = pos;
			UI_Damage script = new_o.GetComponent<UI_Damage>();
			// Fixed text replaces the number, and the stored value is reset to 0.
			script.SetupSingleText("Attack End!");
		}
		
		public static void Spawn_Critical(Vector3 pos, int damage, byte damage_type)
		{
			AppControl.instance.StartCoroutine( _Spawn_Critical(pos, damage, damage_type) );
		}

		public static IEnumerator _Spawn_Critical(Vector3 pos, int damage, byte damage_type)
		{
			// Same path as a normal hit, but with the critical prefab and its own clips.
			var new_o = (GameObject)Instantiate(Resources.Load("etc/ui/UI_Damage_Critical", typeof(GameObject)));
			if( new_o == null ) yield break ;
			
			new_o.gameObject.SetActive( true );
			new_o.transform.position = pos;
			UI_Damage script = new_o.GetComponent<UI_Damage>();
			script.SetupSingle(damage, damage_type);
		}
	}
}

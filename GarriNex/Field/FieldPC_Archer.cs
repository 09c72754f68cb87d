/*
 * Runs an archer's attack in field battle. Start_Attack picks the parsed attack expression whose
 * ani_name matches the skill's resource name, and its attack type selects one of four
 * Start/Process pairs. Start_Attack runs once per attack to set end times and spawn the effect.
 * Process_Attack then runs each frame; movement is scaled by Time.deltaTime, and each branch calls
 * Start_AttackEnd once its timers, arrow count or movement are done. LoadSkillDatas fills
 * attack_expressions and must finish before any attack. The fields ae_data, e_data, the two end
 * times and the step carry state between the Start and Process calls.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Effect;

namespace GarriNex.Field
{

//----------------------------------------------------------------------------------------------------------------

public class FieldPC_Archer : FieldPC {
	public enum AttackType{
		ShootArrow,
		ApproachingAttack,
		DropArrow,
		UseBuff
	}

	private enum ApproachingAttack_Step{
		MoveTo,
		Attack,
		Return,
		BackToStand
	}

	[Serializable]
	public class AttackExpression{
		public string ani_name;

		public float attack_distance = 3.5f;
		public float attack_move_speed = 15.0f;

		public int ref_skill_id;
		public int combo_level;

		public string eff_replace_keep;
		public string eff_replace_hit;

		public AttackType attack_type;
		public GameObject effect_data;

		public AttackExpression(){}

		/// <summary>
		/// True only for UseBuff and DropArrow. For these types, Event_Custom ends the attack
		/// immediately on the "turn_jongryo" event.
		/// </summary>
		public bool CanEarlyAttackEnd(){
			return attack_type==AttackType.UseBuff || attack_type==AttackType.DropArrow;
		}

		/// <summary>
		/// Coroutine. Enum.Parse throws if attack_type names no member of AttackType. The effect is
		/// loaded only when the field is not the literal string "null". A failed load logs an error
		/// and leaves effect_data null. The numeric fields always overwrite the 3.5 and 15.0
		/// defaults.
		/// </summary>
		public IEnumerator Parse(JsonDic dic){
			ani_name = dic.GetString("ani_name");
			ref_skill_id = dic.GetInt("ref_skill_id");
			combo_level = dic.GetInt("combo_level");
			attack_type = (AttackType)Enum.Parse(typeof(AttackType),dic.GetString("attack_type"));
			string es = dic.GetString("effect_data");
			if(es!="null"){
				AssetLoadResult ar = new AssetLoadResult();
				// The ".prefab" suffix is stripped before the name is passed to the loader.
				yield return AssetManager.LoadCharEffectData(es.Replace(".prefab",string.Empty),2,ar);
				if(ar.obj_result!=null){
					effect_data = ar.obj_result as GameObject;
				}else{
					Debug.LogError("can't load effect data : "+es);
				}
			}

			attack_distance = (float)dic.GetDouble("attack_distance");
			attack_move_speed = (float)dic.GetDouble("attack_move_speed");
			eff_replace_keep = dic.GetString("eff_replace_keep");
			eff_replace_hit = dic.GetString("eff_replace_hit");
		}
	}

	public AttackExpression[] attack_expressions;

	/// <summary>
	/// When the attack clip has finished, less its blend time. Past this point the ready animation
	/// is shown.
	/// </summary>
	float attack_step_end_time;
	/// <summary>
	/// When the spawned effect's animation_length runs out. ShootArrow, DropArrow and UseBuff end
	/// on this time.
	/// </summary>
	float attack_step_end_time_2;
	AttackExpression ae_data;

	/// <summary>
	/// Set to the number of shooter children at spawn and reduced by Effect_FlyEnd. ShootArrow does
	/// not end while this is above zero.
	/// </summary>
	int remain_arrow_count;
	Effect_BasicParam e_data;

	ApproachingAttack_Step aa_step;
	/// <summary>
	/// Recorded in Start_Attack so the approach can run back to where the attack began.
	/// </summary>
	Vector3 attack_start_pos;
	Vector3 attack_target_pos;

//----------------------------------------------------------------------------------------------------------------

public AttackExpression FindAttackExpression(SkillActive s,int combo_level)
{
	// The first entry whose ani_name equals the skill's resource name wins. combo_level is used
	// only in the error text.
	foreach(AttackExpression e in attack_expressions){
		if(e.ani_name==s.GetResObj()){
			return e;
		}
	}

	Debug.LogError("can't find attack expression : id["+s.GetSkillID()+"] combo["+combo_level+"]");
	// Fallback is the first expression, so an empty array throws here.
	return attack_expressions[0];
}

Vector3 CalcAttackDistance(float distance)
{
	// The offset is along x only, and its sign follows the facing scale. For example, distance 3.5
	// with localScale.x −1 gives (−3.5, 0, 0).
	return new Vector3(distance * tr.localScale.x,0.0f,0.0f);
}

//----------------------------------------------------------------------------------------------------------------

public override float Start_Attack(SkillActive s, BattleObject tbo)
{
	base.Start_Attack(s,tbo);
	attack_start_pos = cur_pos;

	ae_data = FindAttackExpression(s,1);
	switch(ae_data.attack_type){
	case AttackType.ShootArrow:
		Start_ShootArrow(); break;
	case AttackType.ApproachingAttack:
		Start_ApproachingAttack(); break;
	case AttackType.DropArrow:
		Start_DropArrow(); break;
	case AttackType.UseBuff:
		Start_UseBuff(); break;
	}
	// The base step timer is pushed one second ahead, matching the 1.0 returned.
	step_end_time = Time.time+1.0f;

	return 1.0f;
}

public override void Process_Attack()
{
	switch(ae_data.attack_type){
	case AttackType.ShootArrow:
		Process_ShootArrow(); break;
	case AttackType.ApproachingAttack:
		Process_ApproachingAttack(); break;
	case AttackType.DropArrow:
		Process_DropArrow(); break;
	case AttackType.UseBuff:
		Process_UseBuff(); break;
	}
}

//--------------------------------------------------

void Start_ShootArrow()
{
	// The queued clip length minus the 0.05 blend, so the ready pose starts fading in as the shot
	// ends.
	float time = ds_ani.CrossFadeQueued(ae_data.ani_name,0.05f)-0.05f;
	attack_step_end_time = Time.time+time;

	e_data = Effect_BasicParam.Spawn(ae_data.effect_data,transform,target_battle_object.GetTransform(),attack_result);
	attack_step_end_time_2 = Time.time+e_data.animation_length;

	// Each Effect_Grab_n_Shoot child is one arrow and one expected hit. Three children give
	// remain_arrow_count 3 and a hit count of 3, and every arrow aims at and lodges in the
	// target's hit dummy.
	Effect_Grab_n_Shoot[] a = e_data.GetComponentsInChildren<Effect_Grab_n_Shoot>();
	remain_arrow_count = a.Length;
	foreach(Effect_Grab_n_Shoot e in a){
		e.SetShootTargetPos(target_battle_object.GetHitDummy().position);
		e.SetLodgeTarget(target_battle_object.GetHitDummy());
	}
	SetHitEventCount(a.Length);

	e_data.SetDestroyTime(0.0f);
}

void Effect_FlyEnd(Effect_Grab_n_Shoot e)
{
	remain_arrow_count--;
}

void Process_ShootArrow()
{
	// The attack ends only when all three hold: the clip is done, the effect time is done, and
	// every arrow has finished flying.
	if(Time.time>=attack_step_end_time){
		ani.CrossFade(GetAttackReadyAni());

		if(Time.time>=attack_step_end_time_2){
			if(remain_arrow_count<=0){
				Start_AttackEnd();
				if(e_data!=null){
					// The effect object is destroyed here and e_data is cleared, so later frames
					// skip the destroy.
					GameObject.Destroy(e_data.gameObject);
					e_data = null;
				}
			}
		}
	}
}

//--------------------------------------------------

void Start_ApproachingAttack()
{
	aa_step = ApproachingAttack_Step.MoveTo;

	// The stop point lies attack_distance beyond the target's position, in the direction given by
	// the archer's x scale.
	attack_target_pos = target_battle_object.GetPosition()+CalcAttackDistance(ae_data.attack_distance);
	target_pos = attack_target_pos;
}

void Process_ApproachingAttack()
{
	switch(aa_step){
	case ApproachingAttack_Step.MoveTo:
		// Exact equality is reachable because Vector3.MoveTowards returns the target itself once
		// it is within one step.
		if(target_pos!=cur_pos){
			ani.CrossFade("run01");
			cur_pos = Vector3.MoveTowards(cur_pos,target_pos,ae_data.attack_move_speed*Time.deltaTime);
			tr.localPosition = cur_pos;
		}else{
			aa_step = ApproachingAttack_Step.Attack;

			// The end time subtracts 0.1, twice the 0.05 blend, so the return run starts slightly
			// before the clip ends.
			attack_step_end_time = Time.time+ds_ani.CrossFadeQueued(ae_data.ani_name,0.05f)-0.1f;

			Effect_BasicParam ep = Effect_BasicParam.Spawn(ae_data.effect_data,transform,target_battle_object.GetTransform(),attack_result);
			target_pos = attack_target_pos;

			SetHitEventCount(ep.GetHitEventCount());
			// An effect with no hit events still reports one full hit, so the attack result is
			// applied.
			if(ep.GetHitEventCount()<=0){
				FieldControl.instance.OnEvent_Hit(1,1,1.0f,attack_result);
			}
		}
		break;
	case ApproachingAttack_Step.Attack:
		if(Time.time>=attack_step_end_time){
			aa_step = ApproachingAttack_Step.Return;

			target_pos = attack_start_pos;
			// Early end is requested with zero delay as soon as the strike clip is done, before
			// the run back.
			SetEarlyAttackEnd(0.0f);
		}
		break;
	case ApproachingAttack_Step.Return:
		if(target_pos!=cur_pos){
			ani.CrossFade("run02");
			cur_pos = Vector3.MoveTowards(cur_pos,target_pos,ae_data.attack_move_speed*Time.deltaTime);
			tr.localPosition = cur_pos;
		}else{
			aa_step = ApproachingAttack_Step.BackToStand;
			// After arriving home, the "run_back" clip plays, and BackToStand waits for it before
			// ending.
			attack_step_end_time = Time.time+ds_ani.CrossFadeQueued("run_back",0.05f)-0.05f;
		}
		break;
	case ApproachingAttack_Step.BackToStand:
		if(Time.time>=attack_step_end_time){
			Start_AttackEnd();
		}
		break;
	}
}

//--------------------------------------------------

void Start_DropArrow()
{
	float start_time = ds_ani.CrossFadeQueued(ae_data.ani_name,0.05f);
	attack_step_end_time = Time.time+start_time-0.05f;

	e_data = Effect_BasicParam.Spawn(ae_data.effect_data,transform,target_battle_object.GetTransform(),attack_result);
	attack_step_end_time_2 = Time.time+e_data.animation_length;

	if(e_data.GetHitEventCount()>0){
		SetHitEventCount(e_data.GetHitEventCount());
	}else{
		FieldControl.instance.OnEvent_Hit(1,1,1.0f,attack_result);
	}
}

/// <summary>
/// The end depends only on the effect's length, not on the clip. Event_Hit or "turn_jongryo" may
/// end it sooner.
/// </summary>
void Process_DropArrow()
{
	if(Time.time>=attack_step_end_time){
		ani.CrossFade(GetAttackReadyAni());
	}

	if(Time.time>=attack_step_end_time_2){
		Start_AttackEnd();
	}
}

//--------------------------------------------------

void Start_UseBuff()
{
	// Same timing and hit setup as DropArrow: the clip drives the ready pose and the effect length
	// drives the end.
	float start_time = ds_ani.CrossFadeQueued(ae_data.ani_name,0.05f);
	attack_step_end_time = Time.time+start_time-0.05f;

	e_data = Effect_BasicParam.Spawn(ae_data.effect_data,transform,target_battle_object.GetTransform(),attack_result);
	attack_step_end_time_2 = Time.time+e_data.animation_length;

	if(e_data.GetHitEventCount()>0){
		SetHitEventCount(e_data.GetHitEventCount());
	}else{
		FieldControl.instance.OnEvent_Hit(1,1,1.0f,attack_result);
	}
}

void Process_UseBuff()
{
	if(Time.time>=attack_step_end_time){
		ani.CrossFade(GetAttackReadyAni());
	}

	if(Time.time>=attack_step_end_time_2){
		Start_AttackEnd();
	}
}

//--------------------------------------------------

public override void Event_Hit(float damage_ratio)
{
	base.Event_Hit(damage_ratio);
	// Early end is scheduled only once the last expected hit has arrived, and only for ShootArrow
	// and DropArrow. It is delayed by the target's hit animation length.
	if(hit_event_index>=hit_event_count){
		if(ae_data.attack_type==AttackType.ShootArrow || ae_data.attack_type==AttackType.DropArrow){
			SetEarlyAttackEnd(target_battle_object.GetHitAniLength());
		}
	}
}

public override void Event_Custom(Effect_Custom e)
{
	if(ae_data!=null){
		if(e.event_name=="turn_jongryo"){
			if(ae_data.CanEarlyAttackEnd()){
				Start_AttackEnd();
			}
		}
	}

	if(e.event_name=="PVP_SpawnGuardians"){
		FieldControl.instance.OnEvent_PVP_SpawnGuardians(this);

	}else if(e.event_name=="PVP_SpawnUI"){
		// A negative x scale marks the mirrored side, which shows the opponent's PvP presentation
		// UI.
		if(transform.localScale.x<0){
			UI_PvP_Present_OpponentPC.instance.Show();
		}else{
			UI_PvP_Present.instance.Show();
		}
	}
}

public override float Start_PresentPVP()
{
	float animation_length = base.Start_PresentPVP();

	// The weapon slot is enabled after the base presentation starts; the base animation length is
	// returned unchanged.
	rig_man.SetActiveSlot("weapon",true);

	return animation_length;
}

//----------------------------------------------------------------------------------------------------------------

public override IEnumerator LoadSkillDatas(string[] skill_res_list)
{
	AssetLoadResult ar = new AssetLoadResult();

	yield return AssetManager.LoadCharData("archer_skill_data",2,typeof(TextAsset),ar);
	if(ar.obj_result==null){
		Debug.LogError("can't load archer_skill_data.txt");
		yield break;
	}
	TextAsset ta = (TextAsset)ar.obj_result;

	JsonDic e_list = (JsonDic)Json.Deserialize(ta.text);

	List<AttackExpression> ae_list = new List<AttackExpression>();
	// Entries are parsed in skill_res_list order. Each Parse runs as its own coroutine on
	// AppControl and is awaited.
	foreach(string r in skill_res_list){
		JsonDic e_data = e_list.GetDic(r);
		AttackExpression ae = new AttackExpression();
		yield return AppControl.instance.StartCoroutine(ae.Parse(e_data));

		// The result is cleared so an object left from the previous load is not mistaken for this
		// clip.
		ar.obj_result = null;
		yield return AssetManager.LoadCharAnimationData(ae.ani_name,2,ar);
		if(ar.obj_result!=null){
			// The clip is registered under ae.ani_name, the same name that is later passed to
			// CrossFadeQueued.
			animation.AddClip((AnimationClip)ar.obj_result,ae.ani_name);
		}

		ae_list.Add(ae);
	}

	attack_expressions = ae_list.ToArray();
}

public override string[] GetCurAttackExpressReplaceEff()
{
	if(ae_data!=null){
		// A pair of replacement effect names is returned when either is non-empty; otherwise null.
		if(!string.IsNullOrEmpty(ae_data.eff_replace_keep) || !string.IsNullOrEmpty(ae_data.eff_replace_hit)){
			return new string[]{ae_data.eff_replace_keep,ae_data.eff_replace_hit};
		}
	}
	return null;
}

//----------------------------------------------------------------------------------------------------------------

}

}

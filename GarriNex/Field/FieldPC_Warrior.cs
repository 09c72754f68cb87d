/*
 * Runs a warrior's attack in field battle. It uses the same expression lookup and per-frame
 * Start/Process dispatch as the archer, over five attack types. A moving approach overshoots its
 * stop point and slides during the strike. A jump attack waits in Prepare until a "jump_start"
 * effect event switches it to flight, and that event derives the flight speed. A counter attack
 * runs as the Custom1 step, and a scripted event plays its own clip. LoadSkillDatas must fill
 * attack_expressions first, and ae_data, the two end times and the step fields carry state between
 * calls.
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

public class FieldPC_Warrior : FieldPC {
	public enum AttackType{
		ApproachingAttack,
		UseBuff,
		ThrowBottle,
		JumpAttack,
		BlowBlade
	}

	private enum ApproachingAttack_Step{
		MoveTo,
		Attack,
		Return,
		BackToStand
	}

	private enum JumpAttack_Step{
		Prepare,
		Flying,
		Attack,
		Return,
		BackToStand
	}

	[Serializable]
	public class AttackExpression{
		public string ani_name;

		/// <summary>
		/// When set, the run overshoots the stop point by move_attack_distance. The warrior then
		/// slides back to the stop point during the strike at attack_move_speed2.
		/// </summary>
		public bool moving_attack;

		public float attack_distance = 3.5f;
		public float move_attack_distance = 2.3f;
		public float attack_move_speed = 15.0f;
		/// <summary>
		/// Used for the moving-attack slide and for the jump flight. Event_Custom overwrites it on
		/// this shared expression, so the new value carries into later attacks that use it.
		/// </summary>
		public float attack_move_speed2 = 15.0f;

		public int ref_skill_id;
		public int combo_level;

		public string eff_replace_keep;
		public string eff_replace_hit;

		public AttackType attack_type;
		public GameObject effect_data;

		public AttackExpression(){}

		public bool CanEarlyAttackEnd(){
			// True only for UseBuff and BlowBlade. Event_Custom ends these attacks at once on
			// "turn_jongryo".
			return attack_type==AttackType.UseBuff || attack_type==AttackType.BlowBlade;
		}

		/// <summary>
		/// Same parsing as the archer's, plus the moving-attack flag, the overshoot distance and
		/// the second speed. An unknown attack_type name throws.
		/// </summary>
		public IEnumerator Parse(JsonDic dic){
			ani_name = dic.GetString("ani_name");
			ref_skill_id = dic.GetInt("ref_skill_id");
			combo_level = dic.GetInt("combo_level");
			attack_type = (AttackType)Enum.Parse(typeof(AttackType),dic.GetString("attack_type"));
			string es = dic.GetString("effect_data");
			if(es!="null"){
				AssetLoadResult ar = new AssetLoadResult();
				yield return AssetManager.LoadCharEffectData(es.Replace(".prefab",string.Empty),1,ar);
				if(ar.obj_result!=null){
					effect_data = ar.obj_result as GameObject;
				}else{
					Debug.LogError("can't load effect data : "+es);
				}
			}

			moving_attack = dic.GetBool("moving_attack");
			attack_distance = (float)dic.GetDouble("attack_distance");
			move_attack_distance = (float)dic.GetDouble("move_attack_distance");
			attack_move_speed = (float)dic.GetDouble("attack_move_speed");
			attack_move_speed2 = (float)dic.GetDouble("attack_move_speed2");
			eff_replace_keep = dic.GetString("eff_replace_keep");
			eff_replace_hit = dic.GetString("eff_replace_hit");
		}
	}

	/// <summary>
	/// Spawned on the warrior itself by Start_CounterAttack.
	/// </summary>
	public GameObject effect_counter_attack;

	public AttackExpression[] attack_expressions;

	float attack_step_end_time;
	float attack_step_end_time_2;
	AttackExpression ae_data;

	ApproachingAttack_Step aa_step;
	JumpAttack_Step ja_step;

	Vector3 attack_start_pos;
	Vector3 attack_target_pos;

//----------------------------------------------------------------------------------------------------------------

public AttackExpression FindAttackExpression(SkillActive s,int combo_level)
{
	foreach(AttackExpression e in attack_expressions){
		if(e.ani_name==s.GetResObj()){
			return e;
		}
	}
	
	Debug.LogWarning("can't find attack expression : id["+s.GetSkillID()+"] combo["+combo_level+"]");
	// An unmatched skill only logs a warning and falls back to the first expression; an empty
	// array throws here.
	return attack_expressions[0];
}

public override float Start_Attack(SkillActive s, BattleObject tbo)
{
	base.Start_Attack(s,tbo);
	attack_start_pos = cur_pos;

	ae_data = FindAttackExpression(s,1);
	switch(ae_data.attack_type){
	case AttackType.ApproachingAttack:
		Start_ApproachingAttack(); break;
	case AttackType.UseBuff:
		Start_UseBuff(); break;
	case AttackType.ThrowBottle:
		Start_ThrowBottle(); break;
	case AttackType.JumpAttack:
		Start_JumpAttack(); break;
	case AttackType.BlowBlade:
		Start_BlowBlade(); break;
	}

	// Returns 0.5, half the archer's value, and does not touch step_end_time.
	return 0.5f;
}

public override void Process_Attack()
{
	switch(ae_data.attack_type){
	case AttackType.ApproachingAttack:
		Process_ApproachingAttack(); break;
	case AttackType.UseBuff:
		Process_UseBuff(); break;
	case AttackType.ThrowBottle:
		Process_ThrowBottle(); break;
	case AttackType.JumpAttack:
		Process_JumpAttack(); break;
	case AttackType.BlowBlade:
		Process_BlowBlade(); break;
	}
}

Vector3 CalcAttackDistance(float distance)
{
	// The sign follows the facing x scale; for example, distance 2.3 with scale −1 gives (−2.3, 0,
	// 0).
	return new Vector3(distance * tr.localScale.x,0.0f,0.0f);
}

//--------------------------------------------------

void Start_ApproachingAttack()
{
	aa_step = ApproachingAttack_Step.MoveTo;

	attack_target_pos = target_battle_object.GetPosition()+CalcAttackDistance(ae_data.attack_distance);
	if(ae_data.moving_attack){
		target_pos = attack_target_pos+CalcAttackDistance(ae_data.move_attack_distance);
	}else{
		target_pos = attack_target_pos;
	}
}

void Process_ApproachingAttack()
{
	switch(aa_step){
	case ApproachingAttack_Step.MoveTo:
		if(target_pos!=cur_pos){
			ani.CrossFade("run01");
			cur_pos = Vector3.MoveTowards(cur_pos,target_pos,ae_data.attack_move_speed*Time.deltaTime);
			tr.localPosition = cur_pos;
		}else{
			aa_step = ApproachingAttack_Step.Attack;

			attack_step_end_time = Time.time+ds_ani.CrossFadeQueued(ae_data.ani_name,0.05f)-0.1f;

			Effect_BasicParam ep = Effect_BasicParam.Spawn(ae_data.effect_data,transform,target_battle_object.GetTransform(),attack_result);
			target_pos = attack_target_pos;

			SetHitEventCount(ep.GetHitEventCount());
			if(ep.GetHitEventCount()<=0){
				FieldControl.instance.OnEvent_Hit(1,1,1.0f,attack_result);
			}
		}
		break;
	case ApproachingAttack_Step.Attack:
		// Without moving_attack, target_pos already equals cur_pos here, so no slide runs.
		if(ae_data.moving_attack){
			cur_pos = Vector3.MoveTowards(cur_pos,target_pos,ae_data.attack_move_speed2*Time.deltaTime);
			tr.localPosition = cur_pos;
		}

		if(Time.time>=attack_step_end_time){
			aa_step = ApproachingAttack_Step.Return;

			target_pos = attack_start_pos;
			// Early end is requested with zero delay when the strike clip is done, before the run
			// back.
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
			// Once home, the "run_back" clip plays and BackToStand waits for it.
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

void Start_UseBuff()
{
	// The full clip length is used, with no blend time subtracted.
	attack_step_end_time = Time.time+ds_ani.CrossFadeQueued(ae_data.ani_name,0.05f);

	Effect_BasicParam ep = Effect_BasicParam.Spawn(ae_data.effect_data,transform,target_battle_object.GetTransform(),attack_result);
	attack_step_end_time_2 = Time.time+ep.animation_length;

	if(ep.GetHitEventCount()>0){
		SetHitEventCount(ep.GetHitEventCount());
	}else{
		FieldControl.instance.OnEvent_Hit(1,1,1.0f,attack_result);
	}
}

void Process_UseBuff()
{
	if(Time.time>=attack_step_end_time){
		ani.CrossFade(GetAttackReadyAni());
	}

	// The end is tied to the effect's animation_length. Event_Custom can end it sooner.
	if(Time.time>=attack_step_end_time_2){
		Start_AttackEnd();
	}
}

//--------------------------------------------------

void Start_ThrowBottle()
{
	Effect_BasicParam ep = Effect_BasicParam.Spawn(ae_data.effect_data,transform,target_battle_object.GetTransform(),attack_result);
	ep.Attach_To_Bone_All();

	attack_step_end_time = Time.time+ds_ani.CrossFadeQueued(ae_data.ani_name,0.05f);
	// Exactly one hit event is expected, whatever the effect holds.
	SetHitEventCount(1);
}

void Process_ThrowBottle()
{
	if(Time.time>=attack_step_end_time){
		// Ends on clip length alone; Event_Hit may end it earlier.
		Start_AttackEnd();
	}
}

//--------------------------------------------------

void Start_JumpAttack()
{
	// Prepare does nothing per frame. Only the "jump_start" event in Event_Custom moves the attack
	// on to Flying.
	ja_step = JumpAttack_Step.Prepare;

	attack_step_end_time = Time.time+ds_ani.CrossFadeQueued(ae_data.ani_name,0.05f)-0.05f;
	attack_target_pos = target_battle_object.GetPosition()+CalcAttackDistance(ae_data.attack_distance);

	Effect_BasicParam ep = Effect_BasicParam.Spawn(ae_data.effect_data,transform,target_battle_object.GetTransform(),attack_result);

	SetHitEventCount(ep.GetHitEventCount());
	if(ep.GetHitEventCount()<=0){
		FieldControl.instance.OnEvent_Hit(1,1,1.0f,attack_result);
	}
}

void Process_JumpAttack()
{
	switch(ja_step){
	case JumpAttack_Step.Prepare:
		break;
	case JumpAttack_Step.Flying:
		if(target_pos!=cur_pos){
			cur_pos = Vector3.MoveTowards(cur_pos,target_pos,ae_data.attack_move_speed2*Time.deltaTime);
			tr.localPosition = cur_pos;
		}else{
			// On landing, the Attack step waits for the clip end time set in Start_JumpAttack.
			ja_step = JumpAttack_Step.Attack;
		}
		break;
	case JumpAttack_Step.Attack:
		if(Time.time>=attack_step_end_time){
			ja_step = JumpAttack_Step.Return;

			target_pos = attack_start_pos;
			SetEarlyAttackEnd(0.0f);
		}
		break;
	case JumpAttack_Step.Return:
		if(target_pos!=cur_pos){
			ani.CrossFade("run02");
			cur_pos = Vector3.MoveTowards(cur_pos,target_pos,ae_data.attack_move_speed*Time.deltaTime);
			tr.localPosition = cur_pos;
		}else{
			ja_step = JumpAttack_Step.BackToStand;
			attack_step_end_time = Time.time+ds_ani.CrossFadeQueued("run_back",0.05f)-0.05f;
		}
		break;
	case JumpAttack_Step.BackToStand:
		if(Time.time>=attack_step_end_time){
			Start_AttackEnd();
		}
		break;
	}
}

//--------------------------------------------------

void Start_BlowBlade()
{
	attack_step_end_time = Time.time+ds_ani.CrossFadeQueued(ae_data.ani_name,0.05f);

	Effect_BasicParam ep = Effect_BasicParam.Spawn(ae_data.effect_data,transform,target_battle_object.GetTransform(),attack_result);

	SetHitEventCount(ep.GetHitEventCount());
	if(ep.GetHitEventCount()<=0){
		FieldControl.instance.OnEvent_Hit(1,1,1.0f,attack_result);
	}
}

void Process_BlowBlade()
{
	// Ends on clip length alone; Event_Hit or "turn_jongryo" may end it earlier.
	if(Time.time>=attack_step_end_time){
		Start_AttackEnd();
	}
}

//--------------------------------------------------

public override void Event_Custom(Effect_Custom e)
{
	if(ae_data!=null){
		//jump start
		if(ae_data.attack_type==AttackType.JumpAttack && e.event_name=="jump_start"){
			ja_step = JumpAttack_Step.Flying;
			target_pos = attack_target_pos;

			// Flight speed is the distance divided by the time left before landing, taken as
			// f_params[0] divided by 30, minus event_time. Example: distance 6, f_params[0] 30 and
			// event_time 0.5 give 6/(1−0.5) = 12.
			ae_data.attack_move_speed2 = (target_pos-cur_pos).magnitude/(e.f_params[0]/30.0f-e.event_time);
		}

		//turn
		if(e.event_name=="turn_jongryo"){
			if(ae_data.CanEarlyAttackEnd()){
				Start_AttackEnd();
			}
		}
	}

	if(e.event_name=="PVP_SpawnGuardians"){
		FieldControl.instance.OnEvent_PVP_SpawnGuardians(this);

	}else if(e.event_name=="PVP_SpawnUI"){
		if(transform.localScale.x<0){
			UI_PvP_Present_OpponentPC.instance.Show();
		}else{
			UI_PvP_Present.instance.Show();
		}

	}else if(e.event_name=="PVP_ShowWeapon"){
		// Enables the weapon slot when the presentation clip signals it.
		rig_man.SetActiveSlot("weapon",true);
	}
}

//--------------------------------------------------

public float Start_GDCEvent()
{
	// Switches to the Event step and plays "gdc_event". A coroutine changes the camera
	// interpolation one second later, and the clip length is returned to the caller.
	step = Step.Event;

	float ani_len = ds_ani.CrossFadeQueued("gdc_event",0.05f);
	StartCoroutine(_KK());

	return ani_len;
}
IEnumerator _KK()
{
	yield return new WaitForSeconds(1.0f);
	FieldCamera.instance.SetInterpolationSpeed(300f,100f);
}

//--------------------------------------------------

public override void Start_Hit()
{
	base.Start_Hit();
}

public void Start_CounterAttack()
{
	// The counter runs as the Custom1 step. Process_Custom1 returns to stand once "skill09" has
	// played, less its blend.
	step = Step.Custom1;

	step_end_time = Time.time+ds_ani.CrossFadeQueued("skill09",0.05f)-0.05f;

	// The counter effect uses the warrior's own transform as both source and target.
	Effect_BasicParam.Spawn(effect_counter_attack,transform,transform);
}

public override void Process_Custom1()
{
	if(Time.time>=step_end_time){
		Start_Stand();
	}
}

public override void Event_Hit(float damage_ratio)
{
	base.Event_Hit(damage_ratio);
	// Unlike the archer's, this schedules early end on every hit, not only the last. The delay is
	// the target's hit animation length.
	if(ae_data.attack_type==AttackType.ThrowBottle || ae_data.attack_type==AttackType.BlowBlade){
		SetEarlyAttackEnd(target_battle_object.GetHitAniLength());
	}
}

//----------------------------------------------------------------------------------------------------------------

public override IEnumerator LoadSkillDatas(string[] skill_res_list)
{
	AssetLoadResult ar = new AssetLoadResult();

	yield return AssetManager.LoadCharData("warrior_skill_data",1,typeof(TextAsset),ar);
	if(ar.obj_result==null){
		Debug.LogError("can't load warrior_skill_data.txt");
		yield break;
	}
	TextAsset ta = (TextAsset)ar.obj_result;

	JsonDic e_list = (JsonDic)Json.Deserialize(ta.text);

	List<AttackExpression> ae_list = new List<AttackExpression>();
	foreach(string r in skill_res_list){
		JsonDic e_data = e_list.GetDic(r);
		AttackExpression ae = new AttackExpression();
		yield return AppControl.instance.StartCoroutine(ae.Parse(e_data));

		// The result is reset so a previously loaded object is not taken as this expression's
		// clip.
		ar.obj_result = null;
		yield return AssetManager.LoadCharAnimationData(ae.ani_name,1,ar);
		if(ar.obj_result!=null){
			// The clip is registered under ae.ani_name, the name the attack steps later queue.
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

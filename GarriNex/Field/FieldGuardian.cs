/*
 * Drives one guardian's on-field presentation during battle through a per-frame state machine in
 * Update that stands, seeks a slot, attacks, holds after an attack and runs a victory move,
 * playing clips and moving the cached local position. CreateGuardian loads and clones the prefab
 * and calls Setup, which stores the Guardian data and keeps the object inactive until Spawn places
 * it under FieldRoot. Start_Attack gets the battle result from BattleManager, records it in PvP or
 * Challenge mode when enabled, picks an AttackExpression and hands control to one of six
 * Start_/Process_ pairs chosen by AttackType. Those pairs share the attack fields (timers, target,
 * effect, sub-steps), and each ends by calling Start_AttackEnd, which callers poll through
 * IsAttackEnd. Hits go to FieldControl.OnEvent_Hit, counted per effect event, per projectile, or
 * as one full hit when the effect declares none.
 */
using System.Collections;
using UnityEngine;
using GarriNex.SandBox;
using GarriNex.Effect;

namespace GarriNex.Field
{
    /// <summary>
    /// AniModule is cached in PrepareComponents and its CrossFadeQueued return value sets the
    /// attack timers, while the legacy animation property plays the stand, run and ready clips
    /// directly.
    /// </summary>
    [RequireComponent(typeof(TelteLor.Scene.RigManager))]
    [RequireComponent(typeof(FieldStatusEffectManager_Guardian))]
    [RequireComponent(typeof(TelteLor.Scene.AniModule))]
    public class FieldGuardian : MonoBehaviour
    {
        /// <summary>
        /// Update runs one Process_ method per frame for the current value; Hit has no case there,
        /// so nothing runs per frame while in Hit, and Appear calls Process_Appear, which is empty
        /// at this level.
        /// </summary>
        public enum Step
        {
            Stand,
            Seek,
            Attack,
            AttackEnd,
            Hit,
            Appear,
            Victory,
        }

        public enum AttackType
        {
            ApproachingAttack,      // 대상에게 빠르게 걸어가 공격하는 종류의 연출
            UseBuff,                // 근처의 대상에게 버프나 디버프를 거는 종류의 연출
            Grab_n_Shoot,           // 대상에게 무기를 날리는 종류의 연출
            StandAttack,            // 제자리에서 하는 공격
            Drop,                   // 드랍의 경우 Event_Custom을 사용하지 않고, 에니메이션이 끝나면 바로 Start_AttackEnd()를 호출하여 공격을 끝낸다.
            JumpAttack            // 위치 점프
        }

        /// <summary>
        /// Start_Attack picks an entry by matching ani_name to the skill's resource name, while
        /// FindAttackExpression matches ref_skill_id instead.
        /// </summary>
        [System.Serializable]
        public class AttackExpression
        {
            public string ani_name;
            public int ref_skill_id;    // SkillObjectTable.csv에 정의된 것과 동일한 아이디 값
            public AttackType attack_type;
            public float attack_distance = 2.0f;    // 대상과의 공격거리
            public float attack_move_speed = 15f;     // AttackType.ApproachingAttack에서 대상에게 공격 가기까지의 이동 속도
            public float attack_move_speed2 = 15f;    // AttackType.ApproachingAttack에서 대상에게 공격 간 후 다시 제자리로 돌아올 때 속도
            public GameObject effect_data;  // 공격에 사용될 이펙트 오브젝트
			public bool moving_attack = false;	// 이동 공격 여부
			public float moving_attack_distance;	// 이동 거리
			public float moving_attack_speed;	// 이동 속도
			public string eff_replace_keep; //keep이펙트 덮어쓰기
			public string eff_replace_hit; //hit이펙트 덮어쓰기
            /// <summary>
            /// Event_Custom uses this so a turn_jongryo event can end these three timer-driven
            /// attacks before their effect timer runs out; approaching, projectile and jump attacks
            /// ignore that event.
            /// </summary>
            public bool CanEarlyAttackEnd() {
                return (attack_type == AttackType.UseBuff
                    || attack_type == AttackType.StandAttack
                    || attack_type == AttackType.Drop);
            }
        }

        /// <summary>
        /// Held in aa_step and only advances forward: running in, playing the attack clip, running
        /// back, then the closing runback clip.
        /// </summary>
        public enum ApproachingAttack_Step
        {
            MoveTo,     // 대상에게 이동
            Attack,     // 대상에게 이동하여 공격한다
            Return,     // 공격 후 제자리로 돌아온다
            BackToStand // 서있는 모션
        }

        /// <summary>
        /// Held in ja_step; Prepare never advances by itself and waits until Event_Custom receives
        /// jump_start, which switches to Flying.
        /// </summary>
        public enum JumpAttack_Step
        {
            Prepare,
            Flying,
            Attack,
            Return,     // 공격 후 제자리로 돌아온다
            BackToStand // 서있는 모션
        }

        public Transform hit_dummy;              // NPC가 공격 당할 때 맞을 위치를 표시
        public Transform status_head_dummy;      // NPC의 상태 이펙트를 보여줄 위치


        /// <summary>
        /// step picks the Process_ method Update runs; step_end_time is the delay gate shared by
        /// Seek and Victory.
        /// </summary>
        protected Step step;
        protected float step_end_time;
        protected Transform tr;
        protected TelteLor.Scene.AniModule ds_ani;
        protected Animation ani;
        protected bool prepared_component = false;
        protected GarriNex.SandBox.Guardian guardian;

        /// <summary>
        /// cur_pos is the cached local position that every movement step writes back to
        /// tr.localPosition; target_pos is reused by Seek and by the attack sub-steps, and reaching
        /// exact equality between the two is what ends each move.
        /// </summary>
        protected Vector3 cur_pos;
        protected Vector3 target_pos;
        /// <summary>
        /// Fixed when an approaching or jump attack starts: the target's position plus the
        /// facing-adjusted attack_distance.
        /// </summary>
        protected Vector3 attack_target_pos;
        protected Transform victory_target_tr;
        protected int pos_index;

        public AttackExpression[] attack_expressions;
        [HideInInspector]
        public Vector3 diff_from_pc;	// 공격 타입일 경우 타겟으로부터 이펙트 생성 위치

        // 공격 관련 변수들
        protected float attack_step_end_time;
        /// <summary>
        /// attack_step_end_time marks when the guardian's own clip is over; attack_step_end_time2
        /// marks when the spawned effect's animation_length is over, which ends the timer-driven
        /// attacks.
        /// </summary>
        protected float attack_step_end_time2;
        protected AttackExpression ae_data;
        protected GarriNex.SandBox.BattleObject target_battle_object;
        protected Effect_BasicParam e_data;
        protected Effect_Grab_n_Shoot[] projectiles;
        /// <summary>
        /// Counts projectiles still in flight for Grab_n_Shoot; Effect_FlyEnd decreases it and
        /// Process_Grab_n_Shoot waits for zero.
        /// </summary>
        protected int remain_projectile_count;
        protected Vector3 attack_start_pos;
        protected ApproachingAttack_Step aa_step;
        protected JumpAttack_Step ja_step;

        /// <summary>
        /// Computed once in Start_Attack and passed to every spawned effect and hit callback, so
        /// all of them show the same numbers.
        /// </summary>
        protected AttackResult attack_result;

        /// <summary>
        /// hit_event_count is how many hits this attack will report; hit_event_index counts those
        /// already reported, so each OnEvent_Hit call knows its place in the series.
        /// </summary>
        protected int hit_event_count;
        protected int hit_event_index;





        // FieldManager.PrepareAssets()에서 FieldGuardianData.xml에 정의된 데이터를 이용해 attack_expressions을 assign시켜준다.
        public AttackExpression FindAttackExpression(int skill_id) {
            // Linear search by ref_skill_id where the first match wins; with no match it logs an
            // error and returns the first entry, so the array needs at least one entry.
            foreach (AttackExpression ae in attack_expressions) {
                if (ae.ref_skill_id == skill_id) {
                    return ae;
                }
            }
            // 에러
            Debug.LogError("can't find attack expression : " + skill_id);
            return attack_expressions[0];
        }

        public GarriNex.SandBox.Guardian GetGuardianInfo() {
            return guardian;
        }

        public AttackResult GetCurrentAttackResult() {
            return attack_result;
        }

        /// <summary>
        /// PrepareComponents is guarded by prepared_component, so calling it here and again from
        /// Setup does the work once, whichever comes first.
        /// </summary>
        void Start() {
            PrepareComponents();
        }

        public Step GetStep() {
            return step;
        }

        void Update() {
            switch (step) {
                case Step.Stand:
                    Process_Stand();
                    break;
                case Step.Seek:
                    Process_Seek();
                    break;
                case Step.Attack:
                    Process_Attack();
                    break;
                case Step.AttackEnd:
                    Process_AttackEnd();
                    break;
                case Step.Appear:
                    Process_Appear();
                    break;
                case Step.Victory:
                    Process_Victory();
                    break;
            }
        }

        public virtual void PrepareComponents()
        {
            // Setup can run before Start on a freshly cloned object, so this flag keeps the cached
            // references from being set twice.
            if (prepared_component == true)
                return;

            prepared_component = true;
            tr = transform;
            ds_ani = GetComponent<TelteLor.Scene.AniModule>();
            ani = animation;
        }

        public virtual void Setup(GarriNex.SandBox.Guardian g) {
            PrepareComponents();
            guardian = g;
            // The object stays inactive until Spawn activates and places it.
            gameObject.SetActive(false);
        }

        public int GetPosIndex() {
            return pos_index;
        }

        /// <summary>
        /// pos is a local position under FieldRoot; cur_pos must be synced here because Seek and
        /// every attack move start from cur_pos, not from the transform.
        /// </summary>
        public virtual void Spawn(Vector3 pos, int pi) {
            pos_index = pi;
            gameObject.SetActive(true);
            tr.parent = FieldRoot.instance.transform;
            tr.localPosition = pos;
            tr.localRotation = Quaternion.Euler(0, 270, 0);

            cur_pos = tr.localPosition;
        }

        // FieldRoot거나 자기 위치에서 Spawn이 자유롭지 않다. 항상 FieldRoot에서시작하므로 몬스터가 될지 동료가 될지 NPC가 될지 알 수 없다.
        public static IEnumerator CreateGuardian(GarriNex.SandBox.Guardian g, TelteLor.Scene.AssetLoadResult ar) {
            // The prefab key is "field_" plus the guardian's object path; if loading yields no
            // object the coroutine just ends and nothing is created.
            yield return TelteLor.Scene.AssetManager.Load_n_Clone("field_" + g.GetObjectPath(), TelteLor.Scene.AssetType.etc, ar);
            if (ar.obj_result == null) {
                yield break;
            }
            GameObject new_obj = (GameObject)ar.obj_result;
            FieldGuardian script = new_obj.GetComponent<FieldGuardian>();
            script.Setup(g);
        }

        public Vector3 GetPos() {
            return cur_pos;
        }

        /// <summary>
        /// Falls back to the guardian's own position when no hit_dummy is assigned; GetHitDummy
        /// does the same with the transform.
        /// </summary>
        public Vector3 GetHitPosition() {
            if (hit_dummy == null)
                return transform.position;

            return hit_dummy.position;
        }

        public Transform GetHitDummy() {
            if (hit_dummy == null)
                return transform;

            return hit_dummy;
        }

        public virtual void Start_Stand() {
            step = Step.Stand;
        }

        public virtual void Process_Stand() {
            ani.CrossFade("attackready");
        }

        public virtual void Start_Seek(Vector3 mp, float delay_time) {
            step = Step.Seek;
            // Example: a delay of 0.5 and a 2-unit gap at the fixed 4 units per second gives 0.5 s
            // of waiting and then 0.5 s of running.
            step_end_time = Time.time + delay_time;
            target_pos = mp;
        }

        public virtual void Process_Seek() {
            // Holds attackready both while the delay has not passed and after arrival, and runs
            // otherwise.
            if (cur_pos != target_pos && Time.time >= step_end_time) {
                ani.CrossFade("run01");
                cur_pos = Vector3.MoveTowards(cur_pos, target_pos, 4.0f * Time.deltaTime);
                tr.localPosition = cur_pos;
            }
            else {
                ani.CrossFade("attackready");
            }
        }

        public virtual bool IsSeekEnd() {
            // Exact equality works because MoveTowards lands exactly on the target once the
            // remaining gap is within one frame's step.
            return (target_pos == cur_pos);
        }

        public FieldPC GetFieldPc() {
            return FieldControl.instance.GetPC();
        }

        public virtual float Start_Attack(GarriNex.SandBox.SkillActive skill, GarriNex.SandBox.BattleObject tbo) {
            step = Step.Attack;
            target_battle_object = tbo;
            // The current sequence index selects which battle objects take part and tags the
            // result; the result is computed here, before any animation, so effects and hits can
            // show it.
            int cur_seq = FieldControl.instance.GetCurSequenceIndex();
            attack_result = BattleManager.Attack(guardian, FieldControl.instance.GetBattleObjMgr().GetCurBattleObjects(cur_seq), tbo.ObjId, skill, FieldControl.instance.GetBattleTurnCount(), cur_seq, true);

            // PvP배틀의 경우 기록한다. (기존에 계산에 사용된 별동 수치가 사용되므로 별도의 계산을 필요로 하지 않는다.)
            // 특정턴, 실행순서, 배틀대상 아이디, 배틀대상 인덱스, 만난사람자신의룬, 만난사람자신의창발, 만난사람대상룬, 만난사람코인수, 
            if (FieldControl.instance.GetBattleMode() == FieldBattleMode.PVP) {
                if (ContentConfig.pvp_record) {
                    // The key is round then turn, for example round 3 turn 2 gives "3-2";
                    // CalcResultValue runs first so ResultValue is filled before it is recorded.
                    string pre_string = string.Format("{0}-{1}", FieldControl.instance.GetBattleData().round_count, FieldControl.instance.GetBattleTurnCount());
                    attack_result.CalcResultValue();
                    GarriNexSandBox.instance.GetGameUserInfo().BattleRecorder.Record(pre_string, guardian.ObjName, tbo.ObjName, skill.GetSkillID(), attack_result.TotalRandEvade, attack_result.TotalRandCritical, attack_result.ResultValue);
                }
            }
            // 별동도전 배틀로그 저장
            else if (FieldControl.instance.GetBattleMode() == FieldBattleMode.Challenge
                && VersionConfig.IsPatchApplied("challenge_mode_battle_record")) {
                // Challenge records use only the turn count as the key, for example "2".
                string pre_string = FieldControl.instance.GetBattleTurnCount().ToString();
                attack_result.CalcResultValue();
                GarriNexSandBox.instance.GetGameUserInfo().BattleRecorder.Record(pre_string, guardian.ObjName, tbo.ObjName, skill.GetSkillID(), attack_result.TotalRandEvade, attack_result.TotalRandCritical, attack_result.ResultValue);
            }

            // Defaults to the first expression, then takes the first whose ani_name equals the
            // skill's resource name.
            ae_data = attack_expressions[0];
            foreach (AttackExpression ae in attack_expressions) {
                if (ae.ani_name == skill.GetResObj()) {
                    ae_data = ae;
                    break;
                }
            }

            // Approaching and jump attacks run back to this point when they finish.
            attack_start_pos = cur_pos;

            switch (ae_data.attack_type) {
                case AttackType.ApproachingAttack:
                    Start_ApproachingAttack();
                    break;
                case AttackType.UseBuff:
                    Start_UseBuff();
                    break;
                case AttackType.Grab_n_Shoot:
                    Start_Grab_n_Shoot();
                    break;
                case AttackType.StandAttack:
                    Start_StandAttack();
                    break;
                case AttackType.Drop:
                    Start_Drop();
                    break;
				case AttackType.JumpAttack:
					Start_JumpAttack();
					break;
            }

            // This fixed 0.1 is returned whatever attack type was chosen.
            return 0.1f;
        }

        public virtual void Process_Attack() {
            switch (ae_data.attack_type) {
                case AttackType.ApproachingAttack:
                    Process_ApproachingAttack();
                    break;
                case AttackType.UseBuff:
                    Process_UseBuff();
                    break;
                case AttackType.Grab_n_Shoot:
                    Process_Grab_n_Shoot();
                    break;
                case AttackType.StandAttack:
                    Process_StandAttack();
                    break;
                case AttackType.Drop:
                    Process_Drop();
                    break;
				case AttackType.JumpAttack:
					Process_JumpAttack();
					break;
            }
        }

        public virtual bool IsAttackEnd() {
            return (step == Step.AttackEnd);
        }

        public virtual void SetHitEventCount(int count) {
            hit_event_count = count;
            hit_event_index = 0;
        }

        private void Event_Hit(float damage_ratio) {
			
            // Numbers hits from 1: with three hit events the calls pass 1 of 3, 2 of 3, then 3 of
            // 3, each with its own damage ratio, so SetHitEventCount must have reset the index for
            // this attack.
            ++hit_event_index;
            FieldControl.instance.OnEvent_Hit(hit_event_index, hit_event_count, damage_ratio, attack_result);
        }

        // Fake_Hit 등록되지 않은 빈 이벤트에 대한 처리
        private void Event_FakeHit() {
            // Only tells the target to play a hit reaction; no index is advanced and nothing is
            // sent to FieldControl.
            if (target_battle_object != null) {
                target_battle_object.FakeHit();
            }
        }


        private Vector3 CalcAttackDistance(float distance) {
            // A negative x scale flips the offset and also scales it: scale.x of -1 and distance 2
            // give (-2,0,0), while scale.x of 2 and distance 2 give (2,0,0) unscaled.
            if (tr.localScale.x < 0) {
                return new Vector3(distance * tr.localScale.x, 0, 0);
            }
            else {
                return new Vector3(distance, 0, 0);
            }
        }

        private void Start_ApproachingAttack() {
            aa_step = ApproachingAttack_Step.MoveTo;
            attack_target_pos = target_battle_object.GetPosition() + CalcAttackDistance(ae_data.attack_distance);

			//이동공격시,추가 이동
			if(ae_data.moving_attack) {
            	// For a moving attack the run-in goes past the attack point by
            	// moving_attack_distance, and the Attack phase then slides back toward
            	// attack_target_pos.
            	target_pos = attack_target_pos + CalcAttackDistance(ae_data.moving_attack_distance);
			}
			else {
				target_pos = attack_target_pos;
			}

        }

        private void Process_ApproachingAttack() {
            switch (aa_step) {
                case ApproachingAttack_Step.MoveTo:
                    if (target_pos != cur_pos) {
                        ani.CrossFade("run01", 0.05f);
                        cur_pos = Vector3.MoveTowards(cur_pos, target_pos, ae_data.attack_move_speed * Time.deltaTime);
                        tr.localPosition = cur_pos;
                    }
                    else {
                        aa_step = ApproachingAttack_Step.Attack;
                        // The phase ends at the CrossFadeQueued value minus the 0.05 fade: a value
                        // of 1.2 at time 10 ends it at 11.15.
                        attack_step_end_time = Time.time + ds_ani.CrossFadeQueued(ae_data.ani_name, 0.05f) - 0.05f;
                        Effect_BasicParam e = Effect_BasicParam.SpawnScale(ae_data.effect_data, transform, target_battle_object.GetTransform(), attack_result);
 
						// Resets the target to the attack point so a moving attack travels back to
						// it at moving_attack_speed while the clip plays.
						target_pos = attack_target_pos;
                        SetHitEventCount(e.GetHitEventCount());
                        // An effect with no hit events still reports one full hit, at once, with
                        // ratio 1.0.
                        if (e.GetHitEventCount() <= 0) {
                            FieldControl.instance.OnEvent_Hit(1, 1, 1.0f, attack_result);
                        }
                    }
                    break;

                case ApproachingAttack_Step.Attack:
					//이동공격시,추가 이동
					if(ae_data.moving_attack) {
	                    cur_pos = Vector3.MoveTowards(cur_pos, target_pos, ae_data.moving_attack_speed * Time.deltaTime);
    	                tr.localPosition = cur_pos;
					}

                    // Return begins when the clip time has passed, whether or not a moving attack
                    // has reached its point.
                    if (Time.time >= attack_step_end_time) {
                        aa_step = ApproachingAttack_Step.Return;
                        target_pos = attack_start_pos;
                    }
                    break;

                case ApproachingAttack_Step.Return:
                    if (target_pos != cur_pos) {
                        ani.CrossFade("run02");
                        cur_pos = Vector3.MoveTowards(cur_pos, target_pos, ae_data.attack_move_speed2 * Time.deltaTime);
                        tr.localPosition = cur_pos;
                    }
                    else {
                        aa_step = ApproachingAttack_Step.BackToStand;
                        // The closing clip's time decides when the attack ends and Start_AttackEnd
                        // moves the guardian to AttackEnd.
                        attack_step_end_time = Time.time + ds_ani.CrossFadeQueued("runback", 0.05f) - 0.05f;
                    }
                    break;

                case ApproachingAttack_Step.BackToStand:
                    if (Time.time >= attack_step_end_time) {
                        Start_AttackEnd();
                    }
                    break;
            }
        }

		//위치점프 타입 시작
        private void Start_JumpAttack() {
            // The jump clip starts at once, and its length bounds the whole Prepare, Flying and
            // Attack span, since Attack ends on this same timer.
            ja_step = JumpAttack_Step.Prepare;
            attack_step_end_time = Time.time + ds_ani.CrossFadeQueued(ae_data.ani_name, 0.05f) - 0.05f;
            attack_target_pos = target_battle_object.GetPosition() + CalcAttackDistance(ae_data.attack_distance);
            // Uses Spawn instead of SpawnScale, which every other attack type uses.
            Effect_BasicParam e = Effect_BasicParam.Spawn(ae_data.effect_data, transform, target_battle_object.GetTransform(), attack_result);
            
			SetHitEventCount(e.GetHitEventCount());
            if (e.GetHitEventCount() <= 0) {
                FieldControl.instance.OnEvent_Hit(1, 1, 1.0f, attack_result);
            }
        }

        private void Process_JumpAttack() {
            switch (ja_step) {
                case JumpAttack_Step.Prepare:
					//custom event를 통해 jump_start 이벤트를 받을 때까지 대기
                    break;

                case JumpAttack_Step.Flying:
                    if (target_pos != cur_pos) {
                        // attack_move_speed2 was just recomputed in Event_Custom so the flight
                        // fits the jump clip.
                        cur_pos = Vector3.MoveTowards(cur_pos, target_pos, ae_data.attack_move_speed2 * Time.deltaTime);
                        tr.localPosition = cur_pos;
                    }
                    else {
						ja_step = JumpAttack_Step.Attack;
                    }
                    break;

                case JumpAttack_Step.Attack:
                    if (Time.time >= attack_step_end_time) {
                        ja_step = JumpAttack_Step.Return;
                        target_pos = attack_start_pos;
                    }
                    break;

                case JumpAttack_Step.Return:
                    if (target_pos != cur_pos) {
                        ani.CrossFade("run02");
                        // The way back uses attack_move_speed, the reverse of ApproachingAttack,
                        // which runs in with it and back with attack_move_speed2.
                        cur_pos = Vector3.MoveTowards(cur_pos, target_pos, ae_data.attack_move_speed * Time.deltaTime);
                        tr.localPosition = cur_pos;
                    }
                    else {
                        ja_step = JumpAttack_Step.BackToStand;
                        attack_step_end_time = Time.time + ds_ani.CrossFadeQueued("run_back", 0.05f) - 0.05f;
                    }
                    break;

                case JumpAttack_Step.BackToStand:
                    if (Time.time >= attack_step_end_time) {
                        Start_AttackEnd();
                    }
                    break;
            }
        }

        private void Start_UseBuff() {
            // Unlike the other types no 0.05 is subtracted, so the clip timer runs the full
            // returned value.
            attack_step_end_time = Time.time + ds_ani.CrossFadeQueued(ae_data.ani_name, 0.05f);
            Effect_BasicParam e = Effect_BasicParam.SpawnScale(ae_data.effect_data, transform, target_battle_object.GetTransform(), attack_result);
            attack_step_end_time2 = Time.time + e.animation_length;

            // Counters are set only when the effect declares hits; otherwise one full hit is
            // reported now and the previous counters are left as they were.
            if (e.GetHitEventCount() > 0) {
                SetHitEventCount(e.GetHitEventCount());
            }
            else {
                FieldControl.instance.OnEvent_Hit(1, 1, 1.0f, attack_result);
            }
        }

        private void Process_UseBuff() {
            // Two independent timers: with a 1.0 clip and a 2.5 effect, the guardian returns to
            // attackready after 1.0 and the attack ends at 2.5.
            if (Time.time >= attack_step_end_time) {
                ani.CrossFade("attackready");
            }
            if (Time.time >= attack_step_end_time2) {
                Start_AttackEnd();
            }
        }

        // 몬스터가 무기를 던지는 공격의 경우 실제 데미지가 다단히트가 있다할지라도 발사가 끝나자 마자 야크바에 자신의 몹이름, 상태, 그리고 데미지량을 표시해 주는 것이 올바른 것으로 보인다.
        // 그래서 날아가는 무기 중에 가장 먼저 목표에 도착하는 결과값으로 계산이 되어야 할 듯 하다. 이건 FieldControl에서 OnEvent_Hit()을 수신해서 값들을 계산한 후 FieldBattle에 넘겨주도록 한다.
        // 주의할 것은 날아가는 발사체가 닿는 순간이 이벤트로 날아오는게 아니라 직접 Effect_Rock스크립트를 참조해서 컨트롤한다는 점이다.
        // 해당 스크립트에 onHit를 만들어 놨으나 FieldGuardian의 스크립트를 가질 수 없으므로 소용이 없다.
        // FieldControl에 데미지를 판정하도록 결과를 넘겨주면 가장 먼저 판정하는게 아니라 가장 늦게 도착하는 발사체를 적용받도록 처리된다.(inflict를) 
        private void Start_Grab_n_Shoot() {
            // The projectiles travel inside the spawned effect, and their landing is not reported
            // back here as a hit event; the hit count is set to the projectile count instead.
            float begin_time = ds_ani.CrossFadeQueued(ae_data.ani_name, 0.05f) - 0.05f;
            attack_step_end_time = Time.time + begin_time;
            e_data = Effect_BasicParam.SpawnScale(ae_data.effect_data, transform, target_battle_object.GetTransform(), attack_result);
            attack_step_end_time2 = Time.time + e_data.animation_length;

            // 이벤트 수신에 의해 배틀이미지를 표시한다.
            projectiles = e_data.GetComponentsInChildren<Effect_Grab_n_Shoot>();
            remain_projectile_count = projectiles.Length;

            foreach (Effect_Grab_n_Shoot pr in projectiles) {
                // Each projectile flies to the target's hit position and lodges in its hit dummy.
                pr.SetShootTargetPos(target_battle_object.GetHitPosition());
                pr.SetLodgeTarget(target_battle_object.GetHitDummy());
            }

            // 경우에 따라 Drop 이펙트가 들어있는 경우 대상 위치를 할당 받는다.
            Effect_Drop ed = e_data.GetComponent<Effect_Drop>();
            // Some projectile effects also carry an Effect_Drop, which is given the target's world
            // position.
            if (ed != null) {
                ed.SetTargetPos(target_battle_object.GetTransform().position);
            }

            SetHitEventCount(projectiles.Length);
        }

        private void Effect_FlyEnd(Effect_Grab_n_Shoot e) {
            // Decrements the in-flight count; Process_Grab_n_Shoot will not end the attack until
            // it reaches zero or below.
            --remain_projectile_count;
        }

        private void Process_Grab_n_Shoot() {
            if (Time.time >= attack_step_end_time) {
                ani.CrossFade("attackready");

                // 일부 이펙트에서 unity의 Particle Deflector 기능을 이용하여 폭파시키는 경우 발사체가 모두 파괴되니 이런 경우는 자동적으로 파괴되도록 한다.
                // 그래서 attack_step_end_time2 가 되었을 때 남은 날아가는 발사체가 하나도 없는 경우에는 이펙트를 파괴시킨다.
                if (Time.time >= attack_step_end_time2 && remain_projectile_count <= 0) {
                    Start_AttackEnd();
                    if (e_data != null) {
                        GameObject.Destroy(e_data.gameObject);
                        e_data = null;
                        projectiles = null;
                    }
                }
            }
        }

        // 파워 및 보스의 공격과 같이 제자리에서 하는 공격
        public virtual void Start_StandAttack() {
            // Same timing scheme as Drop: the clip timer returns to attackready and the effect
            // length ends the attack.
            attack_step_end_time = Time.time + ds_ani.CrossFadeQueued(ae_data.ani_name, 0.05f) - 0.05f;
            e_data = Effect_BasicParam.SpawnScale(ae_data.effect_data, transform, target_battle_object.GetTransform(), attack_result);
            attack_step_end_time2 = Time.time + e_data.animation_length;

            if (e_data.GetHitEventCount() > 0) {
                SetHitEventCount(e_data.GetHitEventCount());
            }
            else {
                FieldControl.instance.OnEvent_Hit(1, 1, 1.0f, attack_result);
            }
        }

        public virtual void Process_StandAttack() {
            if (Time.time >= attack_step_end_time) {
                ani.CrossFade("attackready");
            }
            if (Time.time >= attack_step_end_time2) {
                Start_AttackEnd();
            }
        }

        private void Start_Drop() {
            // Ends either on the effect timer in Process_Drop or earlier on a turn_jongryo event
            // in Event_Custom.
            attack_step_end_time = Time.time + ds_ani.CrossFadeQueued(ae_data.ani_name, 0.05f) - 0.05f;
            e_data = Effect_BasicParam.SpawnScale(ae_data.effect_data, transform, target_battle_object.GetTransform(), attack_result);
            attack_step_end_time2 = Time.time + e_data.animation_length;

            if (e_data.GetHitEventCount() > 0) {
                SetHitEventCount(e_data.GetHitEventCount());
            }
            else {
                FieldControl.instance.OnEvent_Hit(1, 1, 1.0f, attack_result);
            }
        }

        private void Process_Drop() {
            if (Time.time >= attack_step_end_time) {
                ani.CrossFade("attackready");
            }
            if (Time.time >= attack_step_end_time2) {
                Start_AttackEnd();
            }
        }

        public virtual void Start_AttackEnd() {
            // Only moves from Attack, so a second call, such as an early event followed by the
            // timer, leaves the step unchanged.
            if (step == Step.Attack) {
                step = Step.AttackEnd;
            }
        }

        public virtual void Process_AttackEnd() {
            ani.CrossFade("attackready");
        }

        public void UpdateTurn() {
            // Lets the guardian data advance one turn and then react to the status change it
            // returned.
            UpdatedStatus us = guardian.UpdateTurn();
            guardian.OnUpdateTurn(us);
        }

        /// <summary>
        /// The Appear hooks do nothing here: no effect, zero duration and an empty per-frame step.
        /// </summary>
        public virtual bool HasAppearEffect() {
            return false;
        }

        public virtual float Start_Appear() {
            return 0;
        }

        public virtual void Process_Appear() {
        }

        public virtual void MoveTo(Vector3 pos) {
            // Sets both cur_pos and target_pos, so IsSeekEnd is true at once and no Seek movement
            // follows.
            cur_pos = pos;
            target_pos = pos;
            tr.localPosition = cur_pos;
        }

        /// <summary>
        /// The parameter tr hides the tr field inside this method, so it only fills
        /// victory_target_tr.
        /// </summary>
        public virtual void Start_Victory(Transform tr, float delay_time) {
            step = Step.Victory;
            step_end_time = Time.time + delay_time;
            victory_target_tr = tr;
        }

        public virtual void Process_Victory() {
            // Works in world position and leaves cur_pos untouched, while turning toward identity
            // rotation by a factor of 10 times the frame time.
            if (Time.time < step_end_time)
                return;

            if (tr.position != victory_target_tr.position) {
                ani.CrossFade("run01");
                tr.position = Vector3.MoveTowards(tr.position, victory_target_tr.position, 4.0f * Time.deltaTime);
            }
            else {
                ani.CrossFade("stand01");
            }

            Quaternion rot = Quaternion.Euler(0, 0, 0);
            if (tr.rotation != rot) {
                tr.rotation = Quaternion.Slerp(tr.rotation, rot, Time.deltaTime * 10.0f);
            }
        }

        public virtual void Event_Custom(Effect_Custom e) {
			//JumpAttack 관련 이벤트 처리
			if(ae_data != null && ae_data.attack_type == AttackType.JumpAttack) {
				if(e.event_name == "jump_start") {
                    ja_step = JumpAttack_Step.Flying;
					target_pos = attack_target_pos;
					
 					//이동 속도 계산
                    ae_data.attack_move_speed2 = (target_pos - cur_pos).magnitude / ((e.f_params[0] / 30.0f) - e.event_time);
				}
			}

            // Early end applies only to UseBuff, StandAttack and Drop, and only once an attack has
            // set ae_data.
            if (ae_data != null && e.event_name == "turn_jongryo" && ae_data.CanEarlyAttackEnd()) {
                Start_AttackEnd();
            }
        }

		//현재 공격 연출의 이펙트 덮어쓰기 정보
		public string[] GetCurAttackExpressReplaceEff() {
			// Returns keep then hit when either replacement is non-empty, and null when both are
			// empty or no attack has run yet.
			if(ae_data != null){
				if(ae_data.eff_replace_keep.Length > 0 || ae_data.eff_replace_hit.Length > 0) {
					string[] rt = new string[2];
					rt[0] = ae_data.eff_replace_keep;
					rt[1] = ae_data.eff_replace_hit;
					return rt;
				}
			}
			return null;
		}
    }
}

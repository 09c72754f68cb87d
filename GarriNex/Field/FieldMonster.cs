/*
 * Runs one monster in the field battle as a per-frame state machine. Update dispatches on the
 * current Step to a Process_ method, while Start_ methods switch the Step and set deadlines such
 * as step_end_time that the Process_ methods compare against Time.time. A monster is loaded by
 * CreateMonster, bound to its battle data by Setup, then placed by Spawn. An attack picks an
 * AttackExpression, runs a sub-state machine for its AttackType, forwards hit events to
 * FieldControl and settles in Step.AttackEnd, which callers poll through IsAttackEnd. Hit and
 * Start_Dying move the monster through Hit, Dying and Dead as battle_monster loses HP.
 */
namespace GarriNex.Field
{
    using System;
    using GarriNex.Effect;
    using GarriNex.SandBox;
    using TelteLor.Scene;
    using UnityEngine;
    using System.Collections;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// AniModule is fetched in PrepareComponents and RigManager in GetInfoBarDummy through
    /// GetComponent, which relies on these attributes to guarantee the components exist.
    /// </summary>
    [RequireComponent(typeof(FieldStatusEffectManager_Monster))]
    [RequireComponent(typeof(AniModule))]
    [RequireComponent(typeof(RigManager))]
    public class FieldMonster : MonoBehaviour
    {
        /// <summary>
        /// Read at spawn_index, which CreateMonster wraps modulo this array's length before
        /// indexing.
        /// </summary>
        private static string[] mobs = new string[] { "monster/prefab/orc_axe", "monster/prefab/orc_axe_boss", "monster/prefab/orc_bow", "monster/prefab/orc_bow_boss", "monster/prefab/orc_wizard", "monster/prefab/orc_wizard_boss" };
        /// <summary>
        /// Legacy Animation component used for CrossFade and GetClip; the new modifier hides the
        /// inherited Component.animation member.
        /// </summary>
        protected new Animation ani;
        /// <summary>
        /// Outcome of BattleManager.Attack for the current attack; every effect spawn and every
        /// OnEvent_Hit receives it, so hit events apply this precomputed result.
        /// </summary>
        protected GarriNex.SandBox.AttackResult attack_result;
        /// <summary>
        /// Position captured when an attack starts; the Return sub-steps run back to it.
        /// </summary>
        protected Vector3 attack_start_pos;
        /// <summary>
        /// Deadline for the current attack sub-step, usually the queued clip's length minus the
        /// 0.05 s cross-fade.
        /// </summary>
        protected float attack_step_end_time;
        /// <summary>
        /// Deadline for the spawned effect's animation_length; buff, stand, drop and grab attacks
        /// end only after this one passes.
        /// </summary>
        protected float attack_step_end_time2;
        protected Vector3 attack_target_pos;
        /// <summary>
        /// Indexed by a skill's slot_id minus one in Start_Attack, and searched by ref_skill_id in
        /// FindAttackExpression.
        /// </summary>
        public AttackExpression[] attack_expressions;
        protected AniModule ds_ani;
        /// <summary>
        /// Effect instance kept by StandAttack, Drop and Grab_n_Shoot; only the Grab_n_Shoot path
        /// destroys it and clears the field here.
        /// </summary>
        protected Effect_BasicParam e_data;
        /// <summary>
        /// Expression chosen by the latest Start_Attack; Process_Attack and Event_Custom branch on
        /// it, and it stays set after the attack ends.
        /// </summary>
        protected AttackExpression ae_data;
        /// <summary>
        /// Local position tracked separately from tr and copied to tr.localPosition after each
        /// move, so arrival checks compare exact vectors.
        /// </summary>
        protected Vector3 cur_pos;
        /// <summary>
        /// Drives the switch in Update; each Start_ method writes it.
        /// </summary>
        protected Step step;
        public Transform hit_dummy;
        protected float hit_ani_length;
        /// <summary>
        /// Number of hit events expected for the current attack, passed with every Event_Hit so
        /// FieldControl can tell the last one.
        /// </summary>
        protected int hit_event_count;
        /// <summary>
        /// Reset to 0 by SetHitEventCount and incremented before each report, so reports are
        /// numbered from 1.
        /// </summary>
        protected int hit_event_index;
        protected FieldMonster.ApproachingAttack_Step aa_step;
        protected JumpAttack_Step ja_step;
        /// <summary>
        /// Replaced by "attackready" in Start when the model has no stand01 clip.
        /// </summary>
        protected string ani_stand = "stand01";
        protected GarriNex.SandBox.BattleMonsterInfo battle_monster;
        /// <summary>
        /// Stays -1 until CreateMonster stores the battle slot id.
        /// </summary>
        protected int monster_index = -1;
        /// <summary>
        /// Guard that makes PrepareComponents run its lookups once.
        /// </summary>
        protected bool prepared_component;
        /// <summary>
        /// Counts down in Effect_FlyEnd; Grab_n_Shoot waits until it reaches zero.
        /// </summary>
        protected int remain_projectile_count;
        protected Effect_Grab_n_Shoot[] projectiles;
        protected FieldPC target_pc;
        /// <summary>
        /// Destination for Seek and for attack movement; MoveTo sets it equal to cur_pos so no
        /// movement is pending.
        /// </summary>
        protected Vector3 target_pos;
        protected Transform tr;
        public Transform status_head_dummy;
        /// <summary>
        /// Shared deadline reused by Seek (start delay), Hit, Dying and Dead.
        /// </summary>
        protected float step_end_time;
        protected State state;
        public Transform info_bar_dummy;
        /// <summary>
        /// Shared by all monsters; advances only after a successful load in CreateMonster.
        /// </summary>
        private static int spawn_index = 0;

        /// <summary>
        /// Linear search that returns the first expression with a matching ref_skill_id. When none
        /// matches, it logs an error and returns element 0, so callers still receive an expression.
        /// </summary>
        public AttackExpression FindAttackExpression(int skill_id)
        {
            
            foreach (AttackExpression expression in this.attack_expressions)
            {
                if (expression.ref_skill_id == skill_id)
                {
                    return expression;
                }
            }
            Debug.LogError("can't find attack expression : " + skill_id);
            return this.attack_expressions[0];
        }

        public GarriNex.SandBox.BattleMonsterInfo GetBattleMonsterInfo()
        {
            return this.battle_monster;
        }

        public int GetFormSlotId()
        {
            return this.battle_monster.SlotId;
        }

        /// <summary>
        /// Unity calls this once before the first Update after activation, so ds_ani must already
        /// be set by PrepareComponents through Setup.
        /// </summary>
        private void Start()
        {
            if ((this.ds_ani.ani["stand01"] == null) && (this.ds_ani.ani["attackready"] != null))
            {
                this.ani_stand = "attackready";
            }
        }

        public Step GetStep()
        {
            return this.step;
        }

        public State GetState()
        {
            return this.state;
        }

        /// <summary>
        /// Called every frame. The AttackEnd handler and the base Appear, Resurrect and Rage
        /// handlers do nothing, so in those steps the monster holds until another Start_ call
        /// changes the step.
        /// </summary>
        private void Update()
        {
            switch (this.step)
            {
                case Step.Stand:
                    this.Process_Stand();
                    break;

                case Step.Seek:
                    this.Process_Seek();
                    break;

                case Step.Attack:
                    this.Process_Attack();
                    break;

                case Step.AttackEnd:
                    this.Process_AttackEnd();
                    break;

                case Step.Hit:
                    this.Process_Hit();
                    break;

                case Step.Dying:
                    this.Process_Dying();
                    break;

                case Step.Dead:
                    this.Process_Dead();
                    break;

                case Step.Appear:
                    this.Process_Appear();
                    break;

                case Step.Resurrect:
                    this.Process_Resurrect();
                    break;

                case Step.Rage:
                    this.Process_Rage();
                    break;
            }
        }

        /// <summary>
        /// Fallback order is the assigned info_bar_dummy, then the rig's "Bip01 HeadNub" bone, then
        /// status_head_dummy, which may itself be null.
        /// </summary>
        public virtual Transform GetInfoBarDummy()
        {
            if (this.info_bar_dummy != null)
            {
                return this.info_bar_dummy;
            }
            RigManager rig = GetComponent<RigManager>();
            Transform head_nub = rig.FindChild("Bip01 HeadNub");
            if (head_nub != null)
            {
                return head_nub;
            }
            return this.status_head_dummy;
        }

        /// <summary>
        /// Idempotent because of prepared_component. It must run before Spawn or Seek, since those
        /// write through tr.
        /// </summary>
        public virtual void PrepareComponents()
        {
            if (!this.prepared_component)
            {
                this.prepared_component = true;
                this.tr = base.transform;
                this.ds_ani = GetComponent<AniModule>();
                this.ani = base.animation;
            }
        }

        /// <summary>
        /// Deactivates the object so it stays hidden until Spawn activates it.
        /// </summary>
        public virtual void Setup(GarriNex.SandBox.BattleMonsterInfo bm, bool bLast)
        {
            this.PrepareComponents();
            this.battle_monster = bm;
            base.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reactivates the monster, parents it under FieldRoot, turns it 90 degrees about Y and
        /// puts it at the given local position.
        /// </summary>
        public virtual void Spawn(Vector3 pos)
        {
            base.gameObject.SetActive(true);
            this.tr.parent = FieldRoot.instance.transform;
            FieldControl control = FieldControl.instance;
            if ((control.GetBattleContext().battle_mode == FieldBattleMode.Challenge) || control.IsCoOpBattle())
            {
                this.tr.localRotation = Quaternion.Euler(0f, 90f, 0f);
                this.tr.localPosition = pos;
            }
            else
            {
                this.tr.localRotation = Quaternion.Euler(0f, 90f, 0f);
                this.tr.localPosition = pos;
            }
            // Collider sizes are divided by the local scale so the world-space size stays
            // constant; with scale 2, radius becomes 0.4 locally, which is 0.8 in world units.
            CapsuleCollider collider = base.gameObject.AddComponent<CapsuleCollider>();
            collider.center = new Vector3(0f, 1.5f / this.tr.localScale.y, 0f);
            collider.radius = 0.8f / this.tr.localScale.x;
            collider.height = 3f / this.tr.localScale.x;
            // Syncs cur_pos so the first Seek or attack starts from the spawn point.
            this.cur_pos = this.tr.localPosition;
        }

        /// <summary>
        /// Coroutine that yields while the asset loader fills ar. On success it binds the battle
        /// data and records the slot id. If obj_result is null nothing is set up, so the caller
        /// must check ar itself.
        /// </summary>
        public static IEnumerator CreateMonster(GarriNex.SandBox.BattleMonsterInfo bm, bool bLast, AssetLoadResult ar)
        {
            // Wraps the index so it stays inside mobs as spawn_index keeps growing.
            spawn_index %= mobs.Length;
            string res_path = mobs[spawn_index];
            // The asset actually loaded is the battle data's Resource path.
            res_path = bm.Resource;
            yield return AssetManager.Load_n_Clone(res_path, AssetType.monster, ar);
            if (ar.obj_result != null)
            {
                GameObject new_o = (GameObject)ar.obj_result;
                FieldMonster monster = new_o.GetComponent<FieldMonster>();
                monster.Setup(bm, bLast);
                monster.monster_index = bm.SlotId;
                spawn_index++;
            }
        }

        /// <summary>
        /// Loads from a reference record and activates the object at once. Setup(null) leaves
        /// battle_monster null, and Hit, IsDead and Start_Attack all dereference it.
        /// </summary>
        public static IEnumerator CreateMonster(GarriNex.SandBox.RefMonster.RefMonster_Record rmr, AssetLoadResult ar)
        {
            yield return AssetManager.Load_n_Clone(rmr.resource, AssetType.monster, ar);
            if (ar.obj_result != null)
            {
                GameObject new_obj = (GameObject)ar.obj_result;
                FieldMonster script = new_obj.GetComponent<FieldMonster>();
                script.Setup(null, false);
                new_obj.SetActive(true);
            }
        }

        public Vector3 GetPos()
        {
            return this.cur_pos;
        }

        public virtual bool IsDead()
        {
            return this.battle_monster.IsDead();
        }

        /// <summary>
        /// Hook for subclasses; the base has no resurrect behaviour and reports zero duration.
        /// </summary>
        public virtual float Start_Resurrect()
        {
            return 0f;
        }

		public virtual void Process_Resurrect()
		{

		}

        /// <summary>
        /// Hook for subclasses; the base reports zero rage duration and Process_Rage and End_Rage
        /// do nothing.
        /// </summary>
        public virtual float Start_Rage()
        {
            return 0f;
        }

        public virtual void Process_Rage()
        {
        }

		public virtual void End_Rage()
		{

		}

        /// <summary>
        /// True if either die clip exists; Start_Dying always queues "die01".
        /// </summary>
        public bool HaveDieAnimation()
        {
            if ((this.ani.GetClip("die01") != null) || (this.ani.GetClip("die02") != null))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies damage to HP and shield damage to the shield, then chooses a reaction: Hit,
        /// Dying, or nothing for a zero-damage surviving hit.
        /// </summary>
        public virtual void Hit(int damage, int shield_damage, bool last_hit)
        {
            // Cleared first so GetHitAniLength returns 0 unless Start_Hit actually plays a damage
            // clip on this call.
            this.hit_ani_length = 0f;
            int hp = this.battle_monster.Hp;
            this.battle_monster.ReduceHp(damage);

            hp -= this.battle_monster.Hp;
            int shield = this.battle_monster.Shield;
            this.battle_monster.ReduceShield(shield_damage);
            shield -= this.battle_monster.Shield;
            // In Challenge mode, score adds the requested damage plus shield damage; for example,
            // 40 and 10 add 50, whatever amount was actually removed.
            if (FieldControl.instance.GetBattleContext().battle_mode == GarriNex.SandBox.FieldBattleMode.Challenge)
            {
                ChallengeModeSingleAttack singleAttack = FieldControl.instance.GetChallengeModeSingleAttack();
                singleAttack.score += damage + shield_damage;
                // Only the last hit of an attack can kill; earlier hits that reach zero HP still
                // play the damage reaction.
                if ((this.battle_monster.Hp <= 0) && last_hit)
                {
                    singleAttack.is_dead = true;
                    GarriNex.SandBox.UserQuest.Check_n_Complete(100, FieldControl.instance.GetRefMap().ref_id, this.battle_monster.RefId);
                    // Without a die clip the monster plays damage01 and returns to Stand, so it
                    // never enters Dying and its collider stays enabled.
                    if (!this.HaveDieAnimation())
                    {
                        this.Start_Hit();
                        return;
                    }
                    this.Start_Dying();
                    // The collider is switched off once dying starts.
                    if (base.collider != null)
                    {
                        base.collider.enabled = false;
                    }
                    return;
                }
                if ((damage > 0) || (shield_damage > 0))
                {
                    this.Start_Hit();
                }
            }
            else if ((this.battle_monster.Hp <= 0) && last_hit)
            {
                GarriNex.SandBox.UserQuest.Check_n_Complete(100, FieldControl.instance.GetRefMap().ref_id, this.battle_monster.RefId);
                GarriNex.SandBox.UserQuest.Check_n_Complete(102, FieldControl.instance.GetRefMap().ref_id, this.battle_monster.RefId);
                GarriNex.SandBox.UserQuest.Check_n_Complete(103, FieldControl.instance.GetRefMap().ref_id, this.battle_monster.RefId);
                if ((this.battle_monster.MonsterType == 0x1f) || (this.battle_monster.MonsterType == 0x20))
                {
                    GarriNex.SandBox.UserQuest.Check_n_Complete(0x1e0, FieldControl.instance.GetRefMap().ref_id, this.battle_monster.RefId);
                }
                if (this.battle_monster.MonsterType == 0x1f)
                {
                    GarriNex.SandBox.UserQuest.Check_n_Complete(0x1e1, FieldControl.instance.GetRefMap().ref_id, this.battle_monster.RefId);
                }
                if (this.battle_monster.MonsterType == 0x20)
                {
                    GarriNex.SandBox.UserQuest.Check_n_Complete(0x1e2, FieldControl.instance.GetRefMap().ref_id, this.battle_monster.RefId);
                }
                if ((this.battle_monster.MonsterType == 0x5b) || (this.battle_monster.MonsterType == 0x5c))
                {
                    GarriNex.SandBox.UserQuest.Check_n_Complete(490, FieldControl.instance.GetRefMap().ref_id, this.battle_monster.RefId);
                }
                if (this.battle_monster.MonsterType == 0x5b)
                {
                    GarriNex.SandBox.UserQuest.Check_n_Complete(0x1eb, FieldControl.instance.GetRefMap().ref_id, this.battle_monster.RefId);
                }
                if (this.battle_monster.MonsterType == 0x5c)
                {
                    GarriNex.SandBox.UserQuest.Check_n_Complete(0x1ec, FieldControl.instance.GetRefMap().ref_id, this.battle_monster.RefId);
                }
                this.Start_Dying();
                if (base.collider != null)
                {
                    base.collider.enabled = false;
                }
            }
            else if ((damage > 0) || (shield_damage > 0))
            {
                this.Start_Hit();
            }
        }

        public int GetMaxHp()
        {
            return this.battle_monster.GetMaxHp();
        }

        public Vector3 GetHitPosition()
        {
            return this.hit_dummy.position;
        }

        public Transform GetHitDummy()
        {
            return this.hit_dummy;
        }

        public virtual void Start_Stand()
        {
            this.step = Step.Stand;
        }

        /// <summary>
        /// CrossFade is reissued every frame in Stand, which keeps the idle clip playing.
        /// </summary>
        public virtual void Process_Stand()
        {
            this.ani.CrossFade(this.ani_stand);
        }

        /// <summary>
        /// The monster stands still until Time.time reaches the delay, then Process_Seek runs it
        /// toward mp.
        /// </summary>
        public virtual void Start_Seek(Vector3 mp, float delay_time)
        {
            this.step = Step.Seek;
            this.step_end_time = Time.time + delay_time;
            this.target_pos = mp;
        }

        /// <summary>
        /// Moves at 6 units per second once the delay has passed; for example, a 12-unit walk takes
        /// 2 s, after which it falls back to the stand clip.
        /// </summary>
        public virtual void Process_Seek()
        {
            if ((this.cur_pos != this.target_pos) && (Time.time >= this.step_end_time))
            {
                this.ani.CrossFade("run01");
                this.cur_pos = Vector3.MoveTowards(this.cur_pos, this.target_pos, 6f * Time.deltaTime);
                this.tr.localPosition = this.cur_pos;
            }
            else
            {
                this.ani.CrossFade(this.ani_stand);
            }
        }

        /// <summary>
        /// An exact comparison works because MoveTowards returns the target itself once it is
        /// within one step.
        /// </summary>
        public virtual bool IsSeekEnd()
        {
            return (this.target_pos == this.cur_pos);
        }

        /// <summary>
        /// Uses the skill reserved on battle_monster and resets its cooldown. Without one it sets
        /// Attack and then AttackEnd at once, so IsAttackEnd is immediately true.
        /// </summary>
        public virtual float Start_Attack(FieldPC tc, int turn_seq)
        {
            GarriNex.SandBox.MonsterSkill reservedSkill = this.battle_monster.GetReservedSkill();
            if (reservedSkill == null)
            {
                Debug.LogError("mskill is null");
                this.step = Step.Attack;
                this.Start_AttackEnd();
                return 0.1f;
            }
            reservedSkill.skill_active.ResetCoolTime(false);
            return this.Start_Attack(tc, reservedSkill, turn_seq);
        }

        /// <summary>
        /// The battle outcome is resolved up front by BattleManager.Attack; everything after only
        /// presents it. Always returns 0.1.
        /// </summary>
        public virtual float Start_Attack(FieldPC tc, GarriNex.SandBox.MonsterSkill mskill, int turn_seq)
        {
            this.step = Step.Attack;
            this.target_pc = tc;
            int curSequenceIndex = FieldControl.instance.GetCurSequenceIndex();
            this.attack_result = GarriNex.SandBox.BattleManager.Attack(this.battle_monster, FieldControl.instance.GetBattleObjMgr().GetCurBattleObjects(curSequenceIndex), this.target_pc.char_data.ObjId, mskill.skill_active, turn_seq, curSequenceIndex, true);
            // Slot ids are treated as 1-based: with 3 expressions, slot 2 uses index 1, while slot
            // 4 falls outside and a random expression is picked.
            if (mskill.slot_id < (this.attack_expressions.Length + 1))
            {
                this.ae_data = this.attack_expressions[mskill.slot_id - 1];
            }
            else
            {
                this.ae_data = TelteLor.Util.RandomSelect(this.attack_expressions);
            }
            this.attack_start_pos = this.cur_pos;
            switch (this.ae_data.attack_type)
            {
                case AttackType.ApproachingAttack:
                    this.Start_ApproachingAttack();
                    break;

                case AttackType.UseBuff:
                    this.Start_UseBuff();
                    break;

                case AttackType.Grab_n_Shoot:
                    this.Start_Grab_n_Shoot();
                    break;

                case AttackType.StandAttack:
                    this.Start_StandAttack();
                    break;

                case AttackType.Drop:
                    this.Start_Drop();
                    break;

                case AttackType.JumpAttack:
                    this.Start_JumpAttack();
                    break;
            }
            return 0.1f;
        }

        /// <summary>
        /// Per-frame dispatch on the chosen expression's type; each sub-machine eventually calls
        /// Start_AttackEnd.
        /// </summary>
        public virtual void Process_Attack()
        {
            switch (this.ae_data.attack_type)
            {
                case AttackType.ApproachingAttack:
                    this.Process_ApproachingAttack();
                    return;

                case AttackType.UseBuff:
                    this.Process_UseBuff();
                    return;

                case AttackType.Grab_n_Shoot:
                    this.Process_Grab_n_Shoot();
                    return;

                case AttackType.StandAttack:
                    this.Process_StandAttack();
                    return;

                case AttackType.Drop:
                    this.Process_Drop();
                    return;

                case AttackType.JumpAttack:
                    this.Process_JumpAttack();
                    return;
            }
        }

        /// <summary>
        /// Callers poll this to learn when the attack presentation has finished.
        /// </summary>
        public virtual bool IsAttackEnd()
        {
            return (this.step == Step.AttackEnd);
        }

        public virtual bool IsTurnOver()
        {
            return this.battle_monster.StatusEffects.HasStatusEffectsTurnOver();
        }

        /// <summary>
        /// Resets numbering so the next Event_Hit reports index 1.
        /// </summary>
        public virtual void SetHitEventCount(int count)
        {
            this.hit_event_count = count;
            this.hit_event_index = 0;
        }

        /// <summary>
        /// Reports the running index with the total; with 3 events FieldControl receives 1/3, 2/3
        /// and 3/3, each carrying damage_ratio and the stored attack_result.
        /// </summary>
        private void Event_Hit(float damage_ratio)
        {
            this.hit_event_index++;
            FieldControl.instance.OnEvent_Hit(this.hit_event_index, this.hit_event_count, damage_ratio, this.attack_result);
        }

        /// <summary>
        /// Plays the target's hit reaction without sending any hit event to FieldControl.
        /// </summary>
        private void Event_FakeHit()
        {
            if (this.target_pc != null)
            {
                this.target_pc.Start_Hit();
            }
        }

        /// <summary>
        /// Stops attack_distance short of the target on the x axis: with the target at x=10 and
        /// distance 2, attack_target_pos is x=8. A moving attack first runs to a point
        /// moving_attack_distance further back, for example x=5 with distance 3.
        /// </summary>
        private void Start_ApproachingAttack()
        {
            this.aa_step = ApproachingAttack_Step.MoveTo;
            this.attack_target_pos = this.target_pc.GetPos() + new Vector3(-this.ae_data.attack_distance, 0f, 0f);
            if (this.ae_data.moving_attack)
            {
                this.target_pos = this.attack_target_pos + new Vector3(-this.ae_data.moving_attack_distance, 0f, 0f);
            }
            else
            {
                this.target_pos = this.attack_target_pos;
            }
        }

        /// <summary>
        /// Sub-steps run MoveTo, then Attack, then Return, then BackToStand, each advancing when
        /// its position or timer condition holds.
        /// </summary>
        private void Process_ApproachingAttack()
        {
            switch (this.aa_step)
            {
                case ApproachingAttack_Step.MoveTo:
                    if (this.target_pos != this.cur_pos)
                    {
                        // Run-in speed is attack_move_speed.
                        this.ani.CrossFade("run01", 0.05f);
                        this.cur_pos = Vector3.MoveTowards(this.cur_pos, this.target_pos, this.ae_data.attack_move_speed * Time.deltaTime);
                        this.tr.localPosition = this.cur_pos;
                    }
                    else
                    {
                        this.aa_step = ApproachingAttack_Step.Attack;
                        // The attack clip is queued on arrival; its deadline subtracts the 0.05 s
                        // fade so Return begins as the fade-out starts.
                        this.attack_step_end_time = (Time.time + this.ds_ani.CrossFadeQueued(this.ae_data.ani_name, 0.05f, null)) - 0.05f;
                        // Effect and hit events start at arrival, not when the attack begins.
                        Effect_BasicParam param = Effect_BasicParam.SpawnScale(this.ae_data.effect_data, base.transform, this.target_pc.transform, this.attack_result);
                        this.target_pos = this.attack_target_pos;
                        this.SetHitEventCount(param.GetHitEventCount());
                        // With no hit events in the effect, a single full-ratio hit is sent at
                        // once so the result is still applied.
                        if (param.GetHitEventCount() <= 0)
                        {
                            FieldControl.instance.OnEvent_Hit(1, 1, 1f, this.attack_result);
                        }
                    }
                    return;

                case ApproachingAttack_Step.Attack:
                    // For a moving attack the monster slides from the run-up point back to
                    // attack_target_pos at moving_attack_speed while the clip plays, for example
                    // from x=5 to x=8.
                    if (this.ae_data.moving_attack)
                    {
                        this.cur_pos = Vector3.MoveTowards(this.cur_pos, this.target_pos, this.ae_data.moving_attack_speed * Time.deltaTime);
                        this.tr.localPosition = this.cur_pos;
                    }
                    if (Time.time >= this.attack_step_end_time)
                    {
                        this.aa_step = ApproachingAttack_Step.Return;
                        this.target_pos = this.attack_start_pos;
                    }
                    return;

                case ApproachingAttack_Step.Return:
                    if (this.target_pos != this.cur_pos)
                    {
                        this.ani.CrossFade("run02");
                        // Return speed is attack_move_speed2.
                        this.cur_pos = Vector3.MoveTowards(this.cur_pos, this.target_pos, this.ae_data.attack_move_speed2 * Time.deltaTime);
                        this.tr.localPosition = this.cur_pos;
                    }
                    else
                    {
                        this.aa_step = ApproachingAttack_Step.BackToStand;
                        this.attack_step_end_time = (Time.time + this.ds_ani.CrossFadeQueued("runback", 0.05f, null)) - 0.05f;
                    }
                    return;

                case ApproachingAttack_Step.BackToStand:
                    if (Time.time >= this.attack_step_end_time)
                    {
                        this.Start_AttackEnd();
                    }
                    break;
            }
        }

        /// <summary>
        /// Lands attack_distance beyond the target (+x), the opposite side from ApproachingAttack.
        /// The effect and hits start immediately, and the clip deadline here keeps its full length.
        /// Flight waits for the "jump_start" custom event.
        /// </summary>
        private void Start_JumpAttack()
        {
            this.ja_step = JumpAttack_Step.Prepare;
            this.attack_step_end_time = Time.time + this.ds_ani.CrossFadeQueued(this.ae_data.ani_name, 0.05f, null);
            this.attack_target_pos = this.target_pc.GetPos() + new Vector3(this.ae_data.attack_distance, 0f, 0f);
            Effect_BasicParam param = Effect_BasicParam.Spawn(this.ae_data.effect_data, base.transform, this.target_pc.transform, this.attack_result);
            this.SetHitEventCount(param.GetHitEventCount());
            if (param.GetHitEventCount() <= 0)
            {
                FieldControl.instance.OnEvent_Hit(1, 1, 1f, this.attack_result);
            }
        }

        private void Process_JumpAttack()
        {
            switch (ja_step)
            {
                // Idle until Event_Custom switches to Flying.
                case JumpAttack_Step.Prepare:
                    break;

                case JumpAttack_Step.Flying:

                    if (this.target_pos != this.cur_pos)
                    {
                        // Uses the speed that Event_Custom computed so the flight arrives on the
                        // clip's timing.
                        this.cur_pos = Vector3.MoveTowards(this.cur_pos, this.target_pos, this.ae_data.attack_move_speed2 * Time.deltaTime);
                        this.tr.localPosition = this.cur_pos;
                    }
                    else
                    {
                        this.ja_step = JumpAttack_Step.Attack;
                    }
                    break;

                case JumpAttack_Step.Attack:
                    // Waits for the clip deadline that was set when the jump began.
                    if (Time.time >= this.attack_step_end_time)
                    {
                        this.ja_step = JumpAttack_Step.Return;
                        this.target_pos = this.attack_start_pos;
                    }
                    break;

                case JumpAttack_Step.Return:
                    if (target_pos != cur_pos)
                    {
                        this.ani.CrossFade("run02");
                        // Run-back uses attack_move_speed, whereas Flying used attack_move_speed2.
                        cur_pos = Vector3.MoveTowards(this.cur_pos, this.target_pos, this.ae_data.attack_move_speed * Time.deltaTime);
                        this.tr.localPosition = this.cur_pos;
                    }
                    else
                    {
                        this.ja_step = JumpAttack_Step.BackToStand;
                        this.attack_step_end_time = (Time.time + this.ds_ani.CrossFadeQueued("run_back", 0.05f, null)) - 0.05f;
                    }
                    break;

                case JumpAttack_Step.BackToStand:
                    if (Time.time >= this.attack_step_end_time)
                    {
                        this.Start_AttackEnd();
                    }
                    break;
            }
        }

        /// <summary>
        /// Two clocks run here: when the clip ends the monster returns to standing, and the attack
        /// ends only after the effect's animation_length.
        /// </summary>
        private void Start_UseBuff()
        {
            this.attack_step_end_time = Time.time + this.ds_ani.CrossFadeQueued(this.ae_data.ani_name, 0.05f, null);
            Effect_BasicParam param = Effect_BasicParam.SpawnScale(this.ae_data.effect_data, base.transform, target_pc.transform, this.attack_result);
            this.attack_step_end_time2 = Time.time + param.animation_length;
            if (param.GetHitEventCount() > 0)
            {
                this.SetHitEventCount(param.GetHitEventCount());
            }
            else
            {
                FieldControl.instance.OnEvent_Hit(1, 1, 1f, this.attack_result);
            }
        }

        private void Process_UseBuff()
        {
            if (Time.time >= this.attack_step_end_time)
            {
                this.ani.CrossFade(this.ani_stand);
            }
            if (Time.time >= this.attack_step_end_time2)
            {
                this.Start_AttackEnd();
            }
        }

        /// <summary>
        /// Like StandAttack, except the end also waits for every projectile to report
        /// Effect_FlyEnd.
        /// </summary>
        private void Start_Grab_n_Shoot()
        {
            float ani_length = this.ds_ani.CrossFadeQueued(this.ae_data.ani_name, 0.05f, null) - 0.05f;
            this.attack_step_end_time = Time.time + ani_length;
            this.e_data = Effect_BasicParam.SpawnScale(this.ae_data.effect_data, base.transform, this.target_pc.transform, this.attack_result);
            this.attack_step_end_time2 = Time.time + this.e_data.animation_length;
            // Passing true includes inactive children, so projectiles still disabled in the effect
            // are counted too.
            this.projectiles = this.e_data.GetComponentsInChildren<Effect_Grab_n_Shoot>(true);
            this.remain_projectile_count = this.projectiles.Length;
            foreach (Effect_Grab_n_Shoot shoot in this.projectiles)
            {
                shoot.SetShootTargetPos(this.target_pc.GetHitPosition());
                shoot.SetLodgeTarget(this.target_pc.GetHitDummy());
            }
            Effect_Drop drop = this.e_data.GetComponent<Effect_Drop>();

            if (drop != null)
            {
                // An Effect_Drop on the effect root is aimed at the target's position.
                drop.SetTargetPos(this.target_pc.transform.position);

            }

            // One hit event per projectile; with zero projectiles no fallback hit is sent.
            this.SetHitEventCount(this.projectiles.Length);
        }

        /// <summary>
        /// Each finished projectile decrements the counter; the effect argument is not used.
        /// </summary>
        private void Effect_FlyEnd(Effect_Grab_n_Shoot e)
        {
            this.remain_projectile_count--;
        }

        /// <summary>
        /// Ends only when the clip, the effect timer and all projectiles are done, then destroys
        /// the effect object and clears the references.
        /// </summary>
        private void Process_Grab_n_Shoot()
        {
            if (Time.time >= this.attack_step_end_time)
            {
                this.ani.CrossFade(this.ani_stand);
                if ((Time.time >= this.attack_step_end_time2) && (this.remain_projectile_count <= 0))
                {
                    this.Start_AttackEnd();
                    if (this.e_data != null)
                    {
                        UnityEngine.Object.Destroy(this.e_data.gameObject);
                        this.e_data = null;
                        this.projectiles = null;
                    }
                }
            }
        }

        /// <summary>
        /// The clip returns the monster to standing first; the attack ends on the effect timer, or
        /// earlier through "turn_jongryo" in Event_Custom.
        /// </summary>
        public virtual void Start_StandAttack()
        {
            this.attack_step_end_time = (Time.time + this.ds_ani.CrossFadeQueued(this.ae_data.ani_name, 0.05f, null)) - 0.05f;
            this.e_data = Effect_BasicParam.SpawnScale(this.ae_data.effect_data, base.transform, this.target_pc.transform, this.attack_result);
            this.attack_step_end_time2 = Time.time + this.e_data.animation_length;

            if (this.e_data.GetHitEventCount() > 0)
            {
                this.SetHitEventCount(this.e_data.GetHitEventCount());
            }
            else
            {
                FieldControl.instance.OnEvent_Hit(1, 1, 1f, this.attack_result);
            }
        }

        public virtual void Process_StandAttack()
        {
            if (Time.time >= this.attack_step_end_time)
            {
                this.ani.CrossFade(this.ani_stand);
            }
            if (Time.time >= this.attack_step_end_time2)
            {
                this.Start_AttackEnd();
            }
        }

        /// <summary>
        /// Same timing as StandAttack; the dropped object's behaviour lives in the spawned effect.
        /// </summary>
        private void Start_Drop()
        {
            this.attack_step_end_time = (Time.time + this.ds_ani.CrossFadeQueued(this.ae_data.ani_name, 0.05f, null)) - 0.05f;
            this.e_data = Effect_BasicParam.SpawnScale(this.ae_data.effect_data, base.transform, this.target_pc.transform, this.attack_result);
            this.attack_step_end_time2 = Time.time + this.e_data.animation_length;
            if (this.e_data.GetHitEventCount() > 0)
            {
                this.SetHitEventCount(this.e_data.GetHitEventCount());
            }
            else
            {
                FieldControl.instance.OnEvent_Hit(1, 1, 1f, this.attack_result);
            }
        }

        private void Process_Drop()
        {
            if (Time.time >= this.attack_step_end_time)
            {
                this.ani.CrossFade(this.ani_stand);
            }
            if (Time.time >= this.attack_step_end_time2)
            {
                this.Start_AttackEnd();
            }
        }

        /// <summary>
        /// Only leaves Attack, so a late call, for example from a custom event during Hit or Dying,
        /// changes nothing.
        /// </summary>
        public virtual void Start_AttackEnd()
        {
            if (this.step == Step.Attack)
            {
                this.step = Step.AttackEnd;
            }
        }

        public virtual void Process_AttackEnd()
        {
        }

        public float GetHitAniLength()
        {
            return this.hit_ani_length;
        }

        /// <summary>
        /// Ignored during Attack and AttackEnd so a hit cannot interrupt an attack; otherwise
        /// damage01 plays and Process_Hit returns to Stand when it ends.
        /// </summary>
        public virtual void Start_Hit()
        {
            if ((this.step != Step.Attack) && (this.step != Step.AttackEnd))
            {
                this.hit_ani_length = (this.ds_ani.CrossFadeQueued("damage01", 0.05f, null) - 0.05f);
                this.step = Step.Hit;
                this.step_end_time = Time.time + this.hit_ani_length;
            }
        }

        public virtual void Process_Hit()
        {
            if (Time.time >= this.step_end_time)
            {
                this.Start_Stand();
            }
        }

        /// <summary>
        /// Guarded so a second killing hit does not restart the die clip or spawn a second coin
        /// effect.
        /// </summary>
        public virtual void Start_Dying()
        {
            if ((this.step != Step.Dying) && (this.step != Step.Dead))
            {
                this.step = Step.Dying;
                this.step_end_time = (Time.time + this.ds_ani.CrossFadeQueued("die01", 0.05f, null)) - 0.05f;
                this.battle_monster.ClearStatusEffectResults();
                Effect_BasicParam.Spawn("coineffect", AssetType.etc, base.transform, base.transform, null);
                Squad squad = FieldControl.instance.GetSquad();
                if (FieldControl.instance.GetBattleContext().battle_mode != FieldBattleMode.Challenge)
                {
                    // Win music and slow time play when the last squad has no monsters left alive,
                    // outside Challenge mode.
                    if (squad.is_last && (squad.GetAliveMonsterCount() == 0))
                    {
                        FieldControl.instance.PlayBattleWinBGM();
                        FieldControl.instance.PlaySlowTime();
                    }
                    if (this.battle_monster.ShowSkillDescMob)
                    {
                        FieldControl.instance.Check_n_Start_MonsterSpeech(1);
                    }
                }
            }
        }

        /// <summary>
        /// Moves to Dead once the die clip, minus its 0.05 s fade, has finished.
        /// </summary>
        public virtual void Process_Dying()
        {
            if (Time.time >= this.step_end_time)
            {
                this.Start_Dead();
            }
        }

        public virtual void Start_Dead()
        {
            this.step = Step.Dead;
            this.step_end_time = Time.time + 2.5f;
        }

        /// <summary>
        /// Outside Challenge mode the body waits 2.5 s, sinks 1 unit per second along its local Y
        /// for 2 s (about 2 units), and then deactivates 4.5 s after Dead began. In Challenge mode
        /// the body stays in place.
        /// </summary>
        public virtual void Process_Dead()
        {
            if ((FieldControl.instance.GetBattleContext().battle_mode != FieldBattleMode.Challenge) && (Time.time >= this.step_end_time))
            {
                this.tr.Translate(0f, -Time.deltaTime, 0f);
                if ((Time.time - this.step_end_time) > 2f)
                {
                    base.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Advances battle_monster by one turn and passes the resulting status back to it.
        /// </summary>
        public void UpdateTurn()
        {
            GarriNex.SandBox.UpdatedStatus ut = this.battle_monster.UpdateTurn();
            this.battle_monster.OnUpdateTurn(ut);
        }

        /// <summary>
        /// Subclasses override to announce an appear effect; the base has none.
        /// </summary>
        public virtual bool HasAppearEffect()
        {
            return false;
        }

        public virtual float Start_Appear()
        {
            return 0f;
        }

        public virtual void Process_Appear()
        {
        }

        /// <summary>
        /// Setting target_pos as well makes IsSeekEnd true and stops any pending movement.
        /// </summary>
        public virtual void MoveTo(Vector3 pos)
        {
            this.cur_pos = pos;
            this.target_pos = pos;
            this.tr.localPosition = this.cur_pos;
        }

        /// <summary>
        /// "jump_start" sets the jump speed so flight ends at frame f_params[0] at 30 fps. Example:
        /// 6 units, frame 45 (1.5 s) and event_time 0.5 give 6 / 1.0 = 6 units per second. The
        /// value is written back into the shared expression.
        /// </summary>
        public virtual void Event_Custom(Effect_Custom e)
        {
            if ((this.ae_data != null) && ((this.ae_data.attack_type == AttackType.JumpAttack) && (e.event_name == "jump_start")))
            {
                this.ja_step = JumpAttack_Step.Flying;
                this.target_pos = this.attack_target_pos;
                this.ae_data.attack_move_speed2 = (this.target_pos - this.cur_pos).magnitude / ((e.f_params[0] / 30f) - e.event_time);
            }
            // "turn_jongryo" ends buff, stand and drop attacks early; approach, grab and jump
            // attacks ignore it.
            if ((this.ae_data != null) && ((e.event_name == "turn_jongryo") && this.ae_data.CanEarlyAttackEnd()))
            {
                this.Start_AttackEnd();
            }
        }

        public void OnDisable()
        {
        }

        /// <summary>
        /// Returns [keep, hit] when either replacement name is non-empty, or null when there is no
        /// current expression or both are empty.
        /// </summary>
        public string[] GetCurAttackExpressReplaceEff()
        {
            
            if (this.ae_data != null && ((this.ae_data.eff_replace_keep.Length > 0) || (this.ae_data.eff_replace_hit.Length > 0)))
            {
                string[] replace_effs = new string[2];
                replace_effs[0] = this.ae_data.eff_replace_keep;
                replace_effs[1] = this.ae_data.eff_replace_hit;
                return replace_effs;
            }
            

            return null;
        }

        /// <summary>
        /// Clears status results, then resolves the monster's event skill against its own ObjId
        /// using battle object set 1 with turn and sequence 0; no animation or hit event starts
        /// here.
        /// </summary>
        public void PerformEventSkill()
        {
            battle_monster.ClearStatusEffectResults();
            attack_result = BattleManager.Attack(battle_monster, FieldControl.instance.GetBattleObjMgr().GetCurBattleObjects(1), battle_monster.ObjId, battle_monster.EventSkill.GetSkillActive(), 0, 0, true);
        }

        /// <summary>
        /// Per-skill presentation settings serialized on the monster; defaults apply to entries
        /// added in the inspector.
        /// </summary>
        [Serializable]
        public class AttackExpression
        {
            public string ani_name;
            public int ref_skill_id;
            public AttackType attack_type;
            public GameObject effect_data;
            public float attack_distance = 2f;
            /// <summary>
            /// Run-in speed for ApproachingAttack and run-back speed for JumpAttack.
            /// </summary>
            public float attack_move_speed = 15f;
            /// <summary>
            /// Return speed for ApproachingAttack; for JumpAttack, Event_Custom overwrites it as
            /// the flight speed.
            /// </summary>
            public float attack_move_speed2 = 15f;
            public bool moving_attack;
            public float moving_attack_distance;
            public float moving_attack_speed;
            public string eff_replace_keep;
            public string eff_replace_hit;

            public AttackExpression()
            {
            }

            /// <summary>
            /// True for the types that "turn_jongryo" may end early: UseBuff, StandAttack and Drop.
            /// </summary>
            public bool CanEarlyAttackEnd()
            {
                return ((this.attack_type == AttackType.UseBuff) || ((this.attack_type == AttackType.StandAttack) || (this.attack_type == AttackType.Drop)));
            }
        }

        /// <summary>
        /// Phases in Process_ApproachingAttack, advanced in declaration order.
        /// </summary>
        public enum ApproachingAttack_Step
        {
            MoveTo,
            Attack,
            Return,
            BackToStand
        }

        /// <summary>
        /// Selects the Start_ and Process_ pair used by Start_Attack and Process_Attack.
        /// </summary>
        public enum AttackType
        {
            ApproachingAttack,
            UseBuff,
            Grab_n_Shoot,
            StandAttack,
            Drop,
            JumpAttack
        }

        /// <summary>
        /// Phases in Process_JumpAttack; Prepare advances only through Event_Custom.
        /// </summary>
        public enum JumpAttack_Step
        {
            Prepare,
            Flying,
            Attack,
            Return,
            BackToStand
        }

        /// <summary>
        /// Returned by GetState.
        /// </summary>
        public enum State
        {
            Normal,
            Rage
        }

        /// <summary>
        /// Top-level phases dispatched by Update; AttackEnd is the value IsAttackEnd checks.
        /// </summary>
        public enum Step
        {
            Stand,
            Seek,
            Attack,
            AttackEnd,
            Hit,
            Dying,
            Dead,
            Appear,
            Resurrect,
            Rage
        }
    }
}

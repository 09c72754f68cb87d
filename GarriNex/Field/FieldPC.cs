/*
 * Drives a player character on the battle field through a step machine. Each Start_ method sets
 * step, usually queues a clip and sets step_end_time. Update then dispatches every frame to the
 * Process_ method of the current step, which moves the model, loops a clip or advances when its
 * time passes. Prepare_Attack computes and optionally records the AttackResult, and Event_Hit
 * forwards it to FieldControl hit by hit. Hit applies damage to char_data and picks the hit or
 * dying step, and CreateModel loads, equips and places a new model.
 */
using UnityEngine;
using System.Collections;
using TelteLor.Scene;

using GarriNex.SandBox;
using GarriNex.Effect;

namespace GarriNex.Field
{
    [RequireComponent(typeof(FieldStatusEffectManager_PC))]
    public class FieldPC : PCModel
    {
        /// <summary>
        /// Static, so one cached low-HP answer is shared by every FieldPC; GetAttackReadyAni
        /// refreshes it.
        /// </summary>
        static bool low_hp;

        /// <summary>
        /// Phase of the character. Update calls the matching Process_ method each frame, and Stand
        /// is 0, so it is the starting step of a new instance.
        /// </summary>
        public enum Step : int
        {
            Stand=0,
            TitleSeek,
            Seek,
            Attack,
            AttackEnd,
            Critical,
            Victory,
            Hit,
            Event,
            Custom1,
            Custom2,
            Custom3,
            Dying,
            Dead,
            SwitchPos,
            Revive,
            SpawnGuardian,
            PresentPVP,

        }

        // variables
        protected Step step;
        /// <summary>
        /// Time.time when the current timed step should end; Process_ methods compare against it.
        /// </summary>
        protected float step_end_time;

        // move info
        protected Vector3 cur_pos;
        /// <summary>
        /// Local-space destination for seeks and position switches; equality with cur_pos marks
        /// arrival.
        /// </summary>
        protected Vector3 target_pos;
        protected float cur_angle;
        protected float target_angle;

        // event info
        protected BattleObject target_battle_object;
        protected SkillActive attack_skill;
        /// <summary>
        /// Set by Prepare_Attack and handed to FieldControl with every Event_Hit.
        /// </summary>
        protected AttackResult attack_result;

        // custom info
        protected RigManager rig_man;

        // switch position
        protected Vector3 switch_pos_center;
        /// <summary>
        /// Offset of cur_pos from switch_pos_center, rotated each frame of a position switch.
        /// </summary>
        protected Vector3 switch_pos_diff;
        protected float switch_pos_angle;
        protected float switch_pos_length;

        // hit event
        protected int hit_event_count;
        /// <summary>
        /// Hits reported so far, out of hit_event_count, for the current attack.
        /// </summary>
        protected int hit_event_index;

        protected bool is_friend_pc = false;

        // early attack end
        protected bool is_attack_early_end = false;
        /// <summary>
        /// Time.time from which IsEarlyAttackEnd reports true, if the flag is set.
        /// </summary>
        protected float attack_early_end_time;

        // etc prefabs
        public Transform hit_dummy;
        public Transform status_head_dummy;
        public GameObject critical_effect_data;
        public GameObject victory_effect_data;
        public GameObject exhaustion_down_effect_data;
        public GameObject pvp_appear_effect;

        /// <summary>
        /// Set by Start_Dying and destroyed by Start_Revive, which also ends its action camera.
        /// </summary>
        protected Effect_BasicParam exhaustion_down_effect_instance;

        // hit_ani data
        protected float hit_ani_length;

        public Transform[] victory_guardian_poses;

        public override void Start()
        {
            base.Start();

            rig_man = GetComponent<RigManager>();
        }

        /// <summary>
        /// Runs the base update first, then the handler of the current step; a step with an empty
        /// handler just waits for another Start_ call.
        /// </summary>
        public override void Update()
        {
            base.Update();

            switch (step)
            {
                case Step.Stand:
                    Process_Stand();
                    break;

                case Step.TitleSeek:
                    Process_TitleSeek();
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

                case Step.Critical:
                    Process_Critical();
                    break;

                case Step.Victory:
                    Process_Victory();
                    break;

                case Step.Hit:
                    Process_Hit();
                    break;

                case Step.Event:
                    Process_Event();
                    break;

                case Step.Custom1:
                    Process_Custom1();
                    break;

                case Step.Custom2:
                    Process_Custom2();
                    break;

                case Step.Custom3:
                    Process_Custom3();
                    break;

                case Step.Dying:
                    Process_Dying();
                    break;

                case Step.Dead:
                    Process_Dead();
                    break;

                case Step.SwitchPos:
                    Process_SwitchPos();
                    break;

                case Step.Revive:
                    Process_Revive();
                    break;

                case Step.SpawnGuardian:
                    Process_SpawnGuardian();
                    break;

                case Step.PresentPVP:
                    Process_PresentPVP();
                    break;
            }
        }

        public bool IsFriendPC()
        {
            return is_friend_pc;
        }
        public void SetFriendPC(bool b)
        {
            is_friend_pc = b;
        }

        /// <summary>
        /// Parents the model to the start point's grandparent, so the start point's local position
        /// plus offset is applied in that grandparent's space, and the facing is copied from the
        /// start point.
        /// </summary>
        public virtual void AttachToField(Transform start_pos, Vector3 offset)
        {
            tr.parent = start_pos.parent.parent;
            tr.localPosition = start_pos.localPosition + offset;
            tr.localRotation = start_pos.localRotation;

            cur_pos = tr.localPosition;
            cur_angle = 270f;
        }

        /// <summary>
        /// Returns the tracked local position, not the transform's world position.
        /// </summary>
        public virtual Vector3 GetPos()
        {
            return cur_pos;
        }

        public virtual Vector3 GetWorldPos()
        {
            return tr.position;
        }

        public virtual Vector3 GetHitPosition()
        {
            return hit_dummy.position;
        }

        public virtual Transform GetHitDummy()
        {
            return hit_dummy;
        }

        /// <summary>
        /// Sets position and target together, so IsSeekEnd is true right after a jump.
        /// </summary>
        public virtual void MoveTo(Vector3 pos)
        {
            cur_pos = pos;
            target_pos = pos;
            tr.localPosition = cur_pos;
        }

        public virtual void Start_TitleSeek(Vector3 mp, float dtime)
        {
            step = Step.TitleSeek;
            step_end_time = Time.time + dtime;
            target_pos = mp;
        }

        /// <summary>
        /// After the dtime delay it walks toward target_pos at 3 units per second, re-requesting
        /// the walk clip every frame, even once arrived.
        /// </summary>
        public virtual void Process_TitleSeek()
        {
            if (Time.time < step_end_time) return;

            ani.CrossFade("walk01", 0.5f);

            if (target_pos != cur_pos)
            {
                cur_pos = Vector3.MoveTowards(cur_pos, target_pos, 3f * Time.deltaTime);
                tr.localPosition = cur_pos;
            }
        }

        public virtual void Start_Seek(Vector3 mp, float dtime)
        {
            step = Step.Seek;
            step_end_time = Time.time + dtime;
            target_pos = mp;
        }

        /// <summary>
        /// Unlike TitleSeek, it switches to the attack-ready clip on arrival. Example: a target 6
        /// units away is reached 2 seconds after the delay.
        /// </summary>
        public virtual void Process_Seek()
        {
            if (Time.time < step_end_time) return;

            if (target_pos != cur_pos)
            {
                ani.CrossFade("walk01");
                cur_pos = Vector3.MoveTowards(cur_pos, target_pos, 3f * Time.deltaTime);
                tr.localPosition = cur_pos;
            }
            else
            {
                ani.CrossFade(GetAttackReadyAni());
            }
        }

        /// <summary>
        /// Also static: the cache is recomputed only when the calling character's revision differs
        /// from the last one seen.
        /// </summary>
        static int ready_check_revision = -1;    // We need to check HP Ratio only once.

        /// <summary>
        /// Chooses the low-HP ready clip at 30% HP or below. Example: 29 of 100 HP gives a ratio of
        /// 0.29 and attack_ready02, while 31 gives attack_ready01.
        /// </summary>
        public virtual string GetAttackReadyAni()
        {
            if (ready_check_revision != char_data.revision)
            {
                ready_check_revision = char_data.revision;

                if ( char_data.GetHpRatio() <= 0.3f)
                    low_hp = true;
                else
                    low_hp = false;
            }

            if (low_hp == true)
                return "attack_ready02";

            return "attack_ready01";
        }


        public virtual bool IsSeekEnd()
        {
            return target_pos == cur_pos;
        }

        // attack event info
        // called by MsgManager_Field, it cannot known the target bo before seek end

        public virtual AttackResult Prepare_Attack(SkillActive s, BattleObject tbo, int turn_seq)
        {
            attack_skill = s;
            target_battle_object = tbo;

            int seq = FieldControl.instance.GetCurSequenceIndex();
            attack_result = BattleManager.Attack(char_data, FieldControl.instance.GetBattleObjMgr().GetCurBattleObjects(seq), tbo.ObjId, s, turn_seq, seq, true);

            // pvp record
            if (FieldControl.instance.GetBattleMode() == FieldBattleMode.PVP)
            {
                if (ContentConfig.pvp_record == true)
                {
                    // The label joins round and turn with a dash, so round 2, turn 5 gives 2-5;
                    // challenge mode below uses the turn count alone.
                    string turn_seq_text = string.Format("{0}-{1}", FieldControl.instance.GetBattleData().round_count, FieldControl.instance.GetBattleTurnCount());
                    // CalcResultValue runs before ResultValue is read for the record.
                    attack_result.CalcResultValue();
                    GarriNexSandBox.instance.GetGameUserInfo().BattleRecorder.Record(turn_seq_text, char_data.ObjName, tbo.ObjName, s.GetSkillID(), attack_result.TotalRandEvade, attack_result.TotalRandCritical, attack_result.ResultValue);
                }
            }
            else if (FieldControl.instance.GetBattleMode() == FieldBattleMode.Challenge
                    && VersionConfig.IsPatchApplied("challenge_mode_battle_record")) {
                // challenge mode record.
                string turn_seq_text = FieldControl.instance.GetBattleTurnCount().ToString();
                attack_result.CalcResultValue();
                GarriNexSandBox.instance.GetGameUserInfo().BattleRecorder.Record(turn_seq_text, char_data.ObjName, tbo.ObjName, s.GetSkillID(), attack_result.TotalRandEvade, attack_result.TotalRandCritical, attack_result.ResultValue);
            }

            return attack_result;
        }

        public AttackResult GetCurrentAttackResult()
        {
            return attack_result;
        }

        public virtual float Start_Critical(BattleObject tbo)
        {
            // The 0.05 s fade time is taken off both the returned length and the step end.
            float ani_length = ds_ani.CrossFadeQueued("critical01", 0.05f) - 0.05f;
            Effect_BasicParam.Spawn(critical_effect_data, transform, tbo.GetTransform());

            step = Step.Critical;
            step_end_time = Time.time + ani_length;

            return ani_length;
        }

        /// <summary>
        /// Does nothing, so Critical stays the step until another Start_ method replaces it.
        /// </summary>
        public virtual void Process_Critical()
        {
        }

        /// <summary>
        /// Resets the early-end flag and locks camera scrolling until Start_AttackEnd; the returned
        /// 1 is a fixed value, not a clip length.
        /// </summary>
        public virtual float Start_Attack(SkillActive s, BattleObject tbo)
        {
            step = Step.Attack;
            FieldCamera.instance.SetScrollEnable(false);

            is_attack_early_end = false;

            return 1f;
        }

        public virtual void Process_Attack()
        {
            if (Time.time >= step_end_time)
            {
                step = Step.AttackEnd;
            }
        }

        /// <summary>
        /// Leaves any other step, such as Dying, untouched, but always re-enables camera scrolling.
        /// </summary>
        public virtual void Start_AttackEnd()
        {
            if (step == Step.Attack)
            {
                step = Step.AttackEnd;
            }
            FieldCamera.instance.SetScrollEnable(true);
        }

        /// <summary>
        /// True for every step except Attack, so Hit or Stand count as ended too.
        /// </summary>
        public virtual bool IsAttackEnd()
        {
            return step != Step.Attack;
        }

        public virtual void SetEarlyAttackEnd(float delay)
        {
            is_attack_early_end = true;
            attack_early_end_time = Time.time + delay;
        }

        /// <summary>
        /// Needs both the flag from SetEarlyAttackEnd and the delay having passed. Example: a delay
        /// of 0.3 set at t=5 reports true from 5.3 until the next Start_Attack.
        /// </summary>
        public virtual bool IsEarlyAttackEnd()
        {
            return is_attack_early_end && Time.time >= attack_early_end_time;
        }

        public virtual void Process_AttackEnd()
        {
            ani.CrossFade(GetAttackReadyAni());
        }

        /// <summary>
        /// Class minus 1 indexes both arrays, so Class 1 loads the warrior path and type, 2 the
        /// archer and 3 the wizard. The clone stays inactive while skills load and equipment is
        /// applied, and is activated only after AttachToField.
        /// </summary>
        public static IEnumerator CreateModel(PlayerCharacter c, Transform start_pos, Vector3 offset, TelteLor.Scene.AssetLoadResult ar)
        {
            string[] char_paths = { "field_warrior_simple", "field_archer_simple", "field_wizard_simple" };
            TelteLor.Scene.AssetType[] asset_types = { TelteLor.Scene.AssetType.char_warrior, TelteLor.Scene.AssetType.char_archer, TelteLor.Scene.AssetType.char_wizard };

            yield return TelteLor.Scene.AssetManager.Load_n_Clone(char_paths[(int)c.Class-1], asset_types[(int)c.Class-1], ar);
            // If loading yields no object, the coroutine ends without creating a model.
            if (ar.obj_result == null) yield break;

            GameObject new_obj = (GameObject)ar.obj_result;
            new_obj.gameObject.SetActive(false);
            FieldPC fp = new_obj.GetComponent<FieldPC>();
            // Skill data loads in a coroutine run on AppControl, and this coroutine waits for it
            // before equipping.
            yield return AppControl.instance.StartCoroutine(fp.LoadSkillDatas(c.GetSkillResList()));
            fp.PrepareComponent();
            fp.char_data = c;
            fp.Equip(c.GetEquips());
            // EquipForHero runs only when the character has a referenced hero.
            if (c.GetRefHero() != null) fp.EquipForHero();
 
            fp.AttachToField(start_pos, offset);
            new_obj.gameObject.SetActive(true);
        }

        /// <summary>
        /// The base version yields one frame and loads nothing.
        /// </summary>
        public virtual IEnumerator LoadSkillDatas(string[] skill_res_list)
        {
            yield return null;
        }

        public virtual void Start_Stand()
        {
            step = Step.Stand;
        }

        /// <summary>
        /// If the exhaustion effect from Start_Dying is still alive, its action camera is ended on
        /// the main camera and the effect is destroyed before the revive clip plays.
        /// </summary>
        public virtual float Start_Revive()
        {
            if (exhaustion_down_effect_instance != null)
            {
                Effect_ActionCamera e = exhaustion_down_effect_instance.GetComponent<Effect_ActionCamera>();
                Camera.main.SendMessage("End_ActionCamera", e, SendMessageOptions.DontRequireReceiver);
                GameObject.Destroy(exhaustion_down_effect_instance.gameObject);
                exhaustion_down_effect_instance = null;
            }

            float revive_ani_length = ds_ani.CrossFadeQueued("revive01", 0.05f);
         
            step = Step.Revive;
            step_end_time = Time.time + revive_ani_length;
       
            return revive_ani_length;
        }

        public virtual void Process_Revive()
        {
            if (Time.time >= step_end_time)
            {
                Start_Stand();
            }
        }

        /// <summary>
        /// Replays the ready clip each frame, so a low-HP change is picked up once char_data's
        /// revision changes.
        /// </summary>
        public virtual void Process_Stand()
        {
            ani.CrossFade(GetAttackReadyAni());
        }

        // hit event - can have multiple hit events by damage type
        public virtual void SetHitEventCount(int count)
        {
            hit_event_count = count;
            hit_event_index = 0;
        }

        /// <summary>
        /// The index is incremented before reporting, so with a count of 3 FieldControl receives 1
        /// of 3, 2 of 3 and 3 of 3, each with the same attack_result.
        /// </summary>
        public virtual void Event_Hit(float damage_ratio)
        {
            hit_event_index += 1;
            FieldControl.instance.OnEvent_Hit(hit_event_index, hit_event_count, damage_ratio, attack_result);
        }

        public virtual void Event_FakeHit()
        {
            // FakeHit goes to the target from Prepare_Attack; nothing happens if there is none.
            if (target_battle_object != null)
            {
                target_battle_object.FakeHit();
            }
        }

        public virtual void Event_Custom(Effect_Custom e)
        {
        }

        public virtual void Start_Victory()
        {
            step = Step.Victory;
            // The step ends 0.5 s before the victory clip does; Process_Victory then fades to the
            // idle loop every frame.
            step_end_time = Time.time + (ds_ani.CrossFadeQueued("victory01", 0.05f) - 0.5f);
            Effect_BasicParam.Spawn(victory_effect_data, transform, transform);
        }

        public virtual void Process_Victory()
        {
            if (Time.time >= step_end_time)
            {
                ds_ani.ani.CrossFade("victory01_idle");
            }
        }

        /// <summary>
        /// Shield damage comes off GuardianShield, clamped at zero (shield 50 with shield damage 70
        /// gives 0), separately from damage. Damage of at least Hp, such as 30 against 30 Hp, sets
        /// Hp to 0 and starts dying. Otherwise Hp drops, and the hit clip plays only if either
        /// amount was positive.
        /// </summary>
        public virtual void Hit(int damage, int shield_damage, AttackResultData ard)
        {
            if (shield_damage >= char_data.GuardianShield) char_data.GuardianShield = 0;
            else char_data.GuardianShield -= shield_damage;

            if (damage >= char_data.Hp)
            {
                char_data.Hp = 0;
                Start_Dying();
            }
            else
            {
                char_data.Hp -= damage;
                if (damage > 0 || shield_damage > 0)
                {
                    Start_Hit();
                }
            }
        }

        public virtual void Start_Hit()
        {
            // No hit clip plays while attacking, so the attack animation continues; Hit has
            // already applied the damage.
            if (step == Step.Attack)
            {
                Debug.LogError("skip hit animation");
                return;
            }

            hit_ani_length = ds_ani.CrossFadeQueued("damage01", 0.05f);
            step = Step.Hit;
            // The step ends 0.05 s before the clip, but GetHitAniLength returns the full clip
            // length.
            step_end_time = Time.time + hit_ani_length - 0.05f;
        }

        public virtual float GetHitAniLength()
        {
            return hit_ani_length;
        }

        public virtual void Process_Hit()
        {
            if (Time.time >= step_end_time)
            {
                Start_Stand();
            }
        }

        public virtual void Process_Event()
        {
        }

        public virtual void UpdateTurn()
        {
            // Status changes from the turn update are passed straight back to char_data's handler.
            UpdatedStatus us = char_data.UpdateTurn();
            char_data.OnUpdateTurn(us);
        }

        public virtual void Process_Custom1()
        {
        }

        public virtual void Process_Custom2()
        {
        }

        public virtual void Process_Custom3()
        {
        }

        public virtual void Start_Dying()
        {
            // Ignored when already dying or dead, so the exhaustion clip and effect start only
            // once.
            if (step == Step.Dying || step == Step.Dead) return;

            step = Step.Dying;
            step_end_time = Time.time + ds_ani.CrossFadeQueued("exhaustion_down", 0.05f) - 0.05f;

            exhaustion_down_effect_instance = Effect_BasicParam.Spawn(
                exhaustion_down_effect_data, transform, transform);
        }

        public virtual void Process_Dying()
        {
            if (Time.time >= step_end_time)
            {
                // Dead then loops the exhaustion clip until another Start_ method, such as
                // Start_Revive, changes the step.
                step = Step.Dead;
            }
        }

        public virtual void Process_Dead()
        {
            ani.CrossFade("exhaustion_loop");
        }

        /// <summary>
        /// Moves the character along a half circle around the midpoint between cur_pos and t,
        /// taking about l seconds.
        /// </summary>
        public virtual void Start_SwitchPos(Vector3 t, float l)
        {
            target_pos = t;
            switch_pos_angle = 0f;
            switch_pos_center = (target_pos + cur_pos) / 2f;
            switch_pos_diff = cur_pos - switch_pos_center;
            switch_pos_length = l;

            step = Step.SwitchPos;
            step_end_time = Time.time + switch_pos_length;
        }

        public virtual void Process_SwitchPos()
        {
            // Turn speed is 180 degrees over switch_pos_length. Example: l = 0.5 gives 360 degrees
            // per second, 6 degrees per frame at 60 fps, about 30 frames. When the total reaches
            // 180, the position snaps to target_pos and the step returns to Stand.
            float rotate_angle = Time.deltaTime * (180f / switch_pos_length);
            switch_pos_angle += rotate_angle;

            if (switch_pos_angle >= 180f)
            {
                cur_pos = target_pos;
                Start_Stand();
            }
            else
            {
                // Rotation is about the local up axis, so the height offset from the center is
                // kept.
                Quaternion q = Quaternion.AngleAxis(rotate_angle, new Vector3(0, 1, 0));
                switch_pos_diff = q * switch_pos_diff;
                cur_pos = switch_pos_center + switch_pos_diff;
            }
            tr.localPosition = cur_pos;
        }

        // hero equip
        public virtual void EquipForHero()
        {
        }

        public virtual bool IsDead()
        {
            return char_data.IsDead();
        }

        // guardian

        public virtual void Start_SpawnGuardian()
        {
            step = Step.SpawnGuardian;
            // The step ends 0.05 s before the skill07 clip, then Process_SpawnGuardian returns to
            // Stand.
            step_end_time = Time.time + ds_ani.CrossFadeQueued("skill07", 0.05f) - 0.05f;
        }

        public virtual void Process_SpawnGuardian()
        {
            if (Time.time >= step_end_time)
            {
                Start_Stand();
            }
        }

        public virtual float Start_PresentPVP()
        {
            // Without a pvp_appear clip the guardians spawn at once, the step is left unchanged
            // and a fixed 1 s is returned.
            if (ds_ani.animation["pvp_appear"] == null)
            {
                FieldControl.instance.OnEvent_PVP_SpawnGuardians(this);
                return 1f;
            }

            float ani_length = ds_ani.CrossFadeQueued("pvp_appear", 0.05f);

            step = Step.PresentPVP;
            step_end_time = Time.time + ani_length;

            Effect_BasicParam ebp = Effect_BasicParam.Spawn(pvp_appear_effect, transform, transform);
            // A mirrored model, with negative x scale, gets the effect's rotation reset and its x
            // scale flipped.
            if (transform.localScale.x < 0f)
            {
                ebp.transform.localRotation = Quaternion.identity;
                ebp.transform.localScale = new Vector3(-1f, 1f, 1f);
            }

            // Hides the weapon slot; SetActiveEquipSlot can switch slots back on by name.
            rig_man.SetActiveSlot("weapon", false);

            return ani_length;
        }

        public virtual void SetActiveEquipSlot(string name, bool active)
        {
            rig_man.SetActiveSlot(name, active);
        }

        /// <summary>
        /// Does nothing, so the step stays PresentPVP after the clip until another Start_ method
        /// changes it.
        /// </summary>
        public virtual void Process_PresentPVP()
        {
        }

        public virtual string[] GetCurAttackExpressReplaceEff()
        {
            return null;
        }
    }
}

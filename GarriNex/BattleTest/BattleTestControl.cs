/*
 * Runs an offline battle sandbox: it logs in, loads reference data, and then builds a test fight
 * from UI calls instead of server data. Start hides the BT_Control panel and shows it again only
 * after login and the reference-data load both return "ok". BT_SetupPC, BT_SetupGuardian and
 * BT_SetupMonster each start a coroutine that destroys the earlier objects of its kind,
 * unregisters them from field_battle_object_manager, and registers the new ones. The PC and
 * guardian setups can run in either order, because each one links to the other if it already
 * exists. Update then polls bt_step, which a Start_Attack_* call moves out of Input and the
 * matching Process_* method returns there when the attack ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.Field;
using GarriNex.SandBox;

namespace GarriNex.BattleTest
{
    /// <summary>
    /// FieldControl을 거의 동일하게 가져다 쓰는데 하나의 차이점은 서버서 데이터를 받아올 필요가 없다는 것
    /// </summary>
    public class BattleTestControl : FieldControl
    {
        /// <summary>
        /// Set in Awake, so GetInstance returns null before any instance has awoken.
        /// </summary>
        static private BattleTestControl bt_instance;

        public enum BattleTestStep
        {
            Input,
            Attack_PC,
            Attack_Guardian,
            Attack_Monster,
        }
        /// <summary>
        /// Starts as Input, the first enum member, so Update does nothing until an attack is
        /// started.
        /// </summary>
        private BattleTestStep bt_step;

        public BattleTestControl()
        {
        }

        static public BattleTestControl GetInstance()
        {
            return bt_instance;
        }

        public override void Awake()
        {
            base.Awake();
            bt_instance = this;
        }

        // Use this for initialization
        override public IEnumerator Start()
        {
            // Keeps the test panel hidden until the reference data has loaded.
            BT_Control.instance.gameObject.SetActive(false);
            battle_context = new FieldBattleContext();
            battle_context.battle_mode = FieldBattleMode.Normal;

            ref_map_data = RefMap.GetInstance().GetMap(101101);

            yield return StartCoroutine(LoadRefDatas());
        }

        /// <summary>
        /// 테스트를 위해 모든 레퍼런스 데이터를 받아 보관한다.
        /// 즉, 게임 로비에 접속하지 않은 경우나 다름 없는 상태면된다.
        /// 즉, 로그인과 받아오기만 하면된다.
        /// </summary>
        IEnumerator LoadRefDatas()
        {
            login_for_dev_result = false;
            TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();

            if (Application.isEditor)
            {
                // Only in the editor is the server address taken from an environment variable,
                // with a fixed default when it is unset.
                GarriNex.SandBox.GarriNexSandBox.instance.ServerAddr = System.Environment.GetEnvironmentVariable("GARRINEX_SERVER") ?? "dev-server.example:10080";
            }

            // The login id is built from the device identifier and is also passed as the third
            // argument of LoginReq.
            string id = "UnityEditor:" + SystemInfo.deviceUniqueIdentifier;
            string account_type = "unityeditor";
            yield return GarriNex.SandBox.GarriNexSandBox.instance.LoginReq(id, account_type, id, 0, result);
            // If login fails, the coroutine ends here and the test panel stays hidden.
            if (result.GetString("result") != "ok")
                yield break;

            bool is_slim_data = false;
            bool is_dic_data = false;
            // The same result dictionary is reused, so it is cleared first and the login's "ok"
            // cannot satisfy the next check.
            result.Clear();
            yield return GarriNex.SandBox.GarriNexSandBox.instance.LoadRefDataReq(result, null, is_slim_data, is_dic_data);
            if (result.GetString("result") != "ok")
                yield break;

            BT_Control.instance.gameObject.SetActive(true);
        }

        /// <summary>
        /// PC 1 마리를 고른다
        /// </summary>
        public void BT_SetupPC(PlayerCharacter pc_data)
        {
            // Fire-and-forget, so overlapping calls run their coroutines side by side.
            StartCoroutine(_BT_SetupPC( pc_data));
        }
        private IEnumerator _BT_SetupPC(PlayerCharacter pc_data)
        {
            // Replacing the PC removes the old one from the manager by name before its object is
            // destroyed.
            if (cur_pc != null)
            {
                field_battle_object_manager.Remove(cur_pc.char_data.ObjName);
                Destroy(cur_pc.gameObject);
            }
            // If a guardian was set up first, it gets this PC as owner and its uid is selected in
            // skill slot 4.
            if (guardians != null)
            {
                guardians[0].GetGuardianInfo().SetOwner(pc_data);
                pc_data.GetSkillSelected().SetSelectedId(4, guardians[0].GetGuardianInfo().GuardianUid);
            }

            pc_data.InitBattle();
            TelteLor.Scene.AssetLoadResult ar = new TelteLor.Scene.AssetLoadResult();
            yield return StartCoroutine(FieldPC.CreateModel(pc_data, pc_pos, new Vector3(3f, 0f, 0f), ar));
            // If loading fails, the coroutine stops before the new PC is assigned or registered.
            if (ar.obj_result == null)
                yield break;
            GameObject new_o = ar.obj_result as GameObject;
            cur_pc = new_o.GetComponent<FieldPC>();
            main_pc = cur_pc;
            pc_data.SetFieldPc(cur_pc);

            FieldCamera.instance.SetPC(cur_pc);
            // Group "A" is shared with the guardian, and the monsters use group "B".
            pc_data.ObjGroup = "A";
            pc_data.AssocSeq = 0;
            pc_data.ObjId = 1;
            field_battle_object_manager.Add(pc_data.ObjName, pc_data);

            // The model is created 3 units along x from pc_pos and then walks to pc_pos.
            cur_pc.Start_Seek(pc_pos.localPosition, 0f);

            yield return null;
        }

        /// <summary>
        /// Guardian 1마리를 고른다
        /// </summary>
        public void BT_SetupGuardian(Guardian g)
        {
            StartCoroutine(_BT_SetupGuardian(g));
        }
        private IEnumerator _BT_SetupGuardian(Guardian g)
        {
            if (guardians != null)
            {
                // Every guardian is unregistered and destroyed before the field is reset to null.
                foreach (FieldGuardian cur_guard in guardians)
                {
                    field_battle_object_manager.Remove(cur_guard.GetGuardianInfo().ObjName);
                    Destroy(cur_guard.gameObject);
                }
                guardians = null;
            }

            // The slot then holds only the new guardian.
            UserGuardianSlot.instance.Clear();
            UserGuardianSlot.instance.Add(g);

            g.InitBattle();
            //PC 를 이미 만든 뒤 이라면 가드 정보에 Owner 가 아직 설정되지 않은 상태일테니
            if (cur_pc != null)
            {
                // If the PC already exists, the guardian takes it as owner here, because PC setup
                // only sets the owner on a guardian that is already present.
                g.SetOwner(cur_pc.char_data);
            }
            TelteLor.Scene.AssetLoadResult ar = new TelteLor.Scene.AssetLoadResult();
            yield return StartCoroutine(FieldGuardian.CreateGuardian(g, ar));
            if (ar.obj_result == null)
                yield break;
            GameObject new_obj = ar.obj_result as GameObject;
            FieldGuardian fg = new_obj.GetComponent<FieldGuardian>();
            // The first offset in guardian_diff_poses places the guardian relative to the PC, both
            // at spawn and at its seek target.
            fg.diff_from_pc = guardian_diff_poses[0];
            fg.Spawn(pc_pos.position + new Vector3(3f, 0f, 0f) + fg.diff_from_pc, 0); 
            g.SetFieldGuardian(fg);
            g.ObjGroup = "A";
            g.AssocSeq = 0;
            // The object id comes from the hash code, and the manager registers the guardian under
            // ObjName.
            g.ObjId = g.GetHashCode();
            field_battle_object_manager.Add(g.ObjName, g);

            guardians = new FieldGuardian[1];
            guardians[0] = fg;

            fg.Start_Seek(pc_pos.localPosition + fg.diff_from_pc, 0f);

            //연결이 끊어진 뒤이며, Active Skill 선택이 변경된 뒤와, 가드 전체를 리로드한 뒤에는 이 처리를 다시해줘야한다.
            if (cur_pc != null)
            {
                // Selects the new guardian's uid in skill slot 4 and re-inits the PC's battle
                // state so that the selection takes effect.
                cur_pc.char_data.GetSkillSelected().SetSelectedId(4, guardians[0].GetGuardianInfo().GuardianUid);
                cur_pc.char_data.InitBattle();
            }

            yield return null;
        }

        /// <summary>
        /// 몬스터 3마리를 고른다.
        /// </summary>
        public void BT_SetupMonster(int ref_id)
        {
            StartCoroutine(_BT_SetupMonster(ref_id));
        }

        private IEnumerator _BT_SetupMonster(int ref_id)
        {
            if (cur_squad != null)
            {
                foreach (FieldMonster m in cur_squad.monsters)
                {
                    if (m == null) continue;
                    field_battle_object_manager.Remove(m.GetBattleMonsterInfo().ObjName);
                    Destroy(m.gameObject);
                }
                cur_squad = null;
            }

            cur_squad = new Squad();
            // Three slots are used, and a slot stays null if its model fails to load, which is why
            // the cleanup above skips null entries.
            cur_squad.monsters = new FieldMonster[3];
            cur_squad.form = monster_formations[0]; 

            for(int i=1;i<=3;++i)
            {
                // The loop index 1 to 3 is passed as the second argument, and the result is stored
                // at index i-1.
                BattleMonsterInfo bmi = new BattleMonsterInfo(ref_id, i, 10, 2000, 2000);
                bmi.InitBattle();
                TelteLor.Scene.AssetLoadResult ar = new TelteLor.Scene.AssetLoadResult();
                yield return StartCoroutine(FieldMonster.CreateMonster(bmi, false, ar));
                // A failed load skips this slot but still goes on to the remaining monsters.
                if (ar.obj_result == null)
                    continue;
                GameObject new_o = ar.obj_result as GameObject;
                FieldMonster monster = new_o.GetComponent<FieldMonster>();
                bmi.SetFieldMonster(monster);

                bmi.ObjGroup = "B";
                bmi.AssocSeq = 1;
                bmi.ObjId = monster.GetHashCode();
                field_battle_object_manager.Add(bmi.ObjName, bmi);

                cur_squad.monsters[i-1] = monster;
                // Each monster spawns at its formation slot offset by spawn_monster_diff, then
                // seeks to the slot itself, so it moves in from that offset.
                monster.Spawn(pc_pos.localPosition + cur_squad.form.GetDiffPos(monster.GetFormSlotId()) + spawn_monster_diff);

                monster.Start_Seek(pc_pos.localPosition + cur_squad.form.GetDiffPos(monster.GetFormSlotId()), 0f);

                // The second monster, at array index 1, becomes the attack target.
                if (i == 2) cur_target_monster = monster;
            }
            cur_sequence_index = 1;

            // The panel is told only after all three loads have been tried.
            BT_Control.instance.OnSetupMonster();
            yield return null;
        }

        override public void Update()
        {
            // Called every frame, and only the current step's handler runs.
            switch (bt_step)
            {
                case BattleTestStep.Input:
                    {
                        Process_Input();
                        break;
                    }
                case BattleTestStep.Attack_PC:
                    {
                        Process_Attack_PC();
                        break;
                    }
                case BattleTestStep.Attack_Guardian:
                    {
                        Process_Attack_Guardian();
                        break;
                    }
                case BattleTestStep.Attack_Monster:
                    {
                        Process_Attack_Monster();
                        break;
                    }
            }
        }

        /// <summary>
        /// Empty, because attacks are started from outside through the public Start_Attack_*
        /// methods.
        /// </summary>
        private void Process_Input()
        {
        }

        public void Start_Attack_PC(SkillActive s)
        {
            if (cur_target_monster == null) return;
            // The current battle_turn_count is passed to Prepare_Attack before the attack starts.
            cur_pc.Prepare_Attack(s, cur_target_monster.GetBattleMonsterInfo(), battle_turn_count);
            float attack_time = 0f;
            attack_time = cur_pc.Start_Attack(s, cur_target_monster.GetBattleMonsterInfo());
            bt_step = BattleTestStep.Attack_PC;
            // The step ends when the attacker reports IsAttackEnd, not when this time is reached.
            step_end_time = Time.time + attack_time;
        }

        private void Process_Attack_PC()
        {
            if(cur_pc.IsAttackEnd())
            {
                bt_step = BattleTestStep.Input;
                // Each finished attack, by the PC, the guardian or a monster, adds one turn.
                battle_turn_count += 1;
                UI_Damage.Spawn_AttackEnd(cur_pc.transform.position);
            }
        }

        public void Start_Attack_Guardian(SkillActive g)
        {
            if (cur_target_monster == null) return;
            if (cur_pc == null) return;

            // Only the first guardian attacks.
            cur_attack_guardian = guardians[0];
            float attack_time = 0f;
            attack_time = cur_attack_guardian.Start_Attack(g, cur_target_monster.GetBattleMonsterInfo());
            bt_step = BattleTestStep.Attack_Guardian;
            step_end_time = Time.time + attack_time;
        }

        private void Process_Attack_Guardian()
        {
            if (cur_attack_guardian.IsAttackEnd())
            {
                bt_step = BattleTestStep.Input;
                battle_turn_count += 1;
                UI_Damage.Spawn_AttackEnd(cur_attack_guardian.transform.position);
            }
        }

        public void Start_Attack_Monster(int skill_index)
        {
            if (cur_target_monster == null) return;

            float attack_time = 0f;
            BattleMonsterInfo bmi = cur_target_monster.GetBattleMonsterInfo();
            // skill_index indexes the target monster's skill list directly, and the attack is
            // aimed at the current PC.
            MonsterSkill monster_skill = bmi.GetMonsterSkills()[skill_index];
            attack_time = cur_target_monster.Start_Attack(cur_pc, monster_skill, 1);
            bt_step = BattleTestStep.Attack_Monster;
            step_end_time = Time.time + attack_time;
        }

        private void Process_Attack_Monster()
        {
            if (cur_target_monster.IsAttackEnd())
            {
                bt_step = BattleTestStep.Input;
                // The monster is put back into its standing state before input resumes.
                cur_target_monster.Start_Stand();
                battle_turn_count += 1;
                UI_Damage.Spawn_AttackEnd(cur_target_monster.transform.position);
            }
        }
    }
}

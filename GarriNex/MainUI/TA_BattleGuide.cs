/*
 * A first-battle tutorial run as a per-frame state machine. Start caches the current character's
 * selected skills and shows the first hint on the turn counter. Each Update then checks step and,
 * when that step's trigger fires, sets the next step and shows the next hint. Most steps advance
 * on a single touch and play the tutorial touch sound. Step 2 instead waits for the player to
 * target the monster pointed at, and step 7 waits for the battle's attack step.
 */
using TelteLor.Audio;
using TelteLor.UI;
using TelteLor;
using GarriNex.SandBox;
using GarriNex.Field;

namespace GarriNex.MainUI
{
    /// <summary>
    /// Step-by-step first-battle guide: remaining turns, target switching, shield type, skill
    /// types, then the leader's skill.
    /// </summary>
    public class TA_BattleGuide : UI_Tutorial_Actor
    {
        int msg_1;
        int msg_2;
        int msg_3;
        int msg_4;
        int msg_5;
        int msg_6;
        int msg_7;
        int msg_8;

        /// <summary>
        /// Ranges over 0 to 7. Update tests it in an if-else chain, so at most one step runs per
        /// frame.
        /// </summary>
        int step;

        /// <summary>
        /// Set once in Start and read only in step 6 to find the leader guardian.
        /// </summary>
        PcSkillSelected skill_selected;

        /// <summary>
        /// Set in step 1. If no other monster is found it stays null, and step 2 then advances only
        /// when the field has no target.
        /// </summary>
        FieldMonster target_monster;

        /// <summary>
        /// With this constructor msg_5 to msg_8 stay 0 but steps 4 to 7 still show them.
        /// </summary>
        public TA_BattleGuide(int id1, int id2, int id3, int id4)
        {
            msg_1 = id1;
            msg_2 = id2;
            msg_3 = id3;
            msg_4 = id4;
        }

        public TA_BattleGuide(int id1, int id2, int id3, int id4, int id5, int id6, int id7, int id8)
        {
            msg_1 = id1;
            msg_2 = id2;
            msg_3 = id3;
            msg_4 = id4;
            msg_5 = id5;
            msg_6 = id6;
            msg_7 = id7;
            msg_8 = id8;
        }

        public override void Start()
        {
            base.Start();

            PlayerCharacter cc = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
            skill_selected = cc.GetSkillSelected();

            step = 0;
            // The first hint anchors on the skill panel's turn counter, before any monster is
            // involved.
            ShowTipGuide(msg_1, UI_SelectSkill.instance.turn_count.transform);
        }

        public override void Update()
        {
            base.Update();

            if (step == 0)
            {
                // 가까운 몬스터를 타깃으로 잡도록 합니다. 튜토리얼의 첫 타깃은 무조건 가까운 몬스터여야 한다고 합니다.
                if (FieldControl.instance.GetSquad().monsters[1] != null)
                    FieldControl.instance.ChangeTargetMonster(FieldControl.instance.GetSquad().monsters[1]);

                // Step 0 needs the target's condition panel to exist and a touch to land in the
                // same frame. The second hint then anchors on that panel's remaining-turn label.
                if (FieldControl.instance.GetTargetMonster() != null)
                {
                    UI_SingleMonsterCondition smc = UI_MultiMonsterCondition.instance.FindSingleCondition(FieldControl.instance.GetTargetMonster());
                    if (smc != null
                        && (InputModule.SingleTouchDown() != null))
                    {
                        step = 1;
                        SoundEffectModule.Play(UI_Tutorial.instance.a_touch);
                        ShowTipGuide(msg_2, smc.remain_turn.transform);
                    }
                }
            }
            else if (step == 1)
            {
                if (InputModule.SingleTouchDown() != null)
                {
                    // Step changes before the search below, so the guide moves on even when no
                    // other monster is found.
                    step = 2;
                    SoundEffectModule.Play(UI_Tutorial.instance.a_touch);

                    Squad squad = FieldControl.instance.GetSquad();
                    // Picks the first monster that is not the current target; if all match,
                    // target_monster stays null.
                    foreach (FieldMonster m in squad.monsters)
                    {
                        if (m == null || m == FieldControl.instance.GetTargetMonster())
                            continue;

                        target_monster = m;
                        ShowTipGuide(msg_3, m.collider);
                        break;
                    }
                }
            }
            else if (step == 2)
            {
                // Advances only once the player targets the monster pointed at.
                if (FieldControl.instance.GetTargetMonster() == target_monster)
                {
                    step = 3;
                    // Steps 3 and 4 share the shield type icon as their anchor, so the pointer
                    // stays put while the text changes from msg_4 to msg_5.
                    ShowTipGuide(msg_4, UI_FieldCondition.instance.icon_shield_type.transform);
                }
            }
            else if (step == 3)
            {
                if (InputModule.SingleTouchDown() != null)
                {
                    step = 4;
                    SoundEffectModule.Play(UI_Tutorial.instance.a_touch);
                    ShowTipGuide(msg_5, UI_FieldCondition.instance.icon_shield_type.transform);
                }
            }
            else if (step == 4)
            {
                if (InputModule.SingleTouchDown() != null)
                {
                    step = 5;
                    SoundEffectModule.Play(UI_Tutorial.instance.a_touch);
                    // Steps 5 and 6 point at the type icons of the first two skill entries, so
                    // g_infos needs at least two entries.
                    ShowTipGuide(msg_6, UI_SelectSkill.instance.g_infos[0].type_icon.transform);
                }
            }
            else if (step == 5)
            {
                if (InputModule.SingleTouchDown() != null)
                {
                    step = 6;
                    SoundEffectModule.Play(UI_Tutorial.instance.a_touch);
                    ShowTipGuide(msg_7, UI_SelectSkill.instance.g_infos[1].type_icon.transform);
                }
            }
            else if (step == 6)
            {
                if (InputModule.SingleTouchDown() != null)
                {
                    // Step moves to 7 before the checks, so this branch cannot run again even if
                    // the guide ends early below.
                    step = 7;

                    // Any missing leader, skill in slot 2 or icon ends the guide instead of
                    // pointing at nothing.
                    Guardian leader = skill_selected.GetLeaderGuardian();
                    if (leader == null)
                    {
                        EndActor();
                        return;
                    }

                    // The leader's skill in slot 2 is the one the last hint points at. Its id is
                    // matched against the skill panel's icons.
                    SkillActive active = leader.GetSkill(2);
                    if (active == null)
                    {
                        EndActor();
                        return;
                    }

                    UI_SelectSkill_Icon icon = UI_SelectSkill.instance.FindSkillIcon(active.GetSkillID());
                    if (icon == null)
                    {
                        EndActor();
                        return;
                    }
                    // The last hint anchors on the icon's collider, where the player is expected
                    // to tap.
                    ShowTipGuide(msg_8, icon.col);
                }
            }
            else if (step == 7)
            {
                // Ends once the battle enters either attack step, meaning a skill was used.
                if ((FieldControl.instance.GetStep() == FieldControl.Step.Attack)
                        || (FieldControl.instance.GetStep() == FieldControl.Step.AttackGuardian))
                {
                    EndActor();
                }
            }
        }

        /// <summary>
        /// Always passes true to the base regardless of the argument.
        /// </summary>
        public override void End(bool last_battle)
        {
            base.End(true);
        }
    }
}

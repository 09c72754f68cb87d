/*
 * Runs one of three battle tutorial sequences. Start picks the sequence from the DescType and
 * stores its step function in updator, which Update calls every frame. Each sequence moves a
 * shared step counter forward when a UI panel opens, a touch happens or the field control reaches
 * a given step. Tips use message ids taken in order from desc_msgs. The first-battle sequence
 * disables the leader guardian's skill icon collider while the condition tip is up and re-enables
 * it with the next tip.
 */
using TelteLor.Audio;
using TelteLor.UI;
using TelteLor;
using GarriNex.SandBox;
using GarriNex.Field;

namespace GarriNex.MainUI
{
    public class TA_BattleGuideV2 : UI_Tutorial_Actor
    {
        public enum DescType
        {
            first_battle,
            second_battle,
            desc_select_monster,
        }

        delegate void update_delegate();

        update_delegate updator;

        DescType desc_type;

        /// <summary>
        /// Tip message ids; the first-battle sequence reads entries 0 and 1, the other two only
        /// entry 0.
        /// </summary>
        int[] desc_msgs;

        int step;

        /// <summary>
        /// Taken in Start from the current character; the first-battle sequence reads the leader
        /// guardian from it.
        /// </summary>
        PcSkillSelected skill_selected;

        /// <summary>
        /// Monster the select-monster sequence points at; that sequence ends once the field's
        /// target equals it.
        /// </summary>
        FieldMonster target_monster;

        public TA_BattleGuideV2(DescType type, int[] messages)
        {
            desc_type = type;
            desc_msgs = messages;
        }

        public override int GetStartOffset()
        {
            return -1;
        }

        public override void Start()
        {
            base.Start();

            PlayerCharacter cc = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
            skill_selected = cc.GetSkillSelected();

            step = 0;

            switch (desc_type)
            {
                case DescType.first_battle:
                    updator = frist_battle_update;
                    break;
                case DescType.second_battle:
                    updator = second_battle_update;
                    break;
                case DescType.desc_select_monster:
                    updator = desc_select_update;
                    break;
            }
        }

        public override void Update()
        {
            // Start must run first, since updator stays null until it does.
            updator();
        }

        public void desc_select_update() 
        {
            switch (step)
            {
                case 0:
                    if (IsPopupPanel_Opened(UI_SelectSkill.instance))
                    {
                        SoundEffectModule.Play(UI_Tutorial.instance.a_touch);

                        Squad squad = FieldControl.instance.GetSquad();

                        // Picks the first squad monster that is not null and not already the
                        // target. If none qualifies, target_monster stays null and step 1 ends
                        // once the field has no target.
                        foreach (FieldMonster m in squad.monsters)
                        {
                            if (m == null || m == FieldControl.instance.GetTargetMonster())
                                continue;

                            target_monster = m;
                            ShowTipGuide(desc_msgs[0], m.collider);
                            break;
                        }

                        // Advances even when no monster was found, so step 1 runs either way.
                        ++(step);
                    }
                    break;
                case 1:
                    if (FieldControl.instance.GetTargetMonster() == target_monster)
                    {
                        HideTipGuide();
                        EndActor();
                    }
                    break;
            }
        }

        public void second_battle_update() 
        {
            switch (step)
            {
                case 0:
                    if (IsPopupPanel_Opened(UI_SelectSkill.instance))
                    {
                        ++(step);
                        ShowTipGuide(desc_msgs[0], UI_SelectSkill.instance.g_infos[0].type_icon.transform);
                    }
                    break;
                case 1:
                    // Any new touch ends the guide, wherever it lands.
                    if (InputModule.SingleTouchDown() != null)
                    {
                        HideTipGuide();
                        EndActor();
                    }
                    break;
            }
        }

        public void frist_battle_update()
        {
            switch (step)
            {
                case 0:
                    if (IsPopupPanel_Opened(UI_SelectSkill.instance))
                    {
                        ++(step);
                    }
                    break;
                case 1:
                    if (FieldControl.instance.GetTargetMonster() != null)
                    {
                        // The tip can show only once the target's condition widget exists; until
                        // then step stays at 1 and this block runs again next frame.
                        UI_SingleMonsterCondition smc = UI_MultiMonsterCondition.instance.FindSingleCondition(FieldControl.instance.GetTargetMonster());
                        if (smc != null)
                        {
                            ++(step);
                            SoundEffectModule.Play(UI_Tutorial.instance.a_touch);
                            ShowTipGuide(desc_msgs[0], smc.remain_turn.transform);
                        }

                        // These lookups run on every frame of step 1 that has a target, whether or
                        // not the widget was found. A missing leader or skill ends the guide.
                        Guardian leader = skill_selected.GetLeaderGuardian();
                        if (leader == null)
                        {
                            EndActor();
                            return;
                        }

                        SkillActive active = leader.GetSkill(2);
                        if (active == null)
                        {
                            EndActor();
                            return;
                        }

                        UI_SelectSkill_Icon icon = UI_SelectSkill.instance.FindSkillIcon(active.GetSkillID());
                        // Disabling the collider stops the skill icon from being tapped while the
                        // condition tip is shown; step 2 turns it back on.
                        if (icon != null)
                            icon.col.enabled = false;
                    }
                    break;
                case 2:
                    if (InputModule.SingleTouchUp() != null)
                    {
                        // Leader, skill and icon are looked up again instead of stored, and any
                        // one missing ends the guide.
                        Guardian leader = skill_selected.GetLeaderGuardian();
                        if (leader == null)
                        {
                            EndActor();
                            return;
                        }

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
                        ShowTipGuide(desc_msgs[1], icon.col);
                        icon.col.enabled = true;
                        ++(step);
                    }
                    break;
                case 3:
                    if ((FieldControl.instance.GetStep() == FieldControl.Step.Attack)
                            || (FieldControl.instance.GetStep() == FieldControl.Step.AttackGuardian))
                    {
                        HideTipGuide();
                        // Clears the input collider filter and turns collision back on once the
                        // attack has begun.
                        InputModule.col_filters = null;
                        InputModule.enable_collision = true;
                        ++(step);
                    }
                    break;
                case 4:
                    // Stays at step 4 until the battle result panel is visible.
                    if(UI_BattleResult.instance.gameObject.activeSelf)
                        EndActor();
                    break;
            }
        }

        public override void End(bool last_actor)
        {
            // Passes true whatever last_actor is, then removes any tip left on screen.
            base.End(true);

            HideTipGuide();
        }
    }
}

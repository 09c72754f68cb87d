/*
 * Tooltip for a selected skill icon that joins the skill's description with a leader header for
 * guardian leader skills. It lines its arrow up horizontally with the icon, and it shows either
 * the skill name and level or the guardian's attack and shield. Show reuses a visible tip and
 * fades it back in only if it was fading out; Hide starts a fade out, and OnFadeEnd deactivates
 * the object once that is done.
 */
using UnityEngine;
using System.Collections;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.Field
{
    public class UI_SelectSkill_Tip : AlphaFader
    {
        public FrameBoard board;
        public TextLabel tip_text;
        public MeshSprite tip_arrow;
        public TextLabel skill_name;
        public TextLabel guardian_info;
        public TextLabel turn_count;

        [HideInInspector]
        SkillActive skill_active;
        [HideInInspector]
        Guardian guardian;

        public void Show(UI_SelectSkill_Icon icon) 
        {
            // A null icon, or an icon without a skill, leaves the tip as it was.
            if (icon == null)
            {
                return;
            }

			if (icon.pc_skill == null)
			{
				return;
			}

            skill_active = icon.pc_skill;
            guardian = icon.guardian;

            TextLabel.TextBlock[] texts = skill_active.GetSkillSelectDesc();

            TextLabel.TextBlock[] result = texts;

            // Leader skills get a header line placed before the description, with a passive label
            // added when the skill is passive.
            if (guardian != null && guardian.IsLeaderSkill(skill_active.GetSkillID()) )
            {

                TextLabel.TextBlock[] leader_texts;
                if (skill_active.IsPassive())
                {
                    leader_texts = TextLabel.MakeTextBlocks(string.Format("^6[{0} - {1}]\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_LEADER"), MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_PASSIVE")));
                }
                else
                {
                    leader_texts = TextLabel.MakeTextBlocks(string.Format("^6[{0}]\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_LEADER")));
                }
                
                // Applied to every header block so the header stands apart from the description
                // colors.
                Color leader_color = new Color(76 / 255.0f, 161 / 255.0f, 0 / 255.0f);

                foreach (TextLabel.TextBlock tb in leader_texts)
                {
                    tb.color = leader_color;
                }

                // Header blocks come first, then the description, e.g. 1 header block and 4
                // description blocks give 5.
                result = new TextLabel.TextBlock[texts.Length + leader_texts.Length];
                System.Array.Copy(leader_texts, 0, result, 0, leader_texts.Length);
                System.Array.Copy(texts, 0, result, leader_texts.Length, texts.Length);
            }

            tip_text.SetTextBlocks( result );

            // Only the screen x is taken from the icon; the arrow keeps its own screen y and
            // depth, so it slides sideways under the icon.
            Vector3 pos = Camera.main.WorldToScreenPoint(icon.transform.position);
            Vector3 t_pos = Camera.main.WorldToScreenPoint(tip_arrow.transform.position);
            tip_arrow.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(pos.x, t_pos.y, t_pos.z));

            skill_name.SetText(skill_active.GetName() + " Lv." + skill_active.GetLevel());
            turn_count.SetText( MultiLangTable.GetString("BATTLE_TOOLTIP_TURN_COUNT", skill_active.GetCoolTimeTurn() ) );

            // For guardian skills the guardian's stats replace the skill name line.
            if (guardian != null)
            {
                guardian_info.gameObject.SetActive(true);
                guardian_info.SetText( MultiLangTable.GetString("BATTLE_TOOLTIP_GUARDIAN_INFO", guardian.GetGuardianAttack(), guardian.GetGuardianShield() ) );
                skill_name.gameObject.SetActive(false);
            }
            else
            {
                guardian_info.gameObject.SetActive(false);
                skill_name.gameObject.SetActive(true);
            }
            // If the tip is already visible, it fades back in only when it was fading out, so a
            // fade in that is already running is not restarted.
            if (gameObject.activeSelf)
            {
                if (IsFadingOut())
                {
                    FadeIn();
                }
            }
            else
            {
                gameObject.SetActive(true);

                FadeIn();
            }
        }

        public IEnumerator Hide()
        {
            // Skips FadeOut when the tip is already inactive and fading out.
            if (gameObject.activeSelf == false && IsFadingOut() == true)
                yield break;

            FadeOut();

            yield break;
        }

        public void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out == true)
            {
                gameObject.SetActive(false);
            }
        }
    }
}

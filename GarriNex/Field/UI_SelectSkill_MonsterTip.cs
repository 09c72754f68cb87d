/*
 * Places a fading tooltip over a monster and shows the description of the skill the monster has
 * reserved. Show keeps the tip's current camera depth but moves it to the monster's screen point.
 * It returns false and leaves the tip hidden when there is no reserved skill or no real
 * description; Hide fades out, and OnFadeEnd then deactivates the tip.
 */
using UnityEngine;
using TelteLor.UI;

namespace GarriNex.Field
{
    public class UI_SelectSkill_MonsterTip : AlphaFader
    {
        public TextLabel txt_desc;

        float z_depth;

        public bool Show( FieldMonster m )
        {
            gameObject.SetActive(false);

            Vector3 temp = Camera.main.WorldToScreenPoint( transform.position );
            // Taking the depth from the tip's own screen position keeps its distance from the
            // camera when it moves to the monster's screen point.
            z_depth = temp.z;

            temp = Camera.main.WorldToScreenPoint( m.transform.position );
            temp.z = z_depth;
            Vector3 pos = Camera.main.ScreenToWorldPoint( temp );
            transform.position = pos;



            GarriNex.SandBox.MonsterSkill ms = m.GetBattleMonsterInfo().GetReservedSkill();

            if( ms == null )
                return false;

            GarriNex.SandBox.SkillActive sa = ms.skill_active;

            string desc = GarriNex.SandBox.RefGameText.GetDesc(sa.GetSkillID());

            // A description equal to the skill ID as text counts as missing.
            if (string.IsNullOrEmpty(desc) == true || desc == sa.GetSkillID().ToString())
            {
                return false;
            }

            txt_desc.SetTextBlocks(sa.GetSkillSelectDesc());

            gameObject.SetActive(true);

            FadeIn();

            return true;
        }

        public void Hide()
        {
            FadeOut();
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out == true)
            {
                gameObject.SetActive(false);
            }
        }
    }
}

/*
 * Fills a tooltip with a skill's ID, name and selection description, making it visible, and hides
 * it by deactivating its GameObject.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.BattleTest
{
    public class BT_SkillTip : AlphaFader
    {
        public TextLabel txt_desc;
        public TextLabel txt_name;

        public BT_SkillTip()
        {
        }

        public void Show(SkillActive s)
        {
            this.gameObject.SetActive(true);
            // The name label reads "ID:Name", for example "12:Fireball".
            this.txt_name.SetText(s.GetSkillID() + ":" + s.GetName());
            this.txt_desc.SetTextBlocks(s.GetSkillSelectDesc());
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }
}

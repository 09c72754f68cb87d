/*
 * Displays one hero entry in a party list. Setup looks up how many of the hero the user holds and
 * shows either that count or the hero's cash cost, then sets the hero image and name. OnSelected
 * and OnDeselected swap the board between texs[1] and texs[0], so texs needs at least two entries.
 */
using TelteLor.UI;

using GarriNex.SandBox;
using static GarriNex.SandBox.RefHeroes;

namespace GarriNex.MainUI {
    public class UI_Party_Hero_Item : ButtonControl {
        public MeshSprite board;
        public MeshSprite image;
        public TextLabel cash_count;
        public TextLabel holding_count;
        public TextLabel char_name;

        public UnityEngine.Texture[] texs;

        [UnityEngine.HideInInspector]
        public RefHeroes_Record ref_hero;

        [UnityEngine.HideInInspector]
        public int hero_count;

        public void Setup(RefHeroes_Record rh)
        {
            ref_hero = rh;

            // A null record is still stored in ref_hero, but the labels and textures keep whatever
            // they showed before.
            if (rh == null) { return; }

            UserHeroesSlot.HeroesSlotInfo hero_info = UserHeroesSlot.instance.GetSlot(rh.hero_ref_id);

            int count = 0;
            if(hero_info != null)
            {
                count = hero_info.hero_count;
            }
            hero_count = count;

            // Holding 3 shows "x3" and hides the price; holding none hides the count and shows
            // cost_cash instead.
            if (count > 0)
            {
                holding_count.SetText("x" + count);
                holding_count.gameObject.SetActive(true);
                cash_count.gameObject.SetActive(false);
            }
            else
            {
                holding_count.gameObject.SetActive(false);
                cash_count.SetText(ref_hero.cost_cash.ToString());
                cash_count.gameObject.SetActive(true);                
            }

            board.SetTexture(texs[0]);
            image.SetTexture(ref_hero._GetImageTexture());
            char_name.SetText(RefGameText.GetName(ref_hero.hero_ref_id));
        }

        public void OnSelected()
        {
            board.SetTexture(texs[1]);
        }
        public void OnDeselected()
        {
            board.SetTexture(texs[0]);
        }
    }
}

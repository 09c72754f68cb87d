/*
 * Category button on the shop scroll board. Setup picks an icon, name and description for a
 * category number, selecting the slot shows that category's items, and press and release shrink
 * and restore the button. When the goblin_shop patch is applied it reads from and calls
 * UI_PremiumShop; otherwise it uses UI_CashShop.
 */
using TelteLor.UI;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex.MainUI
{
    public class UI_CashShopCategorySlot : ScrollBoardItemH
    {
        public FrameBoard board;
        public MeshSprite icon;
        public MeshSprite ribon;
        public TextLabel category_name;
        public TextLabel category_desc;

        public Texture frame_empty;
        public Texture frame_lock;
        public Texture button_add_slot;
        public Texture button_status_open;
        public Texture button_status_close;

        public int category_index = 0;

        /// <summary>
        /// Scale captured in Start; OnDown shrinks to 95% of it and OnUp restores it, so (1,1,1)
        /// becomes (0.95,0.95,0.95) while pressed.
        /// </summary>
        protected Vector3 or_scale;

        public override void Start ()
        {
            or_scale = transform.localScale;
        }

        public override void Update()
        {
        }

        /// <summary>
        /// Marks the slot with category_index 1000 and takes its icon and texts from the premium
        /// shop's entry 2.
        /// </summary>
        public virtual void SetupCashData()
        {
            category_index = 1000;
            int index = 2;
            icon.SetTexture(UI_PremiumShop.instance.category_texture[index]);
            category_name.SetText(MultiLangTable.GetString(UI_PremiumShop.instance.category_text[index]));
            category_desc.SetText(MultiLangTable.GetString(UI_PremiumShop.instance.category_desc[index]));
        }

        public virtual void Setup(int category_idx)
        {
            category_index = category_idx;

			if (VersionConfig.IsPatchApplied("goblin_shop") == true)
			{
                int index = 1;
                // Maps table categories 10, 20, 30 and 100 to premium shop entries 1 to 4; any
                // other number falls back to entry 1.
                switch (category_idx)
                {
                    case 10:
                        index = 1;
                        break;
                    case 20:
                        index = 2;
                        break;
                    case 30:
                        index = 3;
                        break;
                    case 100:
                        index = 4;
                        break;
                }

                icon.SetTexture(UI_PremiumShop.instance.category_texture[index]);
                category_name.SetText(MultiLangTable.GetString(UI_PremiumShop.instance.category_text[index]));
                category_desc.SetText(MultiLangTable.GetString(UI_PremiumShop.instance.category_desc[index]));
			}
			else
			{
				// Without the patch, the category number indexes the cash shop arrays directly.
				// That category's shared effect is moved under this icon, reset to the icon's
				// origin at unit scale and activated, until ResetCategoryEffect takes it back.
				icon.SetTexture (UI_CashShop.instance.category_texture [category_idx]);

                UI_CashShop.instance.category_effect[category_index].transform.parent = icon.transform;
                UI_CashShop.instance.category_effect[category_index].transform.localPosition = Vector3.zero;
                UI_CashShop.instance.category_effect[category_index].transform.localRotation = Quaternion.identity;
                UI_CashShop.instance.category_effect[category_index].transform.localScale = Vector3.one;
                UI_CashShop.instance.category_effect[category_index].gameObject.SetActive(true);

                category_name.SetText(MultiLangTable.GetString(UI_CashShop.instance.category_text [category_idx]));
                category_desc.SetText(MultiLangTable.GetString(UI_CashShop.instance.category_desc[category_idx]));
			}
        }

        /// <summary>
        /// Parks the effects, clears the board and fills it with this category's items in whichever
        /// shop is active.
        /// </summary>
        public override void OnSelected()
        {
            if (VersionConfig.IsPatchApplied("goblin_shop") == true)
            {
                UI_PremiumShop.instance.ResetCategoryEffect();

                owner.RemoveAllItems();
                UI_PremiumShop.instance.MakeSubShopData(category_index);
            }
            else
            {
                UI_CashShop.instance.ResetCategoryEffect();

                owner.RemoveAllItems();
                UI_CashShop.instance.MakeSubShopData(category_index);
            }
        }

        public override void OnDeselected()
        {
        }

        public virtual void OnDown()
        {
            transform.localScale = or_scale * 0.95f;

            TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/battle@skill_button_touch", 0f);
        }

        public virtual void OnUp()
        {
            transform.localScale = or_scale;
        }
    }
}

/*
 * Shows one entry of a package list by drawing either a GameItem or a Guardian into its sprites
 * and labels. Each Setup overload stores its own source and clears the other one, so
 * GetInPackageItemName and GetInPackageItemDesc report whichever source was set last. When neither
 * source is set, the name falls back to a currency text built from product_type and the amount
 * already written into item_count. Several widgets, such as glass, single_star, type_icon and
 * txt_level, are null-checked in places, so the prefab may leave them out there.
 */
#pragma warning disable 0219
#pragma warning disable 0618 // disable obsolete warning
#pragma warning disable 1591
#pragma warning disable 0168

using UnityEngine;

using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;

using GarriNex.SandBox;
using GarriNex.Field;


namespace GarriNex.MainUI
{
    public class UI_CashShopPackageSlot : ScrollBoardItemH
    {

        public MeshSprite board;
        public MeshSprite icon;
        public MeshSprite type_icon;

        public MeshSprite glass;

        public MeshSprite guardian_type;
        public MeshSprite single_star;
        public TextLabel txt_enchant;
        public TextLabel txt_level;
        public TextLabel item_count;
        public TextLabel op_value;

        public int category_index = 0;

        /// <summary>
        /// Holds the local scale the slot had when Start ran.
        /// </summary>
        protected Vector3 or_scale;

        /// <summary>
        /// Defaults to an item product until SetProductType is called, and only the fallback branch
        /// of GetInPackageItemName reads it.
        /// </summary>
        int product_type = (int)ShopProductType.PRODUCT_TYPE_ITEM;
        /// <summary>
        /// The two Setup overloads keep game_item and guardian mutually exclusive by clearing
        /// whichever one they do not set.
        /// </summary>
        GameItem game_item = null;
        Guardian guardian = null;

        //-------------------------------------------------------------
        public override void Start()
        {
            or_scale = transform.localScale;
        }
        //-------------------------------------------------------------
        public override void Update()
        {
        }
        public void Setup(GameItem gi)
        {
            game_item = gi;
            // Clearing guardian makes the name and description lookups use this item.
            guardian = null;
            board.SetTexture(game_item.GetGradeTexture_Board(), AssetType.etc);
            icon.gameObject.SetActive(true);
            icon.SetTexture(game_item.GetIconTexturePath(), AssetType.etc);

            if (glass != null)
            {
                glass.gameObject.SetActive(true);
            }

            // The enchant level is shown as "+N", so level 3 shows "+3", while level 0 or below
            // hides the label.
            if (game_item.EnchantedLevel > 0)
            {
                op_value.gameObject.SetActive(true);
                op_value.SetText("+" + game_item.EnchantedLevel.ToString());
            }
            else
            {
                op_value.gameObject.SetActive(false);
            }

            if (single_star != null)
            {
                short item_type = game_item.GetItemType();
                // When the guardian_evolve patch is applied, guardian skills and stigma souls both
                // show grade stars. Without the patch, only guardian skills do. In both cases the
                // star count is set to the item's grade.
                if (VersionConfig.IsPatchApplied("guardian_evolve"))
                {
                    if (item_type == (int)ItemType.ITEM_TYPE_GUARDIAN_SKILL || item_type == (int)ItemType.ITEM_TYPE_GUARDIAN_STIGMA_SOUL)
                    {
                        single_star.gameObject.SetActive(true);
                        single_star.SetRepeatCount(game_item.GetGrade());
                    }
                    else
                    {
                        single_star.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (item_type == (int)ItemType.ITEM_TYPE_GUARDIAN_SKILL)
                    {
                        single_star.gameObject.SetActive(true);
                        single_star.SetRepeatCount(game_item.GetGrade());
                    }
                    else
                    {
                        single_star.gameObject.SetActive(false);
                    }
                }
            }

            if (type_icon != null)
            {
                short item_type = game_item.GetItemType();
                // Guardian, stigma soul and stigma fragment items show a type frame chosen from
                // the item's available_class. If the frame name is empty, the icon is hidden
                // instead of being given a texture.
                if (item_type == (int)ItemType.ITEM_TYPE_GUARDIAN_STIGMA_SOUL
                    || item_type == (int)ItemType.ITEM_TYPE_GUARDIAN_STIGMA_FRAGMENTS
                    || item_type == (int)ItemType.ITEM_TYPE_GUARDIAN)
                {
                    string frame = Guardian.GetGuardianTypeFrame(game_item.GetRefItem().available_class);
                    if (string.IsNullOrEmpty(frame))
                    {
                        type_icon.gameObject.SetActive(false);
                    }
                    else
                    {
                        type_icon.gameObject.SetActive(true);
                        type_icon.SetTexture(frame, AssetType.etc);
                    }
                }
                else
                {
                    type_icon.gameObject.SetActive(false);
                }
            }

            // The count appears only for stackable items above 1, for example 2500 shows as
            // "2,500". A stackable count of 1, or any non-stackable item, hides the label.
            if (game_item.IsStackable())
            {
                if (game_item.Count > 1)
                {
                    item_count.gameObject.SetActive(true);
                    item_count.SetText(game_item.Count.ToString("N0"));
                }
                else
                {
                    item_count.gameObject.SetActive(false);
                }
            }
            else
            {
                item_count.gameObject.SetActive(false);
            }

            if (txt_level != null)
            {
                // Item slots never show a level.
                txt_level.gameObject.SetActive(false);
            }
        }

        public void Setup(Guardian g)
        {
            guardian = g;
            // Clearing game_item makes the name and description lookups use the guardian.
            game_item = null;
            icon.gameObject.SetActive(true);
            // type_icon is used here without a null check, so guardian slots need it present on
            // the prefab.
            type_icon.gameObject.SetActive(true);

            // Looks up the guardian's reference record by its RefId in the table's _table_data.
            RefGuardian.RefGuardian_Record ref_guardian = RefGuardian.GetInstance()._table_data[g.RefId];

            if (glass != null)
            {
                glass.gameObject.SetActive(true);
            }

            // The board, stars, icon, type frame and enchant label are set only when a reference
            // record is found, and otherwise they keep whatever they showed before.
            if (ref_guardian != null)
            {
                // Guardians use the grade-1 board texture regardless of their own grade.
                board.SetTexture(GameItem.GetGradeTexture_Board(1), AssetType.etc);
                if (single_star != null) // 획득시 등급이 변경하므로, 보유한 등급을 별개수로 표시해줌[2014-10-17]
                {
                    single_star.gameObject.SetActive(true);
                    single_star.SetRepeatCount(g.GetGrade());
                }
                else if (single_star != null)
                {
                    single_star.gameObject.SetActive(true);
                    single_star.SetRepeatCount(g.GetGrade());
                }


                icon.SetTexture((string)ref_guardian.icon, AssetType.etc);
                // The type frame comes from the guardian's own type rather than from an item
                // class.
                type_icon.SetTexture(Guardian.GetGuardianTypeFrame(g.GetGuardianType()), AssetType.etc);

                if (op_value != null)
                {
                    if (g.EnchantedLevel > 0)
                    {
                        op_value.gameObject.SetActive(true);
                        // Uses the same "+N" enchant format as items, so enchant level 2 shows
                        // "+2".
                        op_value.SetText(string.Format("+{0}", g.EnchantedLevel));
                    }
                    else
                    {
                        op_value.gameObject.SetActive(false);
                    }
                }

            }



            if (item_count != null)
            {
                // Guardian slots never show a stack count.
                item_count.gameObject.SetActive(false);
            }

            if (txt_level != null)
            {
                // The level text is the localized GUARDIAN_DESC_ICON_LEVEL string with the
                // guardian's level filled in.
                txt_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_ICON_LEVEL", g.Level.ToString()));

                txt_level.gameObject.SetActive(true);
            }
        }

        public override void OnSelected()
        {
            base.OnSelected();
        }

        public override void OnDeselected()
        {
        }

        /// <summary>
        /// Empty virtual hooks for press and release, which subclasses can override.
        /// </summary>
        public virtual void OnDown()
        {
        }

        public virtual void OnUp()
        {
        }

        public void SetProductType(int t)
        {
            // This only affects the fallback name of slots that have neither an item nor a
            // guardian set.
            product_type = t;
        }

        public string GetInPackageItemName()
        {
            if (game_item != null)
            {
                return game_item.GetName();
            }
            else if (guardian != null)
            {
                return guardian.GetName();
            }
            else
            {
                // For currency slots, the amount text in item_count (for example "1,500") and the
                // localized ruby or gold name are filled into SHOP_EVENT_PACKAGE_ADD_ITEM. Any
                // other product type falls through to an empty string.
                switch (product_type)
                {
                    case (int)ShopProductType.PRODUCT_TYPE_COST_RUBY:
                        return string.Format(MultiLangTable.GetString("SHOP_EVENT_PACKAGE_ADD_ITEM"), item_count.text, MultiLangTable.GetString("SHOP_COST_RUBY"));
                    case (int)ShopProductType.PRODUCT_TYPE_COST_GOLD:
                        return string.Format(MultiLangTable.GetString("SHOP_EVENT_PACKAGE_ADD_ITEM"), item_count.text, MultiLangTable.GetString("SHOP_COST_GOLD"));
                }
            }

            return string.Empty;
        }

        public string GetInPackageItemDesc()
        {
            if (game_item != null)
            {
                return game_item.GetDesc();
            }
            else if (guardian != null)
            {
                // Guardian descriptions are looked up in RefGameText by reference id, and slots
                // with neither source get an empty string.
                return RefGameText.GetDesc(guardian.RefId);
            }

            return string.Empty;
        }
    }

} //--- end namespace GarriNex

#pragma warning restore 0414,0168
#pragma warning restore 0219,0618
#pragma warning restore 0219
#pragma warning restore 0162
#pragma warning restore 0219
#pragma warning restore 0067
#pragma warning restore 0162

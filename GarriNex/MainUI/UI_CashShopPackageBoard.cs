/*
 * Builds the scrolling list that shows what one shop package contains. MakePackageData fetches the
 * package's records from RefShopPackage and orders them by package_index. For each record it
 * spawns a pooled copy of the hidden item_source template and fills it according to the record's
 * product type. Items and guardians go through the slot's Setup overloads, while ruby and gold
 * amounts are written straight onto the slot's widgets. The finished slots become the board's
 * items array, which PostBuildItemList lays out, and the list is tied to the premium shop's
 * clipper, so UI_PremiumShop.instance must exist whenever a package is built.
 */
#pragma warning disable 0219
#pragma warning disable 0618 // disable obsolete warning
#pragma warning disable 1591
#pragma warning disable 1573
#pragma warning disable 0168

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;

using GarriNex.SandBox;
using GarriNex.Field;
using GarriNex.Popup;

namespace GarriNex.MainUI
{

    public class UI_CashShopPackageBoard : ScrollBoardControlH
    {
        public PopupPanel popup_panel;


        public TextLabel txt_title;
        public TextLabel txt_title_desc;
        public UI_CashShopPackageSlot item_source;
        public float[] item_scroll_page;

        /// <summary>
        /// Holds the last package id passed to MakePackageData and stays zero until the first
        /// build.
        /// </summary>
        int package_product_id = 0;
        //--------------------------------------------------------------
        public UI_CashShopPackageBoard() : base()
        {

        }
        //--------------------------------------------------------------
        public override void Start()
        {
            base.Start();
            // item_source is only the template for pooled copies, so it is hidden to keep it out
            // of the visible list.
            item_source.gameObject.SetActive(false);
        }
        //--------------------------------------------------------------
        public override void Update()
        {
            base.Update();
        }

        public void Hide()
        {
            // Returning when the board is inactive or already fading out stops repeated calls from
            // restarting the fade.
            if (gameObject.activeSelf == false || popup_panel.IsFadingOut())
            {
                return;
            }

            // This only starts the fade and does not deactivate the board.
            popup_panel.FadeOut();
        }

        public void MakePackageData(int package_id)
        {
            package_product_id = package_id;

            // Clears the slots of any previous package before the new list is built.
            RemoveAllItems();

            List<RefShopPackage.RefShopPackage_Record> refPackageList = RefShopPackage.GetInstance().GetPackageProductList(package_id);

            // Sorts by ascending package_index, and because List.Sort is not stable, records that
            // share an index may come out in any order.
            refPackageList.Sort(new Sort_By_Index());

            List<UI_CashShopPackageSlot> slot_list = new List<UI_CashShopPackageSlot>();
            foreach (RefShopPackage.RefShopPackage_Record refRecord in refPackageList)
            {
                // Each slot is a pooled copy of the inactive template, so it has to be activated
                // explicitly.
                GameObject go = TelteLor.Scene.Pool.Spawn(item_source.transform).gameObject;
                go.gameObject.SetActive(true);
                ChildAttachData.AttachToParent(scroll_root, go);

                UI_CashShopPackageSlot slot = go.GetComponent<UI_CashShopPackageSlot>();
                slot.owner = this;
                slot.transform.parent = scroll_root;

                // The product type is stored before the switch, because ruby and gold entries
                // never call Setup and the slot needs the type later to build their names.
                slot.SetProductType(refRecord.product_type);

                // Product types not handled by this switch get nothing beyond SetProductType.
                switch (refRecord.product_type)
                {
                    case (int)ShopProductType.PRODUCT_TYPE_ITEM:
                        // If the reference id has no RefItems entry, Setup is skipped and the slot
                        // is left unfilled.
                        RefItems.RefItems_Record item = RefItems.GetRefItem(refRecord.product_target_ref_id);

                        if (item != null)
                        {
                            GameItem game_item = new GameItem();
                            game_item.Parse(refRecord.product_target_ref_id, refRecord.count);
                            slot.Setup(game_item);
                        }
                        
                        break;
                    case (int)ShopProductType.PRODUCT_TYPE_COST_RUBY:
                        // Currency amounts have no GameItem, so the slot is set up by hand. It
                        // gets the grade-1 board texture, the item-only widgets are hidden, and
                        // the amount is printed with group separators, for example a count of 1500
                        // shows as "1,500" in an English culture.
                        slot.board.SetTexture(GameItem.GetGradeTexture_Board(1), AssetType.etc);
                        slot.txt_enchant.gameObject.SetActive(false);
                        slot.single_star.gameObject.SetActive(false);
                        slot.type_icon.gameObject.SetActive(false);
                        slot.txt_level.gameObject.SetActive(false);
                        slot.item_count.gameObject.SetActive(true);

                        slot.item_count.SetText(refRecord.count.ToString("N0"));
                        slot.icon.gameObject.SetActive(true);
                        // The ruby icon is taken from the premium shop's text_cash array at the
                        // CashShopImage index.
                        slot.icon.SetTexture(UI_PremiumShop.instance.text_cash[(int)CashShopImage.CASH_TEXTURE_RUBY_T1]);
                        break;
                    case (int)ShopProductType.PRODUCT_TYPE_COST_GOLD:
                        // This is the same manual setup as the ruby case, except that the gold
                        // icon comes from text_cash.
                        slot.board.SetTexture(GameItem.GetGradeTexture_Board(1), AssetType.etc);
                        slot.txt_enchant.gameObject.SetActive(false);
                        slot.single_star.gameObject.SetActive(false);
                        slot.type_icon.gameObject.SetActive(false);
                        slot.txt_level.gameObject.SetActive(false);
                        slot.item_count.gameObject.SetActive(true);

                        slot.item_count.SetText(refRecord.count.ToString("N0"));
                        slot.icon.gameObject.SetActive(true);
                        slot.icon.SetTexture(UI_PremiumShop.instance.text_cash[(int)CashShopImage.CASH_TEXTURE_GOLD_T1]);
                        break;
                    case (int)ShopProductType.PRODUCT_TYPE_GUARDIAN:
                        // A guardian is displayed through a temporary Guardian built from the
                        // reference id, and a missing RefGuardian entry skips Setup.
                        RefGuardian.RefGuardian_Record guardian = RefGuardian.GetGuardian(refRecord.product_target_ref_id);
                        if (guardian != null)
                        {
                            Guardian g = new Guardian();
                            g.MakeForTemp(refRecord.product_target_ref_id, (int)GuardianRole.User, 20, 0);
                            slot.Setup(g);
                        }
                        break;
                }
                ChildAttachData.AttachToParent(scroll_root, go);

                slot_list.Add(slot);
            }

            // The new slots replace the board's items array, which PostBuildItemList then lays
            // out.
            items = slot_list.ToArray();

            PostBuildItemList();

            // Passes scroll_root, which now holds every new slot, to the clipper setup together
            // with the premium shop's clipper.
            Clipper.Setup_R_ParentClipper(scroll_root.gameObject, UI_PremiumShop.instance.clipper);
        }

        //---------------------------------------------------------------
        protected override void OnSelChanged(ScrollBoardItemH new_item)
        {
            base.OnSelChanged(new_item);

            // Clearing selected_item after the base handler means a tapped slot never stays
            // selected on this board.
            selected_item = null;


        }

        //---------------------------------------------------------------
        public class Sort_By_Index : System.Collections.Generic.IComparer<RefShopPackage.RefShopPackage_Record>
        {
            //--------------------------------------------------------------
            public Sort_By_Index() : base() { }
            //--------------------------------------------------------------
            public int Compare(RefShopPackage.RefShopPackage_Record a, RefShopPackage.RefShopPackage_Record b)
            {
                // Sorts by ascending package_index, and equal indexes compare as 0.
                if (a.package_index < b.package_index)
                {
                    return -1;
                }
                if (a.package_index > b.package_index)
                {
                    return 1;
                }

                return 0;
            }
        }

        //---------------------------------------------------------------
        public class Sort_By_Group : System.Collections.Generic.IComparer<RefShopInfo.RefShopInfo_Record>
        {
            //--------------------------------------------------------------
            public Sort_By_Group() : base() { }
            //--------------------------------------------------------------
            public int Compare(RefShopInfo.RefShopInfo_Record a, RefShopInfo.RefShopInfo_Record b)
            {
                // Sorts by group_id first and breaks ties with display_order, for example (group
                // 2, order 1) comes before (group 2, order 3), which comes before (group 3, order
                // 0).
                if (a.group_id < b.group_id)
                {
                    return -1;
                }
                if (a.group_id > b.group_id)
                {
                    return 1;
                }
                if (a.display_order < b.display_order)
                {
                    return -1;
                }
                if (a.display_order > b.display_order)
                {
                    return 1;
                }

                return 0;
            }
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

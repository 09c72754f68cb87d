/*
 * A material slot for the forge screens that shows an item with a cancel button, which is visible
 * only while the slot holds an item. SetSlotInfo records the slot's index and which screen owns
 * it. On cancel, the item is dropped from the forge item box selection and the owning screen is
 * told to reset or rearrange. After that, an optional SendMessage callback runs and the inventory
 * list is refreshed.
 */
using UnityEngine;

using GarriNex.SandBox;


namespace GarriNex.MainUI
{
    public class UI_Enchant_MatSlot : UI_ItemSlot
    {
        /// <summary>
        /// Chooses which screen OnCancel notifies; None and Combine have no case in the switch, so
        /// they get only the shared steps.
        /// </summary>
        public enum Parent_Type
        {
            None,
            Enchant,
            Combine,
            Transfer,
            Reforge,
            Decompose,
            RuneEnchant,
        }

        public TelteLor.UI.ButtonControl btn_cancel;
        public Texture empty_texture;                   // 인챈트 슬롯 텍스쳐.

        /// <summary>
        /// Index given by SetSlotInfo; in Enchant mode index 0 decides between clearing all
        /// material slots and rearranging them.
        /// </summary>
        private int slot_number;

        private Parent_Type parent_forge_type;

        private GameObject callback_obj;
        private string callback_method;

        private string[] item_bg = new string[] { null, "item_light_board_normal", "item_light_board_rare", "item_light_board_unique", "item_light_board_legend" };

        private void Awake()
        {
            // Keeps the type at None until SetSlotInfo is called, so cancelling an unassigned slot
            // runs no screen-specific step.
            parent_forge_type = Parent_Type.None;
        }

        public override void Start()
        {
            base.Start();

            if( btn_cancel != null )
                btn_cancel.SetCallback(gameObject, "OnCancel");
            
            // A slot that starts with no item shows no cancel button; Setup shows it again.
            if( game_item == null && btn_cancel != null )
                btn_cancel.gameObject.SetActive(false);
        }

        public override void Setup(GameItem gi)
        {
            base.Setup(gi);

            if( btn_cancel != null )
                btn_cancel.gameObject.SetActive(true);
        }

        public override void MakeEmpty()
        {
            base.MakeEmpty();

            if( btn_cancel != null )
                btn_cancel.gameObject.SetActive(false);

            // Puts back the empty-slot texture and marks the slot Empty after the base class
            // clears the item.
            board.SetTexture(empty_texture);
            slot_type = SlotType.Empty;
        }

        public void OnCancel()
        {
            // Cancelling an empty slot does nothing at all, callback included.
            if( game_item != null )
            {
                UI_ForgeItemBox.instance.DelSelectedItem(game_item.ItemUid);

                switch( parent_forge_type )
                {
                case Parent_Type.Enchant:
                {
                    MakeEmpty();

                    // Removing slot 0 clears every material slot; removing any other slot closes
                    // the gap and recalculates the enchant cost.
                    if( slot_number == 0 )
                    {
                        UI_Enchant.instance.ClearMaterialSlots();
                    }
                    else
                    {
                        UI_Enchant.instance.ArrangeMaterialSlots();
                        UI_Enchant.instance.CalcEnchantCost();
                        UI_Enchant.instance.CheckButtonState();
                        UI_Enchant.instance.RefreshButtonState();
                    }

                    UI_Enchant.instance.CheckButtonState();
                }
                break;

                case Parent_Type.Transfer:
                {
                    MakeEmpty();
                }
                break;

                case Parent_Type.Reforge:
                {
                    // Reforge and Decompose reset their whole screen instead of calling MakeEmpty,
                    // then hide the button themselves.
                    UI_Reforge.instance.Init();
                    UI_Reforge.instance.RefreshReforgeItem();
                    btn_cancel.gameObject.SetActive(false);
                }
                break;

                case Parent_Type.Decompose:
                {
                    UI_Decompose.instance.Init();
                    UI_ForgeItemBox.instance.RefreshItemBox();
                    btn_cancel.gameObject.SetActive(false);
                }
                break;

                case Parent_Type.RuneEnchant:
                    UI_RuneEnchant.instance.PullOutMatslot(this);
                break;
                }

                UI_ForgeItemBox.instance.OnSameSlotSelClicked();

                if( callback_obj != null )
                    callback_obj.SendMessage(callback_method, this);

                UI_Inventory.instance.Confirm_In_List();
            }
        }

        public void SetSlotInfo(int slot_num, Parent_Type type)
        {
            slot_number = slot_num;
            parent_forge_type = type;
        }

        public void SetCancelCallBack(GameObject cg, string cm)
        {
            callback_obj = cg;
            callback_method = cm;
        }
    }
}

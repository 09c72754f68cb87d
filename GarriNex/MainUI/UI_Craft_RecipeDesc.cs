/*
 * Description panel for the selected recipe: the required material, cost, duration, and whether a
 * free slot exists. Setup computes craft_ready from the inventory count. OnBtnCraft combines that
 * cached flag with a fresh empty-slot lookup to choose between a popup and a produce request.
 * After a successful request it calls Setup again so the counts and the slot warning reflect the
 * new state.
 */
using UnityEngine;
using System.Collections;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;
using GarriNex.Popup;
using TelteLor.MiniJSON;

namespace GarriNex.MainUI
{
    public class UI_Craft_RecipeDesc : AlphaFader
    {
        public MeshSprite requirement_item_icon;
        public TextLabel requirement_item_name;
        public TextLabel requirement_item_desc;
        public TextLabel requirement_item_count;
        public TextLabel crafting_duration;
        public TextLabel crafting_cost;
        public TextLabel no_slot;

        PlayerCharacter cur_character;
        RefItems.RefItems_Record require_item;
        bool craft_ready;

        [HideInInspector]
        public UI_Craft_Recipe item;

        public ButtonControl btn_craft;

        public override void Awake()
        {
            base.Awake();
            btn_craft.SetCallback(gameObject, "OnBtnCraft");
        }

        public void Setup(UI_Craft_Recipe i)
        {
            cur_character = MainControl.instance.GetCharModel().char_data;
            // Without character data the panel keeps its previous contents, and item is not
            // updated.
            if (cur_character == null) return;

            CraftSlot empty_slot = cur_character.GetCraft().GetEmptySlot();
            if (empty_slot == null)
            {
                no_slot.gameObject.SetActive(true);
            }
            else
            {
                no_slot.gameObject.SetActive(false);
            }

            item = i;
            RefItems ref_items = (RefItems)RefData.GetInstance().GetRefTableData("ref_items");

            // A requirement id of 0 means no material: the icon is hidden and "-" is shown.
            if (item.craft_info.requirement_ref_id != 0)
            {
                require_item = ref_items._table_data[item.craft_info.requirement_ref_id];
                requirement_item_icon.gameObject.SetActive(true);
                requirement_item_icon.SetTexture(require_item.item_icon, AssetType.etc);


                GameItem temp_gameitem = new GameItem();
                temp_gameitem.Parse( item.craft_info.requirement_ref_id, 1 );
                requirement_item_desc.SetText(temp_gameitem.GetName());
            }
            else
            {
                requirement_item_icon.gameObject.SetActive(false);
                requirement_item_desc.SetText("-");
            }

            crafting_cost.SetText(i.craft_info.cost_gold.ToString());
  
            // Minutes with an M suffix; for example, 30 gives "30M".
            string crafting_time = string.Format("{0}M", i.craft_info.craft_time_min);
            crafting_duration.SetText(crafting_time);

            // Integer division decides readiness: owning 3 with 2 required gives 1, so it is
            // ready; owning 1 with 2 required gives 0, so the count turns red. A required count of
            // 0 is always ready.
            int have_item = cur_character.GetInventory().GetItemTotalCount(i.craft_info.requirement_ref_id);

            //재료 아이템이 없는 경우
            if (i.craft_info.requirement_count == 0)
            {
                requirement_item_count.color = Color.white;
                craft_ready = true;
            }
            else if (have_item != 0 && (have_item / i.craft_info.requirement_count) >= 1)
            {
                requirement_item_count.color = Color.white;
                craft_ready = true;
            }
            else
            {
                requirement_item_count.color = Color.red;
                craft_ready = false;
            }

            // Shown as owned/required, for example "3/2".
            string requirement_text = string.Format("{0}/{1}", have_item, i.craft_info.requirement_count);
            requirement_item_count.SetText(requirement_text);
        }

        public IEnumerator OnBtnCraft(ButtonControl b)
        {
            if (cur_character == null) yield break;

            // The free slot is looked up again at click time rather than reused from Setup.
            CraftSlot empty_slot = cur_character.GetCraft().GetEmptySlot();

            if( empty_slot == null )
            {
                // With no free slot, the purchase popup appears only if more slots can be bought;
                // otherwise the click does nothing.
                if (cur_character.GetCraft().CanBuyMoreSlot())
                    UI_Popup_Buy.Spawn_Craft_NeedMoreSlot();

                yield break;
            }

            // Uses the flag computed by the last Setup.
            if( craft_ready == false )
            {
                GameItem gitem = new GameItem();
                gitem.Parse(item.craft_info.requirement_ref_id, 1);

                UI_Popup.Spawn_Craft_NotEnouth_Material(gitem.GetName());
                yield break;
            }

            InputModule.LayerUp();
            JsonDic result = new JsonDic();
            // The request carries the uid of an inventory item with the material's ref id,
            // together with the required count. When no such item is found, both uid and count are
            // sent as 0.
            GameItem game_item = cur_character.GetInventory().FindItemByRefId( item.craft_info.requirement_ref_id );
            if (game_item != null)
            {
                yield return GarriNexSandBox.instance.ProduceItemReq(empty_slot.slot_id, item.craft_info.craft_ref_id, game_item.ItemUid, item.craft_info.requirement_count, result);
            }
            else
            {
                yield return GarriNexSandBox.instance.ProduceItemReq(empty_slot.slot_id, item.craft_info.craft_ref_id, 0, 0, result);
            }
        
            // On failure only the input layer is lowered.
            if( result.GetString("result") != "ok" )
            {
                InputModule.LayerDown();
                // popup 이 다 처리해준다.
                yield break;
            }

            // Setup runs again to refresh the counts, craft_ready and the slot warning before the
            // animation starts.
            Setup( item );
            StartCoroutine(BgManager.instance.StartCraftAni());
            InputModule.LayerDown();
        }
    }
}

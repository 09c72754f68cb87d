/*
 * Shows one obtained item with its name, description and option text, and a single confirm button
 * that closes it. Spawn_PopupResult fills the static instance set by InitSingleton and calls Show
 * with the handler name. The confirm button disables the controls and sends that name, the handler
 * fades out, and OnFadeEnd then deactivates the object.
 */
using TelteLor;
using TelteLor.UI;
using GarriNex.Effect;
using GarriNex.SandBox;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.Popup
{
    public class UI_Popup_ResultItem : PopupPanel
    {
        public TextLabel title;
        public TextLabel item_desc;
        public TextLabel item_option;
        public ButtonControl btn_confirm;
        public GarriNex.MainUI.UI_ItemSlot item_slot;
        public Transform effect_pivot;
        private string callback_method;
        public static UI_Popup_ResultItem instance;

        public UI_Popup_ResultItem()
            : base()
        {
        }

        public override void Start()
        {
            base.Start();
            this.btn_confirm.SetCallback(base.gameObject, "OnBtnConfirm");
            return;
        }

        public override void FadeIn()
        {
            base.FadeIn();
            // The input layer goes up here and comes down in FadeOut, so each shown popup must be
            // faded out once to keep the layers balanced.
            InputModule.LayerUp();
            BaseControl.SetInputLayer(base.transform, InputModule.layer);
            return;
        }

        public override void FadeOut()
        {
            InputModule.LayerDown();
            base.FadeOut();
            return;
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                base.gameObject.SetActive(false);
            }
            return;
        }

        private void OnBtnConfirm(ButtonControl b)
        {
            // Controls are disabled before the dispatch; Show enables them again on the next
            // spawn.
            BaseControl.EnableControl(base.transform, false);
            base.SendMessage(this.callback_method, true);
            return;
        }

        private void InitSingleton()
        {
            instance = this;
            base.gameObject.SetActive(false);
            return;
        }

        private void Show(string cm)
        {
            base.gameObject.SetActive(true);
            BaseControl.EnableControl(base.transform, true);
            this.callback_method = cm;
            this.FadeIn();
            return;
        }

        public static void Spawn_PopupResult(GameItem result_item)
        {
            if (result_item != null)
            {
                instance.btn_confirm.gameObject.SetActive(true);
                instance.item_slot.Setup(result_item);
                instance.title.SetText(result_item.GetName());
                instance.item_desc.SetText(result_item.GetDesc());
                List<TextLabel.TextBlock> blocks = new List<TextLabel.TextBlock>();
                // Options 1 to 3 are read. Each found option adds its description blocks followed
                // by a newline block, while a missing one is logged and skipped; for example,
                // options 1 and 3 alone give two lines.
                for (int option_index = 1; option_index <= 3; option_index++)
                {
                    GameItemOption option = result_item.GetItemOption(option_index);
                    if (option == null)
                    {
                        Debug.LogError("ItemOption is null!!");
                        continue;
                    }
                    // The option text depends on the item's EnchantedLevel, narrowed to short for
                    // the call.
                    TextLabel.TextBlock[] option_blocks = option.GetOptionDesc((short)result_item.EnchantedLevel, false);
                    foreach (TextLabel.TextBlock block in option_blocks)
                    {
                        blocks.Add(block);
                    }
                    TextLabel.TextBlock line_break = new TextLabel.TextBlock();
                    line_break.text = "\n";
                    blocks.Add(line_break);
                }
                instance.item_option.SetTextBlocks(blocks.ToArray());
                instance.Show("OnResult_PopupResult");
            }
            return;
        }

        private void OnResult_PopupResult(bool confirm)
        {
            this.FadeOut();
            return;
        }
    }
}

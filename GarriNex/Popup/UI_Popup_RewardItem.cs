/*
 * Shows a daily login reward popup with a single button action. One Spawn_LoginEventReward
 * overload fills the item slot and puts the item's name into the message. The other sets a bare
 * icon and count and uses the message without arguments. Both call Show, which activates the
 * popup, enables its controls, stores the result method name and fades in. Confirm and close both
 * lock the controls and send that name, and the result coroutine fades out whichever flag it gets.
 */
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.MainUI;
using GarriNex.SandBox;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.Popup
{
    /// <summary>
    /// Shows a daily login reward, either as an item slot or as a bare icon with a count.
    /// </summary>
    public class UI_Popup_RewardItem : PopupPanel
    {
        public TextLabel title;
        public TextLabel desc;
        public TextLabel btn_msg;
        public ButtonControl btn_close;
        public ButtonControl btn_confirm;
        public GarriNex.MainUI.UI_ItemSlot reward_slot;
        public MeshSprite reward_icon;
        public NumberTextLabel reward_count;
        private MsgBoxType msgbox_type;
        private Dictionary<string, int> msgbox_data;
        private string callback_method;
        /// <summary>
        /// The Spawn methods work only through this field, so InitSingleton must have set it first.
        /// </summary>
        public static UI_Popup_RewardItem instance;

        public UI_Popup_RewardItem()
            : base()
        {
        }

        public override void Start()
        {
            base.Start();
            this.btn_close.SetCallback(base.gameObject, "OnBtnClose");
            this.btn_confirm.SetCallback(base.gameObject, "OnBtnConfirm");
            return;
        }

        public override void FadeIn()
        {
            base.FadeIn();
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

        /// <summary>
        /// The object is hidden only when a fade-out ends, so a fade-in ending leaves it visible.
        /// </summary>
        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                base.gameObject.SetActive(false);
            }
            return;
        }

        /// <summary>
        /// Locking the controls stops a second press until Show enables them again on the next
        /// open.
        /// </summary>
        private void OnBtnConfirm(ButtonControl b)
        {
            BaseControl.EnableControl(base.transform, false);
            base.SendMessage(this.callback_method, true);
            return;
        }

        /// <summary>
        /// The result coroutine ignores its flag, so close behaves like confirm.
        /// </summary>
        private void OnBtnClose(ButtonControl b)
        {
            BaseControl.EnableControl(base.transform, false);
            base.SendMessage(this.callback_method, false);
            return;
        }

        private void InitSingleton()
        {
            instance = this;
            base.gameObject.SetActive(false);
            return;
        }

        /// <summary>
        /// The object is activated before FadeIn so the fade can play on it.
        /// </summary>
        private void Show(string cm, string t, string m, string bm)
        {
            base.gameObject.SetActive(true);
            BaseControl.EnableControl(base.transform, true);
            this.title.SetText(t);
            this.desc.SetText(m);
            this.btn_msg.SetText(bm);
            this.callback_method = cm;
            this.FadeIn();
            return;
        }

        /// <summary>
        /// reward_item must not be null, since its name is used in the message.
        /// </summary>
        public static void Spawn_LoginEventReward(GameItem reward_item)
        {
            instance.reward_slot.Setup(reward_item);
            instance.Show("OnResult_LoginEventReward", MultiLangTable.GetString("DAILY_EVENT_REWARD_POPUP_TITLE", null), MultiLangTable.GetString("DAILY_EVENT_REWARD_POPUP_TEXT", new object[] { reward_item.GetName() }), MultiLangTable.GetString("POPUP_BUTTON_OK", null));
            return;
        }

        /// <summary>
        /// A loaded texture wins over a texture name; with neither the previous icon stays.
        /// </summary>
        public static void Spawn_LoginEventReward(Texture tex, string tex_name, int count)
        {
            if (tex != null)
            {
                instance.reward_icon.SetTexture(tex);
            }
            else if (tex_name.Length > 0)
            {
                instance.reward_icon.SetTexture(tex_name, AssetType.etc);
            }
            // The count is only shown above one, so a single reward shows no number.
            if (count <= 1)
            {
                instance.reward_count.gameObject.SetActive(false);
            }
            else
            {
                instance.reward_count.gameObject.SetActive(true);
                instance.reward_count.SetValue((long)count);
            }
            // This message gets no format argument, since there is no item name to insert.
            instance.Show("OnResult_LoginEventReward", MultiLangTable.GetString("DAILY_EVENT_REWARD_POPUP_TITLE", null), MultiLangTable.GetString("DAILY_EVENT_REWARD_POPUP_TEXT", null), MultiLangTable.GetString("POPUP_BUTTON_OK", null));
            return;
        }

        /// <summary>
        /// Both buttons end here and just fade out; the yield returns control for one frame.
        /// </summary>
        private IEnumerator OnResult_LoginEventReward(bool confirm)
        {
            this.FadeOut();
            yield return 0;
        }

        public enum MsgBoxType
        {
            None = 0,
            Skill_Training = 1,
            Craft = 2,
            Combine = 3,
            Reforge = 4,
            Cash_Shop = 5,
        }
    }
}

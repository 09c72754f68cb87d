/*
 * Name-entry popup used both to create a character and to rename one. Show picks create or rename
 * mode, sets the class icon and raises the input layer. Update polls touches and the on-screen
 * keyboard each frame to fill the name label; in the editor a text input control is used instead.
 * OnBtnOK validates the name, creates the character, then loads character data, saves default
 * options, loads event shop and daily login data, and starts the main scene at the tutorial.
 * OnBtnRename validates the name the same way and sends a rename request for item_uid.
 */
namespace GarriNex.Popup
{
    using TelteLor;
    using TelteLor.MiniJSON;
    using TelteLor.UI;
    using GarriNex.MainUI;
    using GarriNex.SandBox;
    using System;
    using System.Collections;
    using UnityEngine;

    public class UI_Popup_CreateChar : PopupPanel
    {
        [HideInInspector]
        public static UI_Popup_CreateChar instance;
        [HideInInspector]
        public ButtonControl btn_ok;
        [HideInInspector]
        public ButtonControl btn_rename;
        [HideInInspector]
        public ButtonControl btn_cancel;
        [HideInInspector]
        public TextLabel pc_name;
        [HideInInspector]
        public TextInputControl input_ctrl;
        [HideInInspector]
        public MeshSprite char_icon;
        [HideInInspector]
        public Texture[] char_texs;
        [HideInInspector]
        public Collider col_input;
        /// <summary>
        /// 0 means create mode with the OK button. Any other value means rename mode with the
        /// rename button.
        /// </summary>
        private int op_type;
        /// <summary>
        /// One-based class index. Show subtracts one to pick the icon, and OnBtnOK sends it as a
        /// byte.
        /// </summary>
        private int char_type;
        /// <summary>
        /// Item uid set by ShowForRename. OnBtnRename does nothing while it is 0.
        /// </summary>
        private long item_uid;
        /// <summary>
        /// The open on-screen keyboard, or null. Each button handler closes and clears it before
        /// acting.
        /// </summary>
        private TouchScreenKeyboard keyboard;
        /// <summary>
        /// Set by a touch on the name field and held until the touch is released, so a held finger
        /// opens the keyboard once.
        /// </summary>
        private bool touch_down;

        private void Hide()
        {
            // Lowers the layer raised in Show, since this class does not override FadeIn or
            // FadeOut.
            InputModule.LayerDown();
            this.FadeOut();
        }

        private void InitSingleton()
        {
            instance = this;
            base.gameObject.SetActive(false);
            this.btn_ok.SetCallback(base.gameObject, "OnBtnOK");
            this.btn_rename.SetCallback(base.gameObject, "OnBtnRename");
            this.btn_cancel.SetCallback(base.gameObject, "OnBtnCancel");
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                base.gameObject.SetActive(false);
            }
        }

        private void OnBtnCancel(ButtonControl b)
        {
            if (this.keyboard != null)
            {
                this.keyboard.active = false;
                this.keyboard = null;
            }
            this.Hide();
        }

        private IEnumerator OnBtnOK(ButtonControl b)
        {
            if (this.keyboard != null)
            {
                this.keyboard.active = false;
                this.keyboard = null;
            }
            string pc_name = string.Empty;
            // The editor reads the name from the text input control and devices read it from the
            // keyboard-filled label, matching the control Show made visible.
            if (Application.isEditor)
            {
                pc_name = this.input_ctrl.GetText();
            }
            else
            {
                pc_name = this.pc_name.text;
            }
            pc_name = pc_name.Trim();
            // An empty or all-whitespace name is ignored without any message.
            if (pc_name == string.Empty)
            {
                yield break;
            }
            // Names longer than 16 characters after trimming are cleared and an alert is shown.
            // Keyboard input is cut to 17 characters, so 20 typed characters with no outer spaces
            // reach this check as 17 and are rejected here.
            if (pc_name.Length > 0x10)
            {
                this.pc_name.SetText(string.Empty);
                UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_CHAR_NAME_DESCRIPTION"), null, null);
            }
            else
            {
                // Hiding OK and cancel while the request runs stops a second submission or a
                // close. Every failure path shows them again.
                this.btn_ok.gameObject.SetActive(false);
                this.btn_cancel.gameObject.SetActive(false);
                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.CreatePcReq(pc_name, (byte) this.char_type, result);
                if (result.GetString("result") != "ok")
                {
                    this.btn_ok.gameObject.SetActive(true);
                    this.btn_cancel.gameObject.SetActive(true);
                    UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                }
                else
                {
                    // On success, fires the creation event, resets the stored floor and season
                    // progress for the new character and logs the chosen class.
                    UserGameFunction.instance.ForceRizeEvent("character_create");
                    PlayerPrefs.SetInt("last_played_event_train_floor", 1);
                    PlayerPrefs.SetInt("last_played_season", 0);
                    PlayerPrefs.SetInt("last_played_floor", 1);
                    GA_GarriNexEvent.WriteEvent_Hero((byte) this.char_type);
                    // The same result dictionary is cleared and reused for the character load, so
                    // the creation result cannot be read as the load result.
                    result.Clear();
                    yield return GarriNexSandBox.instance.LoadCharacterData(result, null);
                    // Equivalent to checking for "ok". Only a successfully loaded character
                    // continues to setup and the main scene.
                    if (!(result.GetString("result") != "ok"))
                    {
                        PlayerPrefs.SetInt("login_event_daily_count", 0);
                        // Default options for the new character, all set to 1. The save result in
                        // config_result is not checked before continuing.
                        JsonDic opt_dic = new JsonDic();
                        opt_dic.Add("bgm", 1);
                        opt_dic.Add("sfx", 1);
                        opt_dic.Add("kakao", 1);
                        opt_dic.Add("completion", 1);
                        JsonDic config_result = new JsonDic();
                        yield return GarriNexSandBox.instance.SaveUserConfigReq(opt_dic.ConvertToString(), config_result);
                        result.Clear();
                        yield return GarriNexSandBox.instance.LoadUserEventShopReq(result);
                        JsonDic login_result = new JsonDic();
                        // The patch flag decides which daily login request is sent. Either request
                        // writes its outcome to login_result.
                        if (VersionConfig.IsPatchApplied("renewal_daily_login_event"))
                        {
                            yield return GarriNexSandBox.instance.LoadEventDailyLoginV2Req(login_result);
                        }
                        else
                        {
                            yield return GarriNexSandBox.instance.LoadEventDailyLoginV1Req(login_result);
                        }
                        // The stored login count and reference id are updated only when the login
                        // request succeeds. Otherwise the count keeps the 0 written just above.
                        if (login_result.GetString("result") == "ok")
                        {
                            int login_count = GarriNexSandBox.instance.GetGameUserInfo().GetEventDaliyLoginContext().LoginCount;
                            int event_ref_id = GarriNexSandBox.instance.GetGameUserInfo().GetEventDaliyLoginContext().EventRefId;
                            PlayerPrefs.SetInt("login_event_daily_count", login_count);
                            PlayerPrefs.SetInt("login_event_dail_ref_id", event_ref_id);
                        }
                        this.Hide();
                        UI_CreateChar.instance.Hide();
                        // Both creation screens are hidden first, then the flow moves to the main
                        // scene with the tutorial-start hint.
                        MainControl.instance.Start_Main(SceneChangeHint.Tutorial_Start);
                        yield return 0;
                    }
                    else
                    {
                        this.btn_ok.gameObject.SetActive(true);
                        this.btn_cancel.gameObject.SetActive(true);
                        UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                    }
                }
            }
        }

        private IEnumerator OnBtnRename(ButtonControl b)
        {
            // Renaming needs the uid from ShowForRename, so a uid of 0 ends the coroutine at once.
            if (this.item_uid == 0L)
            {
                yield break;
            }
            if (this.keyboard != null)
            {
                this.keyboard.active = false;
                this.keyboard = null;
            }
            string pc_name = string.Empty;
            if (Application.isEditor)
            {
                pc_name = this.input_ctrl.GetText();
            }
            else
            {
                pc_name = this.pc_name.text;
            }
            pc_name = pc_name.Trim();
            if (pc_name == string.Empty)
            {
                yield break;
            }
            if (pc_name.Length > 0x10)
            {
                this.pc_name.SetText(string.Empty);
                UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_CHAR_NAME_DESCRIPTION"), null, null);
            }
            else
            {
                // Same validation and button hiding as OnBtnOK, with the rename button taking the
                // OK button's place.
                this.btn_rename.gameObject.SetActive(false);
                this.btn_cancel.gameObject.SetActive(false);
                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.RenamePcReq(pc_name, this.item_uid, result);
                if (result.GetString("result") != "ok")
                {
                    this.btn_rename.gameObject.SetActive(true);
                    this.btn_cancel.gameObject.SetActive(true);
                    UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                }
                else
                {
                    this.Hide();
                }
            }
        }

        public void Show(int ot, int type_index, string type_name)
        {
            // Clears any touch state left over from a previous showing.
            this.touch_down = false;
            this.op_type = ot;
            this.btn_cancel.gameObject.SetActive(true);
            if (this.op_type == 0)
            {
                this.btn_ok.gameObject.SetActive(true);
                this.btn_rename.gameObject.SetActive(false);
            }
            else
            {
                this.btn_ok.gameObject.SetActive(false);
                this.btn_rename.gameObject.SetActive(true);
            }
            this.char_type = type_index;
            // type_index is one-based, so class 1 uses char_texs[0].
            this.char_icon.SetTexture(this.char_texs[this.char_type - 1]);
            this.pc_name.SetText(string.Empty);
            this.input_ctrl.SetText(string.Empty);
            // The layer is raised here rather than in FadeIn and lowered in Hide. SetInputLayer
            // moves this popup's controls onto the new layer so they take input above the screen
            // below.
            InputModule.LayerUp();
            BaseControl.SetInputLayer(base.transform, InputModule.layer);
            base.gameObject.SetActive(true);
            // The editor shows the text input control and devices show the label, matching where
            // OnBtnOK and OnBtnRename read the name.
            if (Application.isEditor)
            {
                this.input_ctrl.gameObject.SetActive(true);
                this.pc_name.gameObject.SetActive(false);
            }
            else
            {
                this.input_ctrl.gameObject.SetActive(false);
                this.pc_name.gameObject.SetActive(true);
            }
            this.FadeIn();
        }

        public void ShowForRename(long uid, int char_class)
        {
            this.item_uid = uid;
            // Rename mode is any op_type other than 0; this call passes 1.
            this.Show(1, char_class, string.Empty);
        }

        public override void Update()
        {
            base.Update();
            this.ProcessInput();
        }

        private void ProcessInput()
        {
            // A new single touch on the name field clears the current text. On devices it also
            // opens a keyboard that starts empty.
            if (!this.touch_down)
            {
                TouchData data = InputModule.SingleTouchDown();
                if (data != null)
                {
                    Collider hit_obj = InputModule.HitCollider(data.pos);
                    if (hit_obj == this.col_input)
                    {
                        if (Application.isEditor)
                        {
                            this.input_ctrl.SetText(string.Empty);
                        }
                        else
                        {
                            this.pc_name.SetText(string.Empty);
                            this.keyboard = TouchScreenKeyboard.Open(string.Empty);
                        }
                        this.touch_down = true;
                    }
                }
            }
            if (this.touch_down && (InputModule.SingleTouchUp() != null))
            {
                this.touch_down = false;
            }
            // Checked every frame while a keyboard is open. Cancel clears the label and drops the
            // keyboard; finished and in-progress text are both copied into the label, cut to 17
            // characters.
            if (this.keyboard != null)
            {
                if (this.keyboard.wasCanceled)
                {
                    this.pc_name.SetText(string.Empty);
                    this.keyboard = null;
                }
                else if (this.keyboard.done)
                {
                    // The keyboard reference is kept here, so this branch repeats each frame while
                    // done stays true, until a button handler clears it.
                    string text = this.keyboard.text;
                    if (text.Length > 0x11)
                    {
                        text = text.Substring(0, 0x11);
                    }
                    this.pc_name.SetText(text);
                }
                else
                {
                    string typed_text = this.keyboard.text;
                    if (typed_text.Length > 0x11)
                    {
                        typed_text = typed_text.Substring(0, 0x11);
                    }
                    this.pc_name.SetText(typed_text);
                }
            }
        }
    }
}

/*
 * Runs the fusion popup, where the player picks two guardians and sends a request to fuse them.
 * The two picks are held in target and sub_target. Each change is mirrored onto the shared
 * UI_GuardianBoxV2 board, which is told what to display and which guardians are marked as
 * material. The fusion button turns on only while both slots are filled. The OnBtnFusion coroutine
 * sends the request; on success it logs analytics, clears both picks, closes the panel and hands
 * the server result to the board's fusion effect.
 */
using UnityEngine;
using System.Collections.Generic;
using GarriNex.SandBox;
using GarriNex.Popup;
using TelteLor.MiniJSON;
using TelteLor;
using TelteLor.UI;
using Scene = TelteLor.Scene;

namespace GarriNex.MainUI
{
    public class UI_GuardianGrowStep : PopupPanel
    {
        /// <summary>
        /// Read through GetFusionStep. SetMatGuardian moves to ReadyTwo, and removing either
        /// guardian goes back to ReadyOne.
        /// </summary>
        public enum FusionStep
        {
            ReadyOne = 0,
            ReadyTwo,
            Result
        }

        /// <summary>
        /// Groups a button with its label and background board so that toggling the button also
        /// swaps the board's shader.
        /// </summary>
        [System.Serializable]
        public class StateButton
        {
            public ButtonControl btn;
            public TextLabel txt;
            public FrameBoard board;

            public bool btn_enable
            {
                get{ return btn.btn_enable; }
                set
                {
                    // Returning early on an unchanged value means Shader.Find runs only when the
                    // state actually flips: Basic when enabled, Grayscale when disabled.
                    if(btn.btn_enable == value)
                    return;

                    btn.btn_enable = value;
                    if(btn.btn_enable)
                    {
                        board.SetShader(Shader.Find("DSCommon/UI/Basic"));
                    }
                    else
                    {
                        board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                    }
                }
            }

            public string text
            {
                set{ txt.SetText(value); }
            }

            public void SetCallback(GameObject obj, string methord_name)
            {
                btn.SetCallback(obj, methord_name);
            }

            public void SetActive(bool active)
            {
                btn.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// One slot's display: a root object with name text, type text, type icon and a remove
        /// button.
        /// </summary>
        [System.Serializable]
        public class GuardianTag
        {
            public GameObject root;
            public TextLabel txt_name;
            public TextLabel txt_type;
            public MeshSprite ms_type;
            public ButtonControl btn_remove;

            public bool active
            {
                set{ root.gameObject.SetActive(value); }
                get{ return root.gameObject.activeSelf; }
            }

            /// <summary>
            /// Shows the slot and fills its name, its type name and the type's frame texture, all
            /// taken from the guardian.
            /// </summary>
            public void Setup(Guardian g)
            {
                active = true;
                txt_name.SetText(g.GetName());
                txt_type.SetText(Guardian.GetGuardianTypeName(g.GetGuardianType()));
                ms_type.SetTexture(Guardian.GetGuardianTypeFrame(g.GetGuardianType()), Scene.AssetType.etc);
            }
        }

        FusionStep cur_step = FusionStep.ReadyOne;

        public StateButton btn_fusion;
        public ButtonControl btn_back;

        public GuardianTag tag_guardina1;
        public GuardianTag tag_guardina2;

        static UI_GuardianGrowStep _instance = null;
        public static bool IsActivateInstance{
            get { return _instance != null;     }
        }
        /// <summary>
        /// On first access the prefab is loaded from Resources, instantiated, attached to the
        /// camera and activated before InitSingleton runs. If the prefab has no UI_GuardianGrowStep
        /// component, null is returned and the next access instantiates the prefab again.
        /// </summary>
        public static UI_GuardianGrowStep instance
        {
            get
            {
                if( _instance == null )
                {
                    GameObject obj = (GameObject)GameObject.Instantiate( Resources.Load("ui/UI_GuardianGrowStep", typeof(GameObject)) );
                    obj.name = "UI_GuardianGrowStep";

                    _instance = obj.GetComponent<UI_GuardianGrowStep>();
                    if( _instance != null )
                    {
                        MainUI_AttachData.AttachToCamera( _instance );
                        obj.SetActive( true );

                        // InitSingleton is private, so it is reached by name through SendMessage.
                        _instance.SendMessage("InitSingleton");
                    }
                }
                return _instance;
            }
        }

        Guardian target;
        Guardian sub_target;

        /// <summary>
        /// Hides the panel until Setup is called and binds the buttons by method name, so these
        /// strings must match the handler names below.
        /// </summary>
        void InitSingleton()
        {
            gameObject.SetActive( false );

            btn_fusion.SetCallback(gameObject, "OnBtnFusion");
            btn_back.SetCallback(gameObject, "OnBtnClose");
            tag_guardina1.btn_remove.SetCallback(gameObject, "OnBtnGuardian1Remove");
            tag_guardina2.btn_remove.SetCallback(gameObject, "OnBtnGuardian2Remove");
        }
        
        /// <summary>
        /// Falls back to sub_target when the first slot is empty, which happens after the first
        /// guardian is removed while the second stays.
        /// </summary>
        public Guardian TargetGuardian
        {
            get
            {
                if(target != null)
                return target;
                else
                return sub_target;
            }
        }

        public Guardian TargetSubGuardian
        {
            get
            {
                 return sub_target;
            }
        }

        /// <summary>
        /// Only a finished fade-out deactivates the panel; a finished fade-in leaves it shown.
        /// </summary>
        void OnFadeEnd( bool is_fade_out )
        {
            if( is_fade_out == true )
            {
                this.gameObject.SetActive( false );
            }
        }

        /// <summary>
        /// Puts g in the first slot, hides the second tag, switches the board to Fusion mode and
        /// routes input to this panel's layer before fading in.
        /// </summary>
        public void Setup( Guardian g )
        {
            target = g;

            tag_guardina1.Setup(target);
            tag_guardina1.active = true;
            tag_guardina1.Setup(g);
            tag_guardina2.active = false;

            UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Fusion);

            BaseControl.SetInputLayer(this.transform, InputModule.layer);
            this.gameObject.SetActive( true );
            this.FadeIn();
        }

        /// <summary>
        /// The casts to object force a reference comparison, so any == overload on Guardian is
        /// bypassed; the result is true if g sits in either slot.
        /// </summary>
        public bool IsMaterialize(Guardian g)
        {
            return ((object)target == (object)g || (object)sub_target == (object)g);
        }

        /// <summary>
        /// Skipped when already hidden or fading out, so a FadeOut already in progress is not
        /// restarted.
        /// </summary>
        public void Hide()
        {
            if( this.gameObject.activeSelf == false || this.IsFadingOut() == true )
                return;

            this.FadeOut();
        }

        void OnBtnClose(ButtonControl b)
        {
            // The first occupied guardian is captured before the fields are cleared, so the board
            // can open its menu for it afterward; it is null when both slots were empty.
            Guardian g = target;
            if(g == null)
            g = sub_target;

            // Any guardian still picked has its display reset and its material mark released
            // before both fields are cleared.
            if(target != null)
            {
                UI_GuardianBoxV2.instance.SetDisplayFirstGuardian( null );
                UI_GuardianBoxV2.instance.SetUseMatarialGuardian(target, false);
            }

            if(sub_target != null)
            {
                UI_GuardianBoxV2.instance.SetDisplaySecondGuardian( null );
                UI_GuardianBoxV2.instance.SetUseMatarialGuardian(sub_target, false);
            }

            target = null;
            sub_target = null;

            Hide();


            UI_GuardianBoxV2.instance.SetShowMenu(g);




        }


        public FusionStep GetFusionStep(){
            return cur_step;
        }

        /// <summary>
        /// Fills the first empty slot. With both empty, g goes to slot one; a second call puts the
        /// next guardian in slot two and enables the fusion button.
        /// </summary>
        public void SetMatGuardian(Guardian g){
            if(target == null){
                target = g;
                tag_guardina1.Setup(target);

                UI_GuardianBoxV2.instance.SetDisplayFirstGuardian(g);
            }else if(sub_target == null){
                sub_target = g;
                tag_guardina2.Setup(sub_target);

                UI_GuardianBoxV2.instance.SetDisplaySecondGuardian(sub_target);
            }

            UI_GuardianBoxV2.instance.SetUseMatarialGuardian(g, true);

            cur_step = FusionStep.ReadyTwo;

            // The button is enabled only while both slots are filled.
            btn_fusion.btn_enable = sub_target != null && target != null;
        }
        
        /// <summary>
        /// Frees slot one and its material mark. If slot two is also empty, the whole panel closes;
        /// otherwise guardian 2 is moved with MoveGuardian, stays in sub_target and the step drops
        /// back to ReadyOne.
        /// </summary>
        void OnBtnGuardian1Remove(ButtonControl b){
            UI_GuardianBoxV2.instance.SetDisplayFirstGuardian(null);
            UI_GuardianBoxV2.instance.SetUseMatarialGuardian(target, false);
            target = null;

            tag_guardina1.active = false;
            
            if(sub_target == null){
                OnBtnClose(null);
            }else{
                UI_GuardianBoxV2.instance.MoveGuardian(2, UI_GuardianBoxV2.instance.guardian_stand_back, UI_GuardianBoxV2.instance.guardian_stand);
                cur_step = FusionStep.ReadyOne;

                btn_fusion.btn_enable = false;
            }
        }
        
        /// <summary>
        /// Mirrors OnBtnGuardian1Remove for slot two, moving guardian 1 instead.
        /// </summary>
        void OnBtnGuardian2Remove(ButtonControl b){
            UI_GuardianBoxV2.instance.SetDisplaySecondGuardian(null);
            UI_GuardianBoxV2.instance.SetUseMatarialGuardian(sub_target, false);
            sub_target = null;

            tag_guardina2.active = false;
            
            if(target == null){
                OnBtnClose(null);
            }else{
                UI_GuardianBoxV2.instance.MoveGuardian(1, UI_GuardianBoxV2.instance.guardian_stand_front, UI_GuardianBoxV2.instance.guardian_stand);
                cur_step = FusionStep.ReadyOne;

                btn_fusion.btn_enable = false;
            }
        }

        /// <summary>
        /// Raises the input layer while the request runs. Every exit lowers it once: the failure
        /// branch lowers it and breaks out, while success and the case of an empty slot fall
        /// through to the final LayerDown.
        /// </summary>
        System.Collections.IEnumerator OnBtnFusion(ButtonControl b)
        {

            UI_Chat.instance.gameObject.SetActive(false);

            InputModule.LayerUp();
            
            if(target != null && sub_target != null){
                // Locks achievement updates during the request. The failure branch releases the
                // lock here; the success path leaves it set.
                UI_Achievement_Completed.instance.SetUpdateLock( true );

                JsonDic result = new JsonDic();
                Debug.Log("Guardian 1: " + target.GuardianUid + ":: Guardian 2: " + sub_target.GuardianUid);
                
                // Names and types are read before the request so the analytics events can use them
                // after a successful fusion.
                string guardian_name1 = target.GetName_en(),
                guardian_name2 = sub_target.GetName_en();
                int guardian_type1 = target.GetGuardianType(),
                guardian_type2 = sub_target.GetGuardianType();

                // The request fills result, and the string "ok" under the "result" key marks
                // success.
                yield return GarriNexSandBox.instance.FuseGuardianReq(target.GuardianUid, sub_target.GuardianUid, target.GetGrade(), result);
                if( result.GetString("result") == "ok" )
                {
					// 合体 GA
					GA_GarriNexEvent.WriteEvent_DiscardedGuardian(guardian_name1, guardian_type1, DiscardWhy._Fusion);
                    GA_GarriNexEvent.WriteEvent_DiscardedGuardian(guardian_name2, guardian_type2, DiscardWhy._Fusion);
                    GA_GarriNexEvent.WriteEvent_FusedGuardian(guardian_name1, guardian_name2);

                    // 合体したガーディアンの『こうかん』セリフをResult画面に表示
                    {
                        // The trade lines are looked up in the reference table by each guardian's
                        // RefId and added to result, which is later passed to the board.
                        result.Add("guardian_say_1", RefGameText.GetDesc( RefGuardian.GetInstance()._table_data[target.RefId].script_trade ) );
                        result.Add("guardian_say_2", RefGameText.GetDesc( RefGuardian.GetInstance()._table_data[sub_target.RefId].script_trade ) );
                    }
                    
                    List<object> guardian_slot = result.GetArray("_user_guardian_slot");
                    List<object> guardians = result.GetArray("_guardians");

                    UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Menu);

                    // Clearing the fields first makes OnBtnClose skip its display resets and
                    // material releases, and it then passes null to SetShowMenu.
                    target = null;
                    sub_target = null;
                    OnBtnClose(null);
                    // The board receives the whole result dictionary, including the two added
                    // lines, through a by-name message.
                    UI_GuardianBoxV2.instance.SendMessage("StartFusionEffect", result);
                    
                }
                else
                {

                    UI_Achievement_Completed.instance.SetUpdateLock( false );
                    InputModule.LayerDown();
                    // On failure the server's result string is passed to the common error popup.
                    UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                    yield break;
                }
            }

            // Reached after a successful fusion and when either slot was empty, so the input layer
            // raised above is lowered exactly once.
            InputModule.LayerDown();

        }
    }
}

/*
 * Runs the options popup: toggles for music, sound effects, completion notifications and messages,
 * language buttons, and account actions such as logout, unregister, support and the help guide.
 * The lazy instance getter builds the panel from a Resources prefab, attaches it to the camera and
 * runs InitSingleton, which seeds the toggles from PlayerPrefs. Show then overwrites them from the
 * user config held on the server, falling back to all on when reading fails, and pushes an input
 * layer that Hide pops. Each toggle writes PlayerPrefs and takes effect at once, and closing sends
 * the four values back to the server before hiding. UpdateStateTexture redraws the buttons from
 * op_data after each change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelteLor.UI;
using TelteLor.Audio;

using GarriNex.Popup;
using GarriNex.SandBox;
using GarriNex.Field;
using GarriNex.SNS;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.MainUI{

public class UI_Option : PopupPanel {
	
	private static UI_Option _instance;

    /// <summary>
    /// On first access this instantiates the prefab, activates it and runs InitSingleton, which
    /// deactivates it again until Show.
    /// </summary>
    public static UI_Option instance
    {
        get
        {
            if( _instance == null )
            {
                GameObject obj = (GameObject)GameObject.Instantiate(
                    Resources.Load("ui/UI_Option", typeof(GameObject)));
                
                _instance = obj.GetComponent<UI_Option>();
                if( _instance != null )
                {
                    MainUI_AttachData.AttachToCamera(_instance);
                    obj.SetActive(true);
                    _instance.SendMessage("InitSingleton");
                }
            }
            return _instance;
        }
    }

	public ButtonControl btn_close;
    public ButtonControl btn_bgm;
    public ButtonControl btn_sfx;
    public ButtonControl btn_completion;
    public ButtonControl btn_support;
    public ButtonControl btn_kakao_msg;

    public ButtonControl[] btn_langs;
    public ButtonControl btn_help_guide;

    public FrameBoard fb_btn_bgm;
    public FrameBoard fb_btn_sfx;
    public FrameBoard fb_btn_completion;
    public FrameBoard fb_btn_kakao;
    public FrameBoard fb_btn_help_guide;

    public MeshSprite[] ms_btn_langs;

    public TextLabel txt_account_id;
    public TextLabel txt_version;
    public TextLabel txt_btn_1;
    public TextLabel txt_btn_2;
    public TextLabel txt_btn_3;
    public TextLabel txt_btn_4;

    public Transform kakao_group;

    public ButtonControl btn_logout;
    public MultiLangTextLabel mtxt_logout;
    public MultiLangTextLabel mtxt_logout_us;
    public ButtonControl btn_unregister;

    public Option_data op_data;
    public Texture[] tex_lights;
    public Texture[] tex_buttons;

    public Shader shader_on;
    public Shader shader_off;

    public Transform btn_root_logout_kakao;
    public Transform btn_root_logout_global;
    public Transform noti_kakao_msg_txt;

    /// <summary>
    /// Index 1 holds the On label and index 0 the Off label; UpdateStateTexture picks one by each
    /// option's state.
    /// </summary>
    private string[] str_onoff = new string[] {"Off", "On"};

    public override void Start (){
        base.Start();

		btn_close.SetCallback(gameObject, "OnBtnClose");
        btn_bgm.SetCallback(gameObject, "OnBtnBGM");
        btn_sfx.SetCallback(gameObject, "OnBtnSFX");
        btn_completion.SetCallback(gameObject, "OnBtnCompletion");
        btn_kakao_msg.SetCallback(gameObject, "OnBtnKakaoMsg");

		btn_logout.SetCallback(gameObject, "OnBtnLogout");
        btn_unregister.SetCallback(gameObject, "OnBtnUnregister");

		btn_support.SetCallback(gameObject, "OnBtnSupport");

        btn_help_guide.SetCallback(gameObject, "OnBtnHelpGuide");

        foreach( ButtonControl btn in btn_langs )
        {
            btn.SetCallback(gameObject, "OnBtnLang");
        }


        // Global builds show the global logout root and hide the message toggle and its note;
        // other builds do the reverse.
        if(AppControl.instance.IsGlobalVersion())
		{
            this.btn_root_logout_kakao.gameObject.SetActive(false);
            this.btn_root_logout_global.gameObject.SetActive(true);
            noti_kakao_msg_txt.gameObject.SetActive(false);
            btn_kakao_msg.gameObject.SetActive(false);
		}
		else
		{
			
            this.btn_root_logout_kakao.gameObject.SetActive(true);
            this.btn_root_logout_global.gameObject.SetActive(false);
            noti_kakao_msg_txt.gameObject.SetActive(true);
            btn_kakao_msg.gameObject.SetActive(true);
		}
	}
	
	private void InitSingleton(){
		gameObject.SetActive(false);

        // Each key defaults to 1, so with no stored value every option starts on.
        op_data.bgm = (PlayerPrefs.GetInt("option_bgm", 1) == 1) ? true : false;
        op_data.sfx = (PlayerPrefs.GetInt("option_sfx", 1) == 1) ? true : false;
        op_data.completion = (PlayerPrefs.GetInt("option_completion", 1) == 1) ? true : false;

        op_data.kakao = (PlayerPrefs.GetInt("option_kakao_msg", 1) == 1) ? true : false;
        op_data.raid = (PlayerPrefs.GetInt("option_raid", 1) == 1) ? true : false;
        // Push notification state follows the completion option from startup, before the panel is
        // ever shown.
        PushNotification.SetEnableNotify(op_data.completion);
    }
	
	public void Show(){

		// Global builds label the logout button by login type (guests get the logout text, others
		// the login text), hide the message group and always offer unregister and support. Other
		// builds offer unregister and the message group only to non-guest logins.
		if(AppControl.instance.IsGlobalVersion())
		{
			if(HSPCore.GetInstance().GetLoginType() == HSPCore.HSPLoginType.GUEST)
			{
                this.mtxt_logout_us.text_id = "MENU_OPTION_BUTTON_LOGOUT_US";
			}
			else
			{
                this.mtxt_logout_us.text_id = "MENU_OPTION_BUTTON_LOGIN_US";
			}
			
			this.kakao_group.gameObject.SetActive(false);
            this.txt_account_id.SetText(MultiLangTable.GetString("FACEBOOK_TEXT_ID", new object[] {HSPControl.instance.GetAccountID()}));
            this.txt_version.SetText(MultiLangTable.GetString("MENU_OPTION_VERSION", new object[] {AppControl.instance.gameVersion}));

            btn_unregister.gameObject.SetActive(true);
            this.btn_support.gameObject.SetActive(true);
            this.kakao_group.gameObject.SetActive(false);
		}
		else
		{
			this.mtxt_logout.text_id = "KAKAO_BUTTON_LOGOUT";
            this.txt_account_id.SetText(MultiLangTable.GetString("KAKAO_TEXT_ID", new object[] {HSPControl.instance.GetAccountID()}));
            this.txt_version.SetText(MultiLangTable.GetString("MENU_OPTION_VERSION", new object[] {AppControl.instance.gameVersion}));

			if(HSPControl.instance.IsGuestLogin() == false)
			{
                btn_unregister.gameObject.SetActive(true);
                this.btn_support.gameObject.SetActive(true);
                this.kakao_group.gameObject.SetActive(true);
			}
			else
			{
                btn_unregister.gameObject.SetActive(false);
                this.btn_support.gameObject.SetActive(true);
                this.kakao_group.gameObject.SetActive(false);
			}
		}
		

		// The config held on the server overrides the PlayerPrefs values each time the panel
		// opens. If Config does not deserialize to a JsonDic, the as-cast yields null, and the
		// catch then sets all four options to on.
		try{
            GameUser userGameInfo = GarriNexSandBox.instance.GetGameUserInfo();
            JsonDic _config = Json.Deserialize(userGameInfo.Config) as JsonDic;

            op_data.bgm = (_config.GetInt("bgm") == 1) ? true : false ;
            op_data.sfx = (_config.GetInt("sfx") == 1) ? true : false ;
            op_data.completion = (_config.GetInt("completion") == 1) ? true : false;
            op_data.kakao = (_config.GetInt("kakao") == 1) ? true : false;
		}
		catch(System.Exception ex)
		{
			Debug.LogError("UI_Option : >>" + ex.Message);
            op_data.bgm = true;
            op_data.sfx = true;
            op_data.completion = true;
            op_data.kakao = true;

		}
		
		// A blocked message state forces that toggle off, whatever the stored config says.
		if(SNSLocalUser.IsMessageBlocked())
		{
			op_data.kakao = false;
		}
		
		UpdateStateTexture();
		
		gameObject.SetActive(true);
		
		// Raises the input layer and gives it to this panel's controls so its buttons respond at
		// the new top layer; Hide lowers it again, so each Show needs a matching Hide.
		InputModule.LayerUp();
		BaseControl.SetInputLayer(transform, InputModule.layer);


        // The help guide button is re-enabled with its normal shader on every open.
        btn_help_guide.btn_enable = true;
        fb_btn_help_guide.SetShader(Shader.Find("DSCommon/UI/Basic"));

		FadeIn();

        BgManager.HideMainHud_Bottom();

	}
	
	public void Hide(){
		InputModule.LayerDown();
		FadeOut();
        BgManager.ShowMainHud_Bottom();
	}
	
	public void OnFadeEnd(bool is_fade_out){
		if(is_fade_out){
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Writes the four toggles as 1 or 0 into a JSON string and waits for the save request before
	/// hiding; Hide runs whatever the request puts into result.
	/// </summary>
	private IEnumerator OnBtnClose (ButtonControl b){
        JsonDic opt_dic = new JsonDic();
        
        opt_dic.Add("bgm", op_data.bgm ? 1 : 0);
        opt_dic.Add("sfx", op_data.sfx ? 1 : 0);

        opt_dic.Add("kakao", op_data.kakao ? 1 : 0);
        opt_dic.Add("completion", op_data.completion ?  1 : 0);

        JsonDic result = new JsonDic();

        yield return GarriNexSandBox.instance.SaveUserConfigReq(opt_dic.ConvertToString(), result);

        Hide();
	}
	
	/// <summary>
	/// Each toggle flips its flag, stores it as 1 or 0 in PlayerPrefs, applies it at once (mute is
	/// the inverse of on) and redraws the buttons.
	/// </summary>
	private void OnBtnBGM (ButtonControl b){
        op_data.bgm = !op_data.bgm;
        PlayerPrefs.SetInt("option_bgm", op_data.bgm ? 1 : 0);
        BGMModule.Mute(!op_data.bgm);
        UpdateStateTexture();
    }

	private void OnBtnSFX (ButtonControl b){
        op_data.sfx = !op_data.sfx;
        PlayerPrefs.SetInt("option_sfx", op_data.sfx ? 1 : 0);
        SoundEffectModule.Mute(!op_data.sfx);
        UpdateStateTexture();
	}
	
	/// <summary>
	/// Turning completion off disables push notifications right away.
	/// </summary>
	private void OnBtnCompletion (ButtonControl b){
        op_data.completion = !op_data.completion;
        PlayerPrefs.SetInt("option_completion", op_data.completion ? 1 : 0);
        PushNotification.SetEnableNotify(op_data.completion);
        UpdateStateTexture();
	}
	
	/// <summary>
	/// While messages are blocked, the toggle is not flipped and a popup is shown instead.
	/// </summary>
	private void OnBtnKakaoMsg (ButtonControl b){
		
		if(SNSLocalUser.IsMessageBlocked())
		{
			UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_OPTION_KAKAO_SETUP_MSG"));
		}
		else
		{
            op_data.kakao = !op_data.kakao;
            PlayerPrefs.SetInt("option_kakao", op_data.kakao ? 1 : 0);
			UpdateStateTexture();
        }
	}

    private void OnBtnLang(ButtonControl b)
    {
        // Language switching works only in builds whose version string contains .dev or in global
        // builds. The clicked button is matched by name against ms_btn_langs: index 0 is Korean
        // and 1 is English. Other buttons change nothing, but the textures still refresh.
        if (AppControl.instance.gameVersion.Contains(".dev") || AppControl.instance.IsGlobalVersion())
        {
            if (this.ms_btn_langs[0].name == b.name)
            {
                Debug.Log("OnBtnLang 0: " + b.name);
                MultiLangTable.ChangeLanguage(MultiLangType.KOREAN);
                PlayerPrefs.SetString("option_lang", "ko");
            }
            else if (this.ms_btn_langs[1].name == b.name)
            {
                Debug.Log("OnBtnLang 1: " + b.name);
                MultiLangTable.ChangeLanguage(MultiLangType.ENGLISH);
                PlayerPrefs.SetString("option_lang", "en");
            }
        }

        UpdateStateTexture();
    }

	/// <summary>
	/// In global builds, guests get the logout popup, while other logins wait for the account remap
	/// and then relabel the button by the resulting login type. Non-global builds always get the
	/// logout popup.
	/// </summary>
	private IEnumerator OnBtnLogout (ButtonControl b){
        if (AppControl.instance.IsGlobalVersion())
        {
            if (HSPCore.GetInstance().GetLoginType() == HSPCore.HSPLoginType.GUEST)
            {
                UI_Popup.Spawn_Logout();
            }
            else
            {
                yield return HSPControl.instance.RemapToFacebook();
                if (HSPCore.GetInstance().GetLoginType() == HSPCore.HSPLoginType.GUEST)
                {
                    this.mtxt_logout_us.text_id = "MENU_OPTION_BUTTON_LOGOUT_US";
                }
                else
                {
                    this.mtxt_logout_us.text_id = "MENU_OPTION_BUTTON_LOGIN_US";
                }
            }
        }
        else
        {
            UI_Popup.Spawn_Logout();
        }
    }

    private void OnBtnUnregister (ButtonControl b){
        UI_Popup.Spawn_UnregisterAccount1();
	}

	private void OnBtnSupport(ButtonControl b){

        HSPControl.instance.SpawnSupportUI();
		
	}

    /// <summary>
    /// Hides the options panel first, so its input layer is popped before the guide opens.
    /// </summary>
    private void OnBtnHelpGuide( ButtonControl b )
    {
        Hide();
        UI_ContentsGuide.instance.Show(true);
    }
	
	/// <summary>
	/// An option that is on gets shader_on and a white On label; one that is off gets shader_off
	/// and a gray Off label. Language buttons 0 and 1 light up for the current language, and
	/// buttons 2 and 3 always use shader_off, so ms_btn_langs needs at least four entries.
	/// </summary>
	private void UpdateStateTexture(){
        fb_btn_bgm.SetShader(op_data.bgm ? shader_on : shader_off);
        txt_btn_1.SetText(op_data.bgm ? str_onoff[1] : str_onoff[0]);
        txt_btn_1.SetColor(op_data.bgm ? Color.white : Color.gray);

        fb_btn_sfx.SetShader(op_data.sfx ? shader_on : shader_off);
        txt_btn_2.SetText(op_data.sfx ? str_onoff[1] : str_onoff[0]);
        txt_btn_2.SetColor(op_data.sfx ? Color.white : Color.gray);

        fb_btn_completion.SetShader(op_data.completion ? shader_on : shader_off);
        txt_btn_3.SetText(op_data.completion ? str_onoff[1] : str_onoff[0]);
        txt_btn_3.SetColor(op_data.completion ? Color.white : Color.gray);

        fb_btn_kakao.SetShader(op_data.kakao ? shader_on : shader_off);
        txt_btn_4.SetText(op_data.kakao ? str_onoff[1] : str_onoff[0]);
        txt_btn_4.SetColor(op_data.kakao ? Color.white : Color.gray);

        ms_btn_langs[0].SetShader((MultiLangTable.instance.cur_language == MultiLangType.KOREAN) ? shader_on : shader_off);
        ms_btn_langs[1].SetShader((MultiLangTable.instance.cur_language == MultiLangType.ENGLISH) ? shader_on : shader_off);

        ms_btn_langs[2].SetShader(shader_off);
        ms_btn_langs[3].SetShader(shader_off);
	}
}

}

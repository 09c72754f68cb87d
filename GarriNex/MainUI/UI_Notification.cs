/*
 * Shows a column of sliding notification badges on the main screen for a completed main quest,
 * unread mail, unspent passive skill points and a goblin shop refresh, plus a one-time PvP prompt
 * button. Update polls these sources every frame. Each Refresh_ method first compares a stored
 * revision number and returns early when nothing changed, so the badge logic runs only after a
 * change. Show caches the character and its shop, and the skill point and goblin shop checks read
 * those cached values. UI_Notification_Item does the sliding: its Show and Hide only set a target
 * position, and its own Update moves the badge there and deactivates a hidden badge once it
 * arrives.
 */
using UnityEngine;
using System.Collections;

using TelteLor.UI;

using GarriNex.SNS;
using GarriNex.Field;
using GarriNex.SandBox;
using GarriNex.Popup;
using TelteLor;
using TelteLor.Audio;

namespace GarriNex.MainUI{

public class UI_Notification : AlphaFader {

    /// <summary>
    /// Assigned in InitSingleton to the component that ran it.
    /// </summary>
    public static UI_Notification instance;

    public ButtonControl btn_confirm_pvp;

    public UI_Notification_Item item_quest;
    public UI_Notification_Item item_message;
    public UI_Notification_Item item_achievement;
    public UI_Notification_Item item_skill_point;
    public UI_Notification_Item item_goblin_shop;

    private PlayerCharacter pc_data;
    private PcGoblinShop cur_goblin_shop;
    /// <summary>
    /// Becomes true once the player presses the PvP prompt, and is kept under PlayerPrefs key
    /// confirm_pvp so it survives restarts; while it is true, Update stops calling
    /// Refresh_ConfirmPvP.
    /// </summary>
    private bool confirm_pvp = false;

    /// <summary>
    /// Holds the last seen revision of each source; -1 makes the first comparison in each Refresh_
    /// method differ, unless a source's revision is itself -1.
    /// </summary>
    private int quest_revision_id = -1;
    private int postbox_revision_id = -1;
    private int achievement_revision_id = -1;
    private int skill_point_revision_id = -1;

    /// <summary>
    /// Time.time after which Update may start another goblin shop check; 0 means check at once.
    /// </summary>
    private float next_time_goblin_shop = 0;

    /// <summary>
    /// Gates PlayMessageSound: after the mail voice plays once, it stays silent until something
    /// sets this back to true.
    /// </summary>
    private bool ready_sound = true;

    /// <summary>
    /// Hides the panel and three of the badges, then binds each button to a handler on this
    /// GameObject by method name string, so a handler's name must match its string here.
    /// </summary>
    void InitSingleton(){

        instance = this;
        gameObject.SetActive(false);

        item_quest.gameObject.SetActive(false);
        item_message.gameObject.SetActive(false);
        item_achievement.gameObject.SetActive(false);

        item_quest.SetCallback(gameObject, "OnBtnQuest");
        item_message.SetCallback(gameObject, "OnBtnMessage");
        item_achievement.SetCallback(gameObject, "OnBtnAchievement");
        item_skill_point.SetCallback(gameObject, "OnBtnSkillPoint");
        item_goblin_shop.SetCallback(gameObject, "OnBtnGoblinShop");

		btn_confirm_pvp.SetCallback(gameObject, "OnBtnConfirmPvP");
		// A stored 1 means the prompt was already confirmed; any other value, including the
		// missing-key default 0, leaves it pending.
		if(PlayerPrefs.GetInt("confirm_pvp", 0) == 1)
		{
			confirm_pvp = true;
		}
		else
		{
			confirm_pvp = false;
		}

        btn_confirm_pvp.gameObject.SetActive(false);

        ready_sound = true;
    }

    public void Show(){
        // Until this game function is open the panel stays inactive and pc_data and
        // cur_goblin_shop stay unset, so Refresh_SkillPoint keeps returning early.
        if (UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GaneFunc_GuardianCashSummon) == false)
        {
            return;
        }

        gameObject.SetActive(true);
        FadeIn();

        // Cached here because Refresh_SkillPoint reads pc_data every frame and Refresh_GoblinShop
        // reads cur_goblin_shop.
        pc_data = MainControl.instance.GetCharModel().char_data;
        cur_goblin_shop = pc_data.GetGoblinShop();

    }

    public void Hide(){
        FadeOut();
    }

    /// <summary>
    /// After a scene load, deactivates the panel whenever a FieldControl instance exists.
    /// </summary>
    void OnLevelWasLoaded () {
        if(FieldControl.instance != null){
            gameObject.SetActive(false);
        }
    }

    public override void Update () {
        base.Update();

        Refresh_Quest();
        Refresh_Message();
        Refresh_SkillPoint();

        // Example: at Time.time 100 with the function closed, the next check moves to 110. With it
        // open, Refresh_GoblinShop sets the timer itself before its first yield, so Update does
        // not start a second request while one is pending.
        if (next_time_goblin_shop == 0 || next_time_goblin_shop < Time.time )
        {
            if (UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_GoblineShop))
            {
                this.StartCoroutine(this.Refresh_GoblinShop());
            }
            else
            {
                next_time_goblin_shop = Time.time + 10.0f;
            }
        }

		if(confirm_pvp == false)
		{
			Refresh_ConfirmPvP();
		}

    }

    /// <summary>
    /// Only a finished fade-out deactivates the panel; a fade-in leaves it active.
    /// </summary>
    private void OnFadeEnd (bool is_fade_out) {
        if(is_fade_out){
            gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Checks only main quest id 1: the badge shows with count 1 when that quest is completed and
    /// slides away when the quest is missing or not completed. A revision change that leaves the
    /// visible state as it is does nothing.
    /// </summary>
    public void Refresh_Quest(){
        if(quest_revision_id == UserQuest.GetInstance().revision){
            return;
        }
        quest_revision_id = UserQuest.GetInstance().revision;
        QuestMainData main_quest = UserQuest.GetInstance().GetQuestMainData(1);
        if(item_quest.IsVisible() == false){
            if(main_quest != null && main_quest.IsCompleted()){
                item_quest.Show(1);
            }
        }
        else{
            if(main_quest == null || !main_quest.IsCompleted()){
                item_quest.Hide();
            }
        }
    }

    /// <summary>
    /// Picks the mail voice clip by character class; any other class value plays nothing but still
    /// clears ready_sound.
    /// </summary>
    public void PlayMessageSound()
    {
        if (ready_sound == true)
        {
            if (MainControl.instance.GetCharModel().char_data.Class == (byte)ClassType.WARRIOR)
            {
                SoundEffectModule.PlayFromResources(
                    "audio_common/warrior@got_mail", 2.0f);
            }
            else if (MainControl.instance.GetCharModel().char_data.Class == (byte)ClassType.ARCHER)
            {
                SoundEffectModule.PlayFromResources(
                    "audio_common/archer@got_mail", 2.0f);
            }
            else if (MainControl.instance.GetCharModel().char_data.Class == (byte)ClassType.SORCERESS)
            {
                SoundEffectModule.PlayFromResources(
                    "audio_common/sorceress@got_mail", 2.0f);
            }
            ready_sound = false;
        }
       
    }
    /// <summary>
    /// Example: the badge is hidden and unread goes from 0 to 3, so the badge shows 3 and the voice
    /// plays if ready_sound is still set. Later, 3 becomes 5 while the badge is visible;
    /// ready_sound is forced true, so the voice plays again and the label becomes 5. Then 5
    /// dropping to 0 hides the badge.
    /// </summary>
    public void Refresh_Message(){
        if(postbox_revision_id == UserPostbox.instance.revision){
            return;
        }
        postbox_revision_id = UserPostbox.instance.revision;
        int unread_count = UserPostbox.instance.GetUnreadCount();
        if(item_message.IsVisible() == false){
            if(unread_count > 0){
                PlayMessageSound();
                
                item_message.Show(unread_count);
            }
        }
        else{
            if(unread_count <= 0){
                item_message.Hide();
            }
            else{
                ready_sound = true;
                PlayMessageSound();
                item_message.SetNotiCount(unread_count);
            }
        }
        
    }

    /// <summary>
    /// Pushes the timer 10 seconds ahead before the first yield, so Update cannot start an
    /// overlapping check.
    /// </summary>
    public IEnumerator Refresh_GoblinShop()
    {
        next_time_goblin_shop = Time.time + 10.0f;

        //평소 상점 새로고침 시간;
        string prev_goblin_shop = PlayerPrefs.GetString("prev_goblin_shop", System.DateTime.UtcNow.ToString());
        // When the key is absent the stored time defaults to the current UTC time, so a shop whose
        // reserved refresh time is still in the future passes this check.
        System.DateTime pre_refresh_time = System.DateTime.Parse(prev_goblin_shop);
        if (pre_refresh_time < cur_goblin_shop.GetNormalShop().reserved_refresh_time)
        {

            TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
            // Waits for the server load of the shop; the request fills result, and only a result
            // value of ok shows the badge.
            yield return GarriNexSandBox.instance.LoadPcGoblinShopReq(result);

            if (result.GetString("result") == "ok")
            {
                if( item_goblin_shop.IsVisible() == false )
                    item_goblin_shop.Show();

                // Example: a reserved refresh 300 seconds from now sets the next check to
                // Time.time + 300 instead of the 10-second default. A time already past keeps the
                // 10-second retry.
                System.TimeSpan diff = cur_goblin_shop.GetNormalShop().reserved_refresh_time - System.DateTime.UtcNow;
                if (diff.TotalSeconds > 0)
                {
                    next_time_goblin_shop = Time.time + (float)diff.TotalSeconds;
                }
            }
            else
            {
                item_goblin_shop.Hide();
            }


        }
        else
        {
            item_goblin_shop.Hide();
        }
    }

    /// <summary>
    /// Follows the same revision-gated pattern as Refresh_Message, driven by the completed
    /// achievement count and without sound.
    /// </summary>
    public void Refresh_Achievement(){
        if(achievement_revision_id == UserAchievement.GetInstance().revision){
            return;
        }
        achievement_revision_id = UserAchievement.GetInstance().revision;
        int achieve_count = UserAchievement.GetInstance().GetCompletedCount();
        if(item_achievement.IsVisible() == false){
            if(achieve_count > 0){
                item_achievement.Show(achieve_count);
            }
        }
        else{
            if(achieve_count <= 0){
                item_achievement.Hide();
            }
            else{
                item_achievement.SetNotiCount(achieve_count);
            }
        }

    }

    public void Refresh_SkillPoint(){
        // Returns early until Show has cached pc_data. The revision belongs to the character data,
        // so any change to it rechecks PassiveSkillPoint.
        if(pc_data == null || skill_point_revision_id == pc_data.revision){
            return;
        }
        skill_point_revision_id = pc_data.revision;
        if(item_skill_point.IsVisible() == false){
            if(pc_data.PassiveSkillPoint > 0){
                item_skill_point.Show(pc_data.PassiveSkillPoint);
            }
        }
        else{
            if(pc_data.PassiveSkillPoint <= 0){
                item_skill_point.Hide();
            }
            else{
                item_skill_point.SetNotiCount(pc_data.PassiveSkillPoint);
            }
        }
    }

    public void Refresh_ConfirmPvP(){
        // While the tutorial panel is active, the PvP button is kept hidden and no other check
        // runs.
        if(UI_Tutorial.instance.gameObject.activeSelf){
            if(btn_confirm_pvp.gameObject.activeSelf){
                btn_confirm_pvp.gameObject.SetActive(false);
            }
            return;
        }
        // Any visible badge hides the PvP button. Otherwise it is hidden outside the Square
        // section or in the Pub, and shown there.
        if(item_achievement.IsVisible() || item_message.IsVisible() || item_quest.IsVisible() || item_skill_point.IsVisible()){
            if(btn_confirm_pvp.gameObject.activeSelf){
                btn_confirm_pvp.gameObject.SetActive(false);
            }            
        }
        else{
            if(BgManager.instance.GetSwipeSectionPos() != SectionPos.Square || BgManager.instance.GetStep() == BgManager.Step.Pub){
                if (btn_confirm_pvp.gameObject.activeSelf)
                {
                    btn_confirm_pvp.gameObject.SetActive(false);
                }
                
            }
            else if (btn_confirm_pvp.gameObject.activeSelf == false)
            {
                btn_confirm_pvp.gameObject.SetActive(true);
            }
            return;
        }
    }

    private void OnBtnQuest (ButtonControl b){
		// Opens the quest panel on the first icon of the quest list.
		UI_Quest.instance.Show(UI_QuestList.instance.icons[0]);
    }
    
	private void OnBtnMessage (ButtonControl b){        
        UI_Message.instance.Show();
	}

    private void OnBtnAchievement (ButtonControl b){
		UI_Achievement.instance.Show();
	}

	/// <summary>
	/// Locks the back button and swipes the background to the Dock section. After a one-second wait
	/// for the swipe, it moves to training unless the background is already at the Guardian step.
	/// </summary>
	private IEnumerator OnBtnSkillPoint (ButtonControl b){
        AlphaFader.SceneChangeBackButtonLock = true;
        BgManager.instance.ForceSwipe(SectionPos.Dock);
        yield return new WaitForSeconds(1.0f);

        if (BgManager.instance.GetStep() != BgManager.Step.Guardian)
        {
            BgManager.instance.MoveToTraining();
        }
    }
    
    /// <summary>
    /// Hides the clicked badge first, then moves the background and opens the shop after a delay.
    /// </summary>
    public void OnBtnGoblinShop( UI_Notification_Item item ){

        item.Hide();

        BgManager.instance.MoveToGoblinShop();

        this.StartCoroutine(this._OpenShopUI());

    }

    private IEnumerator _OpenShopUI() {

        // Holds an extra input layer through the one-second transition and releases it before
        // showing the shop, so LayerUp and LayerDown stay paired.
        InputModule.LayerUp();
        yield return new WaitForSeconds(1.0f);
        InputModule.LayerDown();

        UI_Shop.instance.Show();

    }


	/// <summary>
	/// Hides the prompt and records the confirmation both in PlayerPrefs and in memory, then moves
	/// to the Pub; with confirm_pvp true, Update no longer calls Refresh_ConfirmPvP.
	/// </summary>
	private void OnBtnConfirmPvP (ButtonControl b){
        btn_confirm_pvp.gameObject.SetActive(false);
		PlayerPrefs.SetInt("confirm_pvp", 1);
		confirm_pvp = true;
		BgManager.instance.MoveToPub();
    }

}

/// <summary>
/// A badge button that slides between pos_up (shown) and pos_down (hidden) in local space and can
/// carry a count label.
/// </summary>
public class UI_Notification_Item : ButtonControl {
    
    public Vector3 pos_up;
    public Vector3 pos_down;

    public TextLabel txt_count;

    /// <summary>
    /// cur_pos is the animated position and target_pos is where Update heads.
    /// </summary>
    private Vector3 cur_pos;
    private Vector3 target_pos;
    private Transform tr;

    private bool is_visible = false;

    public override void Awake () {
        base.Awake();
        tr = transform;        
    }

    public override void Update () {
        base.Update();

        if(cur_pos != target_pos){
            // Speed is ten times the remaining distance per second, so the badge eases out: at 60
            // fps each frame covers about a sixth of the gap, e.g. 60 units left, then 50, then
            // about 42. The 0.01 floor keeps the final approach moving so cur_pos can reach
            // target_pos exactly.
            float velocity = (target_pos - cur_pos).magnitude * 10.0f;
            if(velocity < 0.01f){
                velocity = 0.01f;
            }
            cur_pos = Vector3.MoveTowards(cur_pos, target_pos, velocity * Time.deltaTime);
            // A hidden badge deactivates only once it reaches pos_down, so the slide-out stays
            // visible.
            if(cur_pos == target_pos && is_visible == false){
                gameObject.SetActive(false);
            }
            tr.localPosition = cur_pos;
        }
    }

    public bool IsVisible(){
        return is_visible;
    }

    public void Show(int noti_count){
        gameObject.SetActive(true);
        // Starting from the current position lets a badge reverse mid-slide without jumping.
        cur_pos = transform.localPosition;
        target_pos = pos_up;
        is_visible = true;
        txt_count.SetText(noti_count.ToString());
    }

    public void Show(){
        gameObject.SetActive(true);
        cur_pos = transform.localPosition;
        target_pos = pos_up;
        is_visible = true;
        // This variant without a count hides the count label instead of setting it.
        txt_count.gameObject.SetActive(false);
    }

    /// <summary>
    /// The badge stays active until Update finishes the slide down.
    /// </summary>
    public void Hide(){
        cur_pos  = transform.localPosition;
        target_pos = pos_down;
        is_visible = false;
    }

    public void SetNotiCount(int c){
        txt_count.SetText(c.ToString());
    }

}


}

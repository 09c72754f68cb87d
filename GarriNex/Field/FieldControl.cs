/*
 * Runs a turn-based battle scene in Unity as a step machine, where Update hands each frame to the
 * Process_ method for the current Step. Start_ methods set step and step_end_time and often launch
 * coroutines. Process_ methods poll those deadlines or the actors' states and then call the next
 * Start_. Awake turns scene anchors into offsets from the player anchor. Start picks the raid,
 * challenge, PVP or normal battle context and begins field setup. The player and an optional
 * friend act on choices made in UI_SelectSkill. Monsters counterattack in Defense, and squads
 * advance by sequence index until the context reports finished; results then go to the server and
 * the scene changes. In PVP the monster phase becomes the opponent's turn, and the fight runs for
 * up to three rounds, with one revive for each side.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using TelteLor.MiniJSON;

using GarriNex.SandBox;
using GarriNex.Effect;
using GarriNex.Popup;
using GarriNex.MainUI;

namespace GarriNex.Field
{

public class FieldControl : MonoBehaviour
{
    /// <summary>
    /// Scene root published as FieldRoot.instance in Awake. Awake also destroys every object
    /// carrying an Animation component under it, inactive ones included.
    /// </summary>
    public FieldRoot field_root;

    /// <summary>
    /// Anchor for the local player. For raid, challenge and PVP, Awake replaces it with the
    /// mode-specific anchor before any offsets are computed from it.
    /// </summary>
    public Transform pc_pos;
    public Transform pc_pos_for_raid;
    public Transform pc_pos_for_friend;
    public Transform pc_friend_pos_for_raid;
    /// <summary>
    /// Guardian anchors in the scene. Awake reads only the offset of each one from pc_pos into
    /// guardian_diff_poses, so moving pc_pos moves the whole guardian line.
    /// </summary>
    public Transform[] guardian_poses;
    public Transform[] guardian_poses_for_raid;
    /// <summary>
    /// Formation slots for monster squads. Start_PrepareNextSequence uses index 0 for normal maps,
    /// 1 for raid or a single-monster challenge squad, and 2 for a multi-monster challenge squad,
    /// so at least three entries are needed.
    /// </summary>
    public MonsterFormation[] monster_formations;
    /// <summary>
    /// Filled in Awake with offsets from pc_pos, so any inspector value is overwritten.
    /// SetupGuardians reads index 3 for the friend guardian, so at least four guardian anchors are
    /// needed whenever a friend guardian is present.
    /// </summary>
    public Vector3[] guardian_diff_poses;

    public Transform pc_pos_for_pvp;
    public Transform pc_pos_for_pvp_opponent;
    public Transform[] guardian_poses_for_pvp;
    public Transform[] guardian_poses_for_pvp_opponent;

    /// <summary>
    /// Roots whose child UI objects SetupUISingletons activates and initialises during Awake.
    /// </summary>
    public Transform[] ui_roots;

    /// <summary>
    /// Reassigned in Awake to the scene's "ui_root" and "Background" objects, whatever the
    /// inspector held. Every scene exit passes it to EnterToMain.Spawn.
    /// </summary>
    public GameObject[] first_pass_release_objects;

	/// <summary>
	/// Used only by the editor dev login to build the friend guardian it sets on UserGuardianSlot.
	/// </summary>
	public int guardian_level;
	public int guardian_enchanted_level;

	/// <summary>
	/// Template cloned at each guardian's position whenever guardians appear. Each clone is given a
	/// destroy time equal to its animation length.
	/// </summary>
	public Transform guardian_spawn_effect;



    //----------------------------------------------------------------
    public enum Step
    {
        /// <summary>
        /// Update has no case for None, so the controller stays idle in this step until Start has
        /// prepared the field.
        /// </summary>
        None = 0,
        PrepareField,
        PresentPC,
        PrepareNextSequence,
        Seek,
        SelectSkill,
        Critical,   /* PC */
        Attack,	    /* PC */
        Defense,    /* Monster */
        TurnEnd,
        EndBattle,

        GDCEvent,
        PCDead,

        AttackGuardian,
        MonsterAppear,
        TurnOver,
        MonsterSpeech,
        MonsterResurrect,
        MonsterRage,
        AttackOpponentPC,
        AttackOpponentGuardian,
        WaitOpponentSelect,
        RoundBegin,
        RoundEnd,
        EndBattlePVP,
        PresentPVP_My,
        PresentPVP_Opponent,
        PresentPVP_Field,
        /// <summary>
        /// BattlePacket_Waiting, AllStop and QuestScript do nothing per frame. The controller
        /// leaves them only through a coroutine or an outside callback such as End_QuestScript.
        /// </summary>
        BattlePacket_Waiting,
        AllStop,
        QuestScript

    }

    /// <summary>
    /// Chooses where _End_EndBattle sends the player: the town square, the map or challenge/event
    /// list for the mode, or a new attempt through _StartReplay.
    /// </summary>
    public enum EndBattleType
    {
        Town = 0,
        Map,
        Replay
    }

    //----------------------------------------------------------------
    protected Dictionary<int, Squad> monsters = new Dictionary<int, Squad>();

    /// <summary>
    /// Current state of the battle machine, read each frame by Update. Writing it directly, as
    /// SetAllStop does, freezes the dispatch until some method sets it again.
    /// </summary>
    protected Step step;
    /// <summary>
    /// Deadline in Time.time seconds for timed steps. PrepareField, PresentPC and RoundEnd treat 0
    /// as "not armed yet" and wait until a coroutine sets a real time.
    /// </summary>
    protected float step_end_time;



    protected GarriNex.SandBox.GameUser game_user;
    protected FieldBattleContext battle_context;
    protected RefMap.RefMap_Record ref_map_data;    
    /// <summary>
    /// pre_trophy_count is reset in PVP round end. current_trophy_count is filled from the finish
    /// response when the stage_trophy patch applies to field maps.
    /// </summary>
    protected int pre_trophy_count;
    protected int current_trophy_count;

    //------------------------------------
    protected FieldPC cur_pc;
    /// <summary>
    /// main_pc and cur_pc both point at the local player model after SetupPC. Turn logic acts on
    /// cur_pc, and DiscardResources preserves main_pc.
    /// </summary>
    protected FieldPC main_pc;
    protected FieldPC friend_pc;
    protected FieldGuardian friend_guardian;
    /// <summary>
    /// Local guardians, followed by the friend guardian as the last element when one loads.
    /// UpdateTurn, seeking and presentation loop over all of them.
    /// </summary>
    protected FieldGuardian[] guardians;

    protected FieldPC pvp_opponent_pc;
    protected FieldGuardian[] pvp_opponent_guardians;
    /// <summary>
    /// Offsets of the opponent guardian anchors from the opponent PC anchor. Built only in PVP
    /// Awake, so opponent guardian setup depends on entering with the PVP hint.
    /// </summary>
    protected Vector3[] pvp_opponent_guardian_diff_poses;

    /// <summary>
    /// 0 until the first squad is prepared. Start_PrepareNextSequence increments it before the
    /// lookup, so the first squad uses key 1.
    /// </summary>
    protected int cur_sequence_index;
    protected BattleContext cur_sequence;
    protected Squad cur_squad;
    protected FieldMonster cur_target_monster;

    /// <summary>
    /// Monsters launched in the current Defense phase, used by Process_Defense to decide when every
    /// counterattack has finished.
    /// </summary>
    protected FieldMonster[] cur_attack_monsters;
    protected FieldGuardian cur_attack_guardian;

    /// <summary>
    /// True when the user had a raid battle context selected at Start. IsCoOpBattle returns it, and
    /// it switches on the raid damage report and raid formation.
    /// </summary>
    protected bool raid_monster;
    /// <summary>
    /// Start resets send_ready_raid_monster and sets send_ready_next_time to the current time plus
    /// send_ready_interval_time.
    /// </summary>
    protected bool send_ready_raid_monster;
    public float send_ready_interval_time = 10f;
    public float send_ready_next_time;
    /// <summary>
    /// Shared numeric battle state. For raid it holds the starting HP and shield of the three slots
    /// and the damage dealt. For PVP, index 0 of win_count and remain_revive_count is the local
    /// player and index 1 the opponent.
    /// </summary>
    protected BattleData_For_FieldControl bd = new BattleData_For_FieldControl();

    /// <summary>
    /// Registry of every battle object by ObjName. It is cleared at field preparation and in
    /// DiscardResources, and each Setup method adds its objects with group and id set first.
    /// </summary>
    protected BattleObjectManager field_battle_object_manager = new BattleObjectManager();

    /// <summary>
    /// battle_turn_count restarts per squad, per PVP round and after a challenge resurrection.
    /// battle_turn_all_count runs for the whole battle and is what the finish requests report.
    /// </summary>
    protected int battle_turn_all_count;
    protected int battle_turn_count;
    /// <summary>
    /// Challenge countdown. Each counted player turn lowers it but never below 0, so 3 becomes 2,
    /// then 1, then stays at 0, and a normal-state target at 0 triggers rage.
    /// </summary>
    protected int remain_event_turn;
    protected int attack_skill_index;
    protected int attack_seq_per_sequence;
    /// <summary>
    /// Friend follow-up kind from UI_SelectSkill: -1 means none, 1 means the friend guardian, and
    /// any other value means the friend PC.
    /// </summary>
    protected int friend_attack_type = -1;
    /// <summary>
    /// Set whenever a hit result carries DoubleTurn. The end-of-attack handlers consume it to give
    /// the same side another action, with an extra UpdateTurn.
    /// </summary>
    protected bool double_turned;
    protected bool login_for_dev_result;

    /// <summary>
    /// Passed to every EnterToMain.Spawn: 3 for raid, 1 for challenge, 0 for the rest.
    /// </summary>
    protected int battle_mode_index;

    protected Vector3 friend_diff;
    /// <summary>
    /// Offsets on the x axis. Each monster spawns at the PC position plus seek_diff plus its
    /// formation offset plus spawn_monster_diff. With the PC at x 0 and a formation offset of 0, it
    /// spawns at x -15 (x -20 for a boss) and then seeks to x -5.
    /// </summary>
    protected Vector3 spawn_diff = new Vector3(2, 0, 0);
    protected Vector3 spawn_monster_diff = new Vector3(-10, 0, 0);
    protected Vector3 seek_diff = new Vector3(-5, 0, 0);

    /// <summary>
    /// Filled by _StartBGM. normal plays at start, boss plays when the last squad holds a boss, and
    /// battle_win plays through PlayBattleWinBGM.
    /// </summary>
    protected AudioClip bgm_normal;
    protected AudioClip bgm_boss;
    protected AudioClip bgm_battle_win;

    /// <summary>
    /// Monster and quest sub data picked by Check_n_Start_MonsterSpeech for speech display.
    /// </summary>
    protected FieldMonster speech_monster;
    protected string[] monster_speechs;
    protected GarriNex.SandBox.QuestSubData monster_speech_quest_sub_data;
    /// <summary>
    /// True from the start of a player or guardian attack until OnEvent_Hit sees that attacker's
    /// final hit. Start_FriendAttack waits on it so the friend strikes after the main hits land.
    /// </summary>
    protected bool wait_friend_attack;
    /// <summary>
    /// Per-level factor for the challenge score, read from config in Awake and used in
    /// AccumulateChallengeModeScore.
    /// </summary>
    protected float challenge_mode_score_scale;


    //----------------
    protected FieldGuardian cur_attack_opponent_guardian;
    /// <summary>
    /// Opponent skill being executed. End_OpponentAttack uses it to update the opponent skill
    /// display and reset its cool time.
    /// </summary>
    protected SkillActive cur_attack_opponent_skill;
    protected FieldPC pvp_dead_pc;
    /// <summary>
    /// PC that opened the current PVP round. Turn counters are advanced only on that side's action,
    /// so one counted turn covers one full exchange.
    /// </summary>
    protected FieldPC pvp_round_first_attacker;
    /// <summary>
    /// Per-action challenge tally with a score and an is_dead flag. It is cleared after each action
    /// and after a resurrection starts.
    /// </summary>
    protected ChallengeModeSingleAttack challenge_mode_single_attack = new ChallengeModeSingleAttack();

    public BattleObjectManager GetBattleObjMgr() { return this.field_battle_object_manager; }

    public FieldPC GetMainPC() { return this.main_pc; }
    public FieldPC GetPC() { return this.cur_pc; }
    public FieldGuardian[] GetGuardians() { return this.guardians; }
    
    public FieldGuardian[] GetOpponentGuardians() { return this.pvp_opponent_guardians; }

    public void SetAllStop() { step = Step.AllStop; }

    public Step GetStep() { return this.step; }

    public Squad GetSquad() { return this.cur_squad; }
    public BattleData_For_FieldControl GetBattleData() { return this.bd; }

    public FieldMonster GetMonsterAtCurSquad(int slot_id) { return this.cur_squad.GetMonster(slot_id); }

    public FieldMonster GetTargetMonster() { return this.cur_target_monster; }
    public FieldPC GetOpponentPC() { return this.pvp_opponent_pc; }
    public FieldMonster[] GetAttackMonsters() { return this.cur_attack_monsters; }


    public FieldPC GetFriendPC() { return this.friend_pc; }
    public FieldGuardian GetFriendGuardian() { return this.friend_guardian; }

    public GarriNex.SandBox.Guardian GetFriendGuardianData() {
        if (null == friend_guardian) { return null; }
        return friend_guardian.GetGuardianInfo();
    }
    public GarriNex.SandBox.PlayerCharacter GetFriendPCData() {
        if (null == friend_pc) { return null; }
        return friend_pc.char_data;
    }

    public FieldBattleContext GetBattleContext() { return this.battle_context; }
    /// <summary>
    /// Reads battle_context directly, so it needs Start to have assigned a context first.
    /// </summary>
    public FieldBattleMode GetBattleMode() { return this.battle_context.battle_mode; }
    public RefMap.RefMap_Record GetRefMap() { return this.ref_map_data; }
    public int GetPreTrophyCout() { return this.pre_trophy_count;  }
    public int GetCurrentPlayTrophyGetCount() { return this.current_trophy_count; }
    public ChallengeModeSingleAttack GetChallengeModeSingleAttack() { return this.challenge_mode_single_attack; }

    public int GetCurSequenceIndex() { return this.cur_sequence_index; }
    public BattleContext GetCurSequence() { return this.cur_sequence; }
    /// <summary>
    /// Squads not yet started. With three sequences and cur_sequence_index 1 after the first squad
    /// is prepared, it returns 2.
    /// </summary>
    public int GetRemainSequenceCount() { return this.battle_context.battle_context_list.Count - this.cur_sequence_index; }
    public int GetSequenceCount() { return this.battle_context.battle_context_list.Count; }
    public int GetBattleTurnCount() { return this.battle_turn_count; }

    public int GetRemainEventTurn() { return this.remain_event_turn; }
    public int GetBattleTurnAllCount() { return this.battle_turn_all_count; }

    public bool IsCoOpBattle() { return this.raid_monster; }
    public int GetBattleModeIndex() { return this.battle_mode_index; }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Other code in this class, such as Start_Seek and
    /// Start_EndBattle, reaches the active controller through it.
    /// </summary>
    public static FieldControl instance = null;

    //----------------------------------------------------------------
    public virtual void Awake()
    {
        // Lets the device screen follow its system sleep setting during the battle.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // Replaces whatever array the inspector held with the two scene roots that are released on
        // leaving the field.
        this.first_pass_release_objects = new GameObject[2];
        this.first_pass_release_objects[0] = GameObject.Find("ui_root");
        this.first_pass_release_objects[1] = GameObject.Find("Background");

        // The singletons are prepared before GetGameUserInfo, because the game user comes from the
        // sandbox instance.
        AppControl.PrepareSingleton();
        GarriNex.SandBox.GarriNexSandBox.PrepareSingleton();
        this.game_user = GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo();

        FieldControl.instance = this;

        // Caps rendering at 60 frames per second for the battle.
        Application.targetFrameRate = 60;
     
        FieldRoot.instance = this.field_root;

        //----------------------------------------------------------------
        this.SetupUISingletons();

		// The anchors are swapped by scene-change hint before any offsets are computed below,
		// since every offset subtracts pc_pos.position.
		if (null != SceneChanger.base_instance)
		{
			if (SceneChangeHint.MoveToField_Raid == SceneChanger.base_instance.hint || SceneChangeHint.MoveToField_Challenge == SceneChanger.base_instance.hint)
			{
				// Raid and challenge share one layout. The friend PC and guardian anchors move
				// with the player anchor.
				this.pc_pos = this.pc_pos_for_raid;
				this.pc_pos_for_friend = this.pc_friend_pos_for_raid;
				this.guardian_poses = this.guardian_poses_for_raid;
			}
            else if (SceneChangeHint.MoveToField_PVP == SceneChanger.base_instance.hint)
            {
                this.pc_pos = this.pc_pos_for_pvp;
                this.guardian_poses = this.guardian_poses_for_pvp;


                // Each opponent guardian offset is measured from the opponent PC anchor. For
                // example, an anchor at (8,0,2) with the opponent PC at (6,0,0) gives (2,0,2).
                this.pvp_opponent_guardian_diff_poses = new Vector3[this.guardian_poses_for_pvp_opponent.Length];
                for (int i = 0; i < this.guardian_poses_for_pvp_opponent.Length; i++)
                {
                    this.pvp_opponent_guardian_diff_poses[i] = this.guardian_poses_for_pvp_opponent[i].position - this.pc_pos_for_pvp_opponent.position;
                }
            }
        }
        // Each formation stores its slot offsets from pc_pos, so monsters can be placed relative
        // to wherever the PC stands.
        foreach (MonsterFormation mc in this.monster_formations)
        {
            mc.diff_from_pcs = new Vector3[mc.poses.Length];
            for (int i = 0; i < mc.poses.Length; i++)
            {                
                mc.diff_from_pcs[i] = mc.poses[i].position - this.pc_pos.position;
            }
        }

        // Friend PC offset, added to the seek target so the friend keeps its place beside the
        // player.
        this.friend_diff = this.pc_pos_for_friend.position - this.pc_pos.position;

        //----------------------------------------------------------------
        this.guardian_diff_poses = new Vector3[this.guardian_poses.Length];
        for (int i = 0; i < this.guardian_diff_poses.Length; i++)
        {
            this.guardian_diff_poses[i] = this.guardian_poses[i].position - this.pc_pos.position;
        }

        //----------------------------------------------------------------
        Animation[] anis = field_root.GetComponentsInChildren<Animation>(true);
        // Removes baked scene animations from the field root, inactive children included, before
        // the battle uses the root.
        foreach (Animation a in anis)
        {
            Destroy(a.gameObject);
        }

        //----------------------------------------------------------------
        this.StartCoroutine(this._StartBGM());
        // The chat window is turned off for the battle. _End_EndBattle hides the chat window again
        // on exit.
        if (null != UI_Chat.instance)
        {
            UI_Chat.instance.gameObject.SetActive(false);
        }

        // The config key is read once here for use in every challenge score update.
        this.challenge_mode_score_scale = GarriNex.SandBox.RefConfig.GetInstance().GetFloat("challenge_mode_resurrection_score_gain");
    }

    public virtual void OnDestroy()
    {
        // Clears the static handle so later lookups see no active controller.
        instance = null;
    }

    /// <summary>
    /// Static, so the guardians and PC handed over in DiscardResources stay reachable after this
    /// instance is destroyed. They are read through the two instance properties below.
    /// </summary>
    private static FieldGuardian[] static_preserved_guardians = null;
    private static FieldPC static_preserved_pc = null;

    public FieldGuardian[] preserved_guardians
    {
        get { return FieldControl.static_preserved_guardians; }
    }

    public FieldPC preserved_pc
    {
        get { return FieldControl.static_preserved_pc; }
    }

    /// <summary>
    /// Drops the audio references and clears the battle object registry. It then stores the current
    /// guardians and main PC in the static slots.
    /// </summary>
    public virtual void DiscardResources()
    {
        this.bgm_normal = null;
        this.bgm_boss = null;
        this.bgm_battle_win = null;

        this.field_battle_object_manager.Clear();

        FieldControl.static_preserved_guardians = this.guardians;
        FieldControl.static_preserved_pc = this.main_pc;
    }

    /// <summary>
    /// One AssetLoadResult is reused for the three loads, so each clip is read right after its own
    /// load, before the next one overwrites obj_result. The normal track starts only after all
    /// three have loaded.
    /// </summary>
    public virtual System.Collections.IEnumerator _StartBGM()
    {
        AssetLoadResult ar = new AssetLoadResult();

        if (null != SceneChanger.base_instance && SceneChangeHint.MoveToField_PVP == SceneChanger.base_instance.hint)
        {
            yield return AssetManager.Load("pvp@battle",  typeof(AudioClip), AssetType.etc, ar);
        }
        else
        {
            // Outside PVP, one of two normal tracks is picked at random.
            yield return AssetManager.Load(Util.RandomSelect(new string[] { "field@normal01", "field@normal02" }), typeof(AudioClip), AssetType.etc, ar);
        }
        this.bgm_normal = ar.obj_result as AudioClip;

        yield return AssetManager.Load("field@boss", typeof(AudioClip), AssetType.etc, ar);
        this.bgm_boss = ar.obj_result as AudioClip;

        yield return AssetManager.Load("bgm_battle_area_field_win", typeof(AudioClip), AssetType.etc, ar);
        this.bgm_battle_win = ar.obj_result as AudioClip;

        TelteLor.Audio.BGMModule.Play(this.bgm_normal, true);
    }

    /// <summary>
    /// Runs as a coroutine so the editor dev login can finish first. Every early exit leaves step
    /// at None, so the scene stays idle.
    /// </summary>
    public virtual System.Collections.IEnumerator Start()
    {
        Debug.Log("fieldcontrol : start");

        // Resets the tip state before the battle, so a tip flag set by an earlier battle does not
        // carry over.
        GarriNexSandBox.instance.GetGameUserInfo().TipProcess = (int)TipProcess.TipProcess_None;

        // In the editor, with no character loaded, a full login and battle start is run so the
        // scene can be opened directly.
        if (UnityEngine.Application.isEditor)
        {
            if (this.game_user.GetCurCharacter() == null)
            {
                yield return StartCoroutine(this.LoginForDev());
                if (this.login_for_dev_result == false)
                {
                    UI_Popup.Spawn_CommonAlert("fail to login for dev !");
                    yield break;
                }
            }
        }

        // A selected raid context wins over the field battle context.
        this.battle_context = this.game_user.GetSelectRaidBattleContext();
		this.send_ready_raid_monster = false;
		this.send_ready_next_time = Time.time + this.send_ready_interval_time;
        if (null != this.battle_context)
        {
            this.raid_monster = true;            

            // Copies the starting HP and shield of slots 1 to 3 of sequence 1. SendDealtDamage
            // later subtracts the current values from these. Empty slots keep their previous
            // values.
            for (int i = 0; i < 3; i++)
            {
                if (null == this.battle_context.GetMonsterInfo(1, i + 1) ||
                    null == this.battle_context.GetMonsterInfo(1, i + 1))
                {
                    continue;
                }

                this.bd.raid_mob_hp[i] = this.battle_context.GetMonsterInfo(1, i + 1).Hp;
                this.bd.raid_mob_shield[i] = this.battle_context.GetMonsterInfo(1, i + 1).Shield;
            }

            // Forces the mode to Raid, whatever the context carried.
            this.battle_context.battle_mode = FieldBattleMode.Raid;
        }
        else
        {
            this.raid_monster = false;
            this.battle_context = this.game_user.GetFieldBattleContext();
        }

        // With no context at all, the coroutine stops and no battle starts.
        if (null == this.battle_context)
        {
            yield break;
        }

        // PVP may run without map reference data. Every other mode needs it, because setup and
        // analytics read ref_map_data.
        if (this.battle_context.battle_mode != FieldBattleMode.PVP)
        {
            if (null == this.battle_context.ref_map_data)
            {
                yield break;
            }
        }

        //-------------------------
        this.ref_map_data = this.battle_context.ref_map_data;
        // Challenge score always starts at zero for this run, even if the context is reused.
        this.battle_context.ChallengeModeScore = 0;

        if (this.raid_monster)
        {
            this.battle_mode_index = 3;
        }
        else if (this.battle_context.battle_mode == FieldBattleMode.Challenge)
        {
            this.battle_mode_index = 1;
        }
        else
        {
            this.battle_mode_index = 0;
        }

        //-------------------------
        this.cur_sequence_index = 0;
        // Turn counters and the event countdown start at zero. cur_sequence_index 0 means no squad
        // has been prepared yet.
        this.battle_turn_count = 0;
        this.battle_turn_all_count = 0;
		
        this.remain_event_turn = 0;



        //-------------------------
        this.Start_PrepareField();
    }

    /// <summary>
    /// Sends the mode's second start request after the presentation, then opens the battle UI. In
    /// PVP it begins the first round, otherwise it prepares squad 1. On a non-ok result it shows
    /// the error and leaves step at BattlePacket_Waiting, so nothing advances.
    /// </summary>
    private IEnumerator SendBattlePacketStep2()
    {
        JsonDic result = new JsonDic();

        // The start details always come from the field battle context, including in raid mode.
        StartBattleInfo start_battle_info = this.game_user.GetFieldBattleContext().start_battle_info;
        switch (this.battle_context.battle_mode)
        {
            case FieldBattleMode.Challenge:
                // The challenge request version depends on whether the new_challenge_mode patch is
                // applied. Both paths then run the same quest completion check.
                if (VersionConfig.IsPatchApplied("new_challenge_mode"))
                {
                    yield return GarriNexSandBox.instance.StartNewChallengeModeBattleStep2Req(result);
                }
                else
                {
                    yield return GarriNexSandBox.instance.StartChallengeModeBattleV2Step2Req(result);
                }
                UserQuest.Check_n_Complete(600);
                break;

            case FieldBattleMode.Raid:
                yield return GarriNexSandBox.instance.StartRaidBattleV2Step2Req(FieldBattleMode.Raid, start_battle_info.team_type, start_battle_info.account_id, start_battle_info.account_type, start_battle_info.team_member_uid, result);
                break;

            default:
                yield return GarriNexSandBox.instance.StartFieldBattleV2Step2Req(start_battle_info.map_ref_id, start_battle_info.team_type, start_battle_info.account_id, start_battle_info.account_type, start_battle_info.team_member_uid, result);
                break;
        }

        if (result.GetString("result") != "ok")
        {
            UI_Popup.Spawn_CommonAlert(result.GetString("result"));
            yield break;
        }

        // UI_SelectSkill is shown with true here. The speech, appear and quest-script resume paths
        // pass false.
        UI_SelectSkill.instance.Show(true);

        UI_FieldCondition.instance.Show();
        FieldCamera.instance.SetScrollEnable(true);
        if (this.battle_context.battle_mode == FieldBattleMode.PVP)
        {
            UI_FieldCondition_OpponentPC.instance_opponent_pc.Show();
            this.Start_RoundBegin(this.cur_pc);
        }
        else
        {
            this.Start_PrepareNextSequence();
        }

        #region Write GA Client Event - BattleStart
        {
            // Builds the battle-start analytics payload: guardian info, six equipped items fetched
            // by fixed type codes, up to two selected skills, and every loaded monster's reference
            // record.
            Guardian[] battle_guardians = new Guardian[3];
            for (int i = 0; i < this.guardians.Length; i++)
            {
                battle_guardians[i] = this.guardians[i].GetGuardianInfo();
            }
            GameItem[] battle_items = new GameItem[6];
            PlayerCharacter pc = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
            battle_items[0] = pc.GetEquips().FindItemByType(1);
            battle_items[1] = pc.GetEquips().FindItemByType(2);
            battle_items[2] = pc.GetEquips().FindItemByType(3);
            battle_items[3] = pc.GetEquips().FindItemByType(5);
            battle_items[4] = pc.GetEquips().FindItemByType(8);
            battle_items[5] = pc.GetEquips().FindItemByType(9);
            SkillActive[] battle_skills = new SkillActive[2];
            SkillActive[] selected_skill = pc.GetSelectedSkills();
            for (int i = 0; i < selected_skill.Length; i++)
            {
                battle_skills[i] = selected_skill[i];
            }
            List<RefMonster.RefMonster_Record> battle_monsters = new List<RefMonster.RefMonster_Record>();
            foreach (Squad squad in this.monsters.Values)
            {
                foreach (FieldMonster fm in squad.monsters)
                {
                    battle_monsters.Add(fm.GetBattleMonsterInfo().GetRefData());
                }
            }

            EventDesc desc = EventDescBuilder_Battle.CreateBattleStart(this.ref_map_data, battle_guardians, battle_items, battle_skills, battle_monsters);
            UserDataAnalyzer.GetInstance().LogEvent(this.game_user, desc);
        }
        #endregion
    }

    /// <summary>
    /// PVP version of the second start request. Friend battles skip the server and fake an ok
    /// result. Who opens round 1 comes from the user's PVP info.
    /// </summary>
    private IEnumerator SendBattlePacketStep2_PvP()
    {
        JsonDic result = new JsonDic();

        StartBattleInfo start_battle_info = this.game_user.GetFieldBattleContext().start_battle_info;
        switch (this.battle_context.battle_mode)
        {            
            case FieldBattleMode.PVP:
                if (this.game_user.GetFieldBattleContext().friend_battle)
                {
                    result.Add("result", "ok");
                }
                else
                {
                    yield return GarriNexSandBox.instance.StartPvpBattleV2Step2Req(start_battle_info.account_id, start_battle_info.account_type, result);                    
                }
                UserQuest.Check_n_Complete(700);
                break;
        }

        if (result.GetString("result") != "ok")
        {
            UI_Popup.Spawn_CommonAlert(result.GetString("result"));
            yield break;
        }

        UI_SelectSkill.instance.Show(true);

        UI_FieldCondition.instance.Show();
        FieldCamera.instance.SetScrollEnable(true);
        UI_FieldCondition_OpponentPC.instance_opponent_pc.Show();

        // A first_attack value of 1 means the local player opens round 1; any other value gives
        // the first move to the opponent.
        if ((byte)GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().first_attack == 1)
        {
            this.Start_RoundBegin(this.cur_pc);
        }
        else
        {
            this.Start_RoundBegin(this.pvp_opponent_pc);
        }
    }

    /// <summary>
    /// Editor-only login chain. Each request must succeed, with "created" or "no data" also
    /// accepted where checked, or the coroutine exits and login_for_dev_result stays false. Start
    /// then shows an alert and stops.
    /// </summary>
    private IEnumerator LoginForDev()
    {
        this.login_for_dev_result = false;

        JsonDic result = new JsonDic();
        if (Application.isEditor)
        {
            // The server address comes from an environment variable, with a fixed fallback when it
            // is unset.
            GarriNexSandBox.instance.ServerAddr = System.Environment.GetEnvironmentVariable("GARRINEX_SERVER") ?? "203.0.113.51:8080";
        }

        // The login id is built from the device's unique identifier, so each editor machine gets
        // its own account.
        string id = "UnityEditor:" + SystemInfo.deviceUniqueIdentifier;
        string account_type = "unityeditor";
        yield return GarriNexSandBox.instance.LoginReq(id, account_type, "HSP_UID", 0,  result);
        if( result.GetString("result") != "ok" ) { yield break; }

        bool is_slim_data = false;
        bool is_dic_data = false;
        result.Clear();
        yield return GarriNexSandBox.instance.LoadRefDataReq(result, null, is_slim_data, is_dic_data);
        if( result.GetString("result") != "ok" ) { yield break; }

        result.Clear();
        yield return GarriNexSandBox.instance.LoadUserReq(result);
        if( result.GetString("result") != "ok" && result.GetString("result") != "created") { yield break; }

        result.Clear();
        yield return GarriNexSandBox.instance.EnterLobbyReq(result);
        if( result.GetString("result") != "ok" ) { yield break; }

        result.Clear();
        yield return GarriNexSandBox.instance.LoadUserStorageReq(result);

        result.Clear();
        yield return GarriNexSandBox.instance.LoadFieldBattleInfoReq(result);
        if( result.GetString("result") != "ok" && result.GetString("result") != "created") { yield break; }

        result.Clear();
        yield return GarriNexSandBox.instance.LoadFriendInfoJoinBattleTimeReq(result);
        if( result.GetString("result") != "ok" && result.GetString("result") != "no data") { yield break; }


        result.Clear();
        yield return GarriNexSandBox.instance.LoadFieldBattleClearedReq(result);
        if( result.GetString("result") != "ok" ) { yield break; }


        result.Clear();
        yield return GarriNexSandBox.instance.LoadUserGuardianSlotReq(result);
        if( result.GetString("result") != "ok" && result.GetString("result") != "created") { yield break; }

        GarriNexSandBox sandbox = GarriNexSandBox.instance;
        GameUser gu = sandbox.GetGameUserInfo();
        // A user with no characters cannot fight, so the chain stops here with an error log.
        if( gu.pc_list.Count <= 0 ) { Debug.LogError("you don't have any character"); yield break; }


        result.Clear();
        yield return GarriNexSandBox.instance.LoadCharacterData(result, null);

        result.Clear();
        yield return GarriNexSandBox.instance.FieldBattleAbandonedReq(result);


		// Builds a friend guardian from the inspector levels and sets it on the guardian slot, so
		// SetupGuardians loads a friend guardian in dev runs.
		GarriNex.SandBox.Friends.FriendGuardian fg = new GarriNex.SandBox.Friends.FriendGuardian();
		fg.MakeForBook(800001, guardian_level, guardian_enchanted_level);
		UserGuardianSlot.instance.SetFriendGuardian(fg);

        result.Clear();
        // Starts a field battle on a fixed map id. Success is the only path that sets
        // login_for_dev_result to true.
        yield return GarriNexSandBox.instance.StartFieldBattleReq(101101, 0, string.Empty, string.Empty, 0, result);
        if( result.GetString("result") != "ok" ) { yield break; }

        this.login_for_dev_result = true;
    }

	/// <summary>
	/// Per-frame dispatch. Each step maps to exactly one Process_ method, and the waiting steps are
	/// listed so that they do nothing.
	/// </summary>
	public virtual void Update()
	{
        switch(this.step)
        {
            case Step.PrepareField: this.Process_PrepareField(); break;
            case Step.PresentPC: this.Process_PresentPC(); break;
            case Step.PrepareNextSequence: this.Process_PrepareNextSequence(); break;
            case Step.Seek: this.Process_Seek(); break;
            case Step.SelectSkill: this.Process_SelectSkill(); break;
            case Step.Critical: this.Process_Critical(); break;
            case Step.Attack: this.Process_Attack(); break;
            case Step.Defense: this.Process_Defense(); break;
            case Step.TurnEnd: this.Process_TurnEnd(); break;
            case Step.EndBattle: this.Process_EndBattle(); break;

            case Step.GDCEvent:             this.Process_GDCEvent(); break;
            case Step.PCDead:               this.Process_PCDead(); break;
            case Step.AttackGuardian:       this.Process_AttackGuardian(); break;
            case Step.MonsterAppear:        this.Process_MonsterAppear(); break;
            case Step.TurnOver:             this.Process_TurnOver(); break;
            case Step.MonsterSpeech:        this.Process_MonsterSpeech(); break;
            case Step.MonsterResurrect:     this.Process_MonsterResurrect(); break;
            case Step.MonsterRage:          this.Process_MonsterRage(); break;
            case Step.AttackOpponentPC:     this.Process_AttackOpponentPC(); break;
            case Step.AttackOpponentGuardian: this.Process_AttackOpponentGuardian(); break;
            case Step.WaitOpponentSelect:   this.Process_WaitOpponentSelect(); break;
            case Step.RoundBegin:           this.Process_RoundBegin(); break;
            case Step.RoundEnd:             this.Process_RoundEnd(); break;
            case Step.EndBattlePVP:         this.Process_EndBattlePVP(); break;
            case Step.PresentPVP_My:        this.Process_PresentPVP_My(); break;
            case Step.PresentPVP_Opponent:  this.Process_PresentPVP_Opponent(); break;
            case Step.PresentPVP_Field:     this.Process_PresentPVP_Field(); break;
            case Step.BattlePacket_Waiting: break;
            case Step.AllStop: break;
            case Step.QuestScript: break;            
        }
    }

    //----------------
    private void Start_PrepareField()
    {
        // step_end_time 0 keeps Process_PrepareField waiting until Do_PrepareField arms a real
        // deadline at the end of loading.
        this.step = Step.PrepareField;
        this.step_end_time = 0;

        this.StartCoroutine(this.Do_PrepareField());
    }

    /// <summary>
    /// Each side gets one revive and no wins. Round counting starts at 1, which _Start_RoundBegin
    /// shows in its banner.
    /// </summary>
    private void InitPVPData()
    {
        this.bd.remain_revive_count[0] = 1;
        this.bd.remain_revive_count[1] = 1;
        this.bd.win_count[0] = 0;
        this.bd.win_count[1] = 0;
        this.bd.round_count = 1;
    }

    /// <summary>
    /// Loads every battle model in order, frees unused assets, then arms the PrepareField deadline.
    /// The order matters: SetupGuardians reads main_pc, and opponent guardians take pvp_opponent_pc
    /// as owner.
    /// </summary>
    private IEnumerator Do_PrepareField()
    {
        // Clears the object registry and the battle recorder, so ids from any earlier battle in
        // this session cannot collide.
        this.field_battle_object_manager.Clear();
        this.game_user.BattleRecorder.Clear();

        if (this.GetBattleMode() == FieldBattleMode.PVP)
        {
            this.InitPVPData();

            // The NPC animation restart runs alongside setup and is not awaited.
            this.StartCoroutine(this.SetupNpc());

            //------------------------
            yield return this.StartCoroutine(
                this.SetupPC("PREPARE_BATTLE_PVP_STEP_1")
            );

            yield return this.StartCoroutine(
                this.SetupGuardians("PREPARE_BATTLE_PVP_STEP_2")
            );

            yield return this.StartCoroutine(
                this.SetupOpponent_PC("PREPARE_BATTLE_PVP_STEP_3")
            );

            yield return this.StartCoroutine(
                this.SetupOpponent_Guardians("PREPARE_BATTLE_PVP_STEP_4")
            );
        }
        else
        {
            //------------------------
            yield return this.StartCoroutine(
                this.SetupPC("PREPARE_BATTLE_NORMAL_STEP_1"));

            //------------------------
            yield return this.StartCoroutine(
                this.SetupFriendPC("PREPARE_BATTLE_NORMAL_STEP_2"));
            //------------------------
            yield return this.StartCoroutine(
                this.SetupGuardians("PREPARE_BATTLE_NORMAL_STEP_3"));

            //------------------------
            yield return this.StartCoroutine(
                this.SetupMonsters("PREPARE_BATTLE_NORMAL_STEP_4"));
        }
        //------------------------
        yield return Resources.UnloadUnusedAssets();
        // Forces a garbage collection after unloading, before the battle starts.
        System.GC.Collect();

        // Runs the quest completion check when either a friend PC or a friend guardian took part.
        if( this.friend_pc != null || this.friend_guardian != null )
        {
            UserQuest.Check_n_Complete(802);
        }

        // PVP moves on at once. Otherwise the wait is the EnterToField open duration, or 0.1
        // seconds when that overlay is absent.
        if (this.battle_context.battle_mode == FieldBattleMode.PVP)
        {
            this.step_end_time = Time.time; 
        }
        else if (null != EnterToField.instance)
        {
            this.step_end_time = Time.time + EnterToField.instance.Start_Open();
        }
        else
        {
            this.step_end_time = Time.time + 0.1f;
        }

        UI_SelectBattleEnv.instance.Show();

        yield return null;
    }

    /// <summary>
    /// Waits for Do_PrepareField to arm the deadline, then goes to the PVP presentation or to the
    /// guardian presentation.
    /// </summary>
    protected void Process_PrepareField()
    {
        if (this.step_end_time == 0)
            return;

        if (Time.time >= this.step_end_time)
        {
            if (this.battle_context.battle_mode == FieldBattleMode.PVP)
            {
                this.Start_PresentPVP_My();
            }
            else
            {
                this.Start_PresentPC();
            }
        }
    }

    /// <summary>
    /// Clears the deadline so Process_PresentPC waits for _SpawnGuardianPresent to finish revealing
    /// guardians.
    /// </summary>
    protected void Start_PresentPC()
    {
        this.step = Step.PresentPC;
        this.step_end_time = 0;

        this.StartCoroutine(this._SpawnGuardianPresent());
    }

    /// <summary>
    /// Reveals guardians one by one with a spawn effect, 0.4 seconds apart, then arms a 1-second
    /// deadline. In PVP, slots 0 to 2 of both sides appear in pairs.
    /// </summary>
    protected IEnumerator _SpawnGuardianPresent()
    {
        this.cur_pc.Start_SpawnGuardian();

        if (this.battle_context.battle_mode == FieldBattleMode.PVP)
        {
            this.pvp_opponent_pc.Start_SpawnGuardian();

            // Only the first three guardians of each side are activated here. A side with fewer
            // leaves its slots empty.
            for (int i = 0; i < 3; i++)
            {
                FieldGuardian g = null;
                FieldGuardian opp_g = null;
                if (i < this.guardians.Length)
                {
                    g = this.guardians[i];
                }
                if (i < this.pvp_opponent_guardians.Length)
                {
                    opp_g = this.pvp_opponent_guardians[i];
                }

                if (null != g)
                {
                    g.gameObject.SetActive(true);

                    GameObject new_effect = GameObject.Instantiate(this.guardian_spawn_effect.gameObject) as GameObject;
                    new_effect.gameObject.SetActive(true);
                    new_effect.transform.position = g.transform.position;
                    // Effects are rotated -90 degrees about y. Each clone is scheduled to destroy
                    // itself when its animation ends.
                    new_effect.transform.rotation = Quaternion.Euler(0, -90, 0);

                    Effect_BasicParam eb = new_effect.GetComponent<Effect_BasicParam>();
                    eb.SetDestroyTime(Time.time + eb.animation_length);
                }
                if (null != opp_g)
                {
                    opp_g.gameObject.SetActive(true);

                    GameObject new_effect = GameObject.Instantiate(this.guardian_spawn_effect.gameObject) as GameObject;
                    new_effect.gameObject.SetActive(true);
                    new_effect.transform.position = opp_g.transform.position;
                    new_effect.transform.rotation = Quaternion.Euler(0, -90, 0);

                    Effect_BasicParam eb = new_effect.GetComponent<Effect_BasicParam>();
                    eb.SetDestroyTime(Time.time + eb.animation_length);
                }

                yield return new WaitForSeconds(0.4f);
            }
        }
        else
        {
            foreach (FieldGuardian g in this.guardians)
            {
                g.gameObject.SetActive(true);

                GameObject new_effect = GameObject.Instantiate(this.guardian_spawn_effect.gameObject) as GameObject;
                new_effect.gameObject.SetActive(true);
                new_effect.transform.position = g.transform.position;
                new_effect.transform.rotation = Quaternion.Euler(0, -90, 0);

                Effect_BasicParam eb = new_effect.GetComponent<Effect_BasicParam>();
                eb.SetDestroyTime(Time.time + eb.animation_length);

                yield return new WaitForSeconds(0.4f);
            }
        }

        this.step_end_time = Time.time + 1f;
    }
    
    /// <summary>
    /// Moves to BattlePacket_Waiting in the same frame it starts SendBattlePacketStep2, so the
    /// request is sent only once.
    /// </summary>
    protected void Process_PresentPC()
    {
        if (this.step_end_time == 0)
            return;

        if (Time.time >= this.step_end_time)
        {
            this.StartCoroutine(this.SendBattlePacketStep2());
            this.step = Step.BattlePacket_Waiting;
        }
    }

    /// <summary>
    /// Advances to the next squad and spawns its monsters off to the side for Seek. Nothing happens
    /// with no context or no squads, so step stays unchanged.
    /// </summary>
    protected void Start_PrepareNextSequence()
    {
        if (null == this.battle_context)
        {
            return;
        }

        if (0 == this.monsters.Count)
        {
            return;
        }

        this.step = Step.PrepareNextSequence;
        this.step_end_time = Time.time + 0.1f;

        this.battle_turn_count = 0;
        // Increments first and then indexes the monsters dictionary, whose indexer throws if no
        // squad has the new key.
        this.cur_sequence_index++;
        this.cur_sequence = this.battle_context.GetSequence(this.cur_sequence_index);
        this.cur_squad = this.monsters[this.cur_sequence_index];
        // Picks a random first target.
        this.ChangeTargetMonster(Util.RandomSelect(this.cur_squad.monsters));

        MonsterFormation mc;
        // Formation choice: challenge uses slot 2 for multi-monster squads and slot 1 for a lone
        // monster, raid uses slot 1, and everything else uses slot 0.
        if (this.battle_context.battle_mode == FieldBattleMode.Challenge)
        {
            if (this.cur_squad.monsters.Length > 1)
                mc = this.monster_formations[2];
            else
                mc = this.monster_formations[1];

            if (GarriNex.SandBox.VersionConfig.IsPatchApplied("new_challenge_mode"))
            {
                // The new challenge mode restarts the event countdown from the user's challenge
                // info for each squad.
                this.remain_event_turn = this.game_user.GetNewChallengeModeInfo().EventTurn;
            }
        }
        else if (this.raid_monster)
        {
            mc = this.monster_formations[1];
        }
        else
        {
            mc = this.monster_formations[0];
        }
        this.cur_squad.form = mc;
        for (int i = 0; i < this.cur_squad.monsters.Length; i++)
        {
            FieldMonster m = this.cur_squad.monsters[i];

            // Each monster picks its first attack skill before it appears.
            m.GetBattleMonsterInfo().ReserveNextAttackSkill();

            // When the chosen target has ShowSkillDescMob set, the target moves to a squad member
            // without it. The last such member in slot order wins.
            if (null != this.cur_target_monster && this.cur_target_monster.GetBattleMonsterInfo().ShowSkillDescMob && m.GetBattleMonsterInfo().ShowSkillDescMob == false)
            {
                this.ChangeTargetMonster(m);
            }

            // For the last squad when it holds a boss, the warning effect and boss music start
            // once, when i is 0. Every member then spawns 1.5 times farther out, so with
            // spawn_monster_diff (-10,0,0) the extra offset is -15.
            if (this.cur_squad.is_last && this.cur_squad.HasBossMob())
            {
                if (0 == i)
                {
                    Effect_BasicParam.Spawn("ui_warning", AssetType.etc, 
                        FieldCamera.instance.ui_root, FieldCamera.instance.ui_root, null);
                    TelteLor.Audio.BGMModule.Play(this.bgm_boss, true);
                }
                m.Spawn(this.cur_pc.GetPos() + this.seek_diff + mc.GetDiffPos(m.GetFormSlotId()) + this.spawn_monster_diff * 1.5f);
            }
            else
            {
                m.Spawn(this.cur_pc.GetPos() + this.seek_diff + mc.GetDiffPos(m.GetFormSlotId()) + this.spawn_monster_diff);
            }
        }

        // Counts criticality checks per squad. It is bumped in CheckCritical_n_Attack whenever the
        // attack result has an entry for the target.
        this.attack_seq_per_sequence = 0;

        //----------------------------------------------------------------
        EventDesc desc = EventDescBuilder_Battle.CreateBattlePhaseStart(this.ref_map_data, this.cur_sequence_index);
        UserDataAnalyzer.GetInstance().LogEvent(this.game_user, desc);
    }

    /// <summary>
    /// Accepts null. The skill series display is refreshed only for a real target.
    /// </summary>
    public void ChangeTargetMonster(FieldMonster m)
    {
        this.cur_target_monster = m;

        if (null != this.cur_target_monster)
        {
            UI_SelectSkill.instance.RefreshSeriesState(this.cur_target_monster.GetBattleMonsterInfo());
        }
    }

    protected void Process_PrepareNextSequence()
    {
        if (Time.time >= this.step_end_time)
        {
            this.Start_Seek();
        }
    }

    /// <summary>
    /// Moves the party and the visible monsters to their battle spots. Process_Seek then waits for
    /// all of them.
    /// </summary>
    protected void Start_Seek()
    {
        this.step = Step.Seek;

        // Boss waves stop 1.5 times farther. With seek_diff (-5,0,0) the party target moves 7.5
        // units instead of 5.
        float scale = 1;
        if (this.cur_squad.is_last && this.cur_squad.HasBossMob())
        {
            scale = 1.5f;
        }

        Vector3 pos = this.cur_pc.GetPos() + this.seek_diff * scale;
        // Challenge and raid always use the fixed anchor position instead of an offset from the
        // PC's current spot.
        if (this.battle_context.battle_mode == FieldBattleMode.Challenge || this.raid_monster == true)
        {
            pos = this.pc_pos.localPosition;
        }
        this.cur_pc.Start_Seek(pos, 0);
        if (null != this.friend_pc)
        {
            this.friend_pc.Start_Seek(pos + this.friend_diff, 0);
        }

        if (null != this.guardians)
        {
            foreach (FieldGuardian g in this.guardians)
            {
                // Guardians keep their offsets from the PC and start after a random delay in
                // tenths of a second, so they do not all move at the same moment.
                g.Start_Seek(pos + g.diff_from_pc, Util.IntRandom(0, 10) * 0.1f);
            }
        }

        for (int i = 0; i < this.cur_squad.monsters.Length; i++)
        {
            FieldMonster m = this.cur_squad.monsters[i];

            // Monsters with an appear effect do not walk in. They are hidden and placed directly:
            // at the world origin in challenge, or at their formation slot otherwise.
            if (m.HasAppearEffect() == false)
            {
                m.Start_Seek(pos + this.cur_squad.form.GetDiffPos(m.GetFormSlotId()), Util.IntRandom(0, 10) * 0.1f);
            }
            else
            {
                m.gameObject.SetActive(false);

                if(FieldControl.instance.GetBattleContext().battle_mode == FieldBattleMode.Challenge)
                {
                    m.MoveTo(new Vector3(0,0,0));
                }
                else
                {
                    m.MoveTo(pos + this.cur_squad.form.GetDiffPos(m.GetFormSlotId()));
                }
            }
        }
    }

    /// <summary>
    /// Waits until the PC, every monster without an appear effect, and every guardian report
    /// IsSeekEnd. Then it starts the first monster's appear effect, the monster speech, or skill
    /// selection, in that order of preference.
    /// </summary>
    protected void Process_Seek()
    {
        if (this.cur_pc.IsSeekEnd())
        {
            // Monsters with an appear effect are left out of the check, because they are hidden
            // and do not seek.
            bool c_monster_seek_end = true;

            foreach (FieldMonster m in this.cur_squad.monsters)
            {
                if (m.HasAppearEffect() == false)
                    if (m.IsSeekEnd() == false)
                    {
                        c_monster_seek_end = false;
                        break;
                    }
            }

            bool c_guardian_seek_end = true;

            foreach (FieldGuardian g in this.guardians)
            {
                if (g.IsSeekEnd() == false)
                {
                    c_guardian_seek_end = false;
                    break;
                }
            }

            if (c_monster_seek_end && c_guardian_seek_end)
            {
                FieldMonster appear_effect_monster = null;

                foreach (FieldMonster m in this.cur_squad.monsters)
                {
                    if (m.HasAppearEffect())
                    {
                        appear_effect_monster = m;
                        break;
                    }
                }


                if (null != appear_effect_monster)
                {
                    this.Start_MonsterAppear(appear_effect_monster);
                }
                else
                {
                    if (!this.Check_n_Start_MonsterSpeech(0))
                    {
                        UI_MonsterCondition.instance.Show();
                        UI_MultiMonsterCondition.instance.Show();
                        this.Start_SelectSkill();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when it has taken over the flow, either with the quest script (m_step 0) or
    /// with a speech bubble for another step. Callers go to skill selection themselves only on
    /// false.
    /// </summary>
    public virtual bool Check_n_Start_MonsterSpeech(int m_step)
    {
        if (false == this.cur_squad.is_last)
        {
            return false;
        }        

        if (GetBattleMode() == FieldBattleMode.Challenge || GetBattleMode() == FieldBattleMode.Raid)
        {
            // 몬스터는 마지막에만 대사 필요. 챌린지/레이드 에서는 마지막 웨이브 없음.
            return false;
        }

        // 튜토리얼 퀘스트 검색
        QuestMainData tutorial_quest = UserQuest.GetInstance().GetQuestMainData(1);
        // 튜토리얼 퀘스트가 없으면 스피치 실행 no
        if (null == tutorial_quest)
        {
            // No tutorial quest means no speech.
            return false;
        }

        // 튜토리얼 퀘스트가 완료됨? Yes:no speech
        if (false == tutorial_quest.IsPerforming())
        {
            return false;
        }

        // 몬스터 검색, 본문 루틴 실행 가능 검색에 필요
        this.speech_monster = null;
        foreach (FieldMonster m in this.cur_squad.monsters)
        {
            if (m.GetBattleMonsterInfo().ShowSkillDescMob == true)
            {
                this.speech_monster = m;
                break;
            }
        }

        // 몬스터 검색, 튜토리얼에 참여하는 몬스터가 없음, no speech
        if (null == this.speech_monster)
        {
            return false;
        }

        //  맵 레퍼러니스  기반 qusetsub 검색이 있으면 그것을 확인
        QuestSubData quest_data = null;
        // Looks for a sub quest tied to this map first, and falls back to one tied to a
        // ShowSkillDescMob monster's reference id.
        quest_data = tutorial_quest.FindAssocSub(101, this.battle_context.map_ref_id, 0);

        if (null == quest_data)
        {
            // 맵 레퍼러니스 기반 쿼스트 서브 없음, 몬스터 레퍼러니스 기반 검색
            foreach (FieldMonster m in this.cur_squad.monsters)
            {
                if (m.GetBattleMonsterInfo().ShowSkillDescMob)
                {
                    quest_data = tutorial_quest.FindAssocSub(100, this.battle_context.map_ref_id, m.GetBattleMonsterInfo().RefId);
                    if (null != quest_data)
                    {
                        break;
                    }
                }
            }
        }

        // 스피치 할 퀘스트가 없음, no speech
        if (null == quest_data)
        {
            return false;
        }

        // 스크립트 스텝 이면
        if (m_step == 0)
        {
            // 퀘스트 또는 기존 퀘스트 본문에 대사(?)가 비었으면  speech no
            if (tutorial_quest._ref_quest_main._scripts.Length <= 0)
            {
                // Step 0 needs at least one script line in the main quest, otherwise there is
                // nothing to run.
                return false;
            }
            // 스피치로 들어가기
            this.step = Step.QuestScript;

            //  단 기존 UI 들은 정리
            UI_FieldCondition.instance.Hide();
            // The battle UI is hidden while the script runs. End_QuestScript shows it again and
            // resumes with skill selection.
            UI_SelectSkill.instance.Hide();
            UI_MultiMonsterCondition.instance.Hide();
            UI_MonsterCondition.instance.Hide();
            UI_SelectBattleEnv.instance.Hide();
            //대사 실행
            AppControl.instance.StartCoroutine(UI_QuestScript.instance.ProcessQuestScript(tutorial_quest, this.speech_monster));
            // Step stays QuestScript, which Update ignores, until the script calls
            // End_QuestScript.
            return true;
        }

        // For non-zero steps the speech lines come from the sub quest. Null means this step has no
        // lines.
        this.monster_speechs = quest_data.GetMonsterSpeech(m_step);
        if (null == this.monster_speechs)
        {
            return false;
        }

        this.monster_speech_quest_sub_data = quest_data;

        if(m_step == 0)
        {
            this.step = Step.MonsterSpeech;

            UI_MultiMonsterCondition.instance.Hide();
        }

        // Shows the bubble without changing step, so the battle keeps running while it is visible.
        UI_MonsterSpeech.instance.Show(this.speech_monster, this.monster_speechs, m_step);

        return true;
    }
    
    /// <summary>
    /// Only the end of step 0 restores the battle UI and starts selection. Later speech steps need
    /// no resume.
    /// </summary>
    public void OnMonsterSpeechEnd(int m_step)
    {
        if (m_step == 0)
        {
            UI_SelectSkill.instance.Show(false);

            UI_FieldCondition.instance.Show();

            if (this.battle_context.battle_mode == FieldBattleMode.PVP)
            {
                UI_FieldCondition_OpponentPC.instance_opponent_pc.Show();
            }
            else
            {
                UI_MonsterCondition.instance.Show();
                UI_MultiMonsterCondition.instance.Show();
            }

            this.Start_SelectSkill();
        }

    }

    protected void Process_MonsterSpeech()
    {
    }

    /// <summary>
    /// Used when the player's status effects skip its turn. It advances turns and monster cool
    /// times, then after 0.2 seconds lets the monsters act through Start_Defense.
    /// </summary>
    protected void Start_TurnOver()
    {
        this.UpdateTurn();
        this.ProceedMobAttackCoolTime();

        if (this.cur_pc.char_data.StatusEffects.HasStatusEffectsAttackTurnOver())
        {
            // The skill UI turn display is refreshed only when the attack-turn-over effect is
            // active.
            UI_SelectSkill.instance.UpdateTurns();
        }

        this.step = Step.TurnOver;
        this.step_end_time = Time.time + 0.2f;
    }

    protected void Process_TurnOver()
    {
        if (Time.time >= this.step_end_time)
        {
            this.Start_Defense();
        }
    }

    /// <summary>
    /// Main turn hub, called after nearly every action. It settles deaths, squad clears and
    /// challenge events, counts the player turn, then either skips it for status effects, enters
    /// the PC death flow, or opens the skill UI.
    /// </summary>
    protected void Start_SelectSkill()
    {
        if(this.GetBattleMode() == FieldBattleMode.PVP)
        {            
            // The opponent's death is checked first, so if both sides died in the same exchange
            // the round goes to the local player.
            if (this.pvp_opponent_pc.IsDead())
            {
                this.UpdateTurn();
                this.Start_RoundEnd(this.pvp_opponent_pc);
                return;
            }
            if (this.cur_pc.IsDead())
            {
                this.UpdateTurn();
                this.Start_RoundEnd(this.cur_pc);
                return;
            }

            if( this.pvp_opponent_pc.IsDead() == false )
            {
                // Refreshes the series display against the opponent's data before the player
                // picks.
                UI_SelectSkill.instance.RefreshSeriesState(this.pvp_opponent_pc.char_data);
            }
        }
        else
        {
            
            // Adds any pending challenge score before the checks below.
            this.AccumulateChallengeModeScore();

            if (null != this.cur_target_monster && this.cur_target_monster.IsDead())
            {
                // A dead target passes to the next living monster. If none is left, the squad is
                // cleared.
                if (false == this.TargetNextMonster())
                {
                    this.UpdateTurn();

                    if (FieldBattleMode.Challenge == this.battle_context.battle_mode)
                    {
                        bool b_going_to_disappear = false;
                        // A challenge squad disappears when its lone monster was killed this
                        // action, or when every member of a larger squad is dead. It then
                        // resurrects instead of ending the sequence.
                        if (this.cur_squad.monsters.Length == 1 && challenge_mode_single_attack.is_dead)
                        {
                            b_going_to_disappear = true;
                        }
                        else if (this.cur_squad.monsters.Length > 1 && this.cur_squad.GetAliveMonsterCount() == 0)
                        {
                            b_going_to_disappear = true;
                        }

                        if (b_going_to_disappear)
                        {
                            // A pending double turn is used up with an extra turn update, so it
                            // does not carry into the resurrected wave.
                            if (this.double_turned)
                            {
                                this.UpdateTurn();
                                this.double_turned = false;
                            }
                            this.Start_MonsterResurrect(this.cur_target_monster);
                            challenge_mode_single_attack.Clear();

							// With the battle-record patch, the run's record is sent and cleared
							// each time a challenge wave is beaten.
							if (VersionConfig.IsPatchApplied("challenge_mode_battle_record"))
							{
								Debug.LogWarning("<<< send challenge mode battle record >>>");
								GarriNexSandBox.instance.SendChallengeModeBattleRecordReq();
								this.game_user.BattleRecorder.Clear();
							}
							else
							{
								Debug.LogWarning("<<< WTF >>>");
							}

                            // The recorder sequence advances for each resurrected wave, so later
                            // records are numbered after it.
                            this.game_user.BattleRecorder.Sequence = this.game_user.BattleRecorder.Sequence + 1;
                            return;
                        }
                    }

                    // Outside challenge, a cleared squad finishes this sequence through
                    // Start_TurnEnd.
                    this.StartCoroutine(this.Start_TurnEnd());
                    return;
                }
            }else{
                if (GarriNex.SandBox.VersionConfig.IsPatchApplied("new_challenge_mode"))
                {
                    if( this.battle_context.battle_mode == FieldBattleMode.Challenge )
                    {
                        UI_MonsterCondition.instance.SetEventSkillInfo(this.remain_event_turn);
                        // When the countdown has reached 0 and the target is in its Normal state,
                        // the rage animation and the target's event skill start.
                        if (remain_event_turn <= 0 && cur_target_monster.GetState() == FieldMonster.State.Normal)
                        {
                            Start_MonsterRage(cur_target_monster);
                            cur_target_monster.PerformEventSkill();
                        }
                    }
                }
            }
        }
        

        // When status effects skip the player's turn, the turn still counts and the flow jumps to
        // TurnOver, so the monsters act without a player action.
        if (this.cur_pc.char_data.StatusEffects.HasStatusEffectsTurnOver())
        {
            if (this.GetBattleMode() == FieldBattleMode.PVP)
            {
                // In PVP a turn is counted only when the local player opened the round, so each
                // full exchange counts once.
                if (this.pvp_round_first_attacker == this.cur_pc)
                {                    
                    this.battle_turn_count++;
                    this.battle_turn_all_count++;                    
                }
            }
            else
            {
                this.battle_turn_count++;
                this.battle_turn_all_count++;
                // Each counted non-PVP turn lowers the event countdown, clamped at 0.
                this.remain_event_turn = System.Math.Max(0, this.remain_event_turn - 1);
            }

            this.Start_TurnOver();
        }
        else
        {
            // A dead PC goes to the death flow instead of skill selection.
            if (this.cur_pc.IsDead())
            {
                this.Start_PCDead();
            }
            else
            {
                if (this.GetBattleMode() == FieldBattleMode.PVP)
                {
                    if (this.pvp_round_first_attacker == this.cur_pc)
                    {
                        this.battle_turn_count++;
                        this.battle_turn_all_count++;                        
                    }
                }
                else
                {
                    this.battle_turn_count++;
                    this.battle_turn_all_count++;
                    this.remain_event_turn = System.Math.Max(0, this.remain_event_turn - 1);
                }

                // Clears the challenge tally and hands control to the skill UI, which later calls
                // End_SelectSkill.
                this.challenge_mode_single_attack.Clear();

                this.step = Step.SelectSkill;
                UI_SelectSkill.instance.Start_SelectBegin();
            }
        }
    }

    /// <summary>
    /// Called by the skill UI once a choice is confirmed. A selected guardian takes the guardian
    /// attack path, otherwise the player attacks, possibly as a critical.
    /// </summary>
    public void End_SelectSkill()
    {
        this.attack_skill_index = 0;

        if (null != UI_SelectSkill.instance.GetSelectedGuardian())
        {
            this.Start_AttackGuardian();
        }
        else
        {
            this.CheckCritical_n_Attack();
        }
    }
    
    protected void Process_SelectSkill()
    {
    }

    /// <summary>
    /// Works out the attack result before any animation through Prepare_Attack, then reads the
    /// target's entry by ObjName. It flags a double turn and routes to Critical when the hit is
    /// critical.
    /// </summary>
    public void CheckCritical_n_Attack()
    {
        SkillActive skill = UI_SelectSkill.instance.GetSelectedSkill();

        UI_SelectSkill.instance.SetUseSkill(true, false);

        AttackResult ar = null;
        if (this.GetBattleMode() == FieldBattleMode.PVP)
        {
            ar = this.cur_pc.Prepare_Attack(skill, this.pvp_opponent_pc.char_data, this.battle_turn_count);
        }
        else
        {
            ar = this.cur_pc.Prepare_Attack(skill, this.cur_target_monster.GetBattleMonsterInfo(), this.battle_turn_count);
        }

        AttackResultSub ars = null;
        if (this.GetBattleMode() == FieldBattleMode.PVP)
        {
            ars = ar.Get(this.pvp_opponent_pc.char_data.ObjName);
        }
        else
        {
            ars = ar.Get(this.cur_target_monster.GetBattleMonsterInfo().ObjName);
        }

        // With no entry for the target, the plain attack runs without counting it in
        // attack_seq_per_sequence.
        if (null != ars)
        {
            if (ars.v.DoubleTurn)
            {
                this.double_turned = true;
            }

            this.attack_seq_per_sequence++;
            if (ars.v.Critical)
                this.Start_Critical();
            else
                this.Start_Attack();
        }
        else
        {
            this.Start_Attack();
        }
    }

    /// <summary>
    /// The critical lead-in lasts as long as the PC's critical animation. The main camera blacks
    /// out the background, and Process_Critical undoes that.
    /// </summary>
    public void Start_Critical()
    {
        this.step = Step.Critical;
        
        if(this.GetBattleMode() == FieldBattleMode.PVP)
        {
            this.step_end_time = Time.time + this.cur_pc.Start_Critical(this.pvp_opponent_pc.char_data);
        }
        else
        {
            this.step_end_time = Time.time + this.cur_pc.Start_Critical(this.cur_target_monster.GetBattleMonsterInfo());
        }

        Effect_BasicParam.Spawn(Resources.Load("etc/ui/ui_critical", typeof(GameObject)) as GameObject,
            FieldCamera.instance.ui_root, FieldCamera.instance.ui_root, null);

        Camera.main.SendMessage("Start_BgBlackOut");//in 
    }

    /// <summary>
    /// After the critical lead-in ends, the blackout is removed and the actual attack starts.
    /// </summary>
    protected void Process_Critical()
    {
        if (Time.time >= this.step_end_time)
        {
            Camera.main.SendMessage("End_BgBlackOut");//out
            this.Start_Attack();
        }
    }

    /// <summary>
    /// Starts the player's attack with the skill chosen in the UI and sets the Attack deadline from
    /// its duration. wait_friend_attack stays true until OnEvent_Hit sees the final hit.
    /// </summary>
    public void Start_Attack()
    {
        this.wait_friend_attack = true;
        
        float sec = 0;

        SkillActive skill;
        int seq_per_sequence = 1;

        skill = UI_SelectSkill.instance.GetSelectedSkill();
        if (this.GetBattleMode() == FieldBattleMode.PVP)
        {
            sec = this.cur_pc.Start_Attack(skill, this.pvp_opponent_pc.char_data);
        }
        else
        {
            sec = this.cur_pc.Start_Attack(skill, this.cur_target_monster.GetBattleMonsterInfo());
        }

        this.step = Step.Attack;
        this.step_end_time = Time.time + sec;

        if (seq_per_sequence >= 3)
        {
            Camera.main.SendMessage("Start_BgBlackOut");
        }

        // The friend follow-up starts alongside and gets the PC's current attack result, so it can
        // tell whether the target will die.
        this.StartCoroutine(this.Start_FriendAttack(this.cur_pc.GetCurrentAttackResult()));
    }

    /// <summary>
    /// Finds the field guardian whose info is the same object the UI selected, then runs its attack
    /// with the skill chosen alongside it.
    /// </summary>
    public void Start_AttackGuardian()
    {
        this.wait_friend_attack = true;

        float sec = 0;

        Guardian selected_guardian = UI_SelectSkill.instance.GetSelectedGuardian();
        SkillActive followed_skill = UI_SelectSkill.instance.GetSelectedSkill();

        UI_SelectSkill.instance.SetUseSkill(true, false);
        this.cur_attack_guardian = null;

        foreach (FieldGuardian it in this.guardians)
        {
            if (it.GetGuardianInfo() == selected_guardian)
            {
                this.cur_attack_guardian = it;
                break;
            }
        }

        if (this.GetBattleMode() == FieldBattleMode.PVP)
        {
            sec = this.cur_attack_guardian.Start_Attack(followed_skill, this.pvp_opponent_pc.char_data);
        }
        else
        {
            sec = this.cur_attack_guardian.Start_Attack(followed_skill, this.cur_target_monster.GetBattleMonsterInfo());
        }

        this.step = Step.AttackGuardian;
        this.step_end_time = Time.time + sec;

        this.StartCoroutine(this.Start_FriendAttack(this.cur_attack_guardian.GetCurrentAttackResult()));
    }

    /// <summary>
    /// False while the target is dead or the action camera is active. Otherwise the PC decides
    /// whether its attack can be cut short.
    /// </summary>
    protected bool IsEarlyAttackEnd()
    {
        if (this.cur_target_monster.IsDead())
        {
            return false;
        }

        if (FieldCamera.instance.IsActionCamera())
        {
            return false;
        }

        return this.cur_pc.IsEarlyAttackEnd();
    }

    /// <summary>
    /// Picks the first other living monster in squad order. Returns false when none is left.
    /// </summary>
    protected bool TargetNextMonster()
    {
        foreach (FieldMonster it in this.cur_squad.monsters)
        {
            if (it == this.cur_target_monster)
            {
                continue;
            }

            if (it.IsDead() == false)
            {                
                this.ChangeTargetMonster(it);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Dead monsters are skipped, so a squad whose living members all report turn over, or whose
    /// members are all dead, returns true. A null squad returns false.
    /// </summary>
    protected bool CheckAllMonsterTurnOver()
    {
        if (null == this.cur_squad)
            return false;

        bool all_turn_over = true;

        foreach (FieldMonster monster in this.cur_squad.monsters)
        {
            if (monster.IsDead())
                continue;

            if (monster.IsTurnOver() == false)
            {
                all_turn_over = false;
                break;
            }
        }

        return all_turn_over;
    }

    /// <summary>
    /// The step ends only when both the player's attack and any friend follow-up have finished.
    /// </summary>
    protected void Process_Attack()
    {
        if (this.cur_pc.IsAttackEnd() && this.Check_FriendAttackEnd())
        {
            this.End_Attack();
        }
    }

    /// <summary>
    /// Same wait as Process_Attack, but for the attacking guardian.
    /// </summary>
    protected void Process_AttackGuardian()
    {
        if (this.cur_attack_guardian.IsAttackEnd() && this.Check_FriendAttackEnd())
        {
            this.End_Attack();
        }
    }

    /// <summary>
    /// Only challenge mode scores. The level comes from the last non-null monster among slots 1 to
    /// 3.
    /// </summary>
    protected void AccumulateChallengeModeScore()
    {
        if (this.battle_context.battle_mode != FieldBattleMode.Challenge) { return; }
        
        BattleMonsterInfo bmi = null;
        for (int i = 0; i < 3; i++)
        {
            FieldMonster m = GetMonsterAtCurSquad(i + 1);
            if (null == m)
            {
                continue;
            }

            bmi = m.GetBattleMonsterInfo();
        }

        if (null == bmi) { return; }

        // Score grows with monster level. For example, a tally of 100, level 10 and scale 0.05
        // adds 100 × (10 × 0.05 + 1) = 150.
        int add_score = (int)((float)this.challenge_mode_single_attack.score * (((float)bmi.Level * this.challenge_mode_score_scale) + 1));
        this.battle_context.ChallengeModeScore += add_score;
    }

    /// <summary>
    /// Closes a player or guardian action. It advances turns, then by mode handles kills (challenge
    /// resurrection, PVP round end, squad clear). It then gives a double turn, lets the monsters or
    /// opponent act, or loops back to selection.
    /// </summary>
    protected void End_Attack()
    {
		// With no friend follow-up this action, the friend skill turns in the UI are advanced.
		if (-1 == this.friend_attack_type)
		{
			UI_SelectSkill.instance.UpdateTurn_FriendSkills();
		}
        Camera.main.SendMessage("End_BgBlackOut"); 
        UI_SelectSkill.instance.SetUseSkill(false, false);
        
        this.attack_skill_index++;

        // Monster cool times tick only on an action that does not grant a double turn, so the
        // bonus action costs the monsters nothing.
        if (!this.double_turned)
        {
            this.ProceedMobAttackCoolTime();
        }

        this.UpdateTurn();

        if (this.GetBattleMode() == FieldBattleMode.Challenge)
        {
            this.AccumulateChallengeModeScore();

            if (challenge_mode_single_attack.is_dead)
            {
                if (this.double_turned)
                {
                    this.UpdateTurn();
                    this.double_turned = false;
                }

                bool b_going_to_disappear = false;

                // A one-monster challenge squad counts as beaten as soon as its monster dies this
                // action.
                if (this.cur_squad.monsters.Length == 1)
                {
                    b_going_to_disappear = true;
                }
                else if (this.cur_squad.monsters.Length > 1 && this.cur_squad.GetAliveMonsterCount() == 0)
                {
                    b_going_to_disappear = true;
                }

                if (b_going_to_disappear)
                {
                    this.Start_MonsterResurrect(this.cur_target_monster);
                    challenge_mode_single_attack.Clear();


					if (VersionConfig.IsPatchApplied("challenge_mode_battle_record"))
					{
						Debug.LogWarning("<<< send challenge mode battle record >>>");
						GarriNexSandBox.instance.SendChallengeModeBattleRecordReq();
						this.game_user.BattleRecorder.Clear();
					}
					else
					{
						Debug.LogWarning("<<< WTF >>>");
					}

                    this.game_user.BattleRecorder.Sequence = this.game_user.BattleRecorder.Sequence + 1;

                    return;
                }
            }
            this.challenge_mode_single_attack.Clear();
            
        }
        else if (this.GetBattleMode() == FieldBattleMode.PVP)
        {            
            if(this.pvp_opponent_pc.IsDead())
            {
                this.double_turned = false;
                this.Start_RoundEnd(this.pvp_opponent_pc);
                return;
            }
        }
        else
        {
            if (this.cur_target_monster.IsDead())
            {
                if (false == this.TargetNextMonster())
                {
                    this.double_turned = false;
                    this.StartCoroutine(this.Start_TurnEnd());
                    return;
                }
            }
        }

        // A double turn spends one extra turn update and shows its effect, then returns straight
        // to selection, skipping the monster or opponent phase.
        if (this.double_turned)
        {
            this.UpdateTurn();

            this.SpawnEffect_DoubleTurn();

            this.double_turned = false;

            if (this.GetBattleMode() == FieldBattleMode.PVP)
            {
                // In PVP the bonus action counts a turn only when the opponent opened the round,
                // mirroring the counting in Start_SelectSkill.
                if(this.pvp_round_first_attacker == this.pvp_opponent_pc)
                {
                    this.battle_turn_count++;
                    this.battle_turn_all_count++;
                }                
            }

            this.Start_SelectSkill();
        }
        else
        {
            if (this.GetBattleMode() == FieldBattleMode.PVP)
            {
                this.Start_WaitOpponentSelect();
            }
            else
            {
                // When every living monster is still in turn-over, the defense phase is skipped
                // and the player acts again after a turn update.
                if (this.CheckAllMonsterTurnOver())
                {
                    this.UpdateTurn();
                    this.Start_SelectSkill();
                }
                else
                {
                    this.Start_Defense();
                }
            }
        }
        
    }

    /// <summary>
    /// Advances per-turn state for the player, every guardian, and either the opponent side or the
    /// living monsters of the current squad.
    /// </summary>
    protected void UpdateTurn()
    {
        this.cur_pc.UpdateTurn();

        foreach (FieldGuardian it in this.guardians)
        {
            it.UpdateTurn();
        }

        if (this.GetBattleMode() == FieldBattleMode.PVP)
        {
            this.pvp_opponent_pc.UpdateTurn();
            foreach (FieldGuardian it in this.pvp_opponent_guardians)
            {
                it.UpdateTurn();
            }
        }
        else
        {
            foreach (FieldMonster it in this.cur_squad.monsters)
            {
                if (it.IsDead())
                {
                    continue;
                }

                it.UpdateTurn();
            }
        }


    }

    /// <summary>
    /// Living monsters whose attack countdown has reached 0 or less attack this phase.
    /// </summary>
    protected FieldMonster[] GetNextAttackMonsters()
    {
        List<FieldMonster> monsters = new List<FieldMonster>();

        foreach (FieldMonster it in this.cur_squad.monsters)
        {
            if (it.IsDead())
            {
                continue;
            }

            if (it.GetBattleMonsterInfo().RemainAttackTurn > 0)
            {
                continue;
            }

            monsters.Add(it);
        }

        return monsters.ToArray();
    }

    /// <summary>
    /// Lowers each living monster's attack countdown by one step, except for monsters whose status
    /// effects skip the attack turn.
    /// </summary>
    protected void ProceedMobAttackCoolTime()
    {
		if (null == this.cur_squad) { return; }

        foreach (FieldMonster m in this.cur_squad.monsters)
        {
			if (m.GetBattleMonsterInfo().StatusEffects.HasStatusEffectsAttackTurnOver())
			{
				continue;
			}


            if (m.IsDead())
            {
                continue;
            }

            m.GetBattleMonsterInfo().ProceedAttackTurn();
        }
    }

    /// <summary>
    /// Lets ready monsters attack. In PVP it hands over to the opponent instead. With no ready
    /// attacker, it updates the turn and returns to selection.
    /// </summary>
    protected virtual void Start_Defense()
    {
        if (this.GetBattleMode() == FieldBattleMode.PVP)
        {
            this.Start_WaitOpponentSelect();
            return;
        }
        
        this.cur_attack_monsters = this.GetNextAttackMonsters();

        if (this.cur_attack_monsters.Length <= 0)
        {
            this.UpdateTurn();
            this.Start_SelectSkill();
            return;
        }

        this.step = Step.Defense;
        // A 100-second placeholder stops Process_Defense from judging the phase until
        // Start_MonsterAttack has launched every attacker and set the real deadline.
        this.step_end_time = Time.time + 100;

        // Start attack
        this.StartCoroutine(this.Start_MonsterAttack(cur_attack_monsters));
    }

    /// <summary>
    /// Launches attackers 0.5 seconds apart and waits after each one. With three attackers, the
    /// real deadline is set about 1.5 seconds in, plus 0.1 seconds.
    /// </summary>
    protected IEnumerator Start_MonsterAttack(FieldMonster[] ms)
    {
        foreach (FieldMonster m in ms)
        {
            m.Start_Attack(this.cur_pc, this.battle_turn_count);
            
            yield return new WaitForSeconds(0.5f);
        }

        this.step_end_time = Time.time + 0.1f;
    }

    /// <summary>
    /// After the deadline, attackers that have finished choose their next skill and stand. The
    /// phase ends once none is still in its Attack step; the PC then dies or selects again.
    /// </summary>
    protected void Process_Defense()
    {
        if (Time.time < this.step_end_time)
        {
            return;
        }

        bool turn_end = true;

        foreach (FieldMonster m in this.cur_attack_monsters)
        {
            if (m.IsAttackEnd())
            {
                m.GetBattleMonsterInfo().ReserveNextAttackSkill();
                m.Start_Stand();
            }
            else if (m.GetStep() == FieldMonster.Step.Attack)
            {
                turn_end = false;
            }
        }

        if (turn_end)
        {
            this.UpdateTurn();

            if (this.cur_pc.IsDead())
            {
                this.Start_PCDead();
            }
            else
            {
                this.Start_SelectSkill();
            }
        }
    }
    
    /// <summary>
    /// Marks the current sequence cleared and either ends the battle or prepares the next squad.
    /// PVP ignores it.
    /// </summary>
    protected IEnumerator Start_TurnEnd()
    {
        if (this.GetBattleMode() == FieldBattleMode.PVP)
        {
            yield break;
        }

        this.step = Step.TurnEnd;

        // Does nothing when the index has gone past the number of squads.
        if (this.cur_sequence_index > this.monsters.Count)
        {
            yield break;
        }

        this.battle_context.ClearSequence(this.cur_sequence_index);

        if (this.battle_context.IsFinished())
        {
            // Quest completion is checked before the end-of-battle flow starts.
            UserQuest.Check_n_Complete(101, this.battle_context.map_ref_id, 0);
            this.StartCoroutine(this.Start_EndBattle());
        }
        else
        {
            this.Start_PrepareNextSequence();
        }

        yield break;
    }

    /// <summary>
    /// Raid only. For each slot, damage dealt is the starting value minus the current value,
    /// clamped at 0. For example, start HP 5000 and current 3200 give 1800. The report is sent only
    /// when some slot took damage.
    /// </summary>
    public IEnumerator SendDealtDamage()
    {
        if (this.raid_monster)
        {
            bool send_ready = false;

            for (int i = 0; i < 3; i++)
            {
                FieldMonster raid_fm = this.GetMonsterAtCurSquad(i + 1);
                if (null != raid_fm)
                {
                    int d_hp = (int)this.bd.raid_mob_hp[i] - raid_fm.GetBattleMonsterInfo().Hp;
                    this.bd.dealt_hp[i] = d_hp > 0 ? d_hp : 0;

                    int d_shield = (int)this.bd.raid_mob_shield[i] - raid_fm.GetBattleMonsterInfo().Shield;
                    this.bd.dealt_shield[i] = d_shield > 0 ? d_shield : 0;
                }
                else
                {
                    this.bd.dealt_hp[i] = 0;
                    this.bd.dealt_shield[i] = 0;
                }
            }

            for (int i = 0; i < 3; i++)
            {
                if (this.bd.dealt_hp[i] > 0 || this.bd.dealt_shield[i] > 0)
                {
                    send_ready = true;
                    break;
                }
            }

            if (send_ready)
            {
                JsonDic result = new JsonDic();

                yield return GarriNexSandBox.instance.RaidBattleFinishedReq((int)this.bd.dealt_hp[0], (int)this.bd.dealt_shield[0], (int)this.bd.dealt_hp[1], (int)this.bd.dealt_shield[1], (int)this.bd.dealt_hp[2], (int)this.bd.dealt_shield[2], result);

                // The raid report is logged with the "win" label and the context's experience,
                // gold and loot.
                EventDesc desc = EventDescBuilder_Battle.CreateBattleFinished(this.ref_map_data, UI_SelectBattleEnv.instance.IsAutoSelect, "win", this.cur_sequence_index, this.GetBattleTurnAllCount(), (int)(this.battle_context.PcExpNew - this.battle_context.PcExpOld), (int)this.battle_context.GainGold, 0, this.battle_context.GetLootedItems());
                UserDataAnalyzer.GetInstance().LogEvent(this.game_user, desc);
            }
        }
    }

    /// <summary>
    /// Challenge only: submits the accumulated score. With the new mode it turns the response into
    /// reward lists for the result screen, and it logs the finish event.
    /// </summary>
    public IEnumerator SendChallengeModeScore()
    {
        if (this.battle_context.battle_mode != FieldBattleMode.Challenge)
        {
            yield break;
        }

        JsonDic result = new JsonDic();

        if (VersionConfig.IsPatchApplied("new_challenge_mode"))
        {
            yield return GarriNexSandBox.instance.NewChallengeModeBattleFinishedReq(this.battle_context.ChallengeModeScore, result);

            if (result.GetString("result") == "ok")
            {
                PlayerCharacter pc = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
                if (null == pc)
                {
                    yield break;
                }

                PcInventory pc_inventory = pc.GetInventory();
                if (null == pc_inventory)
                {
                    yield break;
                }

                int score = result.GetInt("score");
                int best_score = result.GetInt("best_score");
                int gold_to_score = result.GetInt("gold_to_score");
                int cash_to_score = result.GetInt("cash_to_score");
                int friendship_point_to_score = result.GetInt("friendship_point_to_score");
                int gold_to_best_score = 0;
                int cash_to_best_score = 0;
                int friendship_point_to_best_score = 0;

                List<GameItem> list_score = new List<GameItem>();
                List<GameItem> list_best = new List<GameItem>();

                // Score rewards read each item's count from "count". Best-score rewards below read
                // "item_count". Items not found in the inventory are logged and skipped.
                List<object> reward_item_count_to_score = result.GetArray("reward_item_count_to_score");
                foreach (JsonDic dic in reward_item_count_to_score)
                {
                    long item_uid = dic.GetLong("item_uid");
                    GameItem gi = pc_inventory.FindItemByUid(item_uid);
                    if (null == gi)
                    {
                        Debug.LogError("item not found.");
                        continue;
                    }

                    int count = dic.GetInt("count");
                    GameItem g = new GameItem();
                    g.Parse(gi, count);
                    list_score.Add(g);
                }

                // Best-score rewards are read only when the response reports a grade update.
                // Otherwise their amounts stay 0 and the list stays empty.
                bool grade_updated = result.GetBool("grade_updated");
                if (grade_updated)
                {
                    List<object> reward_item_count_to_best_score = result.GetArray("reward_item_count_to_best_score");
                    gold_to_best_score = result.GetInt("gold_to_best_score");
                    cash_to_best_score = result.GetInt("cash_to_best_score");
                    friendship_point_to_best_score = result.GetInt("friendship_point_to_best_score");

                    foreach (JsonDic dic in reward_item_count_to_best_score)
                    {
                        long item_uid = dic.GetLong("item_uid");
                        GameItem gi = pc_inventory.FindItemByUid(item_uid);
                        if (null == gi)
                        {
                            Debug.LogError("item not found.");
                            continue;
                        }

                        int count = dic.GetInt("item_count");
                        GameItem g = new GameItem();
                        g.Parse(gi, count);
                        list_best.Add(g);
                    }
                }

                UI_BattleResult.instance.result_challenge.SetRewardInfo(score, best_score, gold_to_score, cash_to_score, friendship_point_to_score, gold_to_best_score, cash_to_best_score, friendship_point_to_best_score, list_score.ToArray(), list_best.ToArray());
            }
        }
        else
        {
            yield return GarriNexSandBox.instance.ChallengeModeBattleFinishedReq(this.battle_context.ChallengeModeScore, result);
        }

        // The analytics event is logged whether or not the score request returned ok.
        EventDesc desc = EventDescBuilder_Battle.CreateBattleFinished(this.ref_map_data, UI_SelectBattleEnv.instance.IsAutoSelect, "win", this.cur_sequence_index, this.GetBattleTurnAllCount(), (int)(this.battle_context.PcExpNew - this.battle_context.PcExpOld), (int)this.battle_context.GainGold, 0, this.battle_context.GetLootedItems());
        UserDataAnalyzer.GetInstance().LogEvent(this.game_user, desc);
    }

    /// <summary>
    /// Handles giving up from the leave dialog. False does nothing. True restores normal time
    /// scale, stops the music and, by mode, reports progress or abandons before leaving the field.
    /// </summary>
    public IEnumerator LeaveField_Result(bool bLeave)
    {
        if (true == bLeave)
        {
            Time.timeScale = 1;

            TelteLor.Audio.BGMModule.Stop(0.1f);
            TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/effect_battle_area_field_give_up");

            // Challenge and raid still submit damage and score. Raid then returns to town, while
            // challenge shows the result screen.
            if (FieldBattleMode.Challenge == this.battle_context.battle_mode || FieldBattleMode.Raid == this.battle_context.battle_mode)
            {
                this.step = Step.EndBattle;

                UI_FieldCondition.instance.Hide();
                UI_SelectSkill.instance.Hide();
                UI_MultiMonsterCondition.instance.Hide();
                UI_MonsterCondition.instance.Hide();

                if (this.battle_context.battle_mode == FieldBattleMode.PVP)
                {
                    UI_FieldCondition_OpponentPC.instance_opponent_pc.Hide();
                }

                yield return this.StartCoroutine(this.SendDealtDamage());
                yield return this.StartCoroutine(this.SendChallengeModeScore());

                if (FieldBattleMode.Raid == this.battle_context.battle_mode)
                {
                    yield return this.End_EndBattle(EndBattleType.Town);
                }
                else
                {
                    UI_BattleResult.instance.Show(0);
                }
            }
            else if (this.battle_context.battle_mode == FieldBattleMode.PVP)
            {
                this.step = Step.EndBattle;

                UI_FieldCondition.instance.Hide();
                UI_SelectSkill.instance.Hide();
                UI_MultiMonsterCondition.instance.Hide();
                UI_MonsterCondition.instance.Hide();
                if (this.battle_context.battle_mode == FieldBattleMode.PVP)
                {
                    UI_FieldCondition_OpponentPC.instance_opponent_pc.Hide();
                }

                // A friend PVP match returns to the square without contacting the server. A ranked
                // match is abandoned first, then returns to the pub.
                if (this.battle_context.friend_battle)
                {
                    EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Square);
                }
                else
                {
                    JsonDic result = new JsonDic();
                    yield return GarriNexSandBox.instance.PvpBattleAbandonedReq(result);

                    EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Pub);
                }
            }
            else
            {
                // Normal and event battles are abandoned on the server, then return to the event
                // or map screen. An "abandon" analytics event is logged.
                JsonDic result = new JsonDic();

                if (this.battle_context.battle_mode == FieldBattleMode.Event)
                {
                    yield return GarriNexSandBox.instance.FieldBattleAbandonedReq(result);
                    EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Event);
                }
                else
                {
                    yield return GarriNexSandBox.instance.FieldBattleAbandonedReq(result);
                    EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Map);
                }

                //----------------------------------------------------------------
                EventDesc desc = EventDescBuilder_Battle.CreateBattleFinished(this.ref_map_data, UI_SelectBattleEnv.instance.IsAutoSelect, "abandon", this.cur_sequence_index, this.GetBattleTurnAllCount(), 0, 0, 0, null);
                UserDataAnalyzer.GetInstance().LogEvent(this.game_user, desc);
            }
        }
    }

    protected void Process_TurnEnd()
    {
        if (InputModule.layer > 0)
            return;
    }

	/// <summary>
	/// Victory flow. It closes the battle UI, sends the finish request (or fakes ok for raid and
	/// challenge), logs clear analytics, plays victory poses, submits raid and challenge reports,
	/// and shows the result screen. Step is set to EndBattle on every path.
	/// </summary>
	private IEnumerator Start_EndBattle()
	{
		UI_FieldCondition.instance.Hide();
        UI_SelectSkill.instance.Hide();
		UI_MultiMonsterCondition.instance.Hide();
		UI_MonsterCondition.instance.Hide();
		
		if (this.battle_context.battle_mode == FieldBattleMode.PVP)
		{
            UI_FieldCondition_OpponentPC.instance_opponent_pc.Hide();
		}

        int received_event_shop = 0;

        GarriNex.SandBox.UserEventShop event_shop = GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetUserEventShop();
        // Event shop list taken before finishing, so an event unlocked by this clear can be told
        // apart afterwards.
        List<int> cur_event_list = event_shop.GetCurrentEventList();

        PlayerCharacter pc_data = FieldControl.instance.GetMainPC().char_data;

        {
            JsonDic result = new JsonDic();

            if(this.raid_monster || GarriNex.SandBox.FieldBattleMode.Challenge == this.battle_context.battle_mode)
            {
                result.Add("result", "ok");
            }
            else
            {
                // With the goblin_shop patch and an open rare shop, a tip is queued for after the
                // battle.
                if (VersionConfig.IsPatchApplied("goblin_shop") && pc_data.GetGoblinShop().GetRareShop() != null && pc_data.GetGoblinShop().GetRareShop().isOpend())
                {
                    GarriNexSandBox.instance.GetGameUserInfo().TipProcess = (int)TipProcess.TipProcess_OpenGoblinShopRare;
                }

                yield return GarriNexSandBox.instance.FieldBattleFinishedReq(this.GetBattleTurnAllCount(), result);
                if (result.GetString("result") == "ok")
                {
                    if (VersionConfig.IsPatchApplied("stage_trophy"))
                    {
                        // Only field maps take the trophy count from the response.
                        if (this.ref_map_data.map_type == Map.MapTypeEnum.FieldMap || this.ref_map_data.map_type == Map.MapTypeEnum.FieldMapEpic)
                        {
                            this.current_trophy_count = result.GetInt("stage_trophy_count");
                            instance.battle_context.PostBuildTrophyValue(this.current_trophy_count);
                        }
                    }

                  

                    EventDesc desc = EventDescBuilder_Battle.CreateBattleFinished(this.ref_map_data, UI_SelectBattleEnv.instance.IsAutoSelect, "win", this.cur_sequence_index, this.GetBattleTurnAllCount(), (int)(this.battle_context.PcExpNew - this.battle_context.PcExpOld), (int)this.battle_context.GainGold, this.current_trophy_count, this.battle_context.GetLootedItems());
                    UserDataAnalyzer.GetInstance().LogEvent(this.game_user, desc);
                }
            }

            // A non-ok result skips the victory and shows an internal error popup.
            if( result.GetString("result") == "ok" )
            {
                switch( this.battle_context.battle_mode )
                {
                case GarriNex.SandBox.FieldBattleMode.Normal:
                    GA_GarriNexEvent.WriteEvent_StageClear( BattleType.Regular, battle_context.ref_map_data.season_id, this.ref_map_data.floor, this.ref_map_data.stage, pc_data.Level );
                    break;
                case GarriNex.SandBox.FieldBattleMode.Event:
                    // Event clears are logged under a sub type chosen by map type, floor and
                    // season. Event maps matching none of these are not logged.
                    if( this.battle_context.ref_map_data.map_type == (int)RefMap.Type.Event &&
                        this.battle_context.ref_map_data.floor == 11 )
                    {
                        GA_GarriNexEvent.WriteEvent_StageClear( BattleType.EventGold, 0, 0, this.ref_map_data.stage, pc_data.Level );
                    }
                    else if ( this.battle_context.ref_map_data.map_type == (int)RefMap.Type.Event &&
                              this.battle_context.ref_map_data.floor == 13 )
                    {
                        GA_GarriNexEvent.WriteEvent_StageClear( BattleType.EventItemBox, 0, 0, this.ref_map_data.stage, pc_data.Level );
                    }
                    else if ( this.battle_context.ref_map_data.map_type == 21 )
                    {
                        GA_GarriNexEvent.WriteEvent_StageClear( BattleType.EventTrain, 0, 0, this.ref_map_data.stage, pc_data.Level );
                    }
                    else if ( this.battle_context.ref_map_data.map_type == (int)RefMap.Type.Event &&
                              this.battle_context.ref_map_data.floor == 1 &&
                              this.battle_context.ref_map_data.season_id == 110100)
                    {
                        GA_GarriNexEvent.WriteEvent_StageClear( BattleType.EventAccessory1, 0, 0, this.ref_map_data.stage, pc_data.Level );
                    }
                    else if ( this.battle_context.ref_map_data.map_type == (int)RefMap.Type.Event &&
                              this.battle_context.ref_map_data.floor == 1 &&
                              this.battle_context.ref_map_data.season_id == 120100)
                    {
                        GA_GarriNexEvent.WriteEvent_StageClear( BattleType.EventAccessory2, 0, 0, this.ref_map_data.stage, pc_data.Level );
                    }                    
                    break;
                case GarriNex.SandBox.FieldBattleMode.Raid:
                    GA_GarriNexEvent.WriteEvent_StageClear( BattleType.Raid, 0, 0, 0, pc_data.Level );
                    break;
                case GarriNex.SandBox.FieldBattleMode.Challenge:
                    GA_GarriNexEvent.WriteEvent_StageClear( BattleType.Challenge, 0, 0, 0, pc_data.Level );
                    break;
                }

                
                

                this.cur_pc.Start_Victory();
                // Guardians beyond the number of victory poses on the PC keep their places.
                for (int i = 0; i < this.guardians.Length; i++)
                {
                    if (i >= this.cur_pc.victory_guardian_poses.Length)
                        continue;

                    FieldGuardian g = this.guardians[i];
                    g.Start_Victory(this.cur_pc.victory_guardian_poses[i], Util.IntRandom(0, 10) * 0.1f);
                }

                // Both reports are called for every mode. Each one does nothing outside its own
                // mode.
                yield return this.StartCoroutine(this.SendDealtDamage());                    
                yield return this.StartCoroutine(this.SendChallengeModeScore());
                
                List<int> new_event_list = event_shop.GetCurrentEventList();

                // The first event id that was not in the earlier list is passed to the result
                // screen. 0 means none was unlocked.
                foreach (int event_id in new_event_list)
                {
                    if (cur_event_list.Contains(event_id) == false)
                    {
                        received_event_shop = event_id;
                        break;
                    }
                }

                UI_BattleResult.instance.SetNewEventShop(received_event_shop);

                if( this.battle_context.battle_mode == GarriNex.SandBox.FieldBattleMode.Normal )
                {
					// Normal battles pass the response's "intruded" value to the result screen.
					// Other modes pass 0.
					int intruded = result.GetInt("intruded");
                    UI_BattleResult.instance.Show( intruded ); 
                }
                else
                {
                    UI_BattleResult.instance.Show(0);
                }

                object reward_url = string.Empty;

                // A new-user reward image is shown only when the response carries its URL.
                if (result.TryGetValue("image_url_for_new_user_event", out reward_url) == true)
                {
                    UI_HSPCGP_RewardImage.instance.Show((string)reward_url);
                }
            }
            else
            {
                UI_Popup.Spawn_InternalError(result.GetString("result"));
            }
        }

        {
            this.step = Step.EndBattle;
        }
	}

    /// <summary>
    /// Returns the Coroutine, so callers such as LeaveField_Result can yield until the exit
    /// finishes.
    /// </summary>
    public UnityEngine.Coroutine End_EndBattle(EndBattleType type)
    {
        return this.StartCoroutine(this._End_EndBattle(type));
    }

    /// <summary>
    /// Hides chat, then either changes scene by type and mode or, for Replay, waits for
    /// _StartReplay.
    /// </summary>
    public IEnumerator _End_EndBattle(EndBattleType type)
    {
        UI_Chat.instance.HideChatWnd();

        switch (type)
        {
        case EndBattleType.Town:
            EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Square);
            break;

        case EndBattleType.Map:
            if (this.battle_context.battle_mode == FieldBattleMode.Challenge)
            {
                EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Challenge);
            }
            else if (this.battle_context.battle_mode == FieldBattleMode.Event)
            {
                EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Event);
            }
            else
            {
                EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Map);
            }
            break;

        case EndBattleType.Replay:
            yield return this.StartCoroutine(this._StartReplay());
            break;
        }
    }

    protected void Process_EndBattle()
    {
    }
		
	/// <summary>
	/// Under each root, every child without a CameraAlignAnchor is activated and sent
	/// InitSingleton. Every collider beneath the root, inactive ones included, becomes a trigger.
	/// </summary>
	protected void SetupUISingletons()
	{
		foreach (Transform root in this.ui_roots)
		{
			if (null == root)
			{
				continue;
			}

			foreach (Transform ui in root)
			{
				if (ui.GetComponent<CameraAlignAnchor>() != null)
				{
				}
				else
				{
					ui.gameObject.SetActive(true);
					ui.SendMessage("InitSingleton");
				}

			}

			Collider[] cdrs = root.GetComponentsInChildren<Collider>(true);
			foreach (Collider cld in cdrs)
			{
				cld.isTrigger = true;
			}

		}
	}


	/// <summary>
	/// Sets up the player's battle data, loads its model at pc_pos and registers it. A failed model
	/// load leaves cur_pc and main_pc unset.
	/// </summary>
	private IEnumerator SetupPC(string text_id)
	{
        if (null != EnterToField.instance)
        {
            EnterToField.instance.SetText(MultiLangTable.GetString(text_id));
        }

        PlayerCharacter pc_data = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
        if (null == pc_data)
        {
            yield break;
        }

        // PVP starts the player with the guardians chosen for this match, rather than the standard
        // initialisation.
        if (this.GetBattleMode() == FieldBattleMode.PVP)
        {
			pc_data.InitBattleWithGuardians(this.battle_context.pvp_my_guardians);
        }
        else
        {
	        pc_data.InitBattle();
        }

        AssetLoadResult ar = new AssetLoadResult();
        yield return this.StartCoroutine(FieldPC.CreateModel(pc_data, this.pc_pos, Vector3.zero, ar));
        if (null == ar.obj_result)
        {
            yield break;
        }

        GameObject new_o = ar.obj_result as GameObject;
        this.cur_pc = new_o.GetComponent<FieldPC>();
        this.main_pc = this.cur_pc;
        pc_data.SetFieldPc(this.cur_pc);	
        FieldCamera.instance.SetPC(this.cur_pc);
        // Object ids here: local PC 1, friend PC 2, opponent PC 3, own guardians from 104, friend
        // guardian 207, opponent guardians from 304, and monsters at squad times 100 plus their
        // order. Group A is the player side and group B the enemy side.
        pc_data.ObjGroup = "A";
        pc_data.AssocSeq = 0;
        pc_data.ObjId = 1;
        this.field_battle_object_manager.Add(pc_data.ObjName, pc_data);

        yield return null;
    }

    /// <summary>
    /// Loads the friend PC only when the context carries friend data. It is placed at the friend
    /// anchor and registered as object 2.
    /// </summary>
    private IEnumerator SetupFriendPC(string text_id)
    {
        PlayerCharacter pc_data = this.battle_context.friend_pc_data;
        if (null == pc_data)
        {
            yield break;
        }

        if (null != EnterToField.instance)
        {
            EnterToField.instance.SetText(MultiLangTable.GetString(text_id));
        }
        pc_data.InitBattle();

        AssetLoadResult ar = new AssetLoadResult();
        yield return this.StartCoroutine(FieldPC.CreateModel(pc_data, this.pc_pos_for_friend, Vector3.zero, ar));
        if (null == ar.obj_result)
        {
            yield break;
        }

        GameObject new_o = ar.obj_result as GameObject;
        this.friend_pc = new_o.GetComponent<FieldPC>();
        pc_data.SetFieldPc(this.friend_pc);
        pc_data.ObjGroup = "A";
        pc_data.AssocSeq = 0;
        pc_data.ObjId = 2;
        this.field_battle_object_manager.Add(pc_data.ObjName, pc_data);

        yield return null;
    }

    /// <summary>
    /// Loads the opponent with its match guardians at the opponent anchor. A negative x scale
    /// mirrors it to face the player.
    /// </summary>
    private IEnumerator SetupOpponent_PC(string text_id)
    {
        PlayerCharacter pc_data = this.battle_context.pvp_opponent_pc_data;
        if (null == pc_data)
        {
            yield break;
        }

        if (null != EnterToField.instance)
        {
            EnterToField.instance.SetText(MultiLangTable.GetString(text_id));
        }
        pc_data.InitBattleWithGuardians(this.battle_context.pvp_opponent_guardians);

        AssetLoadResult ar = new AssetLoadResult();
        yield return this.StartCoroutine(FieldPC.CreateModel(pc_data, this.pc_pos_for_pvp_opponent, Vector3.zero, ar));
        if (null == ar.obj_result)
        {
            yield break;
        }

        GameObject new_o = ar.obj_result as GameObject;
        new_o.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        this.pvp_opponent_pc = new_o.GetComponent<FieldPC>();

        pc_data.SetFieldPc(this.pvp_opponent_pc);
        pc_data.ObjGroup = "B";
        pc_data.AssocSeq = 0;
        pc_data.ObjId = 3;
        this.field_battle_object_manager.Add(pc_data.ObjName, pc_data);

        yield return null;
    }

    /// <summary>
    /// Loads the deck guardians and then any friend guardian, places each by anchor offset, and
    /// registers them. All are left hidden for _SpawnGuardianPresent.
    /// </summary>
    private IEnumerator SetupGuardians(string text_id)
    {
        this.friend_guardian = null;

        List<FieldGuardian> g_list = new List<FieldGuardian>();

        int pos_index = 0;

		// The deck is resolved from the guardian ids in the main PC's selected skill set, so
		// main_pc must already exist.
		Guardian[] deck_guardians = UserGuardianSlot.instance.GetListFromDeck(this.main_pc.char_data.GetSkillSelected().GetGuardians().ToArray());

        int obj_id_for_guardian = 4;

        foreach (Guardian g in deck_guardians)
        {
            if (null != g)
            {
                if (null != EnterToField.instance)
                {
                    // The progress text uses the deck slot, for example 2 of 3.
                    EnterToField.instance.SetText(MultiLangTable.GetString(text_id, pos_index + 1, deck_guardians.Length));
                }

                g.InitBattle();
				g.SetOwner(GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter());

                AssetLoadResult ar = new AssetLoadResult();
                yield return this.StartCoroutine(FieldGuardian.CreateGuardian(g, ar));
                if (null != ar.obj_result)
                {
                    FieldGuardian fg = (ar.obj_result as GameObject).GetComponent<FieldGuardian>();
                    // pos_index advances even for empty deck slots, so a guardian keeps its slot's
                    // anchor. With a deck of [g1, null, g3], g3 uses anchor 2 but gets object id
                    // 105, because the id counter only rises on a successful load.
                    fg.diff_from_pc = this.guardian_diff_poses[pos_index];
                    fg.Spawn(this.pc_pos.position + Vector3.zero + fg.diff_from_pc, pos_index);

                    g_list.Add(fg);

                    g.SetFieldGuardian(fg);

                    g.ObjGroup = "A";
                    g.AssocSeq = 0;
                    g.ObjId = 100 + obj_id_for_guardian++;
                    this.field_battle_object_manager.Add(g.ObjName, g);
                }
            }

            pos_index++;
        }

        this.friend_guardian = null;

        Guardian friend_guardian_data = UserGuardianSlot.instance.GetFriendGuardian();

        if (friend_guardian_data != null)
        {
            // With no friend PC, the guardian owner's data becomes its leader holder if it has
            // none, and is initialised without building a series.
            if (this.battle_context.friend_pc_data == null)
            {
                if (this.battle_context.guardian_owner_pc_data.GetSkillSelected().GetLeaderGuardian() == null)
                {
                    this.battle_context.guardian_owner_pc_data.GetSkillSelected().SetSelectedId(4, friend_guardian_data.GuardianUid);
                }

                this.battle_context.guardian_owner_pc_data.InitBattleWithoutBuildSeries(new Guardian[] { friend_guardian_data });
            }

            friend_guardian_data.InitBattle();
            friend_guardian_data.SetOwner(this.battle_context.guardian_owner_pc_data);


            AssetLoadResult ar = new AssetLoadResult();
            yield return this.StartCoroutine(FieldGuardian.CreateGuardian(friend_guardian_data, ar));

            obj_id_for_guardian = 7;
            if (null != ar.obj_result)
            {
                FieldGuardian fg = (ar.obj_result as GameObject).GetComponent<FieldGuardian>();
                // The friend guardian always uses anchor offset 3, with position index 0.
                fg.diff_from_pc = this.guardian_diff_poses[3];
                fg.Spawn(this.pc_pos.position + Vector3.zero + fg.diff_from_pc, 0);

                g_list.Add(fg);

                friend_guardian_data.SetFieldGuardian(fg);

                friend_guardian_data.ObjGroup = "A";
                friend_guardian_data.AssocSeq = 0;
                friend_guardian_data.ObjId = 200 + obj_id_for_guardian++;
                this.field_battle_object_manager.Add(friend_guardian_data.ObjName, friend_guardian_data);

                this.friend_guardian = fg;
            }

        }

        // The array order is deck guardians in load order, then the friend guardian.
        this.guardians = g_list.ToArray();

        foreach (FieldGuardian g in this.guardians)
        {
            g.gameObject.SetActive(false);
        }

        yield return null;
    }

    /// <summary>
    /// Opponent version of guardian setup. Models are placed from the opponent anchor, turned 90
    /// degrees about y and mirrored. Ids start at 304, and all stay hidden until presented.
    /// </summary>
    private IEnumerator SetupOpponent_Guardians(string text_id)
    {
        List<FieldGuardian> g_list = new List<FieldGuardian>();

        Guardian[] deck_guardians = this.battle_context.pvp_opponent_guardians;
        if (null != deck_guardians)
        {
            Debug.LogError("deck_guardians:" + deck_guardians.Length + " pvp_opponent_guardian_diff_poses:" + this.pvp_opponent_guardian_diff_poses.Length);

            int obj_id_for_guardian = 4;
            int pos_index = 0;
            foreach (Guardian g in deck_guardians)
            {
                if (null != g)
                {
                    if (null != EnterToField.instance)
                    {
                        EnterToField.instance.SetText(MultiLangTable.GetString(text_id, pos_index + 1, deck_guardians.Length));
                    }

                    g.InitBattle();
                    g.SetOwner(this.pvp_opponent_pc.char_data);

                    Debug.LogWarning("SetupGuardians() - guardian_uid : " + g.GuardianUid);
                    AssetLoadResult ar = new AssetLoadResult();
                    yield return this.StartCoroutine(FieldGuardian.CreateGuardian(g, ar));
                    if (null != ar.obj_result)
                    {                        
                        FieldGuardian fg = (ar.obj_result as GameObject).GetComponent<FieldGuardian>();
                        // Uses the offsets Awake built only for PVP.
                        fg.diff_from_pc = this.pvp_opponent_guardian_diff_poses[pos_index];
                        fg.Spawn(this.pc_pos_for_pvp_opponent.position + Vector3.zero + fg.diff_from_pc, pos_index);
                        fg.transform.localRotation = Quaternion.Euler(0, 90, 0);
                        fg.transform.localScale = new Vector3(-1, 1, 1);

                        g_list.Add(fg);

                        g.SetFieldGuardian(fg);

                        g.ObjGroup = "B";
                        g.AssocSeq = 0;
                        g.ObjId = 300 + obj_id_for_guardian++;
                        this.field_battle_object_manager.Add(g.ObjName, g);
                    }
                }

                pos_index++;
            }

        }

        this.pvp_opponent_guardians = g_list.ToArray();

        foreach (FieldGuardian g in this.pvp_opponent_guardians)
        {
            g.gameObject.SetActive(false);
        }

        yield return null;
    }

    /// <summary>
    /// Builds one squad per sequence in context order. Each keeps at most three monsters that
    /// loaded, and all are registered under group B.
    /// </summary>
    private IEnumerator SetupMonsters(string text_id)
    {
        // The total across all sequences drives the "current of total" loading text.
        int total_mob_count = 0;
        foreach(BattleContext bt in this.battle_context.battle_context_list.Values)
        {
            total_mob_count += bt.battle_monster_info_dic.Count;
        }

        int cur_squad_id = 0;
        int cur_mob_count = 0;
        foreach (KeyValuePair<int, BattleContext> pr in this.battle_context.battle_context_list)
        {
            cur_squad_id++;

            Squad s = new Squad();
            // A squad counts as last when its key equals the number of sequences, so keys are
            // expected to run from 1 to N.
            s.is_last = (pr.Key == this.battle_context.battle_context_list.Count) ? true : false;

            List<FieldMonster> m_list = new List<FieldMonster>();

            int i = 0;
            int obj_id_for_monster = 0;
            foreach (BattleMonsterInfo bmi in pr.Value.battle_monster_info_dic.Values)
            {
                cur_mob_count++;
                if (null != EnterToField.instance)
                {
                    EnterToField.instance.SetText(MultiLangTable.GetString(text_id, cur_mob_count , total_mob_count));
                }

                bmi.InitBattle();

                AssetLoadResult ar = new AssetLoadResult();
                yield return this.StartCoroutine(FieldMonster.CreateMonster(bmi, false, ar));
                if (null == ar.obj_result)
                {
                    // A failed load is skipped without using a slot, so a later monster can take
                    // the squad's place.
                    continue;
                }

                GameObject new_o = ar.obj_result as GameObject;
                FieldMonster monster = new_o.GetComponent<FieldMonster>();
                m_list.Add(monster);

                i++;
                bmi.SetFieldMonster(monster);

                bmi.ObjGroup = "B";
                bmi.AssocSeq = cur_squad_id;
                // Ids combine the squad order and the position within it. The second squad's
                // monsters get 200, 201 and 202, and AssocSeq holds that order.
                bmi.ObjId = cur_squad_id * 100 + obj_id_for_monster++;
                this.field_battle_object_manager.Add(bmi.ObjName, bmi);

                if (i >= 3)
                    break;
            }
            s.monsters = m_list.ToArray();

            this.monsters.Add(pr.Key, s);
        }

        yield return null;
    }

    protected void Start_GDCEvent()
    {
    }

    protected void Process_GDCEvent()
    {
    }

    /// <summary>
    /// A challenge death ends the run at once: there is no revive, the score is submitted, and the
    /// result screen is shown.
    /// </summary>
    private IEnumerator _ChallengeModeDead()
    {
        this.step = Step.EndBattle;

        UI_FieldCondition.instance.Hide();
        UI_SelectSkill.instance.Hide();
        UI_MultiMonsterCondition.instance.Hide();
        UI_MonsterCondition.instance.Hide();

        if (this.battle_context.battle_mode == FieldBattleMode.PVP)
        {
            UI_FieldCondition_OpponentPC.instance_opponent_pc.Hide();
        }

        yield return this.StartCoroutine(this.SendChallengeModeScore());

        UI_BattleResult.instance.Show(0);
    }

    /// <summary>
    /// Logs the failure analytics by mode. Challenge then goes to its own ending; other modes enter
    /// PCDead and show the death UI.
    /// </summary>
    private void Start_PCDead()
    {
		PlayerCharacter pc_data = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();

        #region Write GA Client Event
        {
            if (this.battle_context.battle_mode == FieldBattleMode.Normal)
            {
                GA_GarriNexEvent.WriteEvent_StageFailure(BattleType.Regular, this.battle_context.ref_map_data.season_id, this.ref_map_data.floor, this.ref_map_data.stage, pc_data.Level);
            }
            else if (this.battle_context.battle_mode == FieldBattleMode.Event)
            {
                if( ref_map_data.map_type == (int)RefMap.Type.Event &&          // floor == 13 이면 item_pouch
                    ref_map_data.floor == 11 )              // floor == 11 이면 gold
                {
                    GA_GarriNexEvent.WriteEvent_StageFailure( BattleType.EventGold, 0, 0, this.ref_map_data.stage, pc_data.Level );
                }
                else if ( ref_map_data.map_type == (int)RefMap.Type.Event &&
                          ref_map_data.floor == 13 )     
                {
                    GA_GarriNexEvent.WriteEvent_StageFailure( BattleType.EventItemBox, 0, 0, this.ref_map_data.stage, pc_data.Level );
                }
                else if ( ref_map_data.map_type == 21 )     // 트레인
                {
                    GA_GarriNexEvent.WriteEvent_StageFailure( BattleType.EventTrain, 0, 0, this.ref_map_data.stage, pc_data.Level );
                }
                else if( ref_map_data.map_type == (int)RefMap.Type.Event && 
                         ref_map_data.floor == 1 && 
                         ref_map_data.season_id == 110100 )
                {
                    GA_GarriNexEvent.WriteEvent_StageFailure( BattleType.EventAccessory1, 0, 0, this.ref_map_data.stage, pc_data.Level );
                }
                else if( ref_map_data.map_type == (int)RefMap.Type.Event && 
                         ref_map_data.floor == 1 && 
                         ref_map_data.season_id == 120100 )
                {
                    GA_GarriNexEvent.WriteEvent_StageFailure( BattleType.EventAccessory2, 0, 0, this.ref_map_data.stage, pc_data.Level );
                }
            }
            else if (this.battle_context.battle_mode == FieldBattleMode.Raid)
            {
                GA_GarriNexEvent.WriteEvent_StageFailure(BattleType.Raid, 0, 0, 0, pc_data.Level);
            }
            else if (this.battle_context.battle_mode == FieldBattleMode.Challenge)
            {
                GA_GarriNexEvent.WriteEvent_StageFailure(BattleType.Challenge, 0, 0, 0, pc_data.Level);
            }
            
        }
        #endregion

        if (FieldBattleMode.Challenge == this.battle_context.battle_mode)
        {
            this.StartCoroutine(this._ChallengeModeDead());
            return;
        }

        this.step = Step.PCDead;

        // A popup that is open is faded out before the death UI appears.
        if (UI_Popup.instance.gameObject.activeSelf)
        {
            UI_Popup.instance.FadeOut();
        }

        UI_Dead.instance.Show();

        // Some map types disable the revive button, leaving only leaving the battle.
        if( ref_map_data.map_type == 21 || ref_map_data.map_type == 31 || (ref_map_data.map_type == (int)RefMap.Type.Event && ref_map_data.monster_ref_id != 0) )
        {
            UI_Dead.instance.SetEnableReviveBtn(false);
        }
    }

    protected void Process_PCDead()
    {
    }

	/// <summary>
	/// Called with the death UI's choice. Revive re-initialises the battle data and resumes
	/// selection. Otherwise it reports, queues tip 1 and leaves, abandoning normal and event
	/// battles with a "lose" analytics event.
	/// </summary>
	private IEnumerator OnEnd_UIDead(bool bRevive)
	{
		if (bRevive)
		{
            this.cur_pc.char_data.InitBattle();
            Effect_BasicParam.Spawn("hppotion_use", AssetType.etc, cur_pc.transform, cur_pc.transform, null);

			this.cur_pc.Start_Revive();
			this.Start_SelectSkill();
		}
		else
		{
            yield return this.StartCoroutine(this.SendDealtDamage());
            yield return this.StartCoroutine(this.SendChallengeModeScore());


            GarriNexSandBox.instance.GetGameUserInfo().TipProcess = 1;

            if( this.raid_monster )
            {
			EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Square);
        	}
        	else if( this.battle_context.battle_mode == FieldBattleMode.Challenge )
        	{
			EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Challenge);
        	}
        	else
        	{
				JsonDic result = new JsonDic();
				
	            if (this.battle_context.battle_mode == FieldBattleMode.Event)
	            {
	                yield return GarriNexSandBox.instance.FieldBattleAbandonedReq(result);
					EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Event);
	            }
	            else
	            {
	                yield return GarriNexSandBox.instance.FieldBattleAbandonedReq(result);
	                EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Map);
	            }

	            //----------------------------------------------------------------
	            EventDesc desc = EventDescBuilder_Battle.CreateBattleFinished(this.ref_map_data, UI_SelectBattleEnv.instance.IsAutoSelect, "lose", this.cur_sequence_index, this.GetBattleTurnAllCount(), 0, 0, 0, null);
	            UserDataAnalyzer.GetInstance().LogEvent(this.game_user, desc);
	        }
		}
	}

    /// <summary>
    /// Slow motion through Time.timeScale, used during play.
    /// </summary>
    public void PlaySlowTime()
    {
        this.StartCoroutine(this._PlaySlowTime());
    }

    private IEnumerator _PlaySlowTime()
    {
        // WaitForSeconds runs on scaled time, so 0.4 seconds at scale 0.2 lasts about 2 real
        // seconds before normal speed returns.
        Time.timeScale = 0.2f;

        yield return new WaitForSeconds(0.4f);

        Time.timeScale = 1f;
    }

    public void PlayBattleWinBGM()
    {
        TelteLor.Audio.BGMModule.Play(this.bgm_battle_win, true);
    }

    /// <summary>
    /// Hides the battle UI, reveals the monster and waits for its appear animation, whose length
    /// sets the deadline.
    /// </summary>
    public void Start_MonsterAppear(FieldMonster appear_effect_monster)
    {
        UI_FieldCondition.instance.Hide();
        UI_SelectSkill.instance.Hide();
        if (this.battle_context.battle_mode == FieldBattleMode.PVP)
        {
            UI_FieldCondition_OpponentPC.instance_opponent_pc.Hide();
        }

        appear_effect_monster.gameObject.SetActive(true);

        this.step = Step.MonsterAppear;
        this.step_end_time = Time.time + appear_effect_monster.Start_Appear();
    }

    /// <summary>
    /// When the appear animation ends it tries the monster speech. If there is none, it restores
    /// the UI and starts selection.
    /// </summary>
    public void Process_MonsterAppear()
    {
        if(Time.time >= this.step_end_time)
        {
            if (!this.Check_n_Start_MonsterSpeech(0))
            {
                UI_SelectSkill.instance.Show(false);

                UI_FieldCondition.instance.Show();

                if (this.battle_context.battle_mode == FieldBattleMode.PVP)
                {
                    UI_FieldCondition_OpponentPC.instance_opponent_pc.Show();
                }
                else
                {
                    UI_MonsterCondition.instance.Show();
                    UI_MultiMonsterCondition.instance.Show();
                }

                this.Start_SelectSkill();
            }
        }
    }

	/// <summary>
	/// Called for each hit event of an attack animation. It applies every target's victim and
	/// attacker-side results for this hit. On the first hit it shows status effects; on the last
	/// hit from a player or guardian it releases the friend follow-up.
	/// </summary>
	public void OnEvent_Hit(int hit_index, int hit_event_count, float damage_ratio, AttackResult attack_result)
	{
        foreach (KeyValuePair<string, AttackResultSub> pr in attack_result.attack_results)
        {
            AttackResultSub ard = attack_result.Get(pr.Key);
            if (null != ard.v)
            {
                this.OnEvent_Hit(hit_index, hit_event_count, damage_ratio, ard.v, attack_result.attacker);
            }

            if (null != ard.a)
            {
                this.OnEvent_Hit(hit_index, hit_event_count, damage_ratio, ard.a, attack_result.attacker);
            }
        }
        
        if (1 == hit_index && null != UI_MonsterCondition.instance)
        {
            UI_MonsterCondition.instance.SpawnStatusEffect(attack_result);
        }

		if (hit_index >= hit_event_count)
		{
            if (attack_result.attacker.ObjType == "p" || attack_result.attacker.ObjType == "g")
            {
                this.wait_friend_attack = false;
            }
		}
	}

    /// <summary>
    /// Applies one result entry for one hit. The total damage is split by damage_ratio, with HP
    /// rounded down and shield rounded up. For damage 1000 at ratio 0.3 the HP loss is 300; a
    /// shield hit of 55 at 0.3 becomes 17.
    /// </summary>
    private void OnEvent_Hit(int hit_index, int hit_event_count, float damage_ratio, AttackResultData ard, BattleObject attacker)
    {
        if (ard.DoubleTurn)
        {
            this.double_turned = true;
        }

		// A miss shows its text only on the first hit and applies nothing.
		if (ard.Missed)
		{
            if (hit_index <= 1)
            {
                UI_Damage.Spawn_Miss(ard.target_obj.GetHitPosition());
            }
            return;
        }

        // Invincible targets show resist and skip every effect below, including status effects and
        // the hit.
        if (ard.Invincible)
        {
            ard.target_obj.Spawn_UI_Damage_Resist();
            return;
        }

        // The target's per-attack reaction and the passive-skill effects run once, on the first
        // hit.
        if (1 == hit_index)
		{
            ard.target_obj.OnAttack(ard);
			if (null != UI_SelectSkill.instance)
			{
			    UI_SelectSkill.instance.SpawnEffect_AffectedPassiveSkills(ard.AppliedSkillId);
			}
        }

        if (ard.Immunity)
        {
            ard.target_obj.Spawn_UI_Damage_Resist();
        }


		int dmgHp = (int)System.Math.Floor(ard.Damage * damage_ratio);

        int dgkShield = (int)System.Math.Ceiling(ard.GuardianShieldDamage * damage_ratio);
        int rawHp = (int)System.Math.Floor(ard.OriginalDamage * damage_ratio);
        int rawShield = (int)System.Math.Ceiling(ard.OriginalShieldDamage * damage_ratio);

        // An HP-ignoring attack on a target without shield deals no shield damage.
        if (true == ard.IgnoreHp && 0 == ard.target_obj.Shield)
        {
            dgkShield = 0;
        }



        // Only status effects that carry persistent damage add the attacker's custom effect pair
        // to the target.
        foreach (StatusEffectResult it in ard.StatusEffect)
        {
            if (it.persistent_total_damage <= 0 && it.persistent_last_tick_damage <= 0 && it.persistent_last_tick_hp_damage <= 0)
            {
                continue;
            }


			string[] strs = null;
            if (attacker.ObjType == "p")
            {
                strs = (attacker as PlayerCharacter).GetCurAttackExpressReplaceEff();
            }
            else if (attacker.ObjType == "g")
            {
                strs = (attacker as Guardian).GetCurAttackExpressReplaceEff();
            }
            else if (attacker.ObjType == "m")
            {
                strs = (attacker as BattleMonsterInfo).GetCurAttackExpressReplaceEff();
            }

            if (null != strs)
            {
                ard.target_obj.GetEffectMgr().AddCustomEffect(
                    attacker.GetRefID(),
                    it.type,
                    strs[0],
                    strs[1]);
            }
        }

        // The last argument tells the target whether this is the attack's final hit.
        ard.target_obj.Hit(dmgHp, dgkShield, ard, hit_index >= hit_event_count);

        // A monster entering its Dying step from this hit is logged as a kill.
        if ("m" == ard.target_obj.ObjType)
        {
            if ((ard.target_obj as GarriNex.SandBox.BattleMonsterInfo).FieldMonster.GetStep() == FieldMonster.Step.Dying)
            {
                EventDesc desc = EventDescBuilder_Battle.CreateBattleKillMonster(this.ref_map_data, this.cur_sequence_index, (ard.target_obj as GarriNex.SandBox.BattleMonsterInfo).GetRefData(), UI_SelectBattleEnv.instance.IsAutoSelect);
                UserDataAnalyzer.GetInstance().LogEvent(GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo(), desc);
            }
        }

        if (true == ard.IgnoreHp && 0 == dgkShield)
        {
            ard.target_obj.Spawn_UI_Damage_NoBarrier();
        }

		// The damage text type compares the modified damage with the unmodified one. For example,
		// 120 against 100 shows it as raised and 80 against 100 as lowered.
		if (dmgHp + dgkShield > 0)
		{
			enum_damage_text_type damage_text_type = enum_damage_text_type.normal;
			long def_sum = rawHp + rawShield;
			long atk_sum = dmgHp + dgkShield;
			long compare = atk_sum - def_sum;
			if(compare == 0)
			{
				damage_text_type = enum_damage_text_type.normal;
			}
			else if(compare > 1)
			{
				damage_text_type = enum_damage_text_type.up;
			}
			else if(compare < 1)
			{
				damage_text_type = enum_damage_text_type.down;
			}

			
            // Reduced hits that land for at most 1 show a defence marker instead of a number.
            if (true == ard.IsDeduceDamage && dmgHp + dgkShield <= 1)
            {
                ard.target_obj.Spawn_UI_Defence();
            }
            else if (true == ard.Critical)
			{
                ard.target_obj.Spawn_UI_Damage_Critical(dmgHp + dgkShield, hit_index, hit_event_count, (byte)damage_text_type);
            }
            else
            {
                ard.target_obj.Spawn_UI_Damage_Normal(dmgHp + dgkShield, hit_index, hit_event_count, (byte)damage_text_type);
            }
        }
        else if (true == ard.IsDeduceDamage)
        {
            ard.target_obj.Spawn_UI_Defence();
        }
    }

    /// <summary>
    /// True when the prepared attack's direct HP damage on this monster is at least its current HP.
    /// For example, 500 damage against 500 HP counts as a kill. Shield is not taken into account.
    /// </summary>
    public bool Test_MonsterWillDead(AttackResult attack_result, FieldMonster m)
    {
        BattleMonsterInfo bmi = m.GetBattleMonsterInfo();

        AttackResultSub ards = attack_result.Get(bmi.ObjName);
        if(null == ards)
        {
            return false;
        }

        if (ards.v == null)
        {
        	return false;
        }

        long dmgHp = ards.v.Damage;
		if (dmgHp >= bmi.Hp)
		{
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Runs the reserved friend follow-up after the main hits. If the main attack will kill the
    /// target, it switches to a living monster the attack will not also kill, or cancels when there
    /// is none.
    /// </summary>
    public IEnumerator Start_FriendAttack(AttackResult attack_result)
    {
        this.friend_attack_type = -1;
        SkillActive sel_skill;
        UI_SelectSkill.instance.GetReserved_FriendSkill(out this.friend_attack_type, out sel_skill);

        if (-1 == this.friend_attack_type)
        {
            yield break;
        }
        
        if (this.Test_MonsterWillDead(attack_result, this.cur_target_monster))
        {
            FieldMonster next_target = null;

            foreach (FieldMonster m in this.cur_squad.monsters)
            {
                if (m == this.cur_target_monster)
                {
                    continue;
                }

                if (m.IsDead())
                {
                    continue;
                }

                if (this.Test_MonsterWillDead(attack_result, m))
                {
                    continue;
                }

                next_target = m;
                break;
            }

            if (null == next_target)
            {
                this.friend_attack_type = -1;
                yield break;
            }
            
            this.ChangeTargetMonster(next_target);
        }

        // Polls every 0.05 seconds until OnEvent_Hit releases wait_friend_attack.
        while (this.wait_friend_attack)
        {
            yield return new WaitForSeconds(0.05f);
        }

        // Type 1 uses the friend guardian. Any other type prepares and starts a friend PC attack
        // on the current target.
        if (1 == this.friend_attack_type)
        {
            this.friend_guardian.Start_Attack(sel_skill, this.cur_target_monster.GetBattleMonsterInfo());
        }
        else
        {
            this.friend_pc.Prepare_Attack(sel_skill, this.cur_target_monster.GetBattleMonsterInfo(), this.battle_turn_count);
            this.friend_pc.Start_Attack(sel_skill, this.cur_target_monster.GetBattleMonsterInfo());
        }
    }

    /// <summary>
    /// True when there is no follow-up, or when the friend's attack has finished. In that case the
    /// reserved friend skill in the UI is also closed.
    /// </summary>
    public bool Check_FriendAttackEnd()
    {
        if(-1 == this.friend_attack_type)
        {
            return true;
        }

        if (1 == this.friend_attack_type)
        {
            if (this.friend_guardian.IsAttackEnd())
            {
                UI_SelectSkill.instance.EndUseReserved_FriendSkill();
                return true;
            }
        }
        else
        {
            if (this.friend_pc.IsAttackEnd())
            {
                UI_SelectSkill.instance.EndUseReserved_FriendSkill();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Waits for any death animation to reach Dead, plays the resurrect animation, then restores
    /// the monster's state, collider and condition display.
    /// </summary>
    private IEnumerator _StartResurrectEffect(FieldMonster m)
    {
        // 애니메이션이 완료될때까지 대기
        while (m.HaveDieAnimation() && m.GetStep() != FieldMonster.Step.Dead)
        {
            yield return new WaitForSeconds(0.1f);
        }

        float ani_end_time = m.Start_Resurrect();

        // 몬스터 등장 애니메이션까지 대기
        yield return new WaitForSeconds(ani_end_time);

        m.gameObject.SetActive(true);
        m.Start_Stand();

        m.GetBattleMonsterInfo().ReviveInChallengeMode();

        m.collider.enabled = true;

        UI_SingleMonsterCondition smc = UI_MultiMonsterCondition.instance.FindSingleCondition(m);
        if (null != smc)
        {
            smc.gameObject.SetActive(true);
            smc.ResetRevision();
        }
    }

    /// <summary>
    /// Resurrects a lone challenge monster, or every member of a squad that is all dead, and enters
    /// MonsterResurrect. In any other case nothing starts and step is unchanged.
    /// </summary>
    public void Start_MonsterResurrect( FieldMonster m )
    {
        bool b_started = false;
        if (this.cur_squad.monsters.Length == 1)
        {
            // start resurrect effect
            this.StartCoroutine(this._StartResurrectEffect(m));            
            b_started = true;
        }
        else if (this.cur_squad.monsters.Length > 1 && this.cur_squad.GetAliveMonsterCount() == 0)
        {
            // start resurrect effect
            foreach (FieldMonster m1 in this.cur_squad.monsters)
            {
                this.StartCoroutine(this._StartResurrectEffect(m1));
            }
            b_started = true;
        }
        
        if (true == b_started)
        {
            this.resurrect_monster = m;
            this.step = Step.MonsterResurrect;
        }
    }

    /// <summary>
    /// Monster whose return to Stand ends the MonsterResurrect step.
    /// </summary>
    private FieldMonster resurrect_monster = null;

    /// <summary>
    /// Once the monster stands again, the wave restarts with fresh turn counting and, in the new
    /// mode, a reset event countdown.
    /// </summary>
    public void Process_MonsterResurrect()
    {
        if (FieldMonster.Step.Stand == this.resurrect_monster.GetStep())
        {
            // re-start battle turn
            this.battle_turn_count = 0;
            if (GarriNex.SandBox.VersionConfig.IsPatchApplied("new_challenge_mode"))
            {
                this.remain_event_turn = this.game_user.GetNewChallengeModeInfo().EventTurn;
            }

            this.Start_SelectSkill();
        }
    }
    
    /// <summary>
    /// Plays the rage animation and waits its length, then stands the monster and enables its
    /// collider.
    /// </summary>
    private IEnumerator _StartRageEffect(FieldMonster m)
    {
        float ani_end_time = m.Start_Rage();

        yield return new WaitForSeconds(ani_end_time);

        m.gameObject.SetActive(true);
        m.Start_Stand();

        m.collider.enabled = true;
    }

    private FieldMonster rage_monster = null;

    /// <summary>
    /// Enters MonsterRage until the monster is standing again. Process_MonsterRage then resumes
    /// selection.
    /// </summary>
    public void Start_MonsterRage(FieldMonster m)
    {        
        this.StartCoroutine(this._StartRageEffect(m));

        this.rage_monster = m;
        this.step = Step.MonsterRage;
    }

    public void Process_MonsterRage()
    {
        if (FieldMonster.Step.Stand == this.rage_monster.GetStep())
        {                        
            this.Start_SelectSkill();
        }
    }

    //------------------------------------------------    pvp
    public virtual void Start_WaitOpponentSelect()
    {
        // Counts the turn when the opponent opened the round, then hands selection to the UI,
        // which answers through End_WaitOppoentSelect.
        if (FieldBattleMode.PVP == this.battle_context.battle_mode)
        {
            if (this.pvp_round_first_attacker == this.pvp_opponent_pc)
            {
                this.battle_turn_count++;
                this.battle_turn_all_count++;
            }
        }

		// An opponent whose status effects skip its turn passes straight back to the local player
		// after a turn update.
		if (this.pvp_opponent_pc.char_data.StatusEffects.HasStatusEffectsTurnOver())
		{
			UpdateTurn();
            this.Start_SelectSkill();
            return;
		}

        this.step = Step.WaitOpponentSelect;
        UI_SelectSkill.instance.Start_WaitOpponentSelect();
    }

    public virtual void Process_WaitOpponentSelect()
    {        
    }

    /// <summary>
    /// A skill whose owner's type is exactly Guardian runs as an opponent guardian attack.
    /// Everything else runs as an opponent PC attack.
    /// </summary>
    public virtual void End_WaitOppoentSelect(SkillActive op_skill)
    {
        this.cur_attack_opponent_skill = op_skill;

        if (op_skill.GetSkillOwner().GetType() == typeof(Guardian))
        {
            this.Start_AttackOpponentGuardian(op_skill);
        }
        else
        {
            this.Start_AttackOpponentPC(op_skill);
        }
    }

    /// <summary>
    /// Prepares the opponent's result against the player and sets double_turned from it, then times
    /// the AttackOpponentPC step by the attack duration.
    /// </summary>
    public virtual void Start_AttackOpponentPC(SkillActive op_skill)
    {
        AttackResult ar = this.pvp_opponent_pc.Prepare_Attack(op_skill, this.cur_pc.char_data, this.battle_turn_count);
        AttackResultSub ars = null;


        this.double_turned = false;
        if (this.GetBattleMode() == FieldBattleMode.PVP)
        {
            ars = ar.Get(this.pvp_opponent_pc.char_data.ObjName);
        }

        if (null != ars && null != ars.v)
        {
            if (ars.v.DoubleTurn)
            {
                this.double_turned = true;
            }
        }

        this.step = Step.AttackOpponentPC;
        this.step_end_time = Time.time + this.pvp_opponent_pc.Start_Attack(op_skill, this.cur_pc.char_data);
    }

    public virtual void Process_AttackOpponentPC()
    {
        if (this.pvp_opponent_pc.IsAttackEnd())
        {
            this.End_OpponentAttack();
        }
    }
    
    /// <summary>
    /// Finds the opponent field guardian that owns the skill and times the step by its attack.
    /// </summary>
    public virtual void Start_AttackOpponentGuardian(SkillActive op_skill)
    {
        this.cur_attack_opponent_guardian = null;

        foreach (FieldGuardian it in this.pvp_opponent_guardians)
        {
            if (it.GetGuardianInfo() == op_skill.GetSkillOwner())
            {
                this.cur_attack_opponent_guardian = it;
                break;
            }
        }
        
        this.step = Step.AttackOpponentGuardian;
        this.step_end_time = Time.time + this.cur_attack_opponent_guardian.Start_Attack(op_skill, this.cur_pc.char_data);
    }

    public virtual void Process_AttackOpponentGuardian()
    {
        if (this.cur_attack_opponent_guardian.IsAttackEnd())
        {
            this.End_OpponentAttack();
        }
    }

    /// <summary>
    /// Closes the opponent's action. The player's death is checked before the opponent's. A double
    /// turn lets the opponent act again; otherwise the player selects.
    /// </summary>
    public virtual void End_OpponentAttack()
    {
        UI_SelectSkill.instance.UpdateOpponentSkillTurn(this.cur_attack_opponent_skill);
        this.cur_attack_opponent_skill.ResetCoolTime(false);

        this.UpdateTurn();

        if (this.cur_pc.IsDead())
        {
            this.double_turned = false;
            this.Start_RoundEnd(this.cur_pc);
            return;
        }

        if (this.pvp_opponent_pc.IsDead())
        {
            this.double_turned = false;
            this.Start_RoundEnd(this.pvp_opponent_pc);
            return;
        }

        if (this.double_turned)
        {
            this.UpdateTurn();

            this.SpawnEffect_DoubleTurn();

            this.double_turned = false;

            if (this.GetBattleMode() == FieldBattleMode.PVP)
            {
                // The opponent's bonus action counts a turn only when the local player opened the
                // round.
                if (this.pvp_round_first_attacker == this.cur_pc)
                {
                    this.battle_turn_count++;
                    this.battle_turn_all_count++;
                }
            }

            this.Start_WaitOpponentSelect();
        }
        else
        {
            this.Start_SelectSkill();
        }        
    }

    /// <summary>
    /// Clears the deadline and shows the round banner. The coroutine then hands the first action to
    /// the given PC.
    /// </summary>
    public virtual void Start_RoundBegin(FieldPC attacker)
    {
        this.step = Step.RoundBegin;
        this.step_end_time = 0;
        this.StartCoroutine(this._Start_RoundBegin(attacker));
    }

    public virtual IEnumerator _Start_RoundBegin(FieldPC attacker)
    {
		Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
        yield return Effect_BasicParam.Spawn("ui_pvp_round", AssetType.etc,
            FieldCamera.instance.ui_root, FieldCamera.instance.ui_root, ar);

        if (null == ar.effect_result)
        {
            this.step_end_time = Time.time + 0.1f;
            yield break;
        }

        TextLabel tl = ar.effect_result.GetComponentInChildren<TextLabel>();
        if (null != tl)
        {
            // Rounds 1 and 2 show their number. Round 3 and later show the final-round text.
            if (this.bd.round_count < 3)
            {
                string str_round = MultiLangTable.GetString("BATTLE_UI_ROUND", this.bd.round_count.GetValue().ToString());
                tl.SetText(str_round);
                UI_SelectSkill.instance.stage_text.SetText(str_round);
            }
            else {
                string str_final_round = MultiLangTable.GetString("BATTLE_UI_FINAL_ROUND");
                tl.SetText(str_final_round);
                UI_SelectSkill.instance.stage_text.SetText(str_final_round);
            }
        }
        
        yield return new WaitForSeconds(ar.effect_result.animation_length);

        // Every round restarts turn counting and records who opens it.
        this.battle_turn_count = 0;
        this.remain_event_turn = 0;
        this.pvp_round_first_attacker = attacker;
        if (attacker == this.cur_pc)
        {
            this.Start_SelectSkill();
        }
        else
        {
            this.Start_WaitOpponentSelect();
        }
    }

    public virtual void Process_RoundBegin()
    {
    }

    /// <summary>
    /// Starts the round-end coroutine for the PC that just died.
    /// </summary>
    public virtual void Start_RoundEnd(FieldPC dead_pc)
    {
        this.step = Step.RoundEnd;
        this.step_end_time = 0;
        this.StartCoroutine(this._Start_RoundEnd(dead_pc));
    }

    /// <summary>
    /// Counts the round and the winner, then ends the match or revives the loser. For example, a
    /// first local death leaves round_count at 2 with one revive spare, so the player revives. A
    /// second one finds no revives left and ends the match as a loss.
    /// </summary>
    public virtual IEnumerator _Start_RoundEnd(FieldPC dead_pc)
    {
        this.bd.round_count++;
        if (dead_pc == this.cur_pc)
        {
            this.bd.win_count[1]++;
        }
        else if (dead_pc == this.pvp_opponent_pc)
        {
            this.bd.win_count[0]++;
        }

        bool battle_end = false;
        // A match ends once three rounds have finished.
        if (this.bd.round_count > 3)
        {
            battle_end = true;
        }
        else
        {
            if (dead_pc == this.cur_pc && this.bd.remain_revive_count[0] <= 0)
            {
                battle_end = true;
            }
            else if (dead_pc == this.pvp_opponent_pc && this.bd.remain_revive_count[1] <= 0)
            {
                battle_end = true;
            }
        }

        if (battle_end)
        {
            this.pre_trophy_count = 0;
            if (this.GetBattleMode() != FieldBattleMode.PVP)
            {
                UserFieldBattleCleared.ClearedInfo ci = UserFieldBattleCleared.instance.GetClearedInfo(this.battle_context.ref_map_data.ref_id);
                if (null != ci && 0 != ci.clear_count)
                {
                    this.pre_trophy_count = ci.clear_count;
                }
            }
            // The match counts as won when the dead PC is not the local player.
            this.StartCoroutine(this.Start_EndBattlePVP(dead_pc != this.cur_pc));
        }
        else
        {
            Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
            yield return Effect_BasicParam.Spawn("ui_pvp_round", AssetType.etc,
                FieldCamera.instance.ui_root, FieldCamera.instance.ui_root, ar);

            if (null == ar.effect_result)
            {
                this.step_end_time = Time.time + 0.1f;
                yield break;
            }

            TextLabel tl = ar.effect_result.GetComponentInChildren<TextLabel>();
            if (null != tl)
            {
                if (dead_pc == this.cur_pc)
                { 
			        tl.SetColor(Color.red);
                    tl.SetText(MultiLangTable.GetString("BATTLE_UI_LOSE"));
		        }
		        else
		        {
			        tl.SetColor(Color.yellow);
			        tl.SetText(MultiLangTable.GetString("BATTLE_UI_WIN"));
		        }
            }

            yield return new WaitForSeconds(2.0f);

            if (dead_pc == this.cur_pc)
            {
                this.cur_pc.char_data.InitBattleWithGuardians(this.battle_context.pvp_my_guardians);
                // Revival re-initialises the loser with its match guardians and uses one revive.
                // The deadline allows the revive animation plus 0.2 seconds.
                this.step_end_time = Time.time + dead_pc.Start_Revive() + 0.2f;
                this.bd.remain_revive_count[0]--;
            }
            else if (dead_pc == this.pvp_opponent_pc)
            {
                this.pvp_opponent_pc.char_data.InitBattleWithGuardians(this.battle_context.pvp_opponent_guardians);
                this.step_end_time = Time.time + dead_pc.Start_Revive() + 0.2f;
                this.bd.remain_revive_count[1]--;
            }

            this.pvp_dead_pc = dead_pc;
        }
    }

    /// <summary>
    /// After the revive deadline, the next round starts with the revived PC acting first.
    /// </summary>
    public virtual void Process_RoundEnd()
    {
        if(this.step_end_time != 0)
        {
            if (Time.time >= this.step_end_time)
            {
                this.Start_RoundBegin(this.pvp_dead_pc);
            }
        }
    }

    /// <summary>
    /// Ends a PVP match. Friend matches skip the server. Ranked matches report the result, and stop
    /// with an error popup on failure. Both show victory poses on a win and open the result screen.
    /// </summary>
    private IEnumerator Start_EndBattlePVP(bool won)
    {
        UI_FieldCondition.instance.Hide();
        UI_SelectSkill.instance.Hide();
        UI_MultiMonsterCondition.instance.Hide();
        UI_MonsterCondition.instance.Hide();
        UI_FieldCondition_OpponentPC.instance_opponent_pc.Hide();

        if (this.battle_context.friend_battle)
        {
            this.battle_context.pvp_battle_won = won;
            if (won)
            {
                this.cur_pc.Start_Victory();
                for (int i = 0; i < this.guardians.Length; i++)
                {
                    if (i >= this.cur_pc.victory_guardian_poses.Length)
                        continue;

                    FieldGuardian g = this.guardians[i];
                    g.Start_Victory(this.cur_pc.victory_guardian_poses[i], Util.IntRandom(0, 10) * 0.1f);
                }
            }

            UI_BattleResult.instance.Show(0);
            this.step = Step.EndBattlePVP;
        }
        else
        {
            JsonDic result = new JsonDic();
            yield return GarriNexSandBox.instance.PvpBattleFinishedReq(won, result);
            if (result.GetString("result") != "ok")
            {
                GarriNex.Popup.UI_Popup.Spawn_InternalError(result.GetString("result"));
                this.step = Step.EndBattlePVP;
                yield break;
            }

			this.battle_context.pvp_battle_won = won;
            if (won)
            {
                this.cur_pc.Start_Victory();
                for (int i = 0; i < this.guardians.Length; i++)
                {
                    if (i >= this.cur_pc.victory_guardian_poses.Length)
                        continue;

                    FieldGuardian g = this.guardians[i];
                    g.Start_Victory(this.cur_pc.victory_guardian_poses[i], Util.IntRandom(0, 10) * 0.1f);
                }
            }

            // Ranked matches log win or loss analytics for the selected guardians still found in
            // the user's guardian slot.
            List<long> atbattle_guardians = this.cur_pc.char_data.GetSkillSelected().GetGuardians();
            List<Guardian> list_atBattle = new List<Guardian>();
            foreach(long guardian_uid in atbattle_guardians)
            {
                Guardian g = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
                if(null != g)
                {
                    list_atBattle.Add(g);
                }
            }

            if(list_atBattle.Count > 0)
            {
                if(won)
                {
                    GA_GarriNexEvent.WriteEvent_atBattlePvP_Win(list_atBattle.ToArray());
                }
                else
                {
                    GA_GarriNexEvent.WriteEvent_atBattlePvP_Lose(list_atBattle.ToArray());
                }
                
            }

            UI_BattleResult.instance.Show(0);
            this.step = Step.EndBattlePVP;
        }

        yield break;
    }

    public virtual void Process_EndBattlePVP()
    {
    }

    /// <summary>
    /// Type 0 returns to the pub and type 1 requests another match. Other values only hide chat.
    /// </summary>
    public virtual IEnumerator End_EndBattlePVP(int type)
    {
        UI_Chat.instance.HideChatWnd();

        if (0 == type)
        {
            EnterToMain.Spawn(this.first_pass_release_objects, this.battle_mode_index, SceneChangeHint.MoveToMain_Pub);
        }
        else if (1 == type)
        {
            yield return this.StartCoroutine(this._StartNextMatch());
        }
    }

    /// <summary>
    /// Asks for a new PVP match. The result screen is hidden only when the request returns ok.
    /// </summary>
    public virtual IEnumerator _StartNextMatch()
    {
        JsonDic result = new JsonDic();

        string tutorial_npc = string.Empty;
        string tutorial_tag = string.Empty;

        yield return GarriNexSandBox.instance.TryToStartPvPBattle( tutorial_npc, tutorial_tag, result);
        if (result.GetString("result") != "ok")
        {
            yield break;
        }

        UI_BattleResult.instance.Hide();
    }

    //------------------------------------------------
    public virtual void Start_PresentPVP_My()
    {
        // First presentation shot: only the local PC is shown, at the world origin. The
        // presentation length sets the deadline.
        this.pvp_opponent_pc.gameObject.SetActive(false);

        this.cur_pc.gameObject.SetActive(true);
        this.cur_pc.transform.position = Vector3.zero;
        this.cur_pc.transform.rotation = Quaternion.identity;

        this.step = Step.PresentPVP_My;
        this.step_end_time = Time.time + this.cur_pc.Start_PresentPVP();

        if (null != EnterToField.instance)
        {
            EnterToField.instance.Start_Open();
        }
    }

    public virtual void Process_PresentPVP_My()
    {
        if (Time.time >= this.step_end_time)
        {
            this.Start_PresentPVP_Opponent();
        }
    }
    

    /// <summary>
    /// Second shot: the opponent alone at the origin, with the local weapon slot re-enabled and the
    /// local guardians hidden.
    /// </summary>
    public virtual void Start_PresentPVP_Opponent()
    {
        this.cur_pc.SetActiveEquipSlot("weapon", true);

        this.pvp_opponent_pc.gameObject.SetActive(true);
        
        this.cur_pc.gameObject.SetActive(false);

        this.pvp_opponent_pc.transform.position = Vector3.zero;
        this.pvp_opponent_pc.transform.rotation = Quaternion.identity;

        this.step = Step.PresentPVP_Opponent;
        this.step_end_time = Time.time + this.pvp_opponent_pc.Start_PresentPVP();

        foreach (FieldGuardian g in this.guardians)
        {
            g.gameObject.SetActive(false);
        }
    }

    public virtual void Process_PresentPVP_Opponent()
    {
        if (Time.time >= this.step_end_time)
        {
            this.Start_PresentPVP_Field();
        }
    }

    /// <summary>
    /// Third step: the screen fader covers the swap back to battle positions for its fade duration.
    /// </summary>
    public virtual void Start_PresentPVP_Field()
    {
        this.step = Step.PresentPVP_Field;
        this.step_end_time = Time.time + UI_PVPScreenFader.instance.fade_duration;
        UI_PVPScreenFader.instance.Show();
    }

    /// <summary>
    /// Called for a PVP PC. Its guardians appear at that PC's victory poses by position index, 0.2
    /// seconds apart.
    /// </summary>
    public virtual void OnEvent_PVP_SpawnGuardians(FieldPC pc)
    {
        this.StartCoroutine(this._PVP_SpawnGuardians(pc));
    }

    public virtual IEnumerator _PVP_SpawnGuardians(FieldPC pc)
    {
        FieldGuardian[] gs;
        
        if (pc == this.cur_pc)
        {
            gs = this.guardians;
        }
        else
        {
            gs = this.pvp_opponent_guardians;
        }

        foreach (FieldGuardian g in gs)
        {
            g.gameObject.SetActive(true);
            g.transform.position = pc.victory_guardian_poses[g.GetPosIndex()].position;

            GameObject new_effect = GameObject.Instantiate(this.guardian_spawn_effect.gameObject) as GameObject;
            new_effect.gameObject.SetActive(true);
            new_effect.transform.position = g.transform.position;
            new_effect.transform.rotation = Quaternion.Euler(0, -90, 0);

            Effect_BasicParam eb = new_effect.GetComponent<Effect_BasicParam>();
            eb.SetDestroyTime(Time.time + eb.animation_length);

            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// When the fade ends, both PCs go back to their field anchors and stand, guardians return to
    /// their offsets, and the PVP start request is sent.
    /// </summary>
    public virtual void Process_PresentPVP_Field()
    {
        if (Time.time >= this.step_end_time)
        {
            UI_PVPScreenFader.instance.Hide();

            this.cur_pc.AttachToField(this.pc_pos, Vector3.zero);
            this.pvp_opponent_pc.AttachToField(this.pc_pos_for_pvp_opponent, Vector3.zero);

            this.cur_pc.gameObject.SetActive(true);
            this.pvp_opponent_pc.gameObject.SetActive(true);
            this.pvp_opponent_pc.SetActiveEquipSlot("weapon", true);

            this.cur_pc.Start_Stand();
            this.pvp_opponent_pc.Start_Stand();

            foreach (FieldGuardian g in this.guardians)
            {
                g.gameObject.SetActive(true);
                g.transform.position = this.cur_pc.transform.position + g.diff_from_pc;
            }

            foreach (FieldGuardian g in this.pvp_opponent_guardians)
            {
                g.gameObject.SetActive(true);
                g.transform.position = this.pvp_opponent_pc.transform.position + g.diff_from_pc;
            }

            this.StartCoroutine(this.SendBattlePacketStep2_PvP());
            this.step = Step.BattlePacket_Waiting;
        }
    }
    //------------------------------------------------    pvp

    //---------------
    public bool IsPvPFirstAttack()
    {
        // Same first-attack check as SendBattlePacketStep2_PvP, which uses it to pick the opener
        // of round 1.
        return ((byte)GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().first_attack) == 1;
    }
    
    //---------------------
    public virtual IEnumerator SetupNpc()
    {
        // Restarts each NPC animation under the background after a random 0.1 to 0.2 second pause,
        // which sets their cycles apart.
        GameObject root = GameObject.Find("Background/npc");
        if (null == root)
        {
            yield break;
        }

        Animation[] anis = root.GetComponentsInChildren<Animation>(true);
        foreach (Animation ani in anis)
        {
            ani.Stop();
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.2f));
            ani.Play();
        }
    }

    //----------------
    public virtual IEnumerator _StartReplay()
    {

        // With the renewal_guardian_ui patch the deck selector opens. Some map types retry
        // directly. Otherwise the friend guardian picker opens and is polled every 0.1 seconds
        // until it closes.
        if (GarriNex.SandBox.VersionConfig.IsPatchApplied("renewal_guardian_ui"))
		{
			GarriNex.MainUI.UI_Stage_Deck_Select.instance.Show(this.GetRefMap(), this.GetBattleMode());
		}
		else if( this.GetRefMap() != null && this.GetRefMap().map_type == 31 ) // 챌
		{
		    yield return GarriNexSandBox.instance.TryToEnterMap(this.GetBattleMode(), this.GetRefMap(), null, null);
		}
		else if( this.GetRefMap() != null &&
				 this.GetRefMap().map_type == (int)RefMap.Type.Event &&
				 this.GetRefMap().monster_ref_id != 0 ) // 정예이벤트(infinite) 
		{
		    yield return GarriNexSandBox.instance.TryToEnterMap(this.GetBattleMode(), this.GetRefMap(), null, null);
		}
       	else
       	{
			GarriNex.MainUI.UI_Select_Friend_Guardian.instance.Show(this.GetRefMap(), this.GetBattleMode());
			
			while (true)
			{
			    if (false == GarriNex.MainUI.UI_Select_Friend_Guardian.instance.gameObject.activeSelf)
			    {
			        break;
				}
				
				yield return new WaitForSeconds(0.1f);
			}
        }
    }

    /// <summary>
    /// Shows the double-turn banner on the camera UI root.
    /// </summary>
    public virtual void SpawnEffect_DoubleTurn()
    {
        Effect_BasicParam.Spawn((GameObject)Resources.Load("etc/ui/ui_doubleturn", typeof(GameObject)),
           FieldCamera.instance.ui_root, FieldCamera.instance.ui_root, null);

    }

    /// <summary>
    /// Called when the tutorial quest script finishes. It shows the battle UI again and resumes
    /// with skill selection.
    /// </summary>
    public virtual void End_QuestScript()
    {
        UI_SelectBattleEnv.instance.Show();
        UI_FieldCondition.instance.Show();
        UI_MultiMonsterCondition.instance.Show();
        UI_MonsterCondition.instance.Show();
        UI_SelectSkill.instance.Show(false);
        this.Start_SelectSkill();
    }
}

}

/*
 * Drives a manual test scene for sandbox requests. Start prepares the app singleton, finds the
 * sibling sandbox component, binds each button to a handler by method name, then logs in once
 * automatically. Most handlers are coroutines: each creates a fresh JsonDic, yields on the
 * matching sandbox request that fills it, then logs it as a JSON string. Some handlers depend on
 * earlier ones: the select handlers work on the user state that the sandbox holds, and
 * OnBtnLoadRefData reads RefData tables right after its own load request finishes.
 */
using UnityEngine;
using System.Collections;
using TelteLor.UI;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class CharCreateTest : MonoBehaviour
	{
    	public ButtonControl btn_create_warrior;
        public ButtonControl btn_create_archer;
        public ButtonControl btn_create_wizard;

        public ButtonControl btn_select_warrior;
        public ButtonControl btn_select_archer;
        public ButtonControl btn_select_wizard;

        public ButtonControl btn_login;
        public ButtonControl btn_enter_lobby;
        public ButtonControl btn_load_user;
        public ButtonControl btn_load_ref_data;

        public ButtonControl btn_load_pc_inventory;
        public ButtonControl btn_load_pc_equipslot;

        public ButtonControl btn_load_user_storage;

        public ButtonControl btn_load_pc_skill_training_dummy;
        public ButtonControl btn_load_pc_skill_active;
        public ButtonControl btn_pc_skill_active_learn;
        public ButtonControl btn_pc_skill_active_complete;
        public ButtonControl btn_load_pc_skill_passive;
        public ButtonControl btn_pc_skill_passive_learn;
        public ButtonControl btn_pc_skill_passive_reset;

        public ButtonControl btn_load_field_battle_info;
        public ButtonControl btn_start_field_battle;
        public ButtonControl btn_battle_finished;
        public ButtonControl btn_field_battle_finished;
        public ButtonControl btn_field_battle_abandoned;

        public ButtonControl btn_get_event_list;

        /// <summary>
        /// Looked up by name in Start; every handler dereferences it, so the GarriNexSandBox
        /// component must sit on the same GameObject.
        /// </summary>
        private GarriNexSandBox _sb;        

        /// <summary>
        /// Unity accepts an IEnumerator Start as a coroutine. Every button is bound before the
        /// first yield, so the buttons are wired even while the automatic login is still waiting.
        /// </summary>
        private IEnumerator Start()
        {
            AppControl.PrepareSingleton();
            // The lookup uses a type-name string and an as-cast, so if no matching component
            // exists, _sb becomes null here rather than throwing at this line.
            _sb = GetComponent("GarriNexSandBox") as GarriNexSandBox;

            // Each handler is named by a string, so every string must match a method name below
            // exactly; the compiler does not check these names.
            btn_create_warrior.SetCallback(gameObject, "OnBtnCreateWarrior");
            btn_create_archer.SetCallback(gameObject, "OnBtnCreateArcher");
            btn_create_wizard.SetCallback(gameObject, "OnBtnCreateWizard");

            btn_select_warrior.SetCallback(gameObject, "OnBtnSelectWarrior");
            btn_select_archer.SetCallback(gameObject, "OnBtnSelectArcher");
            btn_select_wizard.SetCallback(gameObject, "OnBtnSelectWizard");

            btn_login.SetCallback(gameObject, "OnBtnLogin");
            btn_enter_lobby.SetCallback(gameObject, "OnBtnEnterLobby");
            btn_load_user.SetCallback(gameObject, "OnBtnLoadUser");
            btn_load_ref_data.SetCallback(gameObject, "OnBtnLoadRefData");

            btn_load_pc_inventory.SetCallback(gameObject, "OnBtnLoadPcInventory");
            btn_load_pc_equipslot.SetCallback(gameObject, "OnBtnLoadPcEquipSlot");

            btn_load_user_storage.SetCallback(gameObject, "OnBtnLoadUserStorage");

            btn_load_pc_skill_training_dummy.SetCallback(gameObject, "OnBtnLoadPcSkillTrainingDummyReq");
            btn_load_pc_skill_active.SetCallback(gameObject, "OnBtnLoadPcSkillActiveReq");
            btn_pc_skill_active_learn.SetCallback(gameObject, "OnBtnPcSkillActiveLearnReq");
            btn_pc_skill_active_complete.SetCallback(gameObject, "OnBtnPcSkillActiveCompleteReq");
            btn_load_pc_skill_passive.SetCallback(gameObject, "OnBtnLoadPcSkillPassiveReq");
            btn_pc_skill_passive_learn.SetCallback(gameObject, "OnBtnPcSkillPassiveLearnReq");
            btn_pc_skill_passive_reset.SetCallback(gameObject, "OnBtnPcSkillPassiveResetReq");

            btn_start_field_battle.SetCallback(gameObject, "OnBtnStartFieldBattleReq");
            btn_battle_finished.SetCallback(gameObject, "OnBtnBattleFinishedReq");
            btn_load_field_battle_info.SetCallback(gameObject, "OnBtnLoadFieldBattleInfoReq");
            btn_field_battle_finished.SetCallback(gameObject, "OnBtnFieldBattleFinishedReq");
            btn_field_battle_abandoned.SetCallback(gameObject, "OnBtnFieldBattleAbandonedReq");

            btn_get_event_list.SetCallback(gameObject, "OnBtnGetEventList");


            // This is the same request that OnBtnLogin sends. The id joins a fixed prefix to the
            // device's unique identifier, and the third argument repeats that id under another
            // prefix, so every run on one machine sends the same id.
            JsonDic result = new JsonDic();
            string id = "UnityEditor:" + SystemInfo.deviceUniqueIdentifier;
            string account_type = "facebook";
            // The sandbox fills result while this coroutine waits. It is logged only after that
            // request has finished.
            yield return _sb.LoginReq(id, account_type, "hsp_uid:" + id, 0, result);
            Debug.Log(result.ConvertToString());
        }
        
        private void Update()
        {
        
        }

        /// <summary>
        /// Repeats the login from Start on demand, adding a prefix to the logged result.
        /// </summary>
        private IEnumerator OnBtnLogin(ButtonControl b)
        {
            JsonDic result = new JsonDic();
            string id = "UnityEditor:" + SystemInfo.deviceUniqueIdentifier;
            string account_type = "facebook";
            yield return _sb.LoginReq(id, account_type, "hsp_uid:" + id, 0, result);
            Debug.Log("login result : " + result.ConvertToString());
        }

        private IEnumerator OnBtnEnterLobby(ButtonControl b)
        {
            JsonDic result = new JsonDic();
            yield return _sb.EnterLobbyReq(result);
            Debug.Log("enter lobby result : " + result.ConvertToString());
        }

        private IEnumerator OnBtnLoadUser(ButtonControl b)
        {
            JsonDic result = new JsonDic();
            yield return _sb.LoadUserReq(result);
            Debug.Log("load_user result : " + result.ConvertToString());

            // The user info is read only after the load request completes. The printed revision,
            // character count, cash and gold, plus each character's uid key and exp, are the
            // sandbox's user state at that point.
            GameUser gu = _sb.GetGameUserInfo();
            Debug.Log("revision : " + gu.revision + " / " + gu.pc_list.Count + " / " + gu.Cash + ", " + gu.Gold);
            foreach (var pc_data in gu.pc_list)
            {
                Debug.Log("pc : uid (" + pc_data.Key + ") / " + pc_data.Value.Exp);
            }
        }

        private IEnumerator OnBtnLoadRefData(ButtonControl b)
        {
            JsonDic result = new JsonDic();
            bool is_slim_data = false;
            bool is_dic_data = false;
            yield return _sb.LoadRefDataReq(result, null, is_slim_data, is_dic_data);



            // Each lookup below checks that one fixed key or id exists in one table and logs an
            // error if it is absent. Apart from the two descriptive logs, nothing is done with the
            // records found.
            RefUiText ui_table = RefData.GetInstance().GetRefTableData("ref_ui_text") as RefUiText;
            RefUiText.RefUiText_Record record_ui = null;
            string key = "CHA_CREATE_WARRIOR_INFO";
            if (!ui_table._table_data.TryGetValue(key, out record_ui))
            {
                Debug.LogError("there is no key in ref_ui_text, key : " + key);
            }

            RefGameText game_text_table = RefData.GetInstance().GetRefTableData("ref_game_text") as RefGameText;
            RefGameText.RefGameText_Record record_game_text = null;
            int game_text_ref_id = 11;
            if (!game_text_table._table_data.TryGetValue(game_text_ref_id, out record_game_text))
            {
                Debug.LogError("there is no key in ref_game_text, key : " + game_text_ref_id);
            }

            RefSkillActive skill_active = RefData.GetInstance().GetRefTableData("ref_skill_active") as RefSkillActive;
            int active_skill_id = 250000;
            RefSkillActive.RefSkillActive_Record record_skill_active = null;
            if (!skill_active._table_data.TryGetValue(active_skill_id, out record_skill_active))
            {
                Debug.LogError("no skill active data!");
            }

            RefSkillActiveSelect skill_active_select = RefData.GetInstance().GetRefTableData("ref_skill_active_select") as RefSkillActiveSelect;
            int active_skill_id_to_select = 290001;
            RefSkillActiveSelect.RefSkillActiveSelect_Record record_skill_active_select = null;
            if (!skill_active_select._table_data.TryGetValue(active_skill_id_to_select, out record_skill_active_select))
            {
                Debug.LogError("no skill active select data!");
            }

            RefSkillActiveTraining skill_active_training = RefData.GetInstance().GetRefTableData("ref_skill_active_training") as RefSkillActiveTraining;
            int skill_id = 290001;
            int level = 1;
            // The training and curve tables are searched with a two-part key through their Find
            // methods. The code treats a null record as missing data and otherwise logs one field
            // of the record.
            RefSkillActiveTraining.RefSkillActiveTraining_Record record_skill_active_training = 
                skill_active_training.FindSkillActiveTraining(skill_id, level);

            if (record_skill_active_training == null)
            {
                Debug.LogError("no skill active training data!");
            }
            else
            {
                Debug.Log("skill active training description : " + record_skill_active_training.original_ref_id);
            }

            RefSkillGarrinexCurve skill_garrinex_curve = RefData.GetInstance().GetRefTableData("ref_skill_garrinex_curve") as RefSkillGarrinexCurve;
            int garrinex_curve_type = 11;
            int level_in_curve = 3;
            RefSkillGarrinexCurve.RefSkillGarrinexCurve_Record record_skill_garrinex_curve = 
                skill_garrinex_curve.FindSkillGarrinexCurve(garrinex_curve_type, level_in_curve);

            if (record_skill_garrinex_curve == null)
            {
                Debug.LogError("no skill garrinex curve data!");
            }
            else
            {
                Debug.Log("skill garrinex curve description : " + record_skill_garrinex_curve.garrinex_type);
            }


            Debug.Log(result.ConvertToString());
        }

        /// <summary>
        /// The three create handlers differ only in test name and class. The wizard button sends
        /// SORCERESS.
        /// </summary>
        private IEnumerator OnBtnCreateWarrior(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            yield return _sb.CreatePcReq("warriortest", (byte)ClassType.WARRIOR, result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnCreateArcher(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            yield return _sb.CreatePcReq("archertest", (byte)ClassType.ARCHER, result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnCreateWizard(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            yield return _sb.CreatePcReq("wizardtest", (byte)ClassType.SORCERESS, result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnSelectWarrior(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            // Works on the user state the sandbox already holds, so the user must be loaded first.
            // With no character of that class, the handler logs and stops before anything is
            // saved.
            GameUser gu = _sb.GetGameUserInfo();
            PlayerCharacter pc = gu.FindCharacterByClass((int)ClassType.WARRIOR);
            if (pc == null)
            {
                Debug.Log("there is no warrior pc");
                yield break;
            }

            // The current character is changed on the shared user object before the save is sent.
            // The result of SaveUserReq is only logged, so the local change stays either way.
            gu.CurrentPcUid = pc.PcUid;
            yield return _sb.SaveUserReq(result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnSelectArcher(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            GameUser gu = _sb.GetGameUserInfo();
            PlayerCharacter pc = gu.FindCharacterByClass((int)ClassType.ARCHER);
            if (pc == null)
            {
                Debug.Log("there is no archer pc");
                yield break;
            }

            gu.CurrentPcUid = pc.PcUid;
            yield return _sb.SaveUserReq(result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnSelectWizard(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            GameUser gu = _sb.GetGameUserInfo();
            PlayerCharacter pc = gu.FindCharacterByClass((int)ClassType.SORCERESS);
            if (pc == null)
            {
                Debug.Log("there is no wizard pc");
                yield break;
            }

            gu.CurrentPcUid = pc.PcUid;
            yield return _sb.SaveUserReq(result);
            Debug.Log(result.ConvertToString());
        }

        /// <summary>
        /// The inventory, equipment slot and storage handlers all follow the same pattern: send the
        /// request, then log. They keep no state of their own.
        /// </summary>
        private IEnumerator OnBtnLoadPcInventory(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            yield return _sb.LoadPcInventoryReq(result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnLoadPcEquipSlot(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            yield return _sb.LoadPcEquipSlotReq(result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnLoadUserStorage(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            yield return _sb.LoadUserStorageReq(result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnLoadPcSkillTrainingDummyReq(ButtonControl b)
        {
            yield break;
        }

        private IEnumerator OnBtnPcSkillActiveLearnReq(ButtonControl b)
        {
            yield break;
        }

        private IEnumerator OnBtnPcSkillActiveCompleteReq(ButtonControl b)
        {
            yield break;
        }

        /// <summary>
        /// Same pattern: the active-skill load result is logged as received.
        /// </summary>
        private IEnumerator OnBtnLoadPcSkillActiveReq(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            yield return _sb.LoadPcSkillActiveReq(result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnLoadPcSkillPassiveReq(ButtonControl b)
        {
            yield break;
        }

        private IEnumerator OnBtnPcSkillPassiveLearnReq(ButtonControl b)
        {
            yield break;
        }

        private IEnumerator OnBtnPcSkillPassiveResetReq(ButtonControl b)
        {
            yield break;
        }

        /// <summary>
        /// The field battle info, finish and abandon handlers share this pattern. The finish
        /// request passes 0 as its first argument.
        /// </summary>
        private IEnumerator OnBtnLoadFieldBattleInfoReq(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            yield return _sb.LoadFieldBattleInfoReq(result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnStartFieldBattleReq(ButtonControl b)
        {
            yield break;
        }

        private IEnumerator OnBtnBattleFinishedReq(ButtonControl b)
        {
            yield break;
        }

        private IEnumerator OnBtnFieldBattleFinishedReq(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            yield return _sb.FieldBattleFinishedReq(0, result);
            Debug.Log(result.ConvertToString());
        }

        private IEnumerator OnBtnFieldBattleAbandonedReq(ButtonControl b)
        {
            JsonDic result = new JsonDic();

            yield return _sb.FieldBattleAbandonedReq(result);
            Debug.Log(result.ConvertToString());
        }

        /// <summary>
        /// This is the only handler that is not a coroutine. It runs synchronously, asks the event
        /// manager for available events with argument 0, and logs each event's info as a warning.
        /// </summary>
        private void OnBtnGetEventList(ButtonControl b)
        {
            EventInfo[] event_list = EventManager.GetInstance().GetAvailableEvents(0);
            foreach(var e in event_list)
            {
                Debug.LogWarning(e.PrintInfo());
            }
        }
    }
}

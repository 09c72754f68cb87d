using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using GarriNex.MainUI;
using TelteLor;

namespace GarriNex.SandBox
{
    public class UserGameFunction : BoxedObject
    {
        /************************************************************************/
        /*  Event ID                                                            */
        /************************************************************************/
        public enum EventID : int
        {
            /// <summary>
            /// Guardian_CanEnchant and Drop share the value 5, so their keys collide.
            /// </summary>
            STageSelect = 1,
            StageClear = 2,
            Guardian_CanEvolve = 3,
            Guardian_CanExeed = 4,
            Guardian_CanEnchant = 5,
            Drop = 5
        }

        /// <summary>
        /// TutorialTable CSV 에서 사용할 컬럼명
        /// </summary>
        private const string table_rev_name = "revision";
        private const string table_key_name = "tutorial_event";
        private const string fnc_key_name = "unlocked_func";
        private const string table_id = "event";
        private const string table_state = "state";
        private const string table_id_fnc = "fnc";

        /************************************************************************/
        /*   튜토리얼 이벤트 프로세스                                           */
        /************************************************************************/
        // Event Run          까지 남은 스탭 -1 단계 (btn_current_step /  btn_need_step)
        // Default + Cleared  까지 남은 스탭  0 단계 (Event Rized 단계)
        // Evetn Claer        까지 남은 스탭  1 단계
        // Complete           까지 남은 스탭  2 단계 ( 이벤트 콘텐츠 완전 완료, 그다음 단계로 넘어감 )


        public const int Event_State_Rized_Need_Popup = -1;

        /// <summary>
        /// 이벤트 콘텐츠 : 처리가 필요없게 되었을때 함수가 호출되는 단계.
        /// Run          <-Fucntion Call : btn_paused->btn_event_run
        /// Default          
        /// Cleared      +>Fucntion Call : btn_evet_clear
        /// Complete     <-기본 이벤트 : amature_01 ( 로브 ), amature_02 ( 스텟업) 
        ///              +-Anytime Call: 언제나 동일 Ref Table ID인 Key값을 가지고 있는 면 처리가 되지 않음.
        /// </summary>
        public const int Event_State_Rized = 0;

        /// <summary>
        /// 이벤트 완료 가능하면 단계.
        /// Run          <-Fucntion Call : btn_paused->btn_event_run
        /// Default          
        /// Cleared      +>Fucntion Call : btn_evet_clear
        /// Complete     <-기본 이벤트 : amature_01 ( 로브 ), amature_02 ( 스텟업) 
        ///              +-Anytime Call: 언제나 동일 Ref Table ID인 Key값을 가지고 있는 면 처리가 되지 않음.
        /// </summary>
        public const int Event_State_Run = 1;

        /// <summary>
        /// 이벤트 완성 상태
        /// Run          <-Fucntion Call : btn_paused->btn_event_run
        /// Default          
        /// Cleared      +>Fucntion Call : btn_evet_clear
        /// Complete     <-기본 이벤트 : amature_01 ( 로브 ), amature_02 ( 스텟업) 
        ///              +-Anytime Call: 언제나 동일 Ref Table ID인 Key값을 가지고 있는 면 처리가 되지 않음.
        /// </summary>
        public const int Event_State_Clear = 2;


        /// <summary>
        /// 현재 함수
        /// </summary>
        public Dictionary<string, int> event_table = new Dictionary<string, int>();


        /// <summary>
        /// 2015-12-16 : 열린 기능들의 집합.
        /// </summary>
        public HashSet<int> opend_game_funcs = new HashSet<int>();


        public enum GameFunc : int
        {
            GameFunc_None_Lock_Item = -1,

            GameFunc_Field = 0,

            //안들어있던 기능.
            GameFunc_BagEquip = 1,

            GameFunc_SkillTraning = 2,

            // 미정리.
            GameFunc_GuardianDoc = 3,

            /// <summary>
            /// Several members share a value (for example 4, 8, 11 and 14), so they unlock together
            /// and ToString returns one name for all of them.
            /// </summary>
            GaneFunc_GuardianCashSummon = 4,
            GameFunc_Notice = 4,
            GameFunc_Friend = 4,
            GameFunc_AutoPly = 4,
            GameFunc_Achievement = 4,
            GameFunc_GuardianEvolution = 5,
            GameFunc_GuardianEnchant = 6,
            GameFunc_GuardianExceed = 7,
            GameFunc_BlackSmith = 8,
            GameFunc_EnchantEquip = 8,

            GameFunc_DecompositionEquip = 10,

            GameFunc_GoblineShop = 11,
            GameFunc_PriminumShop = 11,

            GameFunc_Challenge = 13,

            GameFunc_SpecialDungeon = 14,
            GameFunc_DungeonSeries = 14,

            GameFunc_DungeonGold = 16,
            GameFunc_DungeonTreasure = 17,
            GameFunc_DungeonRune = 18,

            GameFunc_Quest = 19,
            GameFunc_DailyQuest = 20,
            GameFunc_Pvp = 21
        }

        const int GameFuncLastIndex = 19;


        public UserGameFunction()
        {
            revision = 0;
        }


        public static UserGameFunction instance
        {
            get { return GarriNexSandBox.instance.GetGameUserInfo().GetUserGameFunction(); }
        }


        /// <summary>
        /// Throws if no map exists for that season, floor and stage, because map is dereferenced
        /// without a check.
        /// </summary>
        public static string MakeKeyStage(EventID eventid, int season, int floor, int stage)
        {
            RefMap.RefMap_Record map = RefMap.GetInstance().GetMap(season, floor, stage);
            return MakeKey(eventid, map.ref_id);
        }

        public static string MakeKey(EventID eventid, int refid)
        {
            // Key format is "refid:eventid"; for example, ref id 1203 with StageClear gives
            // "1203:2".
            return string.Format("{0}:{1}", refid, (int)eventid);
        }


        public void ClearRevision()
        {
            revision = 0;
            event_table.Clear();
            opend_game_funcs.Clear();
        }


        public void ParseData(string tutorial_str_data)
        {

            //튜토리얼 세이브 데이터.

            JsonDic new_tutorial_data = (JsonDic)Json.Deserialize(tutorial_str_data);
            // -1 means the saved data had no revision field.
            int tutorial_new_revision = -1;

            if (null != new_tutorial_data && new_tutorial_data.ContainsKey(table_rev_name))
            {
                tutorial_new_revision = new_tutorial_data.GetInt(table_rev_name);
            }

            // The table is loaded from saved data only while the local revision is 0, meaning
            // nothing has been loaded or changed since the last reset.
            if (revision == 0)
            {
                if (-1 != tutorial_new_revision)
                {
                    revision = tutorial_new_revision;
                }


                event_table.Clear();
                opend_game_funcs.Clear();

                // 유저 신규 생성 시점에는 아무 값이 없어서 아래 동작을 Skip한다.
                if (String.IsNullOrEmpty(tutorial_str_data))
                    return;

                List<object> event_list = new_tutorial_data.GetArray(table_key_name);



                // GetArray is enumerated without a null check, so the saved data must contain the
                // tutorial_event array.
                foreach (JsonDic data_dic in event_list)
                {
                    string event_key = data_dic.GetString(table_id);

                    // 저장된 이벤트 키로 테이블을 찾아서 컨텐츠 상태가 설정되어 있다면 기능 개방 상태로 만들어준다.
                    RefTutorial.RefTutorial_Record ref_tutorial = RefTutorial.GetInstance().GetTutorialDataByContents(event_key);



                    // Each saved event whose tutorial record controls a content id unlocks that
                    // game function.
                    if (ref_tutorial != null && ref_tutorial.controled_content_id != 0)
                    {
                        GameFuncUnlock(ref_tutorial.controled_content_id);
                    }


                    // Add throws if the same event key appears twice in the saved data.
                    event_table.Add(data_dic.GetString(table_id), data_dic.GetInt(table_state));

                }
            }
            else if (revision != tutorial_new_revision)
            {
                AppControl.instance.SaveTutorialStep(GarriNexSandBox.instance.GetGameUserInfo().TutorialStep);
                return;
            }
        }



        /// <summary>
        /// Produces the same layout that ParseData reads back: the revision plus an array of event
        /// and state pairs.
        /// </summary>
        public override string ToString()
        {
            JsonDic root = new JsonDic();
            root.Add(table_rev_name, revision);

            List<object> nodes = new List<object>();
            foreach (var data in event_table)
            {
                JsonDic item = new JsonDic();

                item.Add(table_id, data.Key);
                item.Add(table_state, data.Value);
                nodes.Add(item);


            }

            root.Add(table_key_name, nodes);

            return root.ConvertToString();
        }

        /// <summary>
        /// 등록된 Event인지 확인 ( 단계는 검사안함.)
        /// </summary>
        /// <param name="event_id"></param>
        /// <param name="refid"></param>
        /// <returns></returns>
        public bool IsContain(EventID event_id, int refid)
        {
            string event_key = MakeKey(event_id, refid);
            return event_table.ContainsKey(event_key);
        }

        /// <summary>
        /// 등록된 Event인지 확인
        /// </summary>
        /// <param name="event_id"></param>
        /// <param name="refid"></param>
        /// <returns></returns>
        public bool IsComplete(EventID event_id, int refid = 0)
        {
            string event_key = MakeKey(event_id, refid);

            int gstate = 0;
            if (event_table.TryGetValue(event_key, out gstate))
            {
                return (gstate == Event_State_Clear);
            }

            return false;
        }

        public bool IsRized(EventID event_id, int refid = 0)
        {
            string event_key = MakeKey(event_id, refid);

            int gstate = 0;
            if (event_table.TryGetValue(event_key, out gstate))
            {
                return (gstate == Event_State_Rized || gstate == Event_State_Rized_Need_Popup);
            }

            return false;
        }

        /// <summary>
        /// 실행중인 가이드 이벤트. ( 우선 순위 운영중인 가이드 이벤트 )
        /// </summary>
        /// <returns></returns>
        public string GetRuningEvent()
        {
            foreach (var s in event_table)
            {
                if (s.Value == Event_State_Run)
                {
                    return s.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// 문제가 발생했다고 생각되는 리스트만 반환한다.
        /// </summary>
        /// <returns></returns>
        public string[] GetRizedEventList()
        {
            List<string> list = new List<string>();
            foreach (var s in event_table)
            {
                if (s.Value == Event_State_Rized || s.Value == Event_State_Rized_Need_Popup)
                {
                    list.Add(s.Key);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// 팝업 알림이 필요한 함수만 검출하여 보낸다.
        /// </summary>
        /// <returns></returns>
        public string[] GetRizedEventList_NeedPopupOnly()
        {
            List<string> list = new List<string>();
            foreach (var s in event_table)
            {
                if (s.Value == Event_State_Rized_Need_Popup)
                {
                    list.Add(s.Key);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// 실행할 가이드 이벤트
        /// 문제가 발생했다 생각되는 이벤트 중 서버 테이블에 우선순위로 뽑히는 것 리턴.
        /// </summary>
        /// <returns></returns>
        public string GetRizedEvent(out int state)
        {
            // Returns the first matching entry in dictionary enumeration order; that order is not
            // guaranteed to be insertion order.
            foreach (var s in event_table)
            {
                if (s.Value == Event_State_Rized || s.Value == Event_State_Rized_Need_Popup)
                {
                    state = s.Value;
                    return s.Key;
                }
            }
            state = Event_State_Rized;
            return null;
        }


        /// <summary>
        /// 2015-12-16 : fnc id에 해당하는 게임기능이 오픈되었는지 확인합니다..
        /// </summary>
        /// <param name="fnc_id"></param>
        /// <returns></returns>
        public bool IsFuncOpend(GameFunc fnc_id)
        {
            return opend_game_funcs.Contains((int)fnc_id);
        }


        public void GameFuncUnlock(int fnc_id)
        {
            if (opend_game_funcs.Contains(fnc_id))
            {
                return;
            }

            opend_game_funcs.Add(fnc_id) ;
        }

        /// <summary>
        /// 인 게임에서 스테이지 클리어하면서 내려온 버튼 처리.
        /// 2015-12-16 : 유저의 스테이지 별 최대 클리어 기록을 읽어서 가이드 이벤트에 있는 컨텐츠를 연다.
        /// </summary>
        public void CheckAndOpenGameFuncByCleardInfo()
        {
            GameUser user = GarriNexSandBox.instance.GetGameUserInfo();

            UserFieldBattleCleared bcinfo = user.GetFieldBattleClearedInfo();

            // Every tutorial whose map is cleared unlocks its controlled content, including a
            // content id of 0.
            foreach (RefTutorial.RefTutorial_Record rtutorial in RefTutorial.GetInstance()._table_data.Values)
            {
                if (bcinfo.IsCleared(rtutorial.map_ref_id))
                {
                    GameFuncUnlock(rtutorial.controled_content_id);
                }
            }
        }

        private bool RizeEvent(string key)
        {
            if (false == event_table.ContainsKey(key))
            {
                // Throws if no tutorial record matches the key, because the result is dereferenced
                // without a check.
                RefTutorial.RefTutorial_Record rtutorial = RefTutorial.GetInstance().GetTutorialDataByContents(key);
                // Events whose icon is not "none" are marked as needing a popup.
                if (rtutorial.contents_icon != "none")
                {
                    event_table.Add(key, Event_State_Rized_Need_Popup);
                }
                else
                {
                    event_table.Add(key, Event_State_Rized);

                }
                ++revision;
                // Only newly added keys bump the revision and trigger a save; existing keys are
                // left unchanged.
                AppControl.instance.SaveTutorialState();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike RizeEvent, this never requests a popup and does not save.
        /// </summary>
        public void ForceRizeEvent(string eventid)
        {
            if (!event_table.ContainsKey(eventid))
            {
                event_table.Add(eventid, Event_State_Rized);
                ++revision;
            }
        }

        public RefTutorial.RefTutorial_Record RizeEventClearMap(int refmapid)
        {
            RefTutorial.RefTutorial_Record rtutorial = RefTutorial.GetInstance().GetRefData(refmapid, (int)EventID.StageClear);
            if (null != rtutorial && RizeEvent(rtutorial.GetKey()))
            {
                return rtutorial;
            }
            return null;
        }

        public RefTutorial.RefTutorial_Record RizeEventSelectMap(int refmapid)
        {
            RefTutorial.RefTutorial_Record rtutorial = RefTutorial.GetInstance().GetRefData(refmapid, (int)EventID.STageSelect);
            // The key is built from the map id, not from the record's GetKey as the other raise
            // methods do.
            if (null != rtutorial && RizeEvent(MakeKey(EventID.STageSelect, refmapid)))
            {
                return rtutorial;
            }
            return null;
        }

        public RefTutorial.RefTutorial_Record RizeEventGuardian(int content_id)
        {
            RefTutorial.RefTutorial_Record rtutorial = RefTutorial.GetInstance().GetRefData(0, content_id);
            if (null != rtutorial && RizeEvent(rtutorial.GetKey()))
            {
                return rtutorial;
            }
            return null;
        }
        public void EventGuideStateChanged(string key, int state)
        {
            // The indexer adds the key if it is missing and overwrites it otherwise.
            event_table[key] = state;
            ++revision;
        }

    }
}

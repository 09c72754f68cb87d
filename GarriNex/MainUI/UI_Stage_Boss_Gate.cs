/*
 * Shows a popup for a weekly boss event. On first use, the instance property loads the prefab from
 * Resources, attaches it to the camera and sends InitSingleton, which wires the buttons and hides
 * the popup. show fills the boss name, icons, reward and one play button per difficulty from the
 * linked event data, raises the input layer and fades in. Hide fades out and lowers the layer, and
 * OnFadeEnd deactivates the object. While open, Update rewrites the remaining-time text once a
 * second; a play button either hands the event to the deck selection popup or enters the map
 * directly, depending on a patch flag.
 */
using System.Collections;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using static GarriNex.SandBox.RefMap;
using static GarriNex.SandBox.RefMonster;
using UnityEngine;

namespace GarriNex.MainUI
{
    public class UI_Stage_Boss_Gate : PopupPanel
    {
        private static UI_Stage_Boss_Gate _instance;
        public static UI_Stage_Boss_Gate instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = (GameObject)Instantiate(Resources.Load("ui/UI_Stage_Boss_Gate", typeof(GameObject)));
                    _instance = go.GetComponent<UI_Stage_Boss_Gate>();
                    if (_instance != null)
                    {
                        MainUI_AttachData.AttachToCamera(_instance);
                        go.SetActive(true);
                        // InitSingleton runs through SendMessage on the activated object, so the
                        // popup is wired before the caller gets it, then stays inactive until
                        // show.
                        _instance.SendMessage("InitSingleton");
                    }
                }
                return _instance;
            }
        }

        public ButtonControl btn_close;
        public TextLabel txt_title;
        public TextLabel txt_remain_time;
        public MeshSprite boss_icon;
        public MeshSprite boss_type_icon;
        public UI_Stage_Boss_Reward reward;
        public ButtonControl[] btn_plays;
        public FrameBoard[] board_btn_plays;
        public TextLabel[] txt_reward;
        public TextLabel[] txt_need_energy;

        //ui_renewal
        private int cur_select_level = -1;
        /// <summary>
        /// Per-difficulty events (GetIndexedEvent(i) for button i) plus cur, the event whose
        /// availability, reward and timer are shown.
        /// </summary>
        private UI_Stage_Event_Item.EventInfoLnk event_infos;

        /// <summary>
        /// Time of the next countdown refresh; 0 means the countdown is off.
        /// </summary>
        private float _next_time;

        /// <summary>
        /// play_level picks the reward text key by difficulty, so only 0, 1 and 2 are in range;
        /// RefreshButtonState passes each button index.
        /// </summary>
        string GetLevelRewardStr( int play_level )
        {
            string[] rewardStr = { "DAY_OF_WEEK_REWARD_NORMAL", "DAY_OF_WEEK_REWARD_HARD", "DAY_OF_WEEK_REWARD_HELL" };
            return rewardStr[play_level]; 
        }
   
        void SetEnableBtnIndex(int index, bool to_enable)
        {
            btn_plays[index].btn_enable = to_enable;
            // Besides the enable flag, the frame switches to a grayscale shader so disabled
            // buttons look inactive.
            if (to_enable)
            {
                board_btn_plays[index].SetShader(Shader.Find("DSCommon/UI/Basic"));
            }
            else
            {
                board_btn_plays[index].SetShader(Shader.Find("DSCommon/UI/Grayscale"));
            }
        }

        void InitSingleton()
        {
            btn_close.SetCallback(gameObject, "OnBtnClose");
            for (int i = 0; i < btn_plays.Length; ++i)
            {
                btn_plays[i].SetCallback(gameObject, "OnBtnTryEnter");
                SetEnableBtnIndex(i, false);
            }
            gameObject.SetActive(false);
        }

        void OnBtnClose(ButtonControl b)
        {
            Hide();
        }

        void OnBtnTryEnter(ButtonControl b)
        {
            // The pressed button's position in btn_plays selects the matching difficulty event.
            int cntIndex = 0;
            foreach( var btn in btn_plays )
            {
                if(b == btn)
                {
                    break;
                }
                cntIndex++;
            }

            EventInfo eventLink = event_infos.GetIndexedEvent(cntIndex);
            
            // ui_renewal 1.0   // 던전과 시련어스는 UI_Stage_Deck_Select 으로 통합함.
            if( VersionConfig.IsPatchApplied("renewal_guardian_ui") ) 
            {
                Hide();
                UI_Stage_Deck_Select.instance.Show(eventLink, FieldBattleMode.Event);
            }
            else
            {
                // The coroutine hides the popup first, then resolves the map record and waits on
                // the sandbox entry call.
                StartCoroutine(_TryToEnter(eventLink.event_week_dungeon.map_ref_id));
            }
        }

        IEnumerator _TryToEnter(int ref_map_id)
        {
            Hide();
            
            
            RefMap_Record mr = RefMap.GetInstance().GetMap(ref_map_id);
            
            yield return GarriNexSandBox.instance.TryToEnterMap(FieldBattleMode.Event, mr);
        }

        private void SetupBossIcon(RefMap_Record mr)
        {
            txt_title.SetText(RefGameText.GetName(mr.monster_ref_id));
            boss_icon.gameObject.SetActive(true);
            boss_icon.SetTexture(mr._GetRefMonsterImagePath(), TelteLor.Scene.AssetType.etc);

            RefMonster_Record monster = RefMonster.GetMonster(mr.monster_ref_id);

            string strGuardianElement = Guardian.GetGuardianTypeFrame((int)monster.attribute);
            // The type icon is hidden when the monster's attribute yields no frame path.
            if (string.IsNullOrEmpty(strGuardianElement))
            {
                boss_type_icon.gameObject.SetActive(false);
            }
            else
            {
                boss_type_icon.gameObject.SetActive(true);
                boss_type_icon.SetTexture(Guardian.GetGuardianTypeFrame((int)monster.attribute), TelteLor.Scene.AssetType.etc);
            }
        }

        private void SetupRewardItems()
        {
            reward.Setup(event_infos.cur.event_week_dungeon.drop_item_ref_id1);
        }

        private void SetupBossInfo()
        {
            EventWeekDungeon events = event_infos.cur.event_week_dungeon;

            RefMap_Record mr = RefMap.GetInstance().GetMap(events.map_ref_id);
            if (null != mr)
            {
                SetupBossIcon(mr);
            }
        }

        private void RefreshButtonState()
        {
            // A button is enabled only when the current event is available and the level's
            // required map, if its id is non-zero, has been cleared; otherwise it is grayed out.
            cur_select_level = -1;
            for (int i = 0; i < btn_plays.Length; ++i)
            {
                EventInfo eventLink = event_infos.GetIndexedEvent(i);
                RefMap_Record ref_map = RefMap.GetInstance().GetMap( eventLink.event_week_dungeon.map_ref_id );
                txt_need_energy[i].SetText(ref_map.play_energy.ToString("N0"));
                txt_reward[i].SetText(MultiLangTable.GetString( GetLevelRewardStr(i)));

                if (event_infos.cur.IsAvailable())
                {
                    if(ref_map.required_map_ref_id != 0)
                    {
                        bool isClear = UserFieldBattleCleared.instance.IsCleared(ref_map.required_map_ref_id);
                        SetEnableBtnIndex(i, isClear);
                    }
                    else
                    {
                        SetEnableBtnIndex(i, true);
                    }
                }
                else
                {
                    SetEnableBtnIndex(i, false);
                }
            }
        }

        public void show(UI_Stage_Event_Item.EventInfoLnk events)
        {
            // A second show while open is ignored, so the input layer rises once per opening,
            // matching the single LayerDown in Hide.
            if (gameObject.activeSelf)
                return;

            gameObject.SetActive(true);
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);

            event_infos = events;
            SetupBossInfo();
            SetupRewardItems();
            RefreshButtonState();

            // Should see remain time only for available events.
            if (event_infos.cur.IsAllTimeOpen())
            {
                txt_remain_time.gameObject.SetActive(false);
                _next_time = 0;                
            }
            else
            {
                txt_remain_time.gameObject.SetActive(true);
                // The first refresh comes one second after opening, and Update reschedules it
                // every second after that.
                _next_time = Time.time + 1f;
            }

            FadeIn();
        }

        private void Hide()
        {
            FadeOut();
            InputModule.LayerDown();
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        private void RefreshTime()
        {
            txt_remain_time.SetText(string.Format(MultiLangTable.GetString("DUNGEON_REMAIN_TIME"), event_infos.cur.GetRemainTimeText()));
        }

        public override void Update()
        {
            base.Update();

            if (_next_time != 0 && Time.time >= _next_time)
            {
                // Rescheduling from the current time, not from _next_time, means late frames push
                // later refreshes back instead of catching up.
                _next_time = Time.time + 1f;
                RefreshTime();
            }
        }
    }

}

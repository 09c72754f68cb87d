/*
 * Maps a tutorial event key to the ordered array of tutorial actor steps that plays for it.
 * GetEventActor is the public entry: except for the literal "character_create" key, it looks up
 * the tutorial record for the key, unlocks that record's controlled content, then returns a fixed
 * sequence whose stage key matches or falls back to GetRuntimeActor. The runtime path builds a
 * sequence from the record and uses GetCustomStageClearActors for stage-clear events. Every
 * sequence is a static array, so the same actor instances are handed out on every call, and the
 * runtime path refreshes them in place with the record's data.
 */
using UnityEngine;
using System.Collections.Generic; 
using GarriNex.SandBox;
using GarriNex.Field; 
using GameFunc = GarriNex.SandBox.UserGameFunction.GameFunc;
using EventID = GarriNex.SandBox.UserGameFunction.EventID;
using RefTutorial_Record = GarriNex.SandBox.RefTutorial.RefTutorial_Record;

namespace GarriNex.MainUI
{
    /// <summary>
    /// Holds only static sequences and static lookups, with no per-instance state.
    /// </summary>
    public class UI_Tutorial_ActorDatas
    {
        #region ActorRegistry
        /// <summary>
        /// 케릭터 생성용 튜토리얼.
        /// </summary>

        static private UI_Tutorial_Actor[] character_create = new UI_Tutorial_Actor[] { 
            new TA_StartInHouse(3100000),                                                           // 집 연출
            new TA_NpcMessage(3100001, 5),                                                                                // 스냅샷 메시지
            new TA_EnterMapV2(TA_EnterMapV2.DescType.first_enter,          3100006, 100100, 1,1),    // `시르 던전에 입장합니다.
            new TA_BattleGuideV2(TA_BattleGuideV2.DescType.first_battle,   new int[2] { 3100007, 3100008 }),           // 몬스터와 전투가 시작됩니다.
            new TA_FinishBattleV2(TA_FinishBattleV2.StepType.play_next, 0, 100100,1,2),                         // 전투후 성도로 돌아갑니다.
            new TA_BattleGuideV2(TA_BattleGuideV2.DescType.second_battle,  new int[1]{ 3100010 }),           // 다음 전투에서는 전투를 스킵할수 있습니다.
            };
        /// <summary>
        /// Returned for key (StageClear, 100100, 1, 2). In this and the following fixed chain, the
        /// leading TA_FinishBattleV2 carries the same last three numbers as the triggering key, and
        /// the final TA_EnterMapV2 names the next stage. Here that stage is (1, 3), whose clear
        /// returns quest, so the sequences chain one into the next.
        /// </summary>
        static private UI_Tutorial_Actor[] traning_skill = new UI_Tutorial_Actor[]
        {
            new TA_FinishBattleV2(TA_FinishBattleV2.StepType.return_town, 0, 100100,1,2),
            new TA_NpcMessage(3100020,3),                                           // 서포터가 메시지를 전달합니다.
            new TA_SwipeTo(0, SectionPos.Dock, 0),                                  
            new TA_TrainingSkillV2(TA_TrainingSkillV2.DescType.desc_first_skill, 3100023,1),                            // 서포터의 스킬트레이닝 안내
            new TA_EnterMapV2(TA_EnterMapV2.DescType.enter_first_skill, 3100024, 100100,1,3),
            new TA_BattleGuideV2(TA_BattleGuideV2.DescType.desc_select_monster, new int[]{3100025} )  // 몬스터 선택!
        };
        /// <summary>
        /// Returned for key (1, 3); it ends by entering (1, 4), whose clear returns stone_summon.
        /// </summary>
        static private UI_Tutorial_Actor[] quest = new UI_Tutorial_Actor[]
        {
            new TA_FinishBattleV2(TA_FinishBattleV2.StepType.return_town, 0, 100100,1,3),
            new TA_NpcMessage(3100030, 3),
            new TA_AcceptQuest(0, 0, 1),
            new TA_EnterMapV2(TA_EnterMapV2.DescType.first_enter, 0, 100100,1,4),
            
        };
        /// <summary>
        /// Returned for key (1, 4). From this sequence on, the previous quest is completed before
        /// the next one is accepted, right after the return to town; it ends by entering (1, 5).
        /// </summary>
        static private UI_Tutorial_Actor[] stone_summon = new UI_Tutorial_Actor[]
        {
            new TA_FinishBattleV2(TA_FinishBattleV2.StepType.return_town, 0, 100100,1,4),
            new TA_CompleteQuest(0,0,1), 
            new TA_AcceptQuest(0,0,1), 
            new TA_NpcMessage(3100040, 3),
            new TA_SwipeTo(0, SectionPos.Dock, 0),                                  
            new TA_Guardian(TA_Guardian.DescType.SummonStone,3100043), 
            new TA_EnterMapV2(TA_EnterMapV2.DescType.enter_with_two_guardian_and_fixed_reward, 3100050, 100100, 1, 5)
        };
        /// <summary>
        /// Returned for key (1, 5); it ends by entering (1, 6), whose clear returns cash_summon.
        /// </summary>
        static private UI_Tutorial_Actor[] inventory = new UI_Tutorial_Actor[]
        {
            new TA_FinishBattleV2(TA_FinishBattleV2.StepType.return_town, 0, 100100,1,5),
            new TA_CompleteQuest(0,0,1), 
            new TA_AcceptQuest(0,0,1), 
            new TA_NpcMessage(3100060,2), 
            new TA_EquipItemV2(new int[1]{3100062},1),   // 장비와 무기가 있습니다. 장착하여 성능을 보강합니다.
            new TA_NpcMessage(3100063,3), 
            new TA_SwipeTo(0, SectionPos.Dock, 0),                                  
            new TA_TrainingSkillV2(TA_TrainingSkillV2.DescType.desc_add_Skill, 3100150,2),  // 트레이닝할수 있는 스킬이 추가되었습니다.
            new TA_EnterMapV2(TA_EnterMapV2.DescType.enter_second_skill, 3100152, 100100, 1, 6)
        };

        /// <summary>
        /// Returned for key (1, 6), and it ends by entering (1, 7).
        /// </summary>
        static private UI_Tutorial_Actor[] cash_summon = new UI_Tutorial_Actor[]
        {
            new TA_FinishBattleV2(TA_FinishBattleV2.StepType.return_town, 0, 100100,1,6),
            new TA_CompleteQuest(0,0,1), 
            new TA_AcceptQuest(0,0,1), 
            new TA_NpcMessage(3100070,1), 
            new TA_SwipeTo(0, SectionPos.Dock, 0),                                  
            new TA_Guardian(TA_Guardian.DescType.SummonCash,3100080),  
            new TA_NpcMessage(3100081,3), 
            new TA_EnterMapV2(TA_EnterMapV2.DescType.desc_trophy_third_guardian, 3100090, 100100, 1, 7)
        };
        /// <summary>
        /// Returned for a STageSelect key (1, 8), not a stage-clear key; its single step enters
        /// that same stage.
        /// </summary>
        static private UI_Tutorial_Actor[] select_s1_f1_s8 = new UI_Tutorial_Actor[]
        {
            new TA_EnterMapV2(TA_EnterMapV2.DescType.desc_leader, 3101031, 100100, 1, 8),
        };
        
        /// <summary>
        /// Returned for key (1, 10). Unlike the earlier chain, its TA_FinishBattleV2 carries no
        /// stage numbers, and it ends by entering (2, 0).
        /// </summary>
        static private UI_Tutorial_Actor[] enchant_item_by_fixed_reward = new UI_Tutorial_Actor[]
        {
            new TA_FinishBattleV2(TA_FinishBattleV2.StepType.return_town, 0),
            new TA_CompleteQuest(0,0,1), 
            new TA_AcceptQuest(0,0,1), 
            new TA_NpcMessage(3101101,2), 

            new TA_SwipeTo(0, SectionPos.Blacksmith, 3),                                  
            new TA_EnchantItemV2(TA_EnchantItemV2.EventType.First_Enchant, 3101131,2),
            new TA_EquipItemV2(new int[1]{0},2),        // 장비와 무기가 강화되었습니다. 재가 필요하면 분해해서 소모합니다.
            new TA_NpcMessage(3101161, 4),              // 분해한 아이템으로 콜로니를 강화해봅니다.
            new TA_EnterMapV2(TA_EnterMapV2.DescType.swipe_desc, 0, 100100, 2,0),
        };

        

        /// <summary>
        /// Returned by GetCustomStageClearActors for StageClear key (100100, 2, 2). GetRuntimeActor
        /// wraps it between the common opening steps and the closing NPC message, so it holds only
        /// the section-specific steps, as do the other custom arrays below.
        /// </summary>
        static private UI_Tutorial_Actor[] addtional_equip_gain = new UI_Tutorial_Actor[]
        {
            new TA_SwipeTo(SectionPos.Blacksmith),
            new TA_EnchantItemV2(TA_EnchantItemV2.EventType.Second_Enchant, 0, 1)
        };

        /// <summary>
        /// Custom steps for StageClear key (100100, 2, 6).
        /// </summary>
        static private UI_Tutorial_Actor[] guardian_enchant_soulstone = new UI_Tutorial_Actor[]
        {
            new TA_SwipeTo(SectionPos.Dock), 
            new TA_Guardian(TA_Guardian.DescType.GrowthBySoulstone)
        };
        /// <summary>
        /// Custom steps for StageClear key (100100, 2, 8).
        /// </summary>
        static private UI_Tutorial_Actor[] guardian_material_only = new UI_Tutorial_Actor[]
        {
            new TA_SwipeTo(SectionPos.Dock), 
            new TA_Guardian(TA_Guardian.DescType.usage_mat_guardian_piece)
        };

        /// <summary>
        /// Chosen when the record's controlled content is GameFunc_GoblineShop.
        /// </summary>
        static private UI_Tutorial_Actor[] goblin_shop = new UI_Tutorial_Actor[]
        {
            new TA_SwipeTo(0, SectionPos.Shop, 4),                                  
            new TA_GoblinShop()
        };
        
        /// <summary>
        /// Chosen for GameFunc_Challenge; its opening NPC message uses the "npc_11" overload.
        /// </summary>
        static private UI_Tutorial_Actor[] challenge_mode = new UI_Tutorial_Actor[]
        {
            new TA_Challenge()
        };

        /// <summary>
        /// Returned for STageSelect key (3, 1), which enters that stage.
        /// </summary>
        static private UI_Tutorial_Actor[] select_s1_f3 = new UI_Tutorial_Actor[]
        {
            new TA_EnterMapV2(TA_EnterMapV2.DescType.strong_star,          3101631, 100100, 3, 1)
        };
        /// <summary>
        /// Returned for STageSelect key (5, 1), which enters that stage.
        /// </summary>
        static private UI_Tutorial_Actor[] select_s1_f5 = new UI_Tutorial_Actor[]
        {
            new TA_EnterMapV2(TA_EnterMapV2.DescType.strong_sun,           3101731, 100100, 5, 1)
        };

        /// <summary>
        /// Chosen for GameFunc_SpecialDungeon; this and the next three dungeon arrays are selected
        /// by content id, not by stage key.
        /// </summary>
        static private UI_Tutorial_Actor[] special_dungeon_series = new UI_Tutorial_Actor[]
        {
            new TA_EnterDungeon(TA_EnterDungeon.DungeonType.series, 1, 2000005)                                  
        };

        /// <summary>
        /// Chosen for GameFunc_DungeonGold.
        /// </summary>
        static private UI_Tutorial_Actor[] special_dungeon_gold = new UI_Tutorial_Actor[]
        {
            new TA_EnterDungeon(TA_EnterDungeon.DungeonType.gold,0)                                  
        };
        /// <summary>
        /// Chosen for GameFunc_DungeonTreasure.
        /// </summary>
        static private UI_Tutorial_Actor[] special_dungeon_treasure = new UI_Tutorial_Actor[]
        {
            new TA_EnterDungeon(TA_EnterDungeon.DungeonType.treasure,-1)                                  
        };
        /// <summary>
        /// Chosen for GameFunc_DungeonRune; it shows the Dock guardian guide before entering the
        /// dungeon.
        /// </summary>
        static private UI_Tutorial_Actor[] special_dungeon_rune = new UI_Tutorial_Actor[]
        {
            new TA_SwipeTo(SectionPos.Dock), 
            new TA_Guardian(TA_Guardian.DescType.desc_rune), 
            new TA_EnterDungeon(TA_EnterDungeon.DungeonType.rune, 52)                                  
        };

        /// <summary>
        /// Chosen for GameFunc_DecompositionEquip.
        /// </summary>
        static private UI_Tutorial_Actor[] decomposition_item = new UI_Tutorial_Actor[]
        {
            new TA_SwipeTo(SectionPos.Blacksmith), 
            new TA_EnchantItemV2(TA_EnchantItemV2.EventType.Decomposit, 0, 1)
        };

        /// <summary>
        /// Evolve variant used while FieldControl.instance exists: it returns to town and runs
        /// TA_WaitEvent before the guardian guide.
        /// </summary>
        static private UI_Tutorial_Actor[] guardian_evolution_field = new UI_Tutorial_Actor[]
        {
            new TA_FinishBattleV2(TA_FinishBattleV2.StepType.return_town, 0),
            new TA_WaitEvent(TA_WaitEvent.WaitType.wait_quest_job_over, null), 
            new TA_Guardian(TA_Guardian.DescType.desc_evolve ) 
        };
        /// <summary>
        /// Exceed counterpart of guardian_evolution_field, used in the field.
        /// </summary>
        static private UI_Tutorial_Actor[] guardian_exceed_field = new UI_Tutorial_Actor[]
        {
            new TA_FinishBattleV2(TA_FinishBattleV2.StepType.return_town, 0),
            new TA_WaitEvent(TA_WaitEvent.WaitType.wait_quest_job_over, null), 
            new TA_Guardian(TA_Guardian.DescType.desc_exceed ) 
        };

        /// <summary>
        /// Variant used outside the field. The two TA_Dummy entries keep the guardian step at index
        /// 2, so this array has the same length and layout as the field variant.
        /// </summary>
        static private UI_Tutorial_Actor[] guardian_evolution = new UI_Tutorial_Actor[]
        {
            new TA_Dummy(),
            new TA_Dummy(),
            new TA_Guardian(TA_Guardian.DescType.desc_evolve ) 
        };
        /// <summary>
        /// Non-field exceed counterpart, padded the same way with two TA_Dummy entries.
        /// </summary>
        static private UI_Tutorial_Actor[] guardian_exceed = new UI_Tutorial_Actor[]
        {
            new TA_Dummy(),
            new TA_Dummy(),
            new TA_Guardian(TA_Guardian.DescType.desc_exceed ) 
        };
        /// <summary>
        /// Used for Guardian_CanEnchant in and out of the field alike.
        /// </summary>
        static private UI_Tutorial_Actor[] guardian_enchant = new UI_Tutorial_Actor[]
        {
            new TA_SwipeTo(SectionPos.Dock), 
            new TA_Guardian(TA_Guardian.DescType.desc_enchant ) 
        };
        /// <summary>
        /// Chosen for GameFunc_DailyQuest; its opening NPC message uses the "npc_11" overload.
        /// </summary>
        static private UI_Tutorial_Actor[] daily_quest= new UI_Tutorial_Actor[]
        {
            new TA_AcceptQuest(0,0,3)
        };
        #endregion    

        /// <summary>
        /// Chooses the section-specific steps for a stage-clear record. It matches the record's
        /// controlled content id first, then compares the record key against three fixed stage
        /// keys. The content-id switch takes precedence, so a record whose id hits a case never
        /// reaches the key checks.
        /// </summary>
        static private UI_Tutorial_Actor[] GetCustomStageClearActors(RefTutorial_Record tutorial_Data)
        {            
            switch((GameFunc)tutorial_Data.controled_content_id)
            {
                case GameFunc.GameFunc_Challenge:               return challenge_mode; 
                case GameFunc.GameFunc_GoblineShop:             return goblin_shop;
                case GameFunc.GameFunc_SpecialDungeon:          return special_dungeon_series;
                case GameFunc.GameFunc_DungeonGold:             return special_dungeon_gold;
                case GameFunc.GameFunc_DungeonTreasure :        return special_dungeon_treasure;
                case GameFunc.GameFunc_DungeonRune :            return special_dungeon_rune;
                case GameFunc.GameFunc_DecompositionEquip:      return decomposition_item;
                case GameFunc.GameFunc_DailyQuest:              return daily_quest;
            }


            if(tutorial_Data.GetKey() == UserGameFunction.MakeKeyStage(EventID.StageClear, 100100,2,2))         return addtional_equip_gain;
            if(tutorial_Data.GetKey() == UserGameFunction.MakeKeyStage(EventID.StageClear, 100100,2,6))         return guardian_enchant_soulstone;
            if(tutorial_Data.GetKey() == UserGameFunction.MakeKeyStage(EventID.StageClear, 100100,2,8))         return guardian_material_only;
            
            // Null tells GetRuntimeActor that this stage clear has no tutorial steps.
            return null;

        }

        /// <summary>
        /// Builds the sequence for records with no fixed key. Stage-clear records get a newly
        /// composed list; guardian evolve, exceed and enchant events get a static array refreshed
        /// with the record; any other condition type yields null.
        /// </summary>
        static private UI_Tutorial_Actor[] GetRuntimeActor(RefTutorial_Record tutorial_Data)
        {
            List<UI_Tutorial_Actor> list_actor = new List<UI_Tutorial_Actor>();

            // 필드에 있을때 검사.
            if(tutorial_Data.condition_type == (int)EventID.StageClear)
            {
                UI_Tutorial_Actor[] custom_actors = GetCustomStageClearActors(tutorial_Data); 
                    
                // With no custom steps, the event's guide state is set to OPENED right away and no
                // sequence plays.
                if(custom_actors == null || custom_actors.Length == 0)
                {
                    UserGameFunction.instance.EventGuideStateChanged(tutorial_Data.GetKey(), UserGameProfile.ContentEventState.OPENED);
                    return null; 
                }
                // 공통 액터 생성.
                list_actor.Add( new TA_FinishBattleV2(TA_FinishBattleV2.StepType.return_town, 0));
                // The common opening always returns to town, completes the current quest and
                // accepts the next, in that order.
                list_actor.Add( new TA_CompleteQuest(0,0,1));
                list_actor.Add( new TA_AcceptQuest(0,0,1) );
                
                // Challenge and DailyQuest records use the NpcMessage overload that also takes
                // "npc_11"; every other record uses the two-argument form.
                if(tutorial_Data.controled_content_id == (int)GameFunc.GameFunc_Challenge || tutorial_Data.controled_content_id == (int)GameFunc.GameFunc_DailyQuest)
                    list_actor.Add( new TA_NpcMessage(tutorial_Data.string_npc_id_start, "npc_11", tutorial_Data.string_npc_count_start) );
                else
                    list_actor.Add( new TA_NpcMessage(tutorial_Data.string_npc_id_start, tutorial_Data.string_npc_count_start) );

                // 케릭터별 재설정.
                if(custom_actors != null && custom_actors.Length > 0)
                {
                    for(int i = 0; i < custom_actors.Length; i++)
                    {
                        // This mutates the shared static instances, so this record's values stay
                        // on them until the next refresh.
                        custom_actors[i].RefreshByTutorialData(tutorial_Data);
                    }

                    // Example: a goblin shop record yields 4 common steps, then TA_SwipeTo and
                    // TA_GoblinShop, then the closing message, for 7 actors in total.
                    list_actor.AddRange(custom_actors);
                }
                // 공통 엑터 생성.
                
                list_actor.Add( new TA_NpcMessage(tutorial_Data.string_npc_id_end,tutorial_Data.string_npc_count_end));
                
                // Each call returns a new array, but it still holds the shared custom instances.
                return list_actor.ToArray(); 
            }  

            switch((EventID)tutorial_Data.condition_type)
            {
                case EventID.Guardian_CanEvolve:
                    // A non-null FieldControl.instance selects the field variant, which first
                    // leads back to town.
                    if(FieldControl.instance != null)
                    {
                        for(int i = 0;i < guardian_evolution_field.Length; i++)
                        {
                            guardian_evolution_field[i].RefreshByTutorialData(tutorial_Data);
                        }
                        return guardian_evolution_field;
                    }
                    else
                    {
                        for(int i = 0;i < guardian_evolution.Length; i++)
                        {
                            guardian_evolution[i].RefreshByTutorialData(tutorial_Data);
                        }
                        return guardian_evolution;
                    }
                    
                // Follows the same field and non-field split as the evolve case.
                case EventID.Guardian_CanExeed:
                    if(FieldControl.instance != null)
                    {
                        for(int i = 0;i < guardian_exceed_field.Length; i++)
                        {
                            guardian_exceed_field[i].RefreshByTutorialData(tutorial_Data);
                        }
                        return guardian_exceed_field;
                    }
                    else
                    {
                        for(int i = 0;i < guardian_exceed.Length; i++)
                        {
                            guardian_exceed[i].RefreshByTutorialData(tutorial_Data);
                        }
                        return guardian_exceed;
                    }

                // The enchant guide has no field variant.
                case EventID.Guardian_CanEnchant:
                    for(int i = 0;i < guardian_enchant.Length; i++)
                    {
                        guardian_enchant[i].RefreshByTutorialData(tutorial_Data);
                    }
                    return guardian_enchant;
            }

            // Condition types other than StageClear and the three guardian events produce no
            // sequence.
            return null; 
        }

        /// <summary>
        /// Returns the actor sequence for an event key, or null when neither a fixed key nor a
        /// record matches.
        /// </summary>
        static public UI_Tutorial_Actor[] GetEventActor(string actor_key)
        {
            // 캐릭터 생성이 실행해야한다.
            if (actor_key == "character_create")
            {
                // Returns before any record lookup, so this key neither unlocks content nor
                // touches the HUD.
                return character_create;
            }

            RefTutorial_Record tutorial_data = RefTutorial.GetInstance().GetTutorialDataByContents(actor_key);
            if(tutorial_data != null)
            {
                // The unlock runs before the fixed-key checks below, so fixed sequences also
                // unlock their record's content whenever a record exists.
                UserGameFunction.instance.GameFuncUnlock(tutorial_data.controled_content_id);                                            
                // The bottom HUD is shown only while the shortcut menu object is active.
                if (UI_MenuShortCut.instance != null && UI_MenuShortCut.instance.gameObject.activeSelf) BgManager.ShowMainHud_Bottom();  
            }
            
            // The fixed keys are checked even when no record was found; only the final fallback
            // needs tutorial_data.
            if(actor_key == UserGameFunction.MakeKeyStage(EventID.StageClear, 100100,1,2))         return traning_skill;
            if(actor_key == UserGameFunction.MakeKeyStage(EventID.StageClear, 100100,1,3))         return quest;
            if(actor_key == UserGameFunction.MakeKeyStage(EventID.StageClear, 100100,1,4))         return stone_summon;
            if(actor_key == UserGameFunction.MakeKeyStage(EventID.StageClear, 100100,1,5))         return inventory;
            if(actor_key == UserGameFunction.MakeKeyStage(EventID.StageClear, 100100,1,6))         return cash_summon;
            // This key is built with EventID.STageSelect, so it fires on stage selection rather
            // than on clearing the stage.
            if(actor_key == UserGameFunction.MakeKeyStage(EventID.STageSelect, 100100,1,8))        return select_s1_f1_s8;
            if(actor_key == UserGameFunction.MakeKeyStage(EventID.StageClear, 100100,1,10))         return enchant_item_by_fixed_reward;
                   
            if(actor_key == UserGameFunction.MakeKeyStage(EventID.STageSelect, 100100,3,1))         return select_s1_f3;
            if(actor_key == UserGameFunction.MakeKeyStage(EventID.STageSelect, 100100,5,1))         return select_s1_f5;

                   
            // Keys with no fixed match are composed at runtime from the record, or yield null when
            // no record exists.
            return tutorial_data != null ? GetRuntimeActor(tutorial_data) : null;
        }
    }
}

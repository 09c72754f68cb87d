/*
 * Keeps the game's reference data tables in one eagerly created singleton and loads them from
 * encrypted text files. Every stored file goes through the same pipeline: UTF-8 text is
 * gzip-compressed, encrypted with the shared data key and Base64-encoded, and reading reverses
 * those steps and keeps only the part before a "###" separator. A header file lists table names
 * under "tables" and a revision number under "total". Each load method reads the header first,
 * then every listed table, feeds its text into the matching RefDataTable through AddRefTableData,
 * and ends with the two-pass PostLinkDatas. Rows become RefDataRecord subclasses whose public
 * fields are filled by reflection, either by column position or by JSON key.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;

using TelteLor.Scene;
using TelteLor.MiniJSON;

using Ionic.Zlib;

namespace GarriNex.SandBox
{
    /// <summary>
    /// Singleton registry of every reference table, plus the file I/O that reads, writes and
    /// decodes their stored text.
    /// </summary>
    public class RefData
    {
        /// <summary>
        /// Carries the decoded text out of ReadTextFromStreamming, because an IEnumerator coroutine
        /// cannot return a value to the code that started it.
        /// </summary>
        public class ReadTextStreammingResult
        {
            /// <summary>
            /// Null when the file could not be read or decoded; otherwise the text before the first
            /// "###" separator.
            /// </summary>
            public string result;
        }

        /// <summary>
        /// Built by the static initializer, so the constructor's table registrations run once,
        /// before the first GetInstance call returns.
        /// </summary>
        private static RefData _instance = new RefData();

        /// <summary>
        /// Parsed header JSON; its "tables" keys drive which tables get loaded and its "total" is
        /// the local revision used by LoadFromCDN and GetCurrentRevision. Null until a header has
        /// been loaded or set.
        /// </summary>
        private JsonDic _ref_data_header = null;
	
        /// <summary>
        /// Table name to table object; the names must match the keys in the header's "tables"
        /// dictionary, or AddRefTableData ignores that table's data.
        /// </summary>
        private Dictionary<string, RefDataTable> _ref_tables = new Dictionary<string, RefDataTable>();

        /// <summary>
        /// Logical name of the header file; like table names, it is hashed by _MakeFilePath or
        /// ReadTextFromStreamming to get the real file name.
        /// </summary>
        private static string ref_data_header_name = "ref_data_header";
        
        /// <summary>
        /// Registers one empty table object per known table name. Dictionary.Add throws on a
        /// repeated name, and since this runs inside the static initializer, a duplicate here would
        /// make the whole class unusable.
        /// </summary>
        private RefData()
        {
            _ref_tables.Add("ref_config", new RefConfig());
            _ref_tables.Add("ref_pc_level", new RefPcLevel());
            _ref_tables.Add("ref_pc_level_balance", new RefPcLevelBalance());
            _ref_tables.Add("ref_items", new RefItems());
            _ref_tables.Add("ref_ui_text", new RefUiText());
            _ref_tables.Add("ref_game_text", new RefGameText());
            _ref_tables.Add("ref_perf", new RefPerf());
            _ref_tables.Add("ref_balance", new RefBalance());
            _ref_tables.Add("ref_skill_active", new RefSkillActive());
            _ref_tables.Add("ref_skill_active_sub", new RefSkillActiveSub());
            _ref_tables.Add("ref_skill_status_effect", new RefSkillStatusEffect());
            _ref_tables.Add("ref_skill_active_training", new RefSkillActiveTraining());
			_ref_tables.Add("ref_skill_garrinex_curve", new RefSkillGarrinexCurve());
            _ref_tables.Add("ref_map", new RefMap());
            _ref_tables.Add("ref_monster", new RefMonster());
            _ref_tables.Add("ref_monster_ai", new RefMonsterAi());
            _ref_tables.Add("ref_battle_select", new RefBattleSelect());
            _ref_tables.Add("ref_guardian", new RefGuardian());
            _ref_tables.Add("ref_guardian_garrinex_curve", new RefGuardianGarrinexCurve());
            _ref_tables.Add("ref_guardian_enchant_fee", new RefGuardianEnchantFee());
            _ref_tables.Add("ref_guardian_evolution", new RefGuardianEvolution());
            _ref_tables.Add("ref_guardian_level_exceed", new RefGuardianLevelExceed());
            _ref_tables.Add("ref_guardian_sacrifice", new RefGuardianSacrifice());
            _ref_tables.Add("ref_guardian_recipe", new RefGuardianRecipe());
            _ref_tables.Add("ref_guardian_recipe_material", new RefGuardianRecipeMaterial());
            _ref_tables.Add("ref_guardian_recipe_schedule", new RefGuardianRecipeSchedule());
            _ref_tables.Add("ref_guardian_making_soul_stone", new RefGuardianMakingSoulStone());
            _ref_tables.Add("ref_guardian_making_evolving_material", new RefGuardianMakingEvolvingMaterial());
            _ref_tables.Add("ref_guardian_selection_summon", new RefGuardianSelectionSummon());
            _ref_tables.Add("ref_guardian_reinforcement_exp", new RefGuardianReinforcementExp());
            _ref_tables.Add("ref_guardian_reinforcement_exp_factor", new RefGuardianReinforcementExpFactor());
            _ref_tables.Add("ref_guardian_acquisition", new RefGuardianAcquisition());
            _ref_tables.Add("ref_guardian_enchant_cost", new RefGuardianEnchantCost());
            _ref_tables.Add("ref_guardian_exceed_cost", new RefGuardianExceedCost());
            _ref_tables.Add("ref_guardian_enchant", new RefGuardianEnchant());
            _ref_tables.Add("ref_challenge_mode", new RefChallengeMode());
            _ref_tables.Add("ref_challenge_reward", new RefChallengeReward());
            _ref_tables.Add("ref_challenge_mode_v1", new RefChallengeModeV1());
			_ref_tables.Add("ref_challenge_mode_v1_battle_group", new RefChallengeModeV1BattleGroup());
            _ref_tables.Add("ref_shop_info", new RefShopInfo());
            _ref_tables.Add("ref_shop_package_item", new RefShopPackageItem());
            _ref_tables.Add("ref_time_service", new RefTimeService());
            _ref_tables.Add("ref_contents_shop", new RefContentsShop());
            _ref_tables.Add("ref_event_shop", new RefEventShop());
            _ref_tables.Add("ref_reforging", new RefReforging());
			_ref_tables.Add("ref_decomposition", new RefDecomposition());
            _ref_tables.Add("ref_heroes", new RefHeroes());
            _ref_tables.Add("ref_friends", new RefFriends());
            _ref_tables.Add("ref_achievement", new RefAchievement());
            _ref_tables.Add("ref_friend_invitation", new RefFriendInvitation());
			_ref_tables.Add("ref_quest_main", new RefQuestMain());
			_ref_tables.Add("ref_quest_sub", new RefQuestSub());
			_ref_tables.Add("ref_quest_reward", new RefQuestReward());
			_ref_tables.Add("ref_quest_script", new RefQuestScript());
			_ref_tables.Add("ref_max_enchantable_level", new RefMaxEnchantableLevel());
			_ref_tables.Add("ref_enchant_fee", new RefEnchantFee());
			_ref_tables.Add("ref_enchant_level_exp", new RefEnchantLevelExp());
			_ref_tables.Add("ref_enchant_additional_data", new RefEnchantAdditionalData());
			_ref_tables.Add("ref_event_daily_login", new RefEventDailyLogin());
			_ref_tables.Add("ref_event_daily_login_reward", new RefEventDailyLoginReward());
			_ref_tables.Add("ref_event_scheduled", new RefEventScheduled());
			_ref_tables.Add("ref_event_scheduled_timetable", new RefEventScheduledTimetable());
			_ref_tables.Add("ref_event_scheduled_info", new RefEventScheduledInfo());
			_ref_tables.Add("ref_event_scheduled_condition", new RefEventScheduledCondition());
			_ref_tables.Add("ref_event_scheduled_week", new RefEventScheduledWeek());
			_ref_tables.Add("ref_slang_common", new RefSlangCommon());
			_ref_tables.Add("ref_slang_name", new RefSlangName());
			_ref_tables.Add("ref_slang_community", new RefSlangCommunity());
			_ref_tables.Add("ref_purchase_info", new RefPurchaseInfo());
			_ref_tables.Add("ref_train_reward", new RefTrainReward());
			_ref_tables.Add("ref_condition_reward", new RefConditionReward());
			_ref_tables.Add("ref_guardian_recommendation", new RefGuardianRecommendation());
			_ref_tables.Add("ref_pvp_reward", new RefPvpReward());
			_ref_tables.Add("ref_guardian_grade_info", new RefGuardianGradeInfo());
			_ref_tables.Add("ref_rune_grade_info", new RefRuneGradeInfo());
			_ref_tables.Add("ref_rune_slot_extension", new RefRuneSlotExtension());
			_ref_tables.Add("ref_socket_slot_open_cost", new RefSocketSlotOpenCost());
			_ref_tables.Add("ref_socket_stone_making", new RefSocketStoneMaking());
			_ref_tables.Add("ref_socket_option_change", new RefSocketOptionChange());
			_ref_tables.Add("ref_dormancy_friend_event_reward", new RefDormancyFriendEventReward());
			_ref_tables.Add("ref_contents_guide", new RefContentsGuide());
			_ref_tables.Add("ref_goblin_shop_product", new RefGoblinShopProduct());
			_ref_tables.Add("ref_goblin_shop_open_slot", new RefGoblinShopOpenSlot());
			_ref_tables.Add("ref_goblin_shop_refresh", new RefGoblinShopRefresh());
			_ref_tables.Add("ref_shop_niche", new RefShopNiche());
			_ref_tables.Add("ref_shop_purchase", new RefShopPurchase());
			_ref_tables.Add("ref_shop_premium", new RefShopPremium());
			_ref_tables.Add("ref_shop_package",new RefShopPackage());
            _ref_tables.Add("ref_shop_user_condition", new RefShopUserCondition());
            _ref_tables.Add("ref_shop_bought_condition", new RefShopBoughtCondition());
            _ref_tables.Add("ref_shop_period", new RefShopPeriod());
			_ref_tables.Add("ref_stage_trophy", new RefStageTrophy());
			_ref_tables.Add("ref_stage_trophy_achievement", new RefStageTrophyAchievement());
			_ref_tables.Add("ref_stage_entrance_constraints", new RefStageEntranceConstraints());
			_ref_tables.Add("ref_stage_entrance_recharge_cost", new RefStageEntranceRechargeCost());
			_ref_tables.Add("ref_items_time_limit", new RefItemsTimeLimit());
			_ref_tables.Add("ref_items_fixed_option", new RefItemsFixedOption());
			_ref_tables.Add("ref_rune_enchant_penalty", new RefRuneEnchantPenalty());
			_ref_tables.Add("ref_rune_assign_main_option", new RefRuneAssignMainOption());
            _ref_tables.Add("ref_new_challenge_mode", new RefNewChallengeMode());
            _ref_tables.Add("ref_new_challenge_mode_grade", new RefNewChallengeModeGrade());
            _ref_tables.Add("ref_new_challenge_mode_reward", new RefNewChallengeModeReward());
            _ref_tables.Add("ref_new_challenge_mode_recharge_cost", new RefNewChallengeModeRechargeCost());
			_ref_tables.Add("ref_tutorial", new RefTutorial());
			_ref_tables.Add("ref_combination", new RefCombination());
			_ref_tables.Add("ref_craft", new RefCraft());
			_ref_tables.Add("ref_event_scheduled_reward", new RefEventScheduledReward());
			_ref_tables.Add("ref_monster_event", new RefMonsterEvent());
			_ref_tables.Add("ref_skill_active_select", new RefSkillActiveSelect());
        }
        
        /// <summary>
        /// Returns the single instance created at class load; there is no lazy creation or locking.
        /// </summary>
        public static RefData GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Creates the cache directory that WriteText saves into; without it File.WriteAllText
        /// fails with a directory error, which WriteText only logs.
        /// </summary>
        public void Init()
        {
            if ( System.IO.Directory.Exists( GetDataRoot() ) == false )
            {
                System.IO.Directory.CreateDirectory( GetDataRoot() );
            }
        }

		/// <summary>
		/// Replaces a table's contents with the rows in data. An unknown table_name returns without
		/// error, so header entries with no registered table are skipped silently.
		/// </summary>
		public void AddRefTableData(string table_name, string data, bool is_slim_data, bool is_dictionary_scheme)
		{
			RefDataTable target_table = null;
            if (_ref_tables.TryGetValue(table_name, out target_table) == false)
            {
                return;
            }

			// Clears the previous rows first, so a reload does not hit duplicate keys in the
			// table's dictionary and the table ends up holding only this data.
			target_table.StartParse();
			int parsed_row_num = 0;
			// Slim data is parsed by RefTableParserForSlimData, the only parser that receives
			// is_dictionary_scheme; every caller in this class passes slim true and dictionary
			// false.
			if (is_slim_data) {
				using (var parser = new RefTableParserForSlimData(data, target_table, is_dictionary_scheme)) {
					parser.ParseValue ();
					parsed_row_num++;
				}
			}
			else {
				using (var parser = new RefTableParser(data, target_table)) {
					parser.ParseValue ();
					parsed_row_num++;
				}
			}
        }

        /// <summary>
        /// Looks up a registered table by name; returns null for an unknown name, so typed
        /// GetInstance wrappers cast null in that case.
        /// </summary>
        public RefDataTable GetRefTableData( string table_name )
        {
            RefDataTable return_table = null;
            if (_ref_tables.TryGetValue(table_name, out return_table) == false)
            {
                return null;
            }

			return return_table;
		}
          

        /// <summary>
        /// Local cache folder under Unity's temporary cache path; files written here can be removed
        /// by the platform, in which case ReadText returns null.
        /// </summary>
        public string GetDataRoot()
        {
            return Application.temporaryCachePath + "/ref_datas";
        }
        
        /// <summary>
        /// Stored file names are the hash of the logical name, so "ref_items" and the header are
        /// never saved under their readable names.
        /// </summary>
        public string _MakeFilePath( string filename )
        {
            return GetDataRoot() + "/" + TelteLor.EncryptUtil.ComputeHash( filename ) ;
        }

        /// <summary>
        /// Coroutine that reads a bundled file from StreamingAssets and puts the decoded text into
        /// rr.result; the caller must wait for it to finish before reading rr.
        /// </summary>
        public IEnumerator ReadTextFromStreamming(string path, ReadTextStreammingResult rr)
        {
            // Reset first, because LoadFromStreamming reuses one result object for every table and
            // would otherwise see the previous table's text after a failed read.
            rr.result = null;
            string result = null;

            string filepath = Path.Combine(Application.streamingAssetsPath, "ref_datas/" + TelteLor.EncryptUtil.ComputeHash(path));
            byte[] encrypted_data = null;
            // A path containing "://" is a URL, as on platforms where StreamingAssets sits inside
            // a packed archive, and must be fetched with WWW; otherwise the file is read directly
            // from disk.
            if (filepath.Contains("://"))
            {
                using (WWW www = new WWW(filepath))
                {
                    yield return www;
                    
                    // On a request error the coroutine ends with rr.result still null, which the
                    // caller treats as a missing file.
                    if (www.error != null)
                    {
                        yield break;
                    }

                    encrypted_data = www.bytes;
                    if (encrypted_data != null)
                    {
                    	// The bytes are Base64 text, so they are turned back to a string and
                    	// decoded before decryption; the order mirrors WriteText in reverse.
                    	var decoded_data = System.Convert.FromBase64String(
                    		Encoding.UTF8.GetString(encrypted_data));

                        var decrypted_data = TelteLor.EncryptUtil.Decrypt(decoded_data
                            , GarriNexConst.GetInstance()._data_encrypt_key
                            );
                
                        var decompressed = Encoding.UTF8.GetString(GZipStream.UncompressBuffer(decrypted_data));
                        string[] r = Regex.Split(decompressed, "###");
                		// A count other than two is only logged; r[0] is still used, so text with
                		// no separator is returned whole.
                		if ( r.Length != 2 )
                		{
                		    Debug.LogError( "invalid decompressed response!" ); 
                		}
                        
                        result = r[0];
                        rr.result = result;
                    }
                }
            }
            else
            {
                // A missing file is logged as a warning and other read errors as errors; in both
                // cases encrypted_data stays null and rr.result stays null. Decode or decrypt
                // failures after this point are not caught here.
                try
                {
                    encrypted_data = File.ReadAllBytes(filepath);

                }
                catch (FileNotFoundException e)
                {
                    Debug.LogWarning(e.Message);
                }
                catch (Exception e)
                {
                    Debug.LogError("file read error : " + path);
                    Debug.LogError(e.Message);
                }

                if (encrypted_data != null)
                {
                	var decoded_data = System.Convert.FromBase64String(
                		Encoding.UTF8.GetString(encrypted_data));

                    var decrypted_data = TelteLor.EncryptUtil.Decrypt(decoded_data
                        , GarriNexConst.GetInstance()._data_encrypt_key
                        );
                
                    var decompressed = Encoding.UTF8.GetString(GZipStream.UncompressBuffer(decrypted_data));
                    string[] r = Regex.Split(decompressed, "###");
            		if ( r.Length != 2 )
            		{
            		    Debug.LogError( "invalid decompressed response!" ); 
            		}
                    
                    result = r[0];
                    rr.result = result;
                }
            }
        }
        
        /// <summary>
        /// Synchronous counterpart for the local cache: reads the hashed file, decodes it like
        /// ReadTextFromStreamming, and returns the text before "###" or null on any failure, since
        /// every exception is caught and logged.
        /// </summary>
        public String ReadText( string path )
        {
            string result = null;

            try
            {
                byte[] encrypted_data = File.ReadAllBytes(_MakeFilePath(path));
                
                if (encrypted_data != null)
                {
                	var decoded_data = System.Convert.FromBase64String(
                		Encoding.UTF8.GetString(encrypted_data));

                    var decrypted_data = TelteLor.EncryptUtil.Decrypt(decoded_data
                        , GarriNexConst.GetInstance()._data_encrypt_key
                        );
                
                    var decompressed = Encoding.UTF8.GetString(GZipStream.UncompressBuffer(decrypted_data));
                    string[] r = Regex.Split(decompressed, "###");
            		if ( r.Length != 2 )
            		{
            		    Debug.LogError( "invalid decompressed response!" ); 
            		}
                    
                    result = r[0];
                }

            }
            catch (FileNotFoundException e)
            {
                Debug.LogWarning(e.Message);
            }
            catch (Exception e)
            {
                Debug.LogError("file read error : " + path);
                Debug.LogError(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Stores data under the hashed name so ReadText can read it back: gzip-compress, encrypt
        /// with the shared key, then Base64-encode as text. Write failures are logged, not thrown.
        /// </summary>
        public void WriteText( string path, string data )
        {
            // compress
            var data_bytes = Encoding.UTF8.GetBytes(data);
            using (var output = new MemoryStream())
            {
                // The third argument leaves the MemoryStream open, so its buffer can still be read
                // after the compressor is closed.
                using (var compressor = new GZipStream(output, CompressionMode.Compress, true))
                {
                    compressor.Write(data_bytes, 0, data_bytes.Length);
                
                    // Closing the compressor flushes the remaining compressed bytes and the gzip
                    // trailer into output; the buffer is read only after this.
                    compressor.Close();
                
                    var encrypted_data = TelteLor.EncryptUtil.Encrypt(output.GetBuffer() 
                        , GarriNexConst.GetInstance()._data_encrypt_key
                        );

                   	string encoded_data = System.Convert.ToBase64String(encrypted_data);
                    try
                    {
                        File.WriteAllText(_MakeFilePath(path), encoded_data);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("file write error : " + path);
                        Debug.LogError(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Loads every table from the files bundled in StreamingAssets, waiting on
        /// ReadTextFromStreamming for the header and then for each table listed under "tables".
        /// Only the keys of "tables" are used.
        /// </summary>
        public IEnumerator LoadFromStreamming()
        {
            var rr = new ReadTextStreammingResult();
            yield return AppControl.instance.StartCoroutine(
                ReadTextFromStreamming(ref_data_header_name, rr)
            );
            string header_text = rr.result;
            if (header_text == null)
            {
                Debug.LogError("read json fail: " + ref_data_header_name);
                yield break;
            }

            // The header is kept even if a later table fails, so GetCurrentRevision reflects the
            // bundled revision once this line succeeds.
            this._ref_data_header = Json.Deserialize(header_text) as JsonDic;
            if (this._ref_data_header == null)
            {
                Debug.LogError("read json fail: " + ref_data_header_name);
                yield break;
            }

            JsonDic tables = this._ref_data_header.GetDic("tables");
            if (tables == null)
            {
                Debug.LogError("no tables: " + ref_data_header_name);
                yield break;
            }

            foreach (KeyValuePair<string, object> v in tables)
            {
                yield return AppControl.instance.StartCoroutine(
                    ReadTextFromStreamming(v.Key, rr)
                );

                string text_data = rr.result;
                // A table whose file is missing is skipped, leaving that table empty or with its
                // earlier rows.
                if (text_data != null)
                {                    
                    // Each table is parsed in its own try, so a parse exception in one table is
                    // logged and the loop moves on to the next table.
                    try
                    {
                        bool is_slim_data = true;
                        bool is_dic_data = false;

                        this.AddRefTableData(v.Key, text_data, is_slim_data, is_dic_data);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }

                }
            }
            
            // Runs only after all listed tables have been read, so links between tables can find
            // rows of any table.
            this.PostLinkDatas();
        }
        
        /// <summary>
        /// Loads the header and every listed table from the local cache and links them; returns
        /// true only when the header parsed and no exception escaped.
        /// </summary>
        public bool LoadFromFile()
        {
            try
            {
                string header_text = ReadText(ref_data_header_name);
                if (header_text == null)
                {
                    Debug.LogError("read json fail: " + ref_data_header_name);
                    return false;
                }

                this._ref_data_header = Json.Deserialize(header_text) as JsonDic;
                if (this._ref_data_header == null)
                {
                    Debug.LogError("read json fail: " + ref_data_header_name);
                    return false;
                }

                JsonDic tables = this._ref_data_header.GetDic("tables");
                if (tables == null)
                {
                    Debug.LogError("no tables: " + ref_data_header_name);
                    return false;
                }

                foreach (KeyValuePair<string, object> v in tables)
                {
                    // A table missing from the cache is skipped, but unlike LoadFromStreamming a
                    // parse exception in any table ends the whole load in the outer catch, which
                    // returns false.
                    string text_data = ReadText(v.Key);
                    if (text_data != null)
                    {
                        bool is_slim_data = true;
                        bool is_dic_data = false;

                        this.AddRefTableData(v.Key, text_data, is_slim_data, is_dic_data);
                    }
                }

                this.PostLinkDatas();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Coroutine that brings local data up to the server's revision; on exit dr.result tells
        /// the caller whether usable data is loaded. Example: local "total" 12 and server 12
        /// finishes at once with 100 percent; local 0 with no header and server 5 downloads and
        /// reloads.
        /// </summary>
        public IEnumerator LoadFromCDN(DownloadFileResult dr, string base_url)
        {
            // Marked as failed up front, so every early yield break below leaves dr.result false.
            dr.result = false;
            dr.percent = 0;

            int current_ref_data_revision = 0;
            // With no header loaded yet the local revision counts as 0, so any positive server
            // revision triggers a download.
            if (this._ref_data_header != null)
            {
                current_ref_data_revision = this._ref_data_header.GetInt("total");
            }


            int server_ref_data_revision = 0;
            {
                // load ref_data_revision from server
                string url = base_url + "/ref_revision";
                using (WWW www = new WWW(url))
                {
                    yield return www;
                    
                    if (www.error != null)
                    {
                        Debug.LogError("load ref data revision error : " + url + ":" + www.error);
                        yield break;
                    }
                    
    				// The revision response uses the same Base64, encryption and gzip format as
    				// stored files, and its JSON is also the part before "###".
    				var decoded_response = System.Convert.FromBase64String(
                        Encoding.UTF8.GetString(
                            www.bytes
                            )
                        );

                    var decrypted_data = TelteLor.EncryptUtil.Decrypt(decoded_response
                        , GarriNexConst.GetInstance()._data_encrypt_key
                        );

                    var decompressed = Encoding.UTF8.GetString(GZipStream.UncompressBuffer(decrypted_data));
                    string[] r = Regex.Split(decompressed, "###");
            		if ( r.Length != 2 )
            		{
            		    Debug.LogError( "invalid decompressed response!" ); 
            		}
                    
                    JsonDic dic = Json.Deserialize( r[0] ) as JsonDic;
                    if ( dic.ContainsKey( "total" ) == false )
                    {
                        Debug.LogError( "ref_revision data is invalid" ); 
                        yield break;
                    }   
                    
                    server_ref_data_revision = dic.GetInt( "total" );
                }
            }

            Debug.Log( "cur revision : " + current_ref_data_revision + 
                " server revision : " + server_ref_data_revision );

            // Equal or newer local data counts as success with no download.
            if ( current_ref_data_revision >= server_ref_data_revision )
            {
                dr.result = true;
                dr.percent = 100;
                yield break;
            }
            
            
            // download from server
            // load ref_datas asset bundle
            {
                string url = base_url + "/ref_datas";
                string ref_data_path = GetDataRoot() + "/ref_datas";
                
                // The downloader receives dr, which reports progress and its own success; the data
                // is written under the cache data root.
                using ( AssetBundleDownloader ad = new AssetBundleDownloader() )
                {
                    yield return AppControl.instance.StartCoroutine(ad.DoJob(url, ref_data_path, 0, dr, false));
                }

                // A failed download leaves dr.result false as set by the downloader and skips
                // reloading, so the tables keep the data they already had.
                if (dr.result == false)
                {
                    yield break;
                }
            }

            // load from file
            if (LoadFromFile() == false)
            {
                dr.result = false;
                yield break;
            }

            dr.result = true;
        }
        
        /// <summary>
        /// Decodes a bundled TextAsset with the same Base64, decrypt and gzip steps and loads it
        /// into the "ref_ui_text" table only. Decode errors are logged and leave that table
        /// unchanged.
        /// </summary>
        public void ReadUIText(TextAsset data_asset)
        {        	
    		string data_text = null;
            try
            {
            	var decoded_data = System.Convert.FromBase64String(
            		Encoding.UTF8.GetString(data_asset.bytes));

                var decrypted_data = TelteLor.EncryptUtil.Decrypt(decoded_data
                    , GarriNexConst.GetInstance()._data_encrypt_key
                    );

                var decompressed = Encoding.UTF8.GetString(GZipStream.UncompressBuffer(decrypted_data));

                string[] r = Regex.Split(decompressed, "###");
        		if ( r.Length != 2 )
        		{
        		    Debug.LogError( "invalid decompressed response!" ); 
        		}
                
                data_text = r[0];
                
                Debug.Log("read ui text");
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            } 

			if (data_text != null)
			{
                bool is_slim_data = true;
                bool is_dic_data = false;

				this.AddRefTableData("ref_ui_text", data_text, is_slim_data,is_dic_data);
			}
        }
        
        /// <summary>
        /// Returns the stored header object itself, not a copy, so changes made through it affect
        /// this instance.
        /// </summary>
        public JsonDic GetRefDataHeader()
        {
            return this._ref_data_header;
        }
        
        /// <summary>
        /// Replaces the header and saves it to the cache as JSON, then "###", then the SHA-1 digest
        /// of that JSON; readers keep only the JSON part.
        /// </summary>
        public void SetRefDataHeader( JsonDic dic )
        {
            this._ref_data_header = dic;
            // Throws if dic is null, because ConvertToString is called on it before anything is
            // written.
            string json_text = this._ref_data_header.ConvertToString();
            this.WriteText(ref_data_header_name, json_text + "###" + this.Digest(json_text));
        }
        
        /// <summary>
        /// Two full passes over every table: all PostLinkDatas calls finish before any
        /// PostLinkDatas2 starts, so a second-pass link can rely on first-pass results in any other
        /// table.
        /// </summary>
        public void PostLinkDatas()
        {
            foreach( var dr in this._ref_tables )
            {
                dr.Value.PostLinkDatas();
            }

            foreach( var dr in this._ref_tables )
            {
                dr.Value.PostLinkDatas2();
            }
        }
        
        
        /// <summary>
        /// Local revision for comparisons: 0 when no header is loaded or it has no "total" key,
        /// otherwise that value.
        /// </summary>
        public int GetCurrentRevision()
        {
            if ( _ref_data_header == null )
            {
                return 0;
            }
            else if ( _ref_data_header.ContainsKey("total") == false )
            {
                return 0;
            }
            else
            {
                return _ref_data_header.GetInt("total");
            }
        }
        
        /// <summary>
        /// Returns the SHA-1 of the text as 40 lowercase hex characters, two per hash byte via the
        /// "x2" format.
        /// </summary>
        private string Digest(string plain_text)
        {
            byte[] source = Encoding.Default.GetBytes(plain_text);
            StringBuilder sb = new StringBuilder();

            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(source);
                foreach (byte singleByte in hash)
                {
                    sb.Append(Convert.ToInt32(singleByte).ToString("x2"));
                }
            }

            return sb.ToString();
        }
    }


    /// <summary>
    /// Base for one table row; subclasses declare public fields, and the two parse methods fill
    /// them by reflection, so adding, removing or reordering fields changes what gets parsed.
    /// </summary>
    public class RefDataRecord
    {
        public RefDataRecord()
        {

        }

        /// <summary>
        /// Fills fields from a positional row: the n-th parsed field, in the order GetFields
        /// returns them, takes column n. Example: for RefDecomposition_Record the row [3, 1, 5,
        /// 1001, 2, 60, 500] sets season_id 3, is_weapon 1, item_grade 5, gain_item_ref_id 1001,
        /// gain_count 2, required_time 60, required_gold 500.
        /// </summary>
        public virtual void ParseSlim(List<object> ref_data_row)
        {
            FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod);
            int ref_data_row_index = 0;
            foreach (FieldInfo field in fields)
            {
                // log field에는 _가 포함되어 파싱하지 않는다.
                if (field.Name.IndexOf('_') == 0)
                    continue;

                // Only FormatException is caught; an OverflowException, such as 300 for a byte
                // field, or a row shorter than the field list throws out to the caller of the
                // table parse.
                try
                {
	                switch (field.FieldType.Name)
	                {
	                    case "Byte":
	                        field.SetValue(this, System.Convert.ToByte(ref_data_row[ref_data_row_index]));
	                        break;
	                    case "SByte":
	                        field.SetValue(this, System.Convert.ToSByte(ref_data_row[ref_data_row_index]));
	                        break;
	                    case "Int16":
	                        field.SetValue(this, System.Convert.ToInt16(ref_data_row[ref_data_row_index]));
	                        break;
	                    case "Int32":
	                        field.SetValue(this, System.Convert.ToInt32(ref_data_row[ref_data_row_index]));
	                        break;
	                    case "Int64":
	                        field.SetValue(this, System.Convert.ToInt64(ref_data_row[ref_data_row_index]));
	                        break;
	                    case "Double":
	                        field.SetValue(this, System.Convert.ToDouble(ref_data_row[ref_data_row_index]));
	                        break;
	                    case "String":
	                        field.SetValue(this, System.Convert.ToString(ref_data_row[ref_data_row_index]));
	                        break;
	                    
	                    // Each converted value is handed to the constructor of the matching
	                    // TelteLor sec_ type, and that object is stored in the field.
	                    case "sec_int":
	                        field.SetValue(this, new TelteLor.sec_int( System.Convert.ToInt32(ref_data_row[ref_data_row_index])));
	                        break;
	                    case "sec_byte":
	                        field.SetValue(this, new TelteLor.sec_byte( System.Convert.ToByte(ref_data_row[ref_data_row_index])));
	                        break;
	                    case "sec_short":
	                        field.SetValue(this, new TelteLor.sec_short( System.Convert.ToInt16(ref_data_row[ref_data_row_index])));
	                        break;
	                    case "sec_long":
	                        field.SetValue(this, new TelteLor.sec_long( System.Convert.ToInt64(ref_data_row[ref_data_row_index])));
	                        break;
	                    case "sec_double":
	                        field.SetValue(this, new TelteLor.sec_double( System.Convert.ToDouble(ref_data_row[ref_data_row_index])));
	                        break;
	                    case "sec_string":
	                        field.SetValue(this, new TelteLor.sec_string( System.Convert.ToString(ref_data_row[ref_data_row_index])));
	                        break;
	                    
	                    // An unsupported field type is logged and left at its default, but still
	                    // consumes its column so later fields stay aligned.
	                    default:
	                        Debug.LogError("unknown field type: " + field.Name + ", " + field.FieldType.Name + ":" + ref_data_row.ToString());
	                        break;
	                }
                }
                catch (FormatException)
                {
                    Debug.LogError("i : " + ref_data_row_index + ", " +
                            "FieldName : " + field.Name + ", " +
                            "FieldType : " + field.FieldType.Name + ", " +
                            "value : " + ref_data_row[ref_data_row_index] + "");
                }

                // Advances after success, after a logged FormatException and after an unknown type
                // alike, keeping field n matched to column n.
                ref_data_row_index++;
            }
        }

        /// <summary>
        /// Fills fields by name from a JSON object, so column order does not matter here. Byte and
        /// Int16 fields are read as ints and narrowed, which throws on out-of-range values.
        /// </summary>
        public virtual void Parse(JsonDic ref_data_row)
        {
            FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod);
            foreach (FieldInfo field in fields)
            {
                // log field에는 _가 포함되어 파싱하지 않는다.
                if (field.Name.IndexOf('_') == 0)
                    continue;

                switch (field.FieldType.Name)
                {
                    case "Byte":
                        field.SetValue(this, System.Convert.ToByte(ref_data_row.GetInt(field.Name)));
                        break;
                    case "Int16":
                        field.SetValue(this, System.Convert.ToInt16(ref_data_row.GetInt(field.Name)));
                        break;
                    case "Int32":
                        field.SetValue(this, ref_data_row.GetInt(field.Name));
                        break;
                    case "Int64":
                        field.SetValue(this, ref_data_row.GetLong(field.Name));
                        break;
                    case "Double":
                        field.SetValue(this, ref_data_row.GetDouble(field.Name));
                        break;
                    case "String":
                        field.SetValue(this, ref_data_row.GetString(field.Name));
                        break;
                    // No SByte or sec_ cases here, so records with those field types log an error
                    // on this path and keep default values.
                    default:
                        Debug.LogError("unknown field type: " + field.Name + ", " + field.FieldType.Name + ":" + ref_data_row.ConvertToString());
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Base for every table: StartParse clears the stored rows, MakeNewRecord creates and stores a
    /// row under its key, and the parse overloads combine the two for a single row.
    /// </summary>
    public abstract class RefDataTable
    {
        public abstract void StartParse();


		/// <summary>
		/// Used for rows given as JSON objects; the record is stored by MakeNewRecord before its
		/// fields are filled, so it stays in the table even if parsing then throws.
		/// </summary>
		public virtual void ParseSingleRecord(string key, JsonDic row_content)
		{
			RefDataRecord new_table_row = MakeNewRecord(key);
			new_table_row.Parse(row_content);
		}

		/// <summary>
		/// Used for positional rows; the argument type alone picks this overload and with it
		/// ParseSlim.
		/// </summary>
		public virtual void ParseSingleRecord(string key, List<object> row_content)
		{
			RefDataRecord new_table_row = MakeNewRecord(key);
			new_table_row.ParseSlim(row_content);
		}
		
        /// <summary>
        /// Hook for the first linking pass, called on every table after all tables are loaded;
        /// empty by default.
        /// </summary>
        public virtual void PostLinkDatas()
        {
            
        }
        
        /// <summary>
        /// Hook for the second linking pass, which starts only after every table has finished the
        /// first.
        /// </summary>
        public virtual void PostLinkDatas2()
        {
            
        }

        /// <summary>
        /// Must create a record of the table's own type, store it under key and return it, so the
        /// parse overloads can fill the stored object.
        /// </summary>
        public abstract RefDataRecord MakeNewRecord(string key);
    }

	/// <summary>
	/// Decomposition table: rows keyed by their string key, each a RefDecomposition_Record filled
	/// by the reflection parsers.
	/// </summary>
	public class RefDecomposition : RefDataTable
	{
		/// <summary>
		/// Key to row; refilled on every load because StartParse clears it.
		/// </summary>
		public Dictionary<string, RefDecomposition_Record> _table_data = new Dictionary<string, RefDecomposition_Record>();
        public RefDecomposition()
        {
            
        }
        
        public override void StartParse()
        {
            this._table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
			var new_record = new RefDecomposition_Record();
			// Dictionary.Add throws on a key already present, so a repeated key within one load
			// aborts that table's parse.
			this._table_data.Add( key, new_record );
			
			return new_record;
        }

		/// <summary>
		/// Field declaration order is the column order ParseSlim expects for this table.
		/// </summary>
		public class RefDecomposition_Record : RefDataRecord
		{
			public int season_id;
			public byte is_weapon;
			public int item_grade;
			public int gain_item_ref_id;
			public int gain_count;
			public int required_time;
			public int required_gold;
		}

        /// <summary>
        /// Typed shortcut to the instance registered under "ref_decomposition" in the RefData
        /// constructor.
        /// </summary>
        public static RefDecomposition GetInstance()
        {
            return (RefDecomposition)RefData.GetInstance().GetRefTableData("ref_decomposition");
        }
	}
}

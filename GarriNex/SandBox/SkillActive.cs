/*
 * Holds the runtime state of one active skill, loaded by Init or Parse from the RefSkillActive
 * table and its RefSkillActiveSub attribute records, both keyed by skill id. The cooldown is kept
 * as two counters, base turns and penalty turns. UpdateTurn, OffsetCoolTime,
 * ApplyCoolTimePenaltyConditionTurn and ResetCoolTime change those counters and bump revision. The
 * description path runs from GetDescParamList, which formats each sub attribute into ten text
 * slots through FormatParam and GetFieldName, to GetDefaultDescHightLightings, which picks the
 * words to highlight; RefGameText then combines both into text blocks. Most getters dereference
 * the reference record without checking it, so they need a successful Init or Parse first
 * (IsValid).
 */
namespace GarriNex.SandBox
{
    using TelteLor;
    using TelteLor.MiniJSON;
    using TelteLor.UI;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Runtime state of one active skill: level, reference data, cooldown split into base turns
    /// plus penalty turns, and description building.
    /// </summary>
    public class SkillActive : BoxedObject
    {
        /// <summary>
        /// Defaults to true and is changed by SetEnable. UpdateTurn skips a disabled skill only
        /// when the "guardian_evolve" patch is applied.
        /// </summary>
        private sec_bool enabled = true;
        /// <summary>
        /// Key into the RefSkillActive table, the sub attribute lookup and RefGameText for the name
        /// and description. It is set by Init or Parse.
        /// </summary>
        private sec_int skill_ref_id;
        /// <summary>
        /// Description methods show this level, and the _Next variant uses level + 1.
        /// </summary>
        private sec_short level;
        /// <summary>
        /// Parse stores it from its argument and Init clears it to 0. Here it is only read back by
        /// GetPicked_Point.
        /// </summary>
        private sec_short picked_point;
        public bool confirmed_skill;
        /// <summary>
        /// Given once in the constructor and returned by GetSkillOwner.
        /// </summary>
        private BattleObject skill_owner;
        /// <summary>
        /// Stays unset until a lookup in Init or Parse finds the skill id. IsValid tests it, and
        /// most getters dereference it without a check.
        /// </summary>
        private RefSkillActive.RefSkillActive_Record _ref_skill_active_data;
        /// <summary>
        /// Cached list used by GetSkillAttr, IsImmuneStatusEffect and HasCondition. The description
        /// methods fetch the list again from RefSkillActiveSub instead of using this field.
        /// </summary>
        private List<RefSkillActiveSub.RefSkillActiveSub_Record> _ref_skill_active_sub_data;
        /// <summary>
        /// Its table is set in the constructor and its seed by InitBattle. GetRandom draws from it.
        /// </summary>
        private DelusionPrivateRandomGen random_gen = new DelusionPrivateRandomGen();
        public long accumulated;
        public long repeatable_count;
        public double repeatable_rate;
        /// <summary>
        /// Base cooldown turns. ResetCoolTime(false) loads them from cooltime_turn, and UpdateTurn
        /// counts them down only after the penalty is spent.
        /// </summary>
        private sec_int remain_cool_time;
        /// <summary>
        /// Extra turns stacked on the base cooldown. GetRemainCoolTime adds both counters, so the
        /// skill counts as ready only when their sum is at most 0.
        /// </summary>
        private sec_int remain_cool_time_penalty;
        /// <summary>
        /// These keys are resolved through MultiLangTable on every GetDefaultDescHightLightings
        /// call. GetFieldName ids 4 and 5 return the same two keys, so those labels are always
        /// highlighted.
        /// </summary>
        private readonly string[] always_hightings = new string[] { "SKILL_TOOL_TIP_HP", "SKILL_TOOL_TIP_SHIELD_RATIO" };

        public SkillActive(BattleObject owner)
        {
            this.skill_owner = owner;
            // Only the table is fixed here. The seed comes from InitBattle, so draws made before
            // it do not use the user's RandomSeed.
            this.random_gen.RandomTable = DelusionRandomGenBattle100.Instance;
        }

        /// <summary>
        /// A negative cool_count first eats into the penalty, and only the remainder lowers the
        /// base cooldown. With penalty 2, base 3 and cool_count -4: penalty becomes 0 and base
        /// becomes 1. A positive value would only raise the penalty.
        /// </summary>
        private void ApplyCoolTimeAdvantage(int cool_count)
        {
            // With penalty 2, base 3 and cool_count -1, the penalty drops to 1 and the base stays
            // 3, because cool_count is cleared on the next line.
            this.remain_cool_time_penalty = (int) this.remain_cool_time_penalty + cool_count;
            cool_count = 0;
            if ((int) this.remain_cool_time_penalty < 0)
            {
                cool_count = (int) this.remain_cool_time_penalty;
                this.remain_cool_time_penalty = 0;
            }
            // Only the part the penalty could not absorb reaches the base. No floor is applied
            // here, and IsCoolTimeOver still treats a negative total as ready.
            this.remain_cool_time = (int) this.remain_cool_time + cool_count;
        }

        /// <summary>
        /// Skills immune to status effect 0xcf ignore penalties.
        /// </summary>
        private void ApplyCoolTimePenalty(int cool_count)
        {
            // When the skill is immune, the penalty stays as it was, but the callers still bump
            // revision.
            if (!this.IsAgainstCooltimePenalty())
            {
                this.remain_cool_time_penalty = (int) this.remain_cool_time_penalty + cool_count;
            }
        }

        /// <summary>
        /// Adds the penalty only when the total remaining cooldown is at or below
        /// condition_cool_count.
        /// </summary>
        public void ApplyCoolTimePenaltyConditionTurn(int cool_count, int condition_cool_count)
        {
            // With base 1, penalty 0 and condition_cool_count 1, the total 1 is at most 1, so the
            // penalty is added. With base 2 nothing happens and revision stays the same.
            if (this.GetRemainCoolTime() <= condition_cool_count)
            {
                this.ApplyCoolTimePenalty(cool_count);
                // This is bumped even when immunity made ApplyCoolTimePenalty change nothing.
                this.revision++;
            }
        }

        /// <summary>
        /// Turns a raw parameter into display text by param_type. Types 1, 3 and 7 parse param_data
        /// as an integer and throw on non-numeric text. An unknown type logs an error and returns
        /// an empty string.
        /// </summary>
        public string FormatParam(string param_data, byte param_type)
        {
            // Returned only when param_type matches no case.
            string result = string.Empty;
            switch (param_type)
            {
                case 0:
                    return param_data;

                case 1:
                    // The int-to-byte cast keeps the low 8 bits, so "268" becomes 12, which
                    // GetFieldName maps to guardian class type 2.
                    return this.GetFieldName((byte) int.Parse(param_data));

                case 2:
                    // "30" becomes "30%". GetDescParamList uses this type for the attribute rate.
                    return (param_data + "%");

                case 3:
                    // Type 3 names are stored as game text at id 700000 + value, the same offset
                    // used for highlight names below.
                    return RefGameText.GetName(int.Parse(param_data) + 700000);

                case 4:
                    // In Korean an "_" goes between the number and the turn word, so "3" gives
                    // "3_" followed by the turn text. Other languages append the turn text
                    // directly.
                    if (MultiLangTable.instance.cur_language == MultiLangType.KOREAN)
                    {
                        return (param_data + "_" + MultiLangTable.GetString("SKILL_TOOL_TIP_TURN"));
                    }
                    return (param_data + MultiLangTable.GetString("SKILL_TOOL_TIP_TURN"));

                case 5:
                    return (param_data + MultiLangTable.GetString("SKILL_TOOL_TIP_OBJECT_COUNT"));

                case 6:
                    return (param_data + MultiLangTable.GetString("SKILL_TOOL_TIP_EFFECT_COUNT"));

                case 7:
                    // Unlike type 3, the value is used as the game text id with no 700000 offset.
                    return RefGameText.GetName(int.Parse(param_data));
            }
            Debug.LogError("FormatParam - invalid param type detected! : " + param_type);
            return result;
        }

        /// <summary>
        /// Collects the words to highlight in a description: the fixed tooltip labels, then each
        /// attribute's name and any parameter names of type 3. In English each name is also added
        /// in its plural form.
        /// </summary>
        public string[] GetDefaultDescHightLightings()
        {
            // Order is the fixed labels first, then per attribute its name, plural and parameter
            // names. Duplicates are not removed.
            List<string> list = new List<string>();
            foreach (string key in this.always_hightings)
            {
                list.Add(MultiLangTable.GetString(key));
            }
            // The sub records are looked up again by skill_ref_id rather than read from the cached
            // field.
            List<RefSkillActiveSub.RefSkillActiveSub_Record> skillAttr = RefSkillActiveSub.GetInstance().GetSkillAttr(this.skill_ref_id);
            for (int i = 0; i < skillAttr.Count; i++)
            {
                // Built with the current level. Here only attr_type and attr_param1 to attr_param3
                // are read from it.
                SkillAttr attr = new SkillAttr(this.GetSkillID(), (short) this.level, skillAttr[i].attr_type, skillAttr[i].attr_target_type, skillAttr[i].attr_rate, skillAttr[i].attr_persistence, skillAttr[i].attr_garrinex_type, skillAttr[i].attr_param1, skillAttr[i].attr_param2, skillAttr[i].attr_param3);
                // An attribute adds nothing when its game text record is missing or its name is
                // empty.
                if (RefGameText.GetRecord(700000 + attr.attr_type) != null)
                {
                    string name = RefGameText.GetName(700000 + attr.attr_type);
                    if (!string.IsNullOrEmpty(name))
                    {
                        list.Add(name);
                        if (MultiLangTable.GetCurLanguage() == MultiLangType.ENGLISH)
                        {
                            // The plural comes from formatting the name into the localized
                            // SKILL_DESC_PLURAL_FOR_HIGHLIGHT template.
                            string namePlural = string.Format(MultiLangTable.GetString("SKILL_DESC_PLURAL_FOR_HIGHLIGHT"), name);
                            list.Add(namePlural);
                        }
                    }
                }
                // The status effect record is dereferenced without a null check, so every
                // attr_type is expected to have one.
                RefSkillStatusEffect.RefSkillStatusEffect_Record statusEffect = RefSkillStatusEffect.GetStatusEffect(attr.attr_type);
                // Only type 3 parameters are highlighted. They use the same 700000 offset as
                // FormatParam type 3, so the highlighted word matches the substituted text.
                if (statusEffect.param1_type == 3)
                {
                    string param1Name = RefGameText.GetName(700000 + (int) attr.attr_param1);
                    if (!string.IsNullOrEmpty(param1Name))
                    {
                        list.Add(param1Name);
                        if (MultiLangTable.GetCurLanguage() == MultiLangType.ENGLISH)
                        {
                            string param1Plural = string.Format(MultiLangTable.GetString("SKILL_DESC_PLURAL_FOR_HIGHLIGHT"), param1Name);
                            list.Add(param1Plural);
                        }
                    }
                }
                if (statusEffect.param2_type == 3)
                {
                    string param2Name = RefGameText.GetName(700000 + (int) attr.attr_param2);
                    if (!string.IsNullOrEmpty(param2Name))
                    {
                        list.Add(param2Name);
                        if (MultiLangTable.GetCurLanguage() == MultiLangType.ENGLISH)
                        {
                            string param2Plural = string.Format(MultiLangTable.GetString("SKILL_DESC_PLURAL_FOR_HIGHLIGHT"), param2Name);
                            list.Add(param2Plural);
                        }
                    }
                }
                if (statusEffect.param3_type == 3)
                {
                    string param3Name = RefGameText.GetName(700000 + (int) attr.attr_param3);
                    if (!string.IsNullOrEmpty(param3Name))
                    {
                        list.Add(param3Name);
                        if (MultiLangTable.GetCurLanguage() == MultiLangType.ENGLISH)
                        {
                            string param3Plural = string.Format(MultiLangTable.GetString("SKILL_DESC_PLURAL_FOR_HIGHLIGHT"), param3Name);
                            list.Add(param3Plural);
                        }
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Wraps the whole text in color_a and each argument in color_b, then switches back to
        /// color_a, so only the substituted values stand out. Every element of objs must be
        /// non-null.
        /// </summary>
        public string GetDesc_TextString(string format, string color_a, string color_b, params object[] objs)
        {
            // color_a is prepended once, and every argument ends with color_a, so the text after
            // an argument returns to the common color.
            string coloredFormat = color_a + format;
            string[] coloredArgs = new string[objs.Length];
            for (int i = 0; i < objs.Length; i++)
            {
                // Example: format "Deal {0} damage", color_a "A", color_b "B" and objs {30} give
                // "ADeal B30A damage".
                coloredArgs[i] = color_b + objs[i].ToString() + color_a;
            }
            // The string[] binds to string.Format's params object[] through array covariance, so
            // each element becomes its own argument.
            return string.Format(coloredFormat, coloredArgs);
        }

        /// <summary>
        /// Builds the same colored string as GetDesc_TextString, then splits it into text blocks
        /// with TextLabel.MakeTextBlocks.
        /// </summary>
        public TextLabel.TextBlock[] GetDesc_TextBlock(string format, string color_a, string color_b, params object[] objs)
        {
            string coloredFormat = color_a + format;
            string[] coloredArgs = new string[objs.Length];
            for (int i = 0; i < objs.Length; i++)
            {
                coloredArgs[i] = color_b + objs[i].ToString() + color_a;
            }
            string text = string.Format(coloredFormat, coloredArgs);
            return TextLabel.MakeTextBlocks(text);
        }

        public string[] GetDescParamList()
        {
            // Uses the current level. This is the same list GetSkillSelectDesc builds.
            return this.GetDescParamList(this._ref_skill_active_data, (short) this.level);
        }

        public string[] GetDescParamList_Next()
        {
            // Uses level + 1 to preview the next level's values.
            return this.GetDescParamList(this._ref_skill_active_data, ((short) this.level) + 1);
        }

        /// <summary>
        /// Returns 10 slots per sub attribute: slot 0 is empty, 1 to 4 are condition parameters, 5
        /// is the rate, 6 the duration, and 7 to 9 the attribute parameters. The second sub
        /// attribute fills slots 10 to 19. More than 4 sub attributes is only logged, and every
        /// slot is still filled.
        /// </summary>
        public string[] GetDescParamList(RefSkillActive.RefSkillActive_Record active_data, int desc_level)
        {
            // The sub records are looked up by active_data.ref_id, not by this skill's own id
            // field.
            List<RefSkillActiveSub.RefSkillActiveSub_Record> skillAttr = RefSkillActiveSub.GetInstance().GetSkillAttr(active_data.ref_id);
            if (skillAttr.Count > 4)
            {
                Debug.LogError("too many elements in skill sub data list");
            }
            // Two records give 20 slots, and the second record's rate sits at index 15. An empty
            // list gives an empty array.
            string[] paramList = new string[skillAttr.Count * 10];
            for (int i = 0; i < skillAttr.Count; i++)
            {
                // Rate, duration and parameters are read from this SkillAttr built for desc_level.
                // The condition slots read the raw record skillAttr[i].
                SkillAttr attr = new SkillAttr(this.GetSkillID(), desc_level, skillAttr[i].attr_type, skillAttr[i].attr_target_type, skillAttr[i].attr_rate, skillAttr[i].attr_persistence, skillAttr[i].attr_garrinex_type, skillAttr[i].attr_param1, skillAttr[i].attr_param2, skillAttr[i].attr_param3);
                // Slot 0 of each block always holds empty text, never null.
                paramList[i * 10] = string.Empty;
                // Both condition records are fetched even for type 0. Their fields are read only
                // when the type is non-zero.
                RefSkillStatusEffect.RefSkillStatusEffect_Record condition1Effect = RefSkillStatusEffect.GetStatusEffect(skillAttr[i].condition1_type);
                RefSkillStatusEffect.RefSkillStatusEffect_Record condition2Effect = RefSkillStatusEffect.GetStatusEffect(skillAttr[i].condition2_type);
                // When a condition type is 0, its slot holds condition1_param1 as plain text with
                // no formatting.
                paramList[(i * 10) + 1] = (skillAttr[i].condition1_type == 0) ? skillAttr[i].condition1_param1.ToString() : this.FormatParam(skillAttr[i].condition1_param1.ToString(), condition1Effect.param1_type);
                paramList[(i * 10) + 2] = (skillAttr[i].condition1_type == 0) ? skillAttr[i].condition1_param1.ToString() : this.FormatParam(skillAttr[i].condition1_param2.ToString(), condition1Effect.param2_type);
                paramList[(i * 10) + 3] = (skillAttr[i].condition2_type == 0) ? skillAttr[i].condition1_param1.ToString() : this.FormatParam(skillAttr[i].condition2_param1.ToString(), condition2Effect.param1_type);
                paramList[(i * 10) + 4] = (skillAttr[i].condition2_type == 0) ? skillAttr[i].condition1_param1.ToString() : this.FormatParam(skillAttr[i].condition2_param2.ToString(), condition2Effect.param2_type);
                RefSkillStatusEffect.RefSkillStatusEffect_Record statusEffect = RefSkillStatusEffect.GetStatusEffect(attr.attr_type);
                // The rate is formatted as type 2 and the duration as type 4: rate 30 gives "30%",
                // and duration 3 gives "3" plus the turn text.
                paramList[(i * 10) + 5] = this.FormatParam(attr.attr_rate.ToString(), 2);
                paramList[(i * 10) + 6] = this.FormatParam(attr.attr_persistence.ToString(), 4);
                // Parameter types come from the status effect of attr_type. Type 1 goes through
                // GetFieldName, and type 3 adds the 700000 offset.
                paramList[(i * 10) + 7] = this.FormatParam(attr.attr_param1.ToString(), statusEffect.param1_type);
                paramList[(i * 10) + 8] = this.FormatParam(attr.attr_param2.ToString(), statusEffect.param2_type);
                paramList[(i * 10) + 9] = this.FormatParam(attr.attr_param3.ToString(), statusEffect.param3_type);
            }
            return paramList;
        }

        /// <summary>
        /// Maps a field id to its label. Ids 11 to 14 map to guardian class types 1 to 4. Id 10, 0
        /// and ids above 14 log an error and return an empty string.
        /// </summary>
        public string GetFieldName(byte field_id)
        {
            // Returned only for ids that match no case.
            string result = string.Empty;
            switch (field_id)
            {
                case 1:
                    return MultiLangTable.GetString("INVENTORY_ITEM_INFO_FORCE");

                case 2:
                    return MultiLangTable.GetString("INVENTORY_ITEM_INFO_SHIELD");

                case 3:
                    return MultiLangTable.GetString("INVENTORY_ITEM_INFO_MAX_ATTACK");

                case 4:
                    return MultiLangTable.GetString("SKILL_TOOL_TIP_HP");

                case 5:
                    return MultiLangTable.GetString("SKILL_TOOL_TIP_SHIELD_RATIO");

                case 6:
                    return MultiLangTable.GetString("SKILL_TOOL_TIP_HP_RATIO");

                case 7:
                    return MultiLangTable.GetString("GUARDIAN_INFO_TYPE_1");

                case 8:
                    return MultiLangTable.GetString("GUARDIAN_INFO_TYPE_2");

                case 9:
                    return MultiLangTable.GetString("GUARDIAN_INFO_TYPE_3");

                case 11:
                case 12:
                case 13:
                case 14:
                    // Subtracting 10 maps 11 to 1 and 14 to 4.
                    return Guardian.GetGuardianClassTypeName(field_id - 10);
            }
            Debug.LogError("GetFieldName - invalid field id! : " + field_id);
            return result;
        }

        /// <summary>
        /// Needs the reference record loaded by Init or Parse.
        /// </summary>
        public string GetIconTexturePath()
        {
            return this._ref_skill_active_data.icon;
        }

        /// <summary>
        /// Below max level, every parameter gets the ^F prefix so it is shown as highlighted.
        /// </summary>
        public TextLabel.TextBlock[] GetLevelDesc()
        {
            // At max level the parameters pass through without the prefix.
            if (this.IsMaxLevel())
            {
                return RefGameText.GetDesc_TextBlock_For_Skill(this.skill_ref_id, this.GetDefaultDescHightLightings(), this.GetDescParamList());
            }
            string[] descParamList = this.GetDescParamList();
            string[] highlightedParams = new string[descParamList.Length];
            for (int i = 0; i < descParamList.Length; i++)
            {
                // Every slot gets the prefix, including the empty slot 0, so "30%" becomes
                // "^F30%".
                highlightedParams[i] = "^F" + descParamList[i];
            }
            return RefGameText.GetDesc_TextBlock_For_Skill(this.skill_ref_id, this.GetDefaultDescHightLightings(), highlightedParams);
        }

        public TextLabel.TextBlock[] GetLevelDesc(string color_common, string color_hightlight)
        {
            // Unlike the parameterless overload, the caller supplies both colors and the
            // parameters get no prefix.
            return RefGameText.GetDesc_TextBlock(this.skill_ref_id, this.GetDefaultDescHightLightings(), color_common, color_hightlight, this.GetDescParamList());
        }

        public string GetLevelText()
        {
            if (this.IsMaxLevel())
            {
                return MultiLangTable.GetString("SKILL_TRAINING_ENCHANT_MAX");
            }
            // The template receives the current level and max_level as its two arguments, for
            // example 3 and 10.
            return string.Format(MultiLangTable.GetString("SKILL_TRAINING_ENCHANT_LEVEL"), this.level, this._ref_skill_active_data.max_level);
        }

        public string GetName()
        {
            return RefGameText.GetName(this.skill_ref_id);
        }

        public string GetNextLevelText()
        {
            // Level 4 gives "Lv.5". There is no max-level check here, unlike the training getters.
            return ("Lv." + (((short) this.level) + 1).ToString());
        }

        public string GetNextLevelTrainingCost()
        {
            RefSkillActiveTraining.RefSkillActiveTraining_Record nextTrainingInfo = this.GetNextTrainingInfo();
            // "--" is returned at max level or when no training record exists for the next level.
            if (nextTrainingInfo == null)
            {
                return "--";
            }
            // "N0" formats with group separators and no decimals, so 12500 shows as "12,500" under
            // a comma-grouping culture.
            return nextTrainingInfo.cost_to_learn.ToString("N0");
        }

        public string GetNextLevelTrainingDuration()
        {
            RefSkillActiveTraining.RefSkillActiveTraining_Record nextTrainingInfo = this.GetNextTrainingInfo();
            if (nextTrainingInfo == null)
            {
                return "--";
            }
            int days;
            int hours;
            // time_to_learn is in minutes. 1500 gives "1d 1h", 1440 gives "24h", 90 gives "1h
            // 30m", 45 gives "45m". Leftover minutes under a day are dropped.
            if (nextTrainingInfo.time_to_learn > 1440)
            {
                // 3000 minutes gives days 2 and hours (3000 - 2880) / 60 = 2, so the result is "2d
                // 2h". 2880 gives "2d".
                days = nextTrainingInfo.time_to_learn / 1440;
                hours = (nextTrainingInfo.time_to_learn - (days * 1440)) / 60;
                if (hours > 0)
                {
                    return string.Format("{0}d {1}h", days, hours);
                }
                return string.Format("{0}d", days);
            }
            // Exactly 60 fails the strict comparison and shows as "60m". 120 gives "2h".
            if (nextTrainingInfo.time_to_learn > 60)
            {
                hours = nextTrainingInfo.time_to_learn / 60;
                int minutes = nextTrainingInfo.time_to_learn - (hours * 60);
                if (minutes > 0)
                {
                    return string.Format("{0}h {1}m", hours, minutes);
                }
                return string.Format("{0}h", hours);
            }
            // Values of 60 or below, including 0, are shown as plain minutes.
            return (nextTrainingInfo.time_to_learn.ToString() + "m");
        }

        public string GetNextLevelTrainingFinishCost()
        {
            RefSkillActiveTraining.RefSkillActiveTraining_Record nextTrainingInfo = this.GetNextTrainingInfo();
            if (nextTrainingInfo == null)
            {
                return "--";
            }
            return nextTrainingInfo.cost_to_finish_learn.ToString("N0");
        }

        public RefSkillActiveTraining.RefSkillActiveTraining_Record GetNextTrainingInfo()
        {
            if (this.IsMaxLevel())
            {
                return null;
            }
            // The training record for the next level is looked up by skill id and level + 1; this
            // can return null even below max level.
            return RefSkillActiveTraining.GetInstance().FindSkillActiveTraining(this.skill_ref_id, ((short) this.level) + 1);
        }

        /// <summary>
        /// Returns the cached list. It stays unset if Init or Parse found no sub data.
        /// </summary>
        public System.Collections.Generic.List<RefSkillActiveSub.RefSkillActiveSub_Record> GetSkillAttr()
        {
            return this._ref_skill_active_sub_data;
        }

        public int GetSkillID()
        {
            return this.skill_ref_id;
        }

        public int GetRemainCoolTime()
        {
            // The total remaining cooldown is the base turns plus the penalty turns.
            return ((int)remain_cool_time + (int)remain_cool_time_penalty);
        }

        public int GetSkillType1()
        {
            return this._ref_skill_active_data.skill_type1;
        }

        public int GetSkillType2()
        {
            return this._ref_skill_active_data.skill_type2;
        }

        public BattleObject GetSkillOwner()
        {
            return this.skill_owner;
        }

        public short GetPicked_Point()
        {
            return this.picked_point;
        }

        public string GetResObj()
        {
            return this._ref_skill_active_data.res_obj;
        }

        public TextLabel.TextBlock[] GetSkillSelectDesc()
        {
            // Passes "^E" and "^F" as the common and highlight colors, with the current level's
            // parameter list.
            return RefGameText.GetDesc_TextBlock(this.skill_ref_id, this.GetDefaultDescHightLightings(), "^E", "^F", this.GetDescParamList(this._ref_skill_active_data, (short) this.level));
        }

        public TextLabel.TextBlock[] GetSkillSelectDesc(string common_clr, string hightlight_clr)
        {
            return RefGameText.GetDesc_TextBlock(this.skill_ref_id, this.GetDefaultDescHightLightings(), common_clr, hightlight_clr, this.GetDescParamList(this._ref_skill_active_data, (short) this.level));
        }

        /// <summary>
        /// The result depends on the seed that InitBattle set on random_gen.
        /// </summary>
        public double GetRandom(int min, int max)
        {
            return this.random_gen.get(min, max);
        }

        public short GetLevel()
        {
            return this.level;
        }

        public bool GetSelectedValue()
        {
            // Reads the current character's selected skills through the global GarriNexSandBox
            // instance.
            return GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetSkillSelected().IsSelectedSkillId(this.skill_ref_id);
        }

        public void Init(int ref_id, short lv)
        {
            this.skill_ref_id = ref_id;
            // The level is stored as given, with no check against max_level.
            this.level = lv;
            this.picked_point = 0;
            // Revision is set to 1 rather than incremented. On success, ResetCoolTime below raises
            // it to 2.
            this.revision = 1;
            // Unlike Parse, an unknown id here leaves the reference data null without logging, and
            // IsValid then returns false.
            if (GarriNex.SandBox.RefSkillActive.GetInstance()._table_data.TryGetValue(this.skill_ref_id, out this._ref_skill_active_data))
            {
                // When the sub list is null, the cooldown fields keep their earlier values and
                // nothing is logged.
                this._ref_skill_active_sub_data = RefSkillActiveSub.GetInstance().GetSkillAttr(this.skill_ref_id);
                if (this._ref_skill_active_sub_data != null)
                {
                    this.ResetCoolTime(false);
                }
            }
        }

        public void InitBattle()
        {
            // After this call, GetRandom draws follow the user's RandomSeed.
            this.random_gen.Seed = GarriNexSandBox.instance.GetGameUserInfo().RandomSeed;
        }

        public bool IsAgainstCooltimePenalty()
        {
            return this.IsImmuneStatusEffect(0xcf);
        }

        public bool IsCoolTimeOver()
        {
            // A negative total, possible after advantage offsets, also counts as over.
            return (this.GetRemainCoolTime() <= 0);
        }

        public bool IsDefaultSkill()
        {
            // Class 1 reads index 0. Class 0, or a class beyond the array length, throws
            // IndexOutOfRangeException.
            int[] defaultSkills = SkillConst.GetDefaultSkills();
            // Class is taken as 1-based and indexes the default skill array.
            int defaultSkillId = defaultSkills[GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Class - 1];
            return (this.skill_ref_id == defaultSkillId);
        }

        public bool IsEnabled()
        {
            return this.enabled;
        }

        public bool IsImmuneStatusEffect(int status_effect_id)
        {
            // Immune when a sub attribute has attr_type 0x491 whose param1 equals the status
            // effect id.
            foreach (RefSkillActiveSub.RefSkillActiveSub_Record current in this._ref_skill_active_sub_data)
            {
                // The first matching record ends the scan. The sub list must already be loaded,
                // since a foreach over null throws NullReferenceException.
                if ((current.attr_type == 0x491) && (current.attr_param1 == status_effect_id))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsMaxLevel()
        {
            // Level 10 with max_level 10 counts as max, and so does any level above it.
            return (this.level >= this._ref_skill_active_data.max_level);
        }

        public bool IsPassive()
        {
            // A skill_type1 of 5 marks the skill as passive.
            return (5 == this.GetSkillType1());
        }

        public bool IsValid()
        {
            // Init and Parse leave the record unset when the skill id is missing from the table.
            return (this._ref_skill_active_data != null);
        }

        /// <summary>
        /// MakeBattleTestPcSkill, MakeGuardianSkill and MakeMobSkill all build a level 1 skill with
        /// no picked points through the JSON path.
        /// </summary>
        public SkillActive MakeBattleTestPcSkill(int skill_id)
        {
            // The values are added as doubles and read back by Parse through GetInt under these
            // same keys.
            JsonDic dic = new JsonDic();
            dic.Add("skill_id", (double) skill_id);
            dic.Add("level", 1.0);
            dic.Add("picked_point", 0.0);
            // Parse bumps revision and loads the full cooldown before this returns.
            this.Parse(dic);
            return this;
        }

        public SkillActive MakeGuardianSkill(int skill_id)
        {
            JsonDic dic = new JsonDic();
            dic.Add("skill_id", (double) skill_id);
            dic.Add("level", 1.0);
            dic.Add("picked_point", 0.0);
            this.Parse(dic);
            return this;
        }

        public SkillActive MakeItemOptionSkill(int skill_id, int level)
        {
            // Skips the JSON step and calls the direct Parse overload with zero picked points. The
            // level is narrowed to short.
            this.Parse(skill_id, (short) level, 0);
            return this;
        }

        public SkillActive MakeMobSkill(int skill_id)
        {
            JsonDic dic = new JsonDic();
            dic.Add("skill_id", (double) skill_id);
            dic.Add("level", 1.0);
            dic.Add("picked_point", 0.0);
            this.Parse(dic);
            return this;
        }

        /// <summary>
        /// Positive offsets add penalty and are ignored for skills immune to penalties. Negative
        /// offsets go through the advantage rule. Zero changes nothing and does not bump revision.
        /// </summary>
        public void OffsetCoolTime(int offset)
        {
            if (offset != 0)
            {
                if (offset > 0)
                {
                    this.ApplyCoolTimePenalty(offset);
                }
                else
                {
                    this.ApplyCoolTimeAdvantage(offset);
                }
                // Bumped once per non-zero offset, even when immunity ignored a positive one.
                this.revision++;
            }
        }

        public void Parse(JsonDic skill_active_data)
        {
            int skillId = skill_active_data.GetInt("skill_id");
            // Both casts to short truncate values outside the short range.
            short level = (short) skill_active_data.GetInt("level");
            short picked_point = (short) skill_active_data.GetInt("picked_point");
            this.Parse(skillId, level, picked_point);
        }

        public void Parse(int skill_id, short level, short picked_point)
        {
            // Revision is bumped before the lookup, so a failed lookup still counts as a change.
            this.revision++;
            this.skill_ref_id = skill_id;
            this.level = level;
            this.picked_point = picked_point;
            if (!GarriNex.SandBox.RefSkillActive.GetInstance()._table_data.TryGetValue(this.skill_ref_id, out this._ref_skill_active_data))
            {
                // On a miss the error is logged and the cooldown counters are left untouched.
                Debug.LogError("reference data is invalid! : skill_id - " + this.skill_ref_id);
            }
            else
            {
                this._ref_skill_active_sub_data = RefSkillActiveSub.GetInstance().GetSkillAttr(this.skill_ref_id);
                if (this._ref_skill_active_sub_data == null)
                {
                    Debug.LogError("reference data is invalid! : skill_id - " + this.skill_ref_id);
                }
                else
                {
                    // Parsing always starts the skill on its full cooldown, not at 0.
                    this.ResetCoolTime(false);
                }
            }
        }

        /// <summary>
        /// Passing initial as true makes the skill ready at once; passing false loads the full
        /// cooldown_turn. Either way the penalty is cleared.
        /// </summary>
        public void ResetCoolTime(bool initial)
        {
            if (initial)
            {
                this.remain_cool_time = 0;
            }
            else
            {
                // With a cooltime_turn of 3, IsCoolTimeOver stays false until three UpdateTurn
                // calls with no penalty.
                this.remain_cool_time = this._ref_skill_active_data.cooltime_turn;
            }
            this.remain_cool_time_penalty = 0;
            this.revision++;
        }

        public void ResetCoolTimePenalty()
        {
            // Clears only the penalty and leaves the base turns unchanged.
            this.remain_cool_time_penalty = 0;
            this.revision++;
        }

        public void SetEnable(bool enabled)
        {
            // Does not bump revision.
            this.enabled = enabled;
        }

        /// <summary>
        /// Uses one turn, taken from the penalty before the base cooldown, so penalties delay the
        /// base countdown. Neither value goes below 0.
        /// </summary>
        public void UpdateTurn()
        {
            // When the patch is not applied, disabled skills still count down.
            if (VersionConfig.IsPatchApplied("guardian_evolve") && !this.IsEnabled())
            {
                return;
            }
            // With penalty 2 and base 3, five calls bring the total from 5 down to 0, spending the
            // penalty turns first.
            if ((int) this.remain_cool_time_penalty > 0)
            {
                this.remain_cool_time_penalty = (int) this.remain_cool_time_penalty - 1;
            }
            else if ((int) this.remain_cool_time > 0)
            {
                this.remain_cool_time = (int) this.remain_cool_time - 1;
            }
            // Bumped on every call that gets past the enabled check, even when both counters are
            // already 0.
            this.revision++;
        }

        public int GetCoolTimeTurn()
        {
            // Returns the table value, not the remaining turns. GetRemainCoolTime gives those.
            return this._ref_skill_active_data.cooltime_turn;
        }

        public int GetAttackLeadTurn()
        {
            // Read from the reference record; nothing else in this class uses it.
            return this._ref_skill_active_data.attack_lead_turn;
        }

        public bool HasCondition()
        {
            // Like IsImmuneStatusEffect, this needs the sub list loaded. Condition type 0 means no
            // condition, the same rule GetDescParamList uses for its condition slots.
            foreach (RefSkillActiveSub.RefSkillActiveSub_Record current in this._ref_skill_active_sub_data)
            {
                if ((current.condition1_type != 0) || (current.condition2_type != 0))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

/*
 * Holds one option slot of an item. Parse fills it from a JSON dictionary, and ToJson writes it
 * back under the same keys. The display methods turn the option into colored text blocks. The
 * public overloads pick color prefixes from the tooltip flag and, for runes, from the option
 * index. The private overloads switch on activation status and build a SkillActive from
 * option_value at the requested level. Valid skills render either through the curve lookup in
 * GetSkillGarrinexCurveDesc or through the skill's own description parameters.
 */
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.SandBox
{
    public class GameItemOption : BoxedObject
    {
        /// <summary>
        /// Only status 1 is named here, but both description switches also accept the literal 3 as
        /// a displayable status.
        /// </summary>
        public static class ActivationStatus { public const byte Complete = 1; }

        public sec_long item_uid = 0L;
        public sec_int option_index = 0;
        public sec_int option_type = 0;
        public sec_int option_value = 0;
        public sec_byte activation_status = 0;
        public sec_int change_count = 0;


        /// <summary>
        /// Overwrites every field from the dictionary and then increments the inherited revision
        /// counter. A null dictionary is logged and leaves both the fields and the revision
        /// untouched.
        /// </summary>
        public void Parse(JsonDic dic)
        {
            if (dic == null)
            {
                Debug.LogError("itemOption dic is null");
                return;
            }
            
            item_uid = dic.GetLong("item_uid");
            option_index = dic.GetInt("option_index");
            option_type = dic.GetInt("option_type");
            option_value = dic.GetInt("option_value");
            activation_status = (byte)dic.GetInt("activation_status");
            change_count = dic.GetInt("change_count");
            revision++;
        }

        /// <summary>
        /// Builds the description for a skill whose value comes from a level curve. The skill's
        /// game text gets the common color as a prefix and must contain a {0} slot. That slot
        /// receives attr_param1 from the curve record matched by the first sub-attribute's curve
        /// type and the skill level. The value is wrapped as highlight color, value, then common
        /// color again, so any following text returns to the common color.
        /// </summary>
        TextLabel.TextBlock[] GetSkillGarrinexCurveDesc(SkillActive sa, string color_name, string color_value)
        {
            string desc = color_name + RefGameText.GetDesc(sa.GetSkillID());

            List<RefSkillActiveSub.RefSkillActiveSub_Record> sub_info_list = sa.GetSkillAttr();
            // Without sub-attributes there is nothing to look up, so an empty block array is
            // returned.
            if (sub_info_list == null)
            {
                List<TextLabel.TextBlock> empty_list = new List<TextLabel.TextBlock>();
                return empty_list.ToArray();
            }

            RefSkillActiveSub.RefSkillActiveSub_Record base_info = sub_info_list[0];
            int skill_level = sa.GetLevel();

            RefSkillStatusEffect.RefSkillStatusEffect_Record ss_info = RefSkillStatusEffect.GetStatusEffect(base_info.attr_type);
            RefSkillGarrinexCurve.RefSkillGarrinexCurve_Record garrinex_info = RefSkillGarrinexCurve.GetInstance().FindSkillGarrinexCurve(base_info.attr_garrinex_type, skill_level);

            string param1 = null;
            // Parameter type 2 keeps two decimals, so 1.5 becomes "1.50". Every other type is
            // rounded with group separators, so 1234.6 becomes "1,235" under a comma-grouping
            // culture.
            switch (ss_info.param1_type)
            {
                case 2:
                    param1 = sa.FormatParam(garrinex_info.attr_param1.ToString("F2"), ss_info.param1_type);
                    break;
                default:
                    param1 = sa.FormatParam(garrinex_info.attr_param1.ToString("N0"), ss_info.param1_type);
                    break;
            }

            string param = string.Format("{0}{1}{2}", color_value, param1, color_name);

            return TextLabel.MakeTextBlocks(string.Format(desc, param));
        }

        /// <summary>
        /// Creates a standalone SkillActive for option_value at the given level, narrowed to short,
        /// and returns its sub-attribute records without rendering any text.
        /// </summary>
        public List<RefSkillActiveSub.RefSkillActiveSub_Record> GetMainOptionSkillAttrs(int level)
        {
            SkillActive sa = new SkillActive(null);
            sa.Init(option_value, (short)level);

            return sa.GetSkillAttr();
        }

        /// <summary>
        /// Tooltip and non-tooltip views each use a single prefix for both the common and the
        /// highlight color.
        /// </summary>
        public TextLabel.TextBlock[] GetOptionDesc(short level, bool is_popup_tooltip = false)
        {
            if (is_popup_tooltip == true)
            {
                return GetOptionDesc(level, "^F", "^F");
            }
            else
            {
                return GetOptionDesc(level, "^I", "^I");
            }
        }

        TextLabel.TextBlock[] GetOptionDesc(short level, string common_clr, string highlight_clr)
        {
            TextLabel.TextBlock[] retValue = null;

            // Statuses 1 and 3 are rendered from the skill; any other status shows the localized
            // unknown-option text.
            switch (activation_status)
            {
                case ActivationStatus.Complete:
                case 3:
                    {
                        SkillActive skill_active = new SkillActive(null);
                        skill_active.Init(option_value, level);

                        if (skill_active.IsValid() == true)
                        {
                            // 룬 스킬은 별도의 표현이 필요합니다.
                            // 레벨업 커브에 의한 결과값을 보여줘야 합니다.
                            // 텍스트에는 {0}만 다루기로 합니다.
                            retValue = GetSkillGarrinexCurveDesc(skill_active, common_clr, highlight_clr);
                        }
                        else
                        {
                            // An invalid skill id is logged and shown with a fixed English
                            // placeholder instead of localized text.
                            Debug.LogError(string.Format("Unknown skill {0}", option_value));
                            retValue = TextLabel.MakeTextBlocks(common_clr + "Unknown Option Type");
                        }
                    }
                    break;
                default:
                    retValue = TextLabel.MakeTextBlocks(common_clr + MultiLangTable.GetString("RUNE_OPTION_UNKNOWN"));
                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Only option index 1 gets different common and highlight prefixes; every other index uses
        /// the same prefix for both, in either mode.
        /// </summary>
        public TextLabel.TextBlock[] GetOptionRuneDesc(short level, bool is_popup_tooltip = false)
        {
            if (is_popup_tooltip == true)
            {
                if (option_index == 1)
                {
                    return GetOptionRuneDesc(level, "^H", "^F");
                }
                else
                {
                    return GetOptionRuneDesc(level, "^F", "^F");
                }
            }
            else
            {
                if (option_index == 1)
                {
                    return GetOptionRuneDesc(level, "^G", "^I");
                }
                else
                {
                    return GetOptionRuneDesc(level, "^F", "^F");
                }
            }
        }

        TextLabel.TextBlock[] GetOptionRuneDesc(short level, string common_clr, string highlight_clr)
        {
            TextLabel.TextBlock[] retValue = null;

            switch (activation_status)
            {
                case ActivationStatus.Complete:
                case 3:
                    {
                        SkillActive skill_active = new SkillActive(null);
                        skill_active.Init(option_value, level);

                        if (skill_active.IsValid() == true)
                        {
                            // Only option index 1 goes through the garrinex curve; the others use
                            // the skill's own description parameters.
                            if (option_index == 1)
                            {
                                // 2번 스킬 옵션 입니다.
                                // 룬 스킬은 별도의 표현이 필요합니다.
                                // 레벨업 커브에 의한 결과값을 보여줘야 합니다.
                                // 텍스트에는 {0}만 다루기로 합니다.
                                retValue = GetSkillGarrinexCurveDesc(skill_active, common_clr, highlight_clr);
                            }
                            else
                            {
                                // Non-curve options take the skill's game text by option_value and
                                // fill it with the skill's own parameter list, colored with the
                                // two prefixes.
                                retValue = skill_active.GetDesc_TextBlock(RefGameText.GetDesc(option_value), common_clr, highlight_clr, skill_active.GetDescParamList());
                            }
                        }
                        else
                        {
                            Debug.LogError(string.Format("Unknown skill {0}", option_value));
                            retValue = TextLabel.MakeTextBlocks(common_clr + "Unknown Option Type");
                        }
                    }
                    break;
                default:
                    retValue = TextLabel.MakeTextBlocks(common_clr + MultiLangTable.GetString("RUNE_OPTION_UNKNOWN"));
                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Writes the same six keys that Parse reads; the revision counter is not serialized.
        /// </summary>
        public JsonDic ToJson()
        {
            JsonDic dic = new JsonDic();

            dic.Add("item_uid", item_uid);
            dic.Add("option_index", option_index);
            dic.Add("option_type", option_type);
            dic.Add("option_value", option_value);
            dic.Add("activation_status", activation_status);
            dic.Add("change_count", change_count);

            return dic;
        }
    }
}

/*
 * Looks up localized names and descriptions by integer text id and turns descriptions into colored
 * text blocks for TextLabel. ParseSlim gives each record one name and one description slot per
 * MultiLangType value. The static accessors read the current language's slot through GetRecord,
 * which reaches the table via the cached GetInstance, and fall back to the id as text when a
 * record or slot is missing. The GetDesc_TextBlock overloads wrap arguments and highlights in
 * marker strings, format the text, then split it with TextLabel.MakeTextBlocks.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.UI;


namespace GarriNex.SandBox
{
	public class RefGameText : RefDataTable
	{
        /// <summary>
        /// Set once GetInstance finds the table. A null result is not cached, so later calls try
        /// the lookup again.
        /// </summary>
        public static RefGameText instance = null;
        public Dictionary<int, RefGameText_Record> _table_data = new Dictionary<int, RefGameText_Record>();
		public RefGameText(){ }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefGameText_Record row = new RefGameText_Record();
	        _table_data.Add(int.Parse(key), row);
	        return row;
	    }
       
       
	    public static RefGameText GetInstance()
	    {
            if (instance == null)
            {
                instance = RefData.GetInstance().GetRefTableData("ref_game_text") as RefGameText;
            }
	    	return instance;
	    }
        public static string GetName(int id)
        {

            RefGameText_Record refGameTextData = GetRecord(id);
            if (refGameTextData == null)
            {
                return id.ToString();
            }
            // Only null is checked here. Slots beyond the parsed column pairs stay null, while
            // parsed cells never are, because Convert.ToString turns a null cell into an empty
            // string.
            if (refGameTextData.name_list[MultiLangTable.GetCurLanguageIndex()] == null)
            {
                return id.ToString();
            }

            return refGameTextData.name_list[MultiLangTable.GetCurLanguageIndex()];
        }
        public static string GetName_en(int id)
        {
            RefGameText_Record refGameTextData = GetRecord(id);
            if (refGameTextData == null)
            {
                return id.ToString();
            }
            // Reads the English slot with no null check, so a missing English entry returns null
            // rather than the id.
            return refGameTextData.name_list[(int)MultiLangType.ENGLISH];
        }
        public static string GetDesc(int id)
        {

            RefGameText_Record refGameTextData = GetRecord(id);
            if (refGameTextData == null)
            {
                return id.ToString();
            }
            if (refGameTextData.desc_list[MultiLangTable.GetCurLanguageIndex()] == null)
            {
                return id.ToString();
            }
            return refGameTextData.desc_list[MultiLangTable.GetCurLanguageIndex()];
        }

        public static string GetDesc(int id, params object[] objs)
        {
            string textData = GetDesc(id);

            // If GetDesc fell back to the id text there are no placeholders, so the id comes back
            // unchanged. A placeholder index beyond objs makes string.Format throw
            // FormatException.
            return string.Format(textData, objs);
        }

        public static TextLabel.TextBlock[] GetDesc_TextBlock(int id, string[] defalut_highlights, params object[] objs)
        {
            return GetDesc_TextBlock(id, defalut_highlights, "^0", "^7", objs);
        }

        public static TextLabel.TextBlock[] GetDesc_TextBlock_For_Skill(int id, string[] defalut_highlights, params object[] objs)
        {
            return GetDesc_TextBlock(id, defalut_highlights, "^E", "^F", objs);   //스킬 설명 전용
        }

        public static TextLabel.TextBlock[] GetDesc_TextBlock(int id, string[] defalut_highlights, string color_a, string color_b, params object[] objs)
        {
            string desc_text = color_a + GetDesc(id);

            if (defalut_highlights != null)
            {
                foreach (string highlight in defalut_highlights)
                {
                    string highlight_text = string.Format("{0}{1}{2}", color_b, highlight, color_a);
                    // Highlights are replaced before formatting, so they act on the raw
                    // description text, placeholders included.
                    desc_text = desc_text.Replace(highlight, highlight_text);
                }
            }

            string[] objsColor = new string[objs.Length];
            for (int i = 0; i < objs.Length; i++)
            {
                // Each argument becomes color_b + value + color_a. With markers "^0" and "^7",
                // description "Deal {0} damage" and argument 30, the text becomes "^0Deal ^730^0
                // damage".
                objsColor[i] = color_b + objs[i].ToString() + color_a;

            }
            // The string[] is passed as the params object[] through array covariance, so each
            // element is one format argument.
            string textData = string.Format(desc_text, objsColor);

            return TextLabel.MakeTextBlocks(textData);
        }

        public static TextLabel.TextBlock[] GetDesc_TextBlock(int id, string[] defalut_highlights, Color color_a, Color color_b, params object[] objs)
        {
            // Always formats with "^0" and "^3", then recolors blocks by the color MakeTextBlocks
            // gave them: white becomes color_a, red becomes color_b, and other colors are left
            // unchanged.
            TextLabel.TextBlock[] desc = GetDesc_TextBlock(id, defalut_highlights, "^0", "^3", objs);
            foreach (TextLabel.TextBlock block in desc)
            {
                // Assigning block.color inside foreach compiles only because TextBlock is a
                // reference type, so the change lands in the returned array.
                if (block.color == Color.white)
                {
                    block.color = color_a;
                }
                else if (block.color == Color.red)
                {
                    block.color = color_b;
                }
            }

            return desc; 
        }

        /// <summary>
        /// Formats a given string instead of a text id; arguments are wrapped as "^3" value "^0".
        /// </summary>
        public static TextLabel.TextBlock[] GetDesc_TextBlock(string desc_format, Color color_a, Color color_b, params object[] objs)
        {
            string[] objsColor = new string[objs.Length];
            for (int i = 0; i < objs.Length; i++)
            {
                objsColor[i] = "^3" + objs[i].ToString() + "^0";

            }
            string textData = string.Format(desc_format, objsColor);

            TextLabel.TextBlock[] desc = TextLabel.MakeTextBlocks(textData);
            foreach (TextLabel.TextBlock block in desc)
            {
                if (block.color == Color.white)
                {
                    block.color = color_a;
                }
                else if (block.color == Color.red)
                {
                    block.color = color_b;
                }
            }
            return desc;
        }

        public static RefGameText_Record GetRecord(int id)
        {
            if (GetInstance() == null)
            {
                return null;
            }

            if (!instance._table_data.ContainsKey(id))
            {
                return null;
            }
            return instance._table_data[id];
        }
        public class RefGameText_Record : RefDataRecord
        {
            public int ref_id;

            //엑셀에 KOR와 ENG로 입력되었으므로 name_list[0]은 KOR, name_list[1]은 ENG
            public string[] name_list;
            public string[] desc_list;

            public override void ParseSlim(List<object> ref_data_row)
            {
                int nList = System.Enum.GetNames(typeof(MultiLangType)).Length;   //열거 타입 갯수 가져오기

                this.name_list = new string[nList];
                this.desc_list = new string[nList];

                // Column 0 is skipped and the later columns are read as name/description pairs:
                // with five entries, columns 1 and 2 fill slot 0 and columns 3 and 4 fill slot 1.
                // The row needs an odd count and no more pairs than there are language slots, or
                // indexing throws.
                for (int i = 1; i < ref_data_row.Count; i += 2)
                {
                    this.name_list[(i - 1) / 2] = System.Convert.ToString(ref_data_row[i]);
                    this.desc_list[(i - 1) / 2] = System.Convert.ToString(ref_data_row[i + 1]);
                }
            }
        }

    }
}

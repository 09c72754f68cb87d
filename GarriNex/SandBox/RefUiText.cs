/*
 * Holds a table of UI strings keyed by text id, with one string per language column, and serves
 * them through a multi-language broker. StartParse must run before rows arrive. It creates the
 * broker once, which registers itself as the global MultiLangTable instance, and it empties the
 * table. Each row then goes through MakeNewRecord and that record's ParseSlim. The broker reads
 * the owner's dictionary on every lookup and swaps UI fonts to match the current language, leaving
 * the two number fonts alone.
 */
namespace GarriNex.SandBox
{
    using TelteLor;
    using TelteLor.UI;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class RefUiText : RefDataTable
    {
        /// <summary>
        /// Created lazily by StartParse, so repeated parses reuse one broker and the fonts it has
        /// already loaded.
        /// </summary>
        public UIModuleBroker _ui_module_broker;
        public Dictionary<string, RefUiText_Record> _table_data = new Dictionary<string, RefUiText_Record>();

        public override void StartParse()
        {
            if (this._ui_module_broker == null)
            {
                this._ui_module_broker = new UIModuleBroker(this);
            }
            this._table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefUiText_Record record = new RefUiText_Record();
            // Dictionary.Add throws if the same key appears twice within one parse.
            this._table_data.Add(key, record);
            return record;
        }

        public class RefUiText_Record : RefDataRecord
        {
            /// <summary>
            /// Shared by all records and overwritten by each parsed row, so it reflects the
            /// language count of the last row parsed. HasLanguage compares against it.
            /// </summary>
            public static int column_length = -1;
            public string[] string_list;

            public override void ParseSlim(List<object> ref_data_row)
            {
                // Column 0 is skipped. A row of [id, a, b] gives column_length 2 and string_list
                // [a, b], so language index 0 maps to column 1.
                column_length = ref_data_row.Count - 1;
                this.string_list = new string[column_length];
                for (int i = 1; i < ref_data_row.Count; i++)
                {
                    this.string_list[i - 1] = Convert.ToString(ref_data_row[i]);
                }
            }
        }

        public class UIModuleBroker : MultiLangTable
        {
            private Font cur_target_font;
            private Font number_font;
            private Font number_font2;
            private RefUiText owner;
            private int last_lang_revision_id = -1;

            public UIModuleBroker(RefUiText o)
            {
                this.owner = o;
                // Each new broker replaces the global instance, so the most recently created
                // broker answers all lookups.
                MultiLangTable.instance = this;
                this.number_font = Resources.Load("font/arial", typeof(Font)) as Font;
                this.number_font2 = Resources.Load("font/AVENGEANCE MIGHTIEST AVENGER", typeof(Font)) as Font;
            }

            public override string GetString(string key, MultiLangType lang)
            {
                RefUiText.RefUiText_Record record;
                if (this.owner._table_data.TryGetValue(key, out record))
                {
                    // A missing entry or an empty language slot falls back to returning the key
                    // itself, so absent text shows its id instead.
                    if (record.string_list[(int) lang] != null)
                    {
                        return record.string_list[(int) lang];
                    }
                    return key;
                }
                return key;
            }

            public override bool HasLanguage(MultiLangType l)
            {
                return ((int) l < RefUiText.RefUiText_Record.column_length);
            }

            public override bool HasString(string key, MultiLangType lang)
            {
                RefUiText.RefUiText_Record record;
                if (this.owner._table_data.TryGetValue(key, out record))
                {
                    if (record.string_list[(int) lang] == null)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }

            public override Font _RenewFont(Font f)
            {
                // Fonts reserved for numbers are never replaced by the language font.
                if ((f == this.number_font) || (f == this.number_font2))
                {
                    return f;
                }
                // The language font is reloaded only when the global revision id has changed since
                // the last load or no font is cached. Languages other than Korean and English keep
                // whatever font was cached before.
                if ((this.last_lang_revision_id != MultiLangTable.revision_id) || (this.cur_target_font == null))
                {
                    if (this.cur_language == MultiLangType.KOREAN)
                    {
                        this.cur_target_font = Resources.Load("font/NanumGothicBold", typeof(Font)) as Font;
                    }
                    else if (this.cur_language == MultiLangType.ENGLISH)
                    {
                        this.cur_target_font = Resources.Load("font/BRLNSDB", typeof(Font)) as Font;
                    }
                    this.last_lang_revision_id = MultiLangTable.revision_id;
                }
                // The language font is returned only when one is loaded and it differs from the
                // input. Otherwise the input font is kept.
                if ((this.cur_target_font != null) && (this.cur_target_font != f))
                {
                    return this.cur_target_font;
                }
                return f;
            }
        }
    }
}

/*
 * Streams a reference-data JSON text and hands each record found under the "table_content" key to
 * the owning RefDataTable as soon as it is parsed, rather than keeping it in the returned tree.
 * RefTableParser overrides object parsing and tracks nesting depth in level. When it meets
 * "table_content" it remembers that depth, and any value completed one level deeper counts as a
 * record. RefTableParserForSlimData overrides array parsing for a compact layout in which
 * table_content is an array of [ref_id, [fields]] rows, and the first row carries the column
 * names.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using UnityEngine;

namespace GarriNex.SandBox
{
    public class RefTableParser : Json.Parser
    {
        /// <summary>
        /// Depth of the objects and arrays that are currently open; each override raises it on
        /// entry and lowers it when the closing bracket is reached.
        /// </summary>
        public int level;
        /// <summary>
        /// Set while the value of a "table_content" key is being parsed, together with the depth at
        /// which that key appeared; it is cleared again once that value is complete.
        /// </summary>
        public bool table_content_in_bound;
        public int table_content_level;
        public RefDataTable owner;
        protected int record_count;

        public RefTableParser(string data, RefDataTable o)
        {
            json = new StringReader(data);
            level = 0;
            owner = o;
            record_count = 0;
        }

        public override JsonDic ParseObject()
        {
            level++;
            JsonDic table = new JsonDic();
            json.Read();

            while (true)
            {
                switch (NextToken)
                {
                    case Json.Parser.TOKEN.NONE:
                        level--;
                        return null;
                    case Json.Parser.TOKEN.CURLY_CLOSE:
                        level--;
                        return table;
                    case Json.Parser.TOKEN.COMMA:
                        continue;
                }

                string name = ParseString();
                if (name == null)
                {
                    return null;
                }

                if (NextToken != Json.Parser.TOKEN.COLON)
                {
                    return null;
                }

                json.Read();

                if (name == "table_content")
                {
                    table_content_in_bound = true;
                    table_content_level = level;
                }

                object value = ParseValue();

                // A value completed exactly one level below the table_content key is a record. For
                // an object layout, the root is level 1 and holds table_content, its object is
                // level 2, and each member there goes to the owner by name and is not stored in
                // table, so table_content ends up as an empty object.
                if (table_content_in_bound && level == table_content_level + 1)    // 单条记录
                {
                    JsonDic record = value as JsonDic;
                    owner.ParseSingleRecord(name, record);
                    record_count++;

                    record = null;
                    value = null;

                    // Here the counter only cycles from 0 to 20, so it is not a total of records
                    // seen.
                    if (record_count > 20)
                    {
                        record_count = 0;
                    }
                }
                else
                {
                    table[name] = value;
                }

                if (name == "table_content")
                {
                    table_content_in_bound = false;
                }
            }
        }
    }

    public class RefTableParserForSlimData : RefTableParser
    {
        private JsonDic header_scheme;

        public RefTableParserForSlimData(string data, RefDataTable o, bool include_header_scheme) : base(data, o)
        {
        }

        public override List<object> ParseArray()
        {
            List<object> array = new List<object>();
            level++;

            json.Read();			// read '[' 

            bool break_outter = false;
            while (!break_outter)
            {
                Json.Parser.TOKEN token = NextToken;
                switch (token)
                {
                    case Json.Parser.TOKEN.NONE:
                        level--;
                        return null;
                    case Json.Parser.TOKEN.COMMA:
                        break;
                    case Json.Parser.TOKEN.SQUARED_CLOSE:
                        --level;
                        break_outter = true;
                        break;
                    default:

                        array.Add(ParseByToken(token));
                        break;
                }
            }

            // Level has already been lowered at ']', so this matches a row array directly inside
            // table_content. Example: [["id",["name","cost"]],[101,["a",5]]] gives header_scheme
            // {"0":"name","1":"cost"} from the first row, then passes "101" and ["a",5] to the
            // owner.
            if (table_content_in_bound && level == table_content_level + 1)    // 单条记录
            {
                if (record_count == 0)
                {
                    header_scheme = new JsonDic();
                    // A row needs at least two elements with a list at index 1; otherwise the
                    // indexing or the Count access throws.
                    List<object> array_lists = array[1] as List<object>;
                    for (int i = 0; i < array_lists.Count; i++)
                    {
                        header_scheme.Add(i.ToString(), System.Convert.ToString(array_lists[i]));
                    }
                }
                else
                {
                    List<object> fields = array[1] as List<object>;
                    string ref_id = System.Convert.ToString(array[0]);
                    owner.ParseSingleRecord(ref_id, fields);
                }

                record_count++;
            }

            return array;
        }
    }
}

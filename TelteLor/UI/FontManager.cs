/*
 * Gathers, for each font and point size, the set of characters seen so far and asks Unity to put
 * them into the font's dynamic texture. GetFontData hands out one FontData per Font from a static
 * dictionary. AppendChars records new characters for a size, and BuildTexture turns the collected
 * characters into a string and requests them. A revision counter pair avoids rebuilding that
 * string when nothing new was added. The MonoBehaviour is a lazily found or created singleton
 * whose Start clears the static dictionary.
 */
using UnityEngine;
using System.Text;
using System;
using System.Collections.Generic;

namespace TelteLor.UI
{
    public class FontManager : MonoBehaviour
    {
        public class StringSet
        {
            public HashSet<int> char_set = new HashSet<int>();
            public StringBuilder char_builder = new StringBuilder();
            public string char_data = String.Empty;

            /// <summary>
            /// builder_revision counts successful appends and data_revision records which one
            /// char_data reflects. Both start at -1, so char_data stays empty until the first
            /// append.
            /// </summary>
            public int builder_revision = -1;
            public int data_revision = -1;

            public StringSet()
            {

            }

            /// <summary>
            /// Rebuilds char_data only when appends happened since the last rebuild, and returns
            /// whether it did.
            /// </summary>
            public bool UpdateString()
            {
                if (this.data_revision != this.builder_revision)
                {
                    this.data_revision = this.builder_revision;
                    this.char_data = this.char_builder.ToString();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public class FontData
        {
            Font font = null;
            Dictionary<int, StringSet> char_datas = new Dictionary<int, StringSet>();

            public FontData(Font f)
            {
                font = f;
            }

            /// <summary>
            /// Creates and stores an empty set on first request for a size, so later calls share
            /// it.
            /// </summary>
            public StringSet GetData(int size)
            {

                StringSet data = null;
                if (char_datas.TryGetValue(size, out data))
                {
                    return data;
                }
                else
                {
                    data = new StringSet();
                    char_datas.Add(size, data);
                    return data;
                }
            }

            public bool AppendChars(int size, string chars)
            {
                StringSet data = GetData(size);

                var isSucceeded = false;
                // Each char is widened to int for the set.
                foreach(var c in chars)
                {
                    if (data.char_set.Contains(c))
                    {
                        continue;
                    }

                    // Characters the font lacks are remembered in the set so they aren't checked
                    // again, but are kept out of the requested string.
                    if (!font.HasCharacter(c))
                    {
                        data.char_set.Add(c);
                        continue;
                    }
                    
                    data.char_set.Add(c);
                    data.char_builder.Append(c);

                    isSucceeded = true;
                }
                
                // The revision advances at most once per call, and only if at least one renderable
                // character was new.
                if (isSucceeded)
                {
                    data.builder_revision++;
                }
                return isSucceeded;
            }
            

            /// <summary>
            /// Font#RequestCharactersInTexture
            /// </summary>
            public void BuildTexture(int size)
            {
                var data = GetData(size);
                data.UpdateString();

                // Every call requests the full accumulated string for this size in the normal
                // style.
                font.RequestCharactersInTexture(data.char_data, size, FontStyle.Normal);
            }
        }

        private static FontManager instance;

        public static Dictionary<Font, FontData> font_datas = new Dictionary<Font, FontData>();

        public FontManager() { }

        public static FontManager GetInstance() {
            if (instance == null) {
                // Reuses a FontManager already in the scene before creating a new GameObject for
                // one.
                instance = FindObjectOfType<FontManager>();
                if (instance == null) {
                    instance = new GameObject("FontManager").AddComponent<FontManager>();
                }
            }
            return instance;
        }

        public void Awake() {
        }

        public void Start() {
            // Discards every font's collected characters.
            font_datas.Clear();
            Debug.Log("clear");
        }

        public void Update() {
            
        }

        static public FontData GetFontData(Font f)
        {
            FontData font_data;
            if (!font_datas.ContainsKey(f))
            {
                font_data = new FontData(f);
                font_datas.Add(f, font_data);
            }
            else
            {
                font_data = font_datas[f];
            }
            return font_data;
        }
    }
}

using UnityEngine;

namespace TelteLor.UI
{
    // Also the column of a string in the game's ui text table: 0 Korean, 1 English.
    public enum MultiLangType
    {
        KOREAN,
        ENGLISH,
        JAPANESE,
    }

    // Strings by id; the game's table replaces instance, until then ids answer themselves.
    public class MultiLangTable
    {
        public static MultiLangTable instance = new MultiLangTable();
        // Raised on every language change and new table so labels and fonts know to refresh.
        public static int revision_id;

        public MultiLangType cur_language;

        public MultiLangTable()
        {
            revision_id++;
        }

        public virtual string GetString(string id, MultiLangType lang)
        {
            return id;
        }

        public virtual bool HasString(string id, MultiLangType lang)
        {
            return false;
        }

        public virtual bool HasLanguage(MultiLangType lang)
        {
            return true;
        }

        public virtual Font _RenewFont(Font f)
        {
            return f;
        }

        public string GetLanguageCode()
        {
            switch (cur_language)
            {
            case MultiLangType.ENGLISH:
                return "en";
            case MultiLangType.JAPANESE:
                return "ja";
            }
            return "ko";
        }

        // With args the string is a format: GetString("LEVEL", 3) on "Lv.{0}" gives "Lv.3".
        public static string GetString(string id, params object[] args)
        {
            string s = instance.GetString(id, instance.cur_language);
            if (args == null || args.Length == 0)
                return s;
            return string.Format(s, args);
        }

        public static bool HasString(string id)
        {
            return instance.HasString(id, instance.cur_language);
        }

        public static MultiLangType GetCurLanguage()
        {
            return instance.cur_language;
        }

        public static int GetCurLanguageIndex()
        {
            return (int)instance.cur_language;
        }

        // Objects tagged "MultiLanguage" get RefreshMultiLanguage.
        public static void ChangeLanguage(MultiLangType lang)
        {
            if (instance.HasLanguage(lang) == false)
                return;

            instance.cur_language = lang;
            revision_id++;

            foreach (GameObject o in GameObject.FindGameObjectsWithTag("MultiLanguage"))
            {
                o.SendMessage("RefreshMultiLanguage", SendMessageOptions.DontRequireReceiver);
            }
        }

        public static Font RenewFont(Font f)
        {
            return instance._RenewFont(f);
        }
    }
}

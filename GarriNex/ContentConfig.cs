/*
 * Keeps three process-wide PvP flags, all false at start, and overwrites them from a parsed JSON
 * config. Keys missing from the config leave their flag unchanged, and a null config only logs a
 * warning.
 */
using TelteLor.MiniJSON;
using UnityEngine;
using GarriNex.SandBox;


namespace GarriNex
{
    public class ContentConfig : BoxedObject
    {
        public static bool pvp = false;
        public static bool pvp_record = false;
        public static bool pvp_simulation = false;

        public static void OnLoadContentConfig(JsonDic config)
        {
            if (config == null)
            {
                Debug.LogWarning("do not exists config");
                return;
            }

            if (config.ContainsKey("pvp"))
                pvp = config.GetBool("pvp");

            if (config.ContainsKey("pvp_record"))
                pvp_record = config.GetBool("pvp_record");

            if (config.ContainsKey("pvp_simulation"))
                pvp_simulation = config.GetBool("pvp_simulation");
        }
    }
}

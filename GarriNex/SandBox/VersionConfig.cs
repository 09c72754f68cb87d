/*
 * Holds a process-wide set of patch identifiers read from the "patch_list" array of a config
 * object. IsPatchApplied checks whether an identifier is in the set. Each load adds to the set,
 * nothing here removes entries, and a null config is ignored.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class VersionConfig
    {
		public VersionConfig(){}

        private static HashSet<string> patch_list = new HashSet<string>();

        public static void LoadVersionConfig(JsonDic version_config)
        {
            if (version_config == null)
                return;

            List<object> list = version_config.GetArray("patch_list");
            // Each element is cast to string, and a non-string element throws
            // InvalidCastException. Repeated entries are absorbed by the HashSet.
            foreach (string text in list)
            {
                patch_list.Add(text);
            }
        }

        public static bool IsPatchApplied(string patch_date)
        {
            return patch_list.Contains(patch_date);
        }
    }
}

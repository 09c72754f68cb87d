using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zlib;
using System.Text;
using System.IO;
using GarriNex.SandBox;

namespace GarriNex.SandBox
{
	public class UserDataAnalyzer : MonoBehaviour
	{
		const string _base_url			= "http://analytics-collector.example/logs/v2/YOUR_APP_ID";
		
		static UserDataAnalyzer _instance;

		string BaseUrl { get { return _base_url; } }

		public static UserDataAnalyzer GetInstance()
		{
			PrepareSingleton ();
			return _instance;
		}

		public void Initialize()
		{

		}

		/// <summary>
		/// Creates a GameObject carrying this component the first time it is needed; GetInstance
		/// calls this itself.
		/// </summary>
		public static void PrepareSingleton()
		{
			if (_instance == null) {
				var go = new GameObject();
				go.name = "UserDataAnalyzer";
				_instance = go.AddComponent<UserDataAnalyzer>();
			}
		}
		
		public Coroutine LogEvent(GameUser gu, EventDesc desc)
		{
			return StartCoroutine(_LogEvent(gu, desc));
		}

		/// <summary>
		/// This method has no yield, so it runs as an ordinary method: the whole map is built
		/// synchronously inside LogEvent, and only the returned _SendReq iterator runs as the
		/// coroutine.
		/// </summary>
		IEnumerator _LogEvent(GameUser gu, EventDesc desc)
		{
			var dic = new Dictionary<string, string> ();

			string user_uid = "0";
			string class_type = "0";
			string level_info = "0";
			string gold_info = "0";
			string cash_info = "0";
			string friend_point_info = "0";

			int season_id = 0;
			int area_id = 0;
			int stage_id = 0;

			if (gu != null) {
				user_uid = gu.UserUid.ToString();
				class_type = gu.GetCurCharacter().Class.ToString();
				level_info = string.Format("{0:000}", gu.GetCurCharacter().Level);
				// Gold is cut to a rounded order of magnitude: 12345 gives log10 of about 4.09 and
				// is sent as 04, while 0 is clamped to 1 and sent as 00.
				gold_info = string.Format("{0:00}", Convert.ToInt32(Mathf.Log10(Mathf.Max(gu.Gold, 1))));
				// Cash and friendship points are floored to tens; for example, 1237 is sent as
				// 01230.
				cash_info = string.Format("{0:00000}", (int)(gu.Cash / 10) * 10);
				friend_point_info = string.Format("{0:00000}", (gu.FriendshipPoint / 10) * 10);

				UserFieldBattleCleared.ClearedInfo cleared;
				UserFieldBattleCleared.ClearedInfo opened;
				gu.GetFieldBattleClearedInfo().GetMyMaxClearedInfo(out cleared, out opened);

				// With no cleared stage, the stage dimension stays field_000000/area00/stage00.
				if (cleared != null) {
					RefMap.RefMap_Record ref_map = RefMap.GetInstance().GetMap((int)cleared.map_ref_id);
					
					season_id = ref_map.season_id;
					area_id = ref_map.floor;
					stage_id = ref_map.stage;
				}
			}

			dic.Add ("cid", SystemInfo.deviceUniqueIdentifier);
			dic.Add ("mp_uid", user_uid);
			// Custom Dim
			dic.Add ("cd1", class_type);														// Class Type
			dic.Add ("cd2", level_info);														// Level
			dic.Add ("cd3", gold_info);															// Gold
			dic.Add ("cd4", cash_info);															// Cash
			dic.Add ("cd5", friend_point_info);													// Friend Point
			dic.Add ("cd6", string.Format("field_{0:000000}/area{1:00}/stage{2:00}", season_id, area_id, stage_id));	// Current Stage
			// Required Params
			dic.Add ("state", desc.State);
			dic.Add ("ec", desc.EventCategory);
			dic.Add ("ea", desc.EventAction);
			dic.Add ("el", desc.EventLabel);
			dic.Add ("mp_ev", desc.EventValue);
			// Custom Data ( Generic )
			foreach (KeyValuePair<string, string> kv in desc.CustomDim) {
				// Dictionary.Add throws on a repeated key, so custom keys must differ from the
				// fixed keys above and from each other across maps.
				dic.Add (kv.Key, kv.Value);
			}
			// Custom Data ( Since Event )
			foreach (KeyValuePair<string, string> kv in desc.CustomMetric) {
				dic.Add (kv.Key, kv.Value);
			}
			// Compress
			foreach (KeyValuePair<string, string> kv in desc.Rest) {
				byte[] utfstr = System.Text.Encoding.UTF8.GetBytes(kv.Value);
				MemoryStream m = new MemoryStream();
				GZipStream gz = new GZipStream(m, CompressionMode.Compress, true);
				gz.Write(utfstr, 0, utfstr.Length);
				// Closing the GZipStream flushes the compressed bytes, and the true flag keeps the
				// MemoryStream open for ToArray.
				gz.Close();
				string encoded = System.Convert.ToBase64String(m.ToArray());
				dic.Add (kv.Key, encoded);
			}

			return _SendReq (dic);
		}

		IEnumerator _SendReq(Dictionary<string, string> dic)
		{
			WWWForm req_data = new WWWForm();
			foreach (KeyValuePair<string, string> kv in dic) {
				// Null or empty values are skipped, so unset fields such as mp_ev are absent from
				// the form.
				if (kv.Value != null && 0 < kv.Value.Length) {
					req_data.AddField(kv.Key, kv.Value);
				}
			}
			
			var headers = req_data.headers;
			headers.Add ("User-Agent", string.Empty);

			using (WWW www = new WWW (BaseUrl, req_data.data, headers)) {
				yield return www;
			}
		}
	}
}

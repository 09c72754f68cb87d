/*
 * Keeps one persistent AssetManager object that makes sure every asset bundle is downloaded at the
 * version listed in a server JSON table, then serves objects out of those bundles to coroutines.
 * Check_n_Load walks every AssetType and each of its sub-bundles, asks AssetBundleCache whether
 * that version is cached, downloads missing ones and opens non-dynamic bundles straight into
 * dic_assets. The Load family maps an asset name to a bundle index with MakeHashIndex, gets the
 * bundle through PrepareBundle (dictionary first, then AssetBundleCache) and returns the object in
 * an AssetLoadResult. A pre-download path runs only on a local-area connection and can be
 * cancelled. One DownloadFileResult carries progress and status text to the UI getters.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using TelteLor;
using TelteLor.MiniJSON;
using System.IO;

#pragma warning disable 0618
namespace TelteLor.Scene{
	/// <summary>
	/// Coroutines cannot return values, so callers pass these holders in and read the field after
	/// yielding on the coroutine.
	/// </summary>
	public class AssetLoadResult {
		public UnityEngine.Object obj_result;
	}

	public class PrepareBundleResult {
		public AssetBundle bundle_result;
	}
	
	public class AssetManager : MonoBehaviour 
	{
		/// <summary>
		/// check_result becomes true only after a full successful check, while load_complete
		/// becomes true on every finish. Callers therefore wait on IsComplete and then read
		/// GetCheckResult.
		/// </summary>
		bool check_result = false;
		bool load_complete = false;

		/// <summary>
		/// Running position across all types. It advances for every sub-bundle, whether skipped or
		/// not, so it lines up with total_asset_count.
		/// </summary>
		int cur_down_asset_index = 0;

		DownloadFileResult download_result = new DownloadFileResult();

		bool single_check_n_load_result = false;

		int total_asset_count = 0;

		bool version_table_read_result = false;

		JsonDic version_table = null;

		/// <summary>
		/// Starts true, so a cancel request made when no pre-download is running returns at once.
		/// </summary>
		bool predownload_complete = true;

		/// <summary>
		/// The first request for a type creates and stores an empty dictionary, so callers never
		/// get null.
		/// </summary>
		public Dictionary<int, AssetBundle> GetBundleDic(AssetType t)
		{
			Dictionary<int, AssetBundle> bundle_dic = null; 
			if (dic_assets.TryGetValue (t, out bundle_dic) == false) {
				bundle_dic = new Dictionary<int, AssetBundle>();
				dic_assets.Add(t, bundle_dic);
			}
			return bundle_dic;
		}

		/// <summary>
		/// With no download URL set, assets come from the asset_bundles folder under
		/// StreamingAssets.
		/// </summary>
		public string MakeURL(string path)
		{
			if (string.IsNullOrEmpty (download_url)) {
				return Application.streamingAssetsPath + "/asset_bundles/" + path;
			}
			return download_url +"/"+ path;
		}
		
		public void SetDownloadUrl(string url)
		{
			download_url = url;
		}

		public string GetDownloadUrl()
		{
			return download_url;
		}

		/// <summary>
		/// Opened bundles per type, keyed by sub-bundle index; types that are not divided use index
		/// 0.
		/// </summary>
		public Dictionary<AssetType, Dictionary<int, AssetBundle>> dic_assets = new Dictionary<AssetType, Dictionary<int, AssetBundle>>(); 

		static AssetManager instance = null;

		public static AssetManager GetInstance()
		{
			return instance;
		}

		/// <summary>
		/// Creates the singleton once, on a GameObject kept across scene loads, sets the server
		/// base URL and initialises AssetBundleCache with the key; later calls do nothing. Every
		/// static load helper goes through instance, so this must run first.
		/// </summary>
		public static void PrepareSingleton(string encrypt_key)
		{
			if (instance == null) {
				instance = new GameObject("AssetManager").AddComponent<AssetManager>();
				GameObject.DontDestroyOnLoad(instance.gameObject);


				
				string download_url = string.Empty;
				download_url = "http://203.0.113.10:8080/sample/AOS100";

				instance.SetDownloadUrl(download_url);

				AssetBundleCache.InitSingleton(encrypt_key);
			}
		}

		/// <summary>
		/// Unknown class values fall back to char_warrior, and wizard and supporter share the
		/// char_wizard bundles.
		/// </summary>
		public static AssetType CharClassToAssetType(int class_type)
		{
			AssetType asset_type = AssetType.char_warrior;
			switch(class_type)
			{
			case (int)eCLASS_TYPE.CLASS_TYPE_WARRIOR:
				asset_type = AssetType.char_warrior;
				break;
			case (int)eCLASS_TYPE.CLASS_TYPE_ARCHER:
				asset_type = AssetType.char_archer;
				break;
			case (int)eCLASS_TYPE.CLASS_TYPE_WIZARD:
			case (int)eCLASS_TYPE.CLASS_TYPE_SUPPORTER:
				asset_type = AssetType.char_wizard;
				break;
			}

			return asset_type;
		}


		public static Coroutine Load_n_Clone(string name, AssetType asset_type, AssetLoadResult r)
		{
			return AssetManager.GetInstance ().StartCoroutine (AssetManager._Load_n_Clone (name, asset_type, r));
		}

		/// <summary>
		/// After the load, replaces r.obj_result with an Instantiate copy, so the bundle's own
		/// object is not modified. A null result or one that is not a GameObject is left as the
		/// loader set it.
		/// </summary>
		public static IEnumerator _Load_n_Clone(string name, AssetType asset_type, AssetLoadResult r)
		{
			yield return AssetManager.Load(name, typeof(GameObject), asset_type, r);
			if (r.obj_result == null) {
				yield break;
			}
			GameObject original_obj = r.obj_result as GameObject;
			if (original_obj == null) {
				yield break;
			}
			r.obj_result = UnityEngine.Object.Instantiate (original_obj);
		}

		public static Coroutine LoadCharData(string name, int class_type, AssetLoadResult r)
		{
			return GetInstance().StartCoroutine (_Load (name, typeof(GameObject), CharClassToAssetType(class_type), r));
		}
		
		public static Coroutine LoadCharEffectData(string name, int class_type, AssetLoadResult r)
		{
			// Loads from the same class bundle and with the same type as LoadCharData.
			return LoadCharData (name, class_type, r);
		}
		
		public static Coroutine LoadCharAnimationData(string name, int class_type, AssetLoadResult r)
		{
			return GetInstance().StartCoroutine (_LoadCharAnimationData (name, class_type, r));
		}
		
		public static Coroutine LoadCharData(string name, int class_type, Type t, AssetLoadResult r)
		{
			return GetInstance().StartCoroutine (_Load (name, t, CharClassToAssetType(class_type), r));
		}

		public static Coroutine Load(string name, Type t, AssetType asset_type, AssetLoadResult r)
		{
			return GetInstance().StartCoroutine (_Load (name, t, asset_type, r));
		}

		/// <summary>
		/// Turns a bare animation name into the class-prefixed asset name and hands back the legacy
		/// Animation clip of that GameObject. For example, "run" for an archer becomes
		/// "archer@run". A class other than the three listed gets no prefix, and a missing object,
		/// Animation or clip leaves null.
		/// </summary>
		public static IEnumerator _LoadCharAnimationData(string name, int class_type, AssetLoadResult r)
		{
			r.obj_result = null;
			
			if (string.IsNullOrEmpty (name)) {
				yield break;
			}
			
			if (name.Contains ("/")) {
				name = Path.GetFileName(name);
			}
			

			string prefix = string.Empty; 
			if( class_type == (int)eCLASS_TYPE.CLASS_TYPE_WARRIOR ) {
				prefix = "warrior@";
			}else if( class_type == (int)eCLASS_TYPE.CLASS_TYPE_ARCHER ) {
				prefix = "archer@";
			}else if( class_type == (int)eCLASS_TYPE.CLASS_TYPE_WIZARD ) {
				prefix = "sorceress@";
			}
			

			yield return LoadCharData (prefix + name, class_type, r);
			if (r.obj_result == null) {

				yield break;
			}


			GameObject go = (GameObject)r.obj_result;
			if (go.animation == null) {
				r.obj_result = null;
				yield break;
			}
			if (go.animation.clip == null) {
				r.obj_result = null;
				yield break;
			}
			r.obj_result = go.animation.clip;
		}

		/// <summary>
		/// Strips any folder part of the name and picks a sub-bundle only for divided types; other
		/// types use 0. It then loads the named object of type t from that bundle. A bundle that
		/// cannot be opened is logged and leaves r.obj_result null.
		/// </summary>
		public static IEnumerator _Load(string name, Type t, AssetType asset_type, AssetLoadResult r)
		{
			r.obj_result = null;
			
			if (name.Contains ("/")) {
				name = Path.GetFileName(name);
			}
			
			int hash_index = 0;
			
			if (is_divided [(int)asset_type]) {
				hash_index = MakeHashIndex (name, asset_type);
			}
			
			PrepareBundleResult br = new PrepareBundleResult ();
			yield return instance.StartCoroutine (instance.PrepareBundle(asset_type, hash_index, br));
			if (br.bundle_result == null) {
				Debug.LogError("asset bundle is not loaded : " + asset_type + "_" + hash_index);
				yield break;
			}
			r.obj_result = br.bundle_result.Load (name, t);
		}


		void Start()
		{
		
		}

		void Update()
		{
		
		}

		#region puer_method

		/// <summary>
		/// Builds the per-bundle name; for example, monster and 3 give "monster_android.dlu_3".
		/// </summary>
		public string MakeAssetName(AssetType type, int hash_index)
		{
			return type.ToString () + "_android.dlu_" + hash_index;
		}

		/// <summary>
		/// Fetches ab_ver.json through MakeURL and parses it into version_table. On a WWW error,
		/// the table and the read flag stay as they were.
		/// </summary>
		public IEnumerator Load_VersionTable()
		{
			string url = MakeURL("ab_ver.json");
			
			WWW www = new WWW (url);
			yield return www;
			if (www.error != null) {
				Debug.LogError("load version table fail : " + url);
				yield break;
			}
			Debug.Log("load version table:"+www.text);
			version_table = Json.Deserialize(www.text) as JsonDic;
			version_table_read_result = true;
		}

		/// <summary>
		/// Without a table, every type counts as version 1; otherwise the value comes from the
		/// table's GetInt.
		/// </summary>
		public int GetVersion(string name)
		{
			if (version_table == null) {
				return 1;
			}
			
			return version_table.GetInt(name);
		}

		/// <summary>
		/// Adds asset_hash_count for each divided type and one for each other type. For example, 5
		/// divided types and 7 whole ones give 5 × 10 + 7 = 57.
		/// </summary>
		public int CalcTotalAssetCount()
		{
			int count = 0;
			foreach (AssetType asset_type in System.Enum.GetValues(typeof(AssetType))) {
				if (is_divided [(int)asset_type]) {
					count += asset_hash_count;
				}else{
					count++;
				}
			}
			return count;
		}

		public static string service_type = "1";

		public static string patch_version = "5";

		/// <summary>
		/// How many sub-bundles a divided type is split into; MakeHashIndex takes its remainder by
		/// this value.
		/// </summary>
		public static int asset_hash_count = 10;

		/// <summary>
		/// Read by (int)AssetType, so slot order has to match the enum. A true slot means that type
		/// is split into asset_hash_count bundles.
		/// </summary>
		public static bool[] is_divided = 
		{
			false,	// lobby						
			false,	// guardian						
			true,	// monster						
			false,	// vehicle						
			false,	// eternal_crystal				
			false,	// knight_field					
			true,	// char_warrior					
			true,	// char_archer					
			true, 	// char_wizard					
			true,	// scene
			false,	// etc
			false	// music
		};

		/// <summary>
		/// A false slot makes Check_n_Load open that type's bundles right away; true slots are
		/// opened on first use by PrepareBundle.
		/// </summary>
		public static bool[] is_dynamic = 
		{
			true,	// lobby						
			false,	// guardian						
			true,	// monster						
			true,	// vehicle						
			true,	// eternal_crystal				
			true,	// knight_field					
			true,	// char_warrior					
			true,	// char_archer					
			true, 	// char_wizard					
			true,	// scene
			true,	// etc
			true	// music
		};

		string download_url = string.Empty;

		bool asset_bundle_prepared = false;

		/// <summary>
		/// Runs the full check once per process; after a success, asset_bundle_prepared makes later
		/// calls finish immediately. It stops at the first type that fails, leaving check_result
		/// false. The version table is saved to the cache only after every type has passed.
		/// </summary>
		public IEnumerator Check_n_Load(bool is_slow_unzip)
		{
			start_download = false;

			if (asset_bundle_prepared) {
				check_result = true;
				load_complete = true;
				yield break;
			}

			load_complete = false;
			check_result = false;

			download_result.check_n_load_status = string.Format ("Checking...");

			yield return StartCoroutine (Load_VersionTable ());
			
			if (version_table_read_result == false) {
				load_complete = true;
				yield break;
			}
			
			total_asset_count = CalcTotalAssetCount();
			
			cur_down_asset_index = 0;
			foreach (AssetType t in System.Enum.GetValues(typeof(AssetType)) )
			{
				yield return StartCoroutine(Check_n_Load(t, is_slow_unzip));
				if (single_check_n_load_result == false) 
				{
					load_complete = true;
					yield break;
				}
			}
			
			if (version_table != null) {
				AssetBundleCache.instance.SaveVersionTable(version_table);
			}

			check_result = true;
			load_complete = true;
			asset_bundle_prepared = true;
		}

		/// <summary>
		/// Uses the same version table and index counting as Check_n_Load, but fetches through
		/// AssetBundleCache.PreDownloadFile. cancel_predownload is checked after the table load,
		/// before each type and after each file, so a cancel takes effect only once the file in
		/// flight finishes. predownload_complete is set on every exit.
		/// </summary>
		IEnumerator _PreDownload_AssetBundles()
		{
			Debug.Log("internetReachability:" + Application.internetReachability);

			if( Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork )
			{
				Debug.LogError("cancel predownlaod : " + Application.internetReachability);
				predownload_complete = true;
				yield break;
			}

			predownload_complete = false;

			cancel_predownload = false;

			yield return StartCoroutine (Load_VersionTable ());
			
			if (version_table_read_result == false)
			{
				Debug.LogError("load asset bundle version table fail");
				predownload_complete = true;
				yield break;
			}
			
			if(cancel_predownload)
			{
				Debug.Log("cancel predownload : 1");
				predownload_complete = true;
				yield break;
			}

			total_asset_count = CalcTotalAssetCount();
			
			cur_down_asset_index = 0;
			foreach (AssetType type in System.Enum.GetValues(typeof(AssetType)) )
			{
				int version = GetVersion(type.ToString());
				int sub_count = 0;
				if (is_divided [(int)type]) {
					sub_count = asset_hash_count;
				} else {
					sub_count = 1;
				}
				
				if (cancel_predownload) {
					Debug.Log("cancel predownload : 2");
					break;
				}
				
				for(int i = 0; i < sub_count; ++i)
				{
					cur_down_asset_index++;
					
					download_result.cur_index = cur_down_asset_index;
					download_result.total_count = total_asset_count;
					
					yield return StartCoroutine(AssetBundleCache.instance.PreDownloadFile(type, i, version, download_result));

					if( cancel_predownload ) {
						Debug.Log("cancel predownload : 3");
						break;
					}
				}

				if(cancel_predownload) {
					break;
				}
			}

			predownload_complete = true;
		}

		/// <summary>
		/// Raises the cancel flag, then polls every 0.1 s until the pre-download coroutine reports
		/// that it has stopped.
		/// </summary>
		IEnumerator _Cancel_PreDownload_AssetBundles()
		{
			cancel_predownload = true;

			download_result.check_n_load_status = string.Format ("Checking...");

			while (predownload_complete == false) {
				yield return new WaitForSeconds(0.1f);
			}
		}

		bool cancel_predownload = false;

		public void Start_PreDonwload_AssetBundles()
		{
			StartCoroutine (_PreDownload_AssetBundles ());
		}

		public Coroutine Stop_PreDownload_AssetBundles()
		{
			return StartCoroutine (_Cancel_PreDownload_AssetBundles());
		}

		/// <summary>
		/// Only brings the scene bundle into the dictionary; the result holder is dropped.
		/// </summary>
		public IEnumerator PrepareFieldScene(string scene_name)
		{
			int hash_index = MakeHashIndex (scene_name, AssetType.scene);
			
			PrepareBundleResult br = new PrepareBundleResult();
			
			yield return StartCoroutine(PrepareBundle (AssetType.scene, hash_index, br));
		}

		/// <summary>
		/// Returns the bundle already in the dictionary, or opens it through AssetBundleCache. Only
		/// a non-null bundle is stored, so a failed open is tried again on the next request.
		/// </summary>
		public IEnumerator PrepareBundle(AssetType type, int hash_index, PrepareBundleResult br)
		{
			br.bundle_result = null;
			
			Dictionary<int, AssetBundle> bundle_dic = GetBundleDic (type);
			AssetBundle ab;
			
			if (bundle_dic.TryGetValue (hash_index, out ab)) {
				br.bundle_result = ab;
				yield break;
			}
			
			Debug.Log("load asset bundle : " + type + "_" + hash_index);

			ab = AssetBundleCache.instance.LoadFromFile (type, hash_index);
			
			if (ab != null) {
				bundle_dic.Add (hash_index, ab);
			}
			
			br.bundle_result = ab;
		}

		public delegate void OnLoadComplete(UnityEngine.Object res_obj, string name, Type t, AssetType asste_type);

		/// <summary>
		/// Walks every sub-bundle of one type. Loaded ones are skipped, and cached ones at the
		/// table version are opened now only if the type is not dynamic. The rest are downloaded,
		/// and a failed download ends the coroutine with single_check_n_load_result still false.
		/// The type's version is saved only when forged shows at least one download happened.
		/// </summary>
		public IEnumerator Check_n_Load(AssetType type, bool is_slow_unzip)
		{
			single_check_n_load_result = false;

			int sub_count = 0;
			if (is_divided [(int)type]) {
				sub_count = asset_hash_count;
			}else{
				sub_count = 1;
			}

			Dictionary<int, AssetBundle> bundle_dic = GetBundleDic (type);

			bool forged = false;

			download_result.check_n_load_status = string.Format ("Checking...");

			for(int i = 0; i < sub_count; ++i)
			{
				cur_down_asset_index++;

				if(bundle_dic.ContainsKey(i))
				{
					continue;
				}
				
				int version = GetVersion(type.ToString());
				
				if(AssetBundleCache.instance.IsCached(type, i, version))
				{
					if(is_dynamic[(int)type] == false)
					{
						AssetBundle ab = AssetBundleCache.instance.LoadFromFile(type, i);
						if(ab != null)
						{
							bundle_dic.Add(i, ab);
						}
					}
					continue;
				}
				
				download_result.cur_index = cur_down_asset_index;
				download_result.total_count = total_asset_count;

				// Lets the UI tell a real download apart from a pass that only found cached
				// bundles.
				start_download = true;

				yield return StartCoroutine(AssetBundleCache.instance.DownloadFile(type, i, version, download_result, is_slow_unzip));
				
				if(download_result.result == false)
				{
					//error
					yield break;
				}
				
				if(is_dynamic[(int)type] == false)
				{
					AssetBundle ab = AssetBundleCache.instance.LoadFromFile(type, i);
					if(ab != null)
					{
						bundle_dic.Add(i, ab);
					}
				}
				
				forged = true;
				download_result.check_n_load_status = string.Format ("Checking...");
			}

			if (forged) {
				AssetBundleCache.instance.SaveSingleVersion(type, GetVersion(type.ToString()));
			}

			single_check_n_load_result = true;
		}

		public bool GetCheckResult()
		{
			return check_result;
		}

		public bool IsComplete()
		{
			return load_complete;
		}

		bool start_download = false;

		public bool IsDownloadStart()
		{
			return start_download;
		}

		public float GetCurrentProgress()
		{
			// Returns percent of the current download or unzip, 0 to 100, as the downloader writes
			// it.
			if (download_result == null) {
				return 0;
			}
			
			return download_result.percent;
		}

		public string GetCurrentDownloadDetail()
		{
			return string.Empty;
		}

		public string GetCurrentDownloadDesc()
		{
			
			return download_result.check_n_load_status;
		}

		/// <summary>
		/// Sums the UTF-16 code units and takes the remainder by asset_hash_count. For example,
		/// "abc" gives 97 + 98 + 99 = 294, so index 4, and an empty string gives 0.
		/// </summary>
		public static int MakeHashIndex(string str)
		{
			int result = 0;
			foreach(char c in str)
			{
				result += c;
			}
			return result % asset_hash_count;
		}

		//prepare 한 str을 AssetType에 맞춰서 정상화 시킴.
		public static int MakeHashIndex(string str, AssetType asset_type)
		{
			// Strips the prefixes and then the last two characters, so "mainui_golem01" and
			// "field_golem02" both hash as "golem". If fewer than two characters remain after
			// stripping, Substring throws.
			if(asset_type == AssetType.guardian) {
				str = str.Replace("mainui_", string.Empty);
				str = str.Replace("field_", string.Empty);
				str = str.Substring(0, str.Length-2);
			}else if(asset_type == AssetType.monster) {
				str = str.Replace("_boss", string.Empty);
			}else if(asset_type == AssetType.etc) {
				// etc, lobby and the three character types skip the name hash and always map to
				// index 0.
				return 0;
			}else if(asset_type == AssetType.lobby) {
				return 0;
			}else if(asset_type == AssetType.char_archer || 
			         asset_type == AssetType.char_warrior ||
			         asset_type == AssetType.char_wizard) {
				return 0;
			}else if(asset_type == AssetType.scene) {
				// Each Replace removes its token anywhere in the name, so variants such as
				// "forest_night" and "forest_rain" land in the same bundle as "forest".
				str = str.Replace("_night", string.Empty);
				str = str.Replace("_ice", string.Empty);
				str = str.Replace("_blue", string.Empty);
				str = str.Replace("_rain", string.Empty);
				str = str.Replace("_sunset", string.Empty);
				str = str.Replace("_red", string.Empty);
				str = str.Replace("_Raid", string.Empty);
				str = str.Replace("_burn", string.Empty);
				str = str.Replace("_a", string.Empty);
			}
			return MakeHashIndex (str);
		}

		#endregion
	}
}
#pragma warning restore 0618

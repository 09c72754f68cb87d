using System;
using System.IO;
using System.Collections;
using UnityEngine;
using TelteLor.MiniJSON;

namespace TelteLor.Scene
{
	/// <summary>
	/// Keeps one shared cache object that owns a folder under Unity's temporary cache path and a
	/// version table, keyed by asset type name, which is stored in a file read and written with
	/// encrypt_key.
	/// </summary>
	public class AssetBundleCache : UnityEngine.Object
	{
		/// <summary>
		/// Set only by InitSingleton, so the first initialisation wins for the rest of the run.
		/// </summary>
		public static AssetBundleCache instance = null;
		public static string encrypt_key = null;

		private JsonDic version_table = null;

		public AssetBundleCache()
		{
		}

		/// <summary>
		/// The key is stored before Init runs because Init loads the version table with it; a
		/// second call with a different key is ignored.
		/// </summary>
		public static void InitSingleton(string key)
		{
			if (instance == null) {
				encrypt_key = key;
				instance = new AssetBundleCache ();
				instance.Init ();
			}
		}

		public string GetCacheRoot()
		{
			return Application.temporaryCachePath + "/res_caches";
		}

		public void Init()
		{
			// The folder is created before the table is loaded so later table writes and downloads
			// have a directory to go into.
			if (!Directory.Exists (GetCacheRoot ())) {
				Directory.CreateDirectory (GetCacheRoot ());
			}

			LoadVersionTable ();
		}

		private string GetVersionTableFileName()
		{
			// The table file on disk is named by the hash of "ab_ver.json", not by that plain
			// name.
			return GetCacheRoot () + "/" + EncryptUtil.ComputeHash ("ab_ver.json");
		}

		private void LoadVersionTable()
		{
			version_table = JsonDic.ReadFromFile (GetVersionTableFileName (), encrypt_key);
		}

		public void SaveVersionTable(JsonDic new_version_table)
		{
			version_table = new_version_table;
			version_table.WriteToFile (GetVersionTableFileName (), AssetBundleCache.encrypt_key);
			Debug.Log ("save version table : " + GetVersionTableFileName ());
		}

		public int GetVersion(AssetType type, int hash_index)
		{
			if (version_table == null) {
				return -1;
			}

			// The entry is looked up by type name alone, so every hash_index of one type shares
			// one version.
			return version_table.GetInt(type.ToString());
		}

		public bool IsCached(AssetType type, int hash_index, int version)
		{
			// With no table loaded, GetVersion gives -1, so only a requested version of -1 would
			// count as cached.
			int old = GetVersion (type, hash_index);
			if (old != version) {
				return false;
			}

			return true;
		}

		public void SaveSingleVersion(AssetType type, int version)
		{
			if (version_table == null) {
				version_table = new JsonDic ();
			}

			string type_str = type.ToString ();

			// The old entry is removed first so Add never meets a duplicate key.
			if (version_table.ContainsKey (type_str)) {
				version_table.Remove (type_str);
			}

			version_table.Add (type_str, version);

			// Each single change rewrites the whole table file.
			SaveVersionTable (version_table);
		}

		public IEnumerator DownloadFile(AssetType type, int hash_index, int version, DownloadFileResult dr, bool is_slow_unzip)
		{
			// The result object is reset so a caller polling it sees 0 percent and false until
			// DoJob updates it.
			dr.percent = 0;
			dr.result = false;
			
			using (AssetBundleDownloader ad = new AssetBundleDownloader ()) {
				var url = AssetManager.GetInstance ().MakeURL (AssetManager.GetInstance ().MakeAssetName (type, hash_index));
				// For type X and index 3 this gives "<cache root>/X_3".
				var target_path = GetCacheRoot () + "/" + type.ToString () + "_" + hash_index;
				yield return AssetManager.GetInstance ().StartCoroutine (ad.DoJob (url, target_path, version, dr, is_slow_unzip));
			}
		}

		public IEnumerator PreDownloadFile(AssetType type, int hash_index, int version, DownloadFileResult dr)
		{
			dr.percent = 0;
			dr.result = false;
			
			using (AssetBundleDownloader ad = new AssetBundleDownloader()) {
				var url = AssetManager.GetInstance().MakeURL(AssetManager.GetInstance().MakeAssetName(type, hash_index));
				var target_path = GetCacheRoot() + "/" + type.ToString() + "_" + hash_index;
				// Same flow as DownloadFile, but runs DoJob_PreDownload and has no unzip flag.
				yield return AssetManager.GetInstance().StartCoroutine(ad.DoJob_PreDownload(url, target_path, version, dr));
			}
		}

		public AssetBundle LoadFromFile(AssetType type, int hash_index)
		{
			// Looks in the cache root for a file named by the hash of the asset name; on failure
			// it logs an error and returns null.
			string path = GetCacheRoot () + "/" + EncryptUtil.ComputeHash (AssetManager.GetInstance ().MakeAssetName (type, hash_index));
			AssetBundle ab = AssetBundle.CreateFromFile (path);
			
			if (ab != null) {
				Debug.Log ("AssetBundle.CreateFromFile:" + type.ToString () + "_" + hash_index + ":" + path);
			} else {
				Debug.LogError ("AssetBundle.CreateFromFile Fail:" + type.ToString () + "_" + hash_index + ":" + path);
			}

			return ab;
		}
	}
}

/*
 * A persistent singleton that caches PictureData per file path and loads their textures one at a
 * time. It reads first from a copy under the temporary cache folder, otherwise downloads the
 * picture and saves the downloaded bytes there. PrepareSingleton must run before the static
 * GetPictureData calls, which read instance. Every 5 seconds, Update asks Unity to release unused
 * assets once more than 10 pictures have been swapped back to the default since the last release.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace TelteLor.UI {

public class PictureDataManager : MonoBehaviour {
	public static PictureDataManager instance;
	
	public Texture default_picture;
	bool is_loading = false;
	float next_check_time;

	Dictionary<string, PictureData> dicData = new Dictionary<string, PictureData>();
	
	// Use this for initialization
	void Awake () {
		GameObject.DontDestroyOnLoad(gameObject);
		next_check_time = Time.time + 5;
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if(Time.time >= next_check_time) {
			if(unloaded_picture_count > 10) {
				Resources.UnloadUnusedAssets();
				unloaded_picture_count = 0;
			}
			next_check_time = Time.time + 5;
		}
	}

	int unloaded_picture_count;
	
	public static void PrepareSingleton() {
		if(instance == null) {
			instance = new GameObject("PictureDataManager").AddComponent<PictureDataManager>();
			
			string temp_path =  Application.temporaryCachePath + "/picture";
			if(!Directory.Exists(temp_path)) {
				Directory.CreateDirectory(temp_path);
			}
		}
	}
	
	public bool IsLoading() {
		return is_loading;
	}
	
	public void AddUnloadedPictureCount() {
		++ unloaded_picture_count;
	}

	IEnumerator _LoadPicture(PictureData picData) {

		yield return new WaitForEndOfFrame();

		Texture2D tex = LoadTextureFromFile(picData.file_path);
		if(tex != null) {
			// Every exit path clears is_loading, which PictureData checks before it asks for
			// another load.
			is_loading = false;
			picData.OnLoad(tex);
			yield break;
		}

		using(WWW www = new WWW(picData.url)) {
			yield return www;
			
			// On failure the picture returns to Unload through OnLoadFail, so it can be requested
			// again after another visible delay.
			if(www.texture == null) {
				if(www.error != null)
					Debug.LogError(www.error);
				if(www.text != null)
					Debug.Log(www.text);
				Debug.LogError("load fail : " + picData.url);
				picData.OnLoadFail();
				is_loading = false;
				yield break;
			}
			
			picData.OnLoad(www.texture);
			SaveTextureToFile(picData.file_path, www.bytes);
			
			is_loading = false;
		}
	}
	
	public static string MakePictureFilePath(string p) {
		return Application.temporaryCachePath + "/picture/" + p;
	}
	
	Texture2D LoadTextureFromFile(string p) {
		string full_path = MakePictureFilePath(p);
		
		if(File.Exists(full_path) == false) {
			Debug.LogError("can't load texture from file (not exits):" + full_path);
			return null;
		}
		
		byte[] file_data = File.ReadAllBytes(full_path);
		
		// The 256 by 256 size is only a starting size; LoadImage resizes the texture to the
		// decoded image.
		Texture2D tex = new Texture2D(256, 256);
		if(!tex.LoadImage(file_data)) {
			Debug.LogError("can't load texture from file:" + full_path);
			return null;
		}
		
		if(Application.isEditor)
			Debug.Log(full_path);
		
		// The pixels are copied into a new texture with no mipmap chain, which is returned in
		// place of the decoded one.
		Texture2D copy = new Texture2D(tex.width, tex.height, tex.format, false);
		copy.SetPixels32(tex.GetPixels32(0));
		copy.Apply();
		
		return copy;
	}
	
	void SaveTextureToFile(string p, byte[] file_data) {
		
		string full_path = MakePictureFilePath(p);
		try {
			File.WriteAllBytes(full_path, file_data);
			
		} catch {
			Debug.LogError("picture save fail : " + full_path);
		}
	}

	public Coroutine LoadPicture(PictureData picData) {
		// Set before the coroutine starts, so IsLoading is already true for other pictures checked
		// later in the same frame.
		is_loading = true;
		picData.OnLoading();
		return StartCoroutine(_LoadPicture(picData));
	}

	public static PictureData GetPictureData(string uri, string file_path) {
		return GetPictureData(uri, file_path, instance.default_picture);
	}

	public static PictureData GetPictureData(string uri, string file_path, Texture defaultTexture) {

		// 예전에는 URI로 캐쉬 하였으나, 2014년 달력신고식 리소스"applicationCover.jpg"가 서로 다르게 2개 존재하고 URI가 이것을 갱신하지 않아서 file path를 키로 사용한다.
		PictureData picData;
		// Keyed by file_path, so a later call with the same path returns the first entry with its
		// original url and default texture.
		if(instance.dicData.TryGetValue(file_path, out picData)) {
			return picData;
		}


		picData = new PictureData(uri, file_path, defaultTexture);
		instance.dicData.Add(file_path, picData);
		
		return picData;
	}
	
}

} // TelteLor.UI

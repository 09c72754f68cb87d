/*
 * Binds a MeshSprite to a shared PictureData. Each Update reports whether the MeshRenderer is
 * enabled, which lets the data load or unload its texture, and copies the data's texture to the
 * sprite whenever its revision changes. The Setup overloads fetch the data from PictureDataManager
 * by file path, and StopUpate halts this until the next Setup.
 */
using UnityEngine;

namespace TelteLor.UI {
[RequireComponent(typeof(MeshSprite))]
public class PictureControl : MonoBehaviour {
	PictureData picData;
	MeshSprite ms;
	MeshRenderer mr;
	int revision_id = -1;
	bool update_state = true;

	void Start () {
	}
	
	void Update () {
		if(update_state)
			UpdatePicData();
	}

	public void StopUpate()
	{
		update_state = false;
	}
	
	public void Setup(PictureData p) {
		picData = p;
		// -1 matches no revision, since PictureData starts at 1 and only counts up, so the next
		// visible update applies the texture.
		revision_id = -1;
		update_state = true;

		UpdatePicData();
	}

	public void Setup(string picture_url, string file_path) {

		if(string.IsNullOrEmpty(picture_url) || string.IsNullOrEmpty(file_path))
			return;
		
		PictureData picData = PictureDataManager.GetPictureData(picture_url, file_path);
		if(picData != null) {
			Setup(picData);

		}
	}

	public void Setup(string picture_url, string file_path, float visible_delay_time) {

		if(string.IsNullOrEmpty(picture_url) || string.IsNullOrEmpty(file_path))
			return;
		
		PictureData picData = PictureDataManager.GetPictureData(picture_url, file_path, null);
		if(picData != null) {
			picData.visible_delay_time = visible_delay_time;
			Setup(picData);
		}
	}

	public void Setup_ForImage(string picture_url, string file_path) {

		if(string.IsNullOrEmpty(picture_url) || string.IsNullOrEmpty(file_path))
			return;
		
		PictureData picData = PictureDataManager.GetPictureData(picture_url, file_path, null);
		if(picData != null) {

			// Zero delay requests the load on the first visible frame in which the manager is
			// idle. The value is stored on the cached PictureData, so it applies to every control
			// that shares this file path.
			picData.visible_delay_time = 0;
			Setup(picData);
		}
	}

	public int GetRevisionID() {
		return revision_id;
	}

	void UpdatePicData() {
		if(picData == null)
			return;
		
		if(ms == null)
			ms = GetComponent<MeshSprite>();

		if(mr == null)
			mr = GetComponent<MeshRenderer>();
		
		if(mr != null && mr.enabled == false) {
			picData.OnInvisible(ms);
			return;
		}

		picData.OnVisible();

		if(picData.revision == revision_id)
			return;
		
		revision_id = picData.revision;
		
		if(picData.tex != null)
			ms.SetTexture(picData.tex);

	}
}

} // TelteLor.UI

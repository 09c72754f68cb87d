/*
 * Tracks one remote picture's texture and load state, and bumps revision whenever the texture is
 * replaced so that viewers know to reapply it. Visibility reports request a load after
 * visible_delay_time seconds of being seen, and swap back to the manager's default picture after
 * more than 3 seconds unseen.
 */
using UnityEngine;

namespace TelteLor.UI {
public class PictureData {
	public enum State {
		Unload,
		Loading,
		Load,
	}

	public int revision;
	public string file_path;
	public string url;
	public Texture tex;
	public State state;

	public float start_visible_time;
	public float last_visible_time;
	public float last_invisible_time;
	public float visible_delay_time = 3;

	public PictureData(string u, string fp, Texture t) {
		revision = 1;
		url = u;
		file_path = fp;
		tex = t;
		state = State.Unload;
		start_visible_time = 0;
	}
	
	public void OnLoading() {
		state = State.Loading;
	}
	
	public void OnLoad(Texture t) {
		state = State.Load;
		tex = t;
		++ revision;
	}

	public void OnUnload(Texture t) {
		state = State.Unload;
		tex = t;
		start_visible_time = 0;
		++ revision;
	}


	/// <summary>
	/// Revision is not bumped, so viewers keep the current texture, and the cleared timer makes a
	/// retry wait a full delay again.
	/// </summary>
	public void OnLoadFail() {
		state = State.Unload;
		start_visible_time = 0;
	}

	public void OnVisible() {
		last_visible_time = Time.time;
		last_invisible_time = 0;
		switch(state) {
		case State.Unload:
			if(start_visible_time == 0)
				start_visible_time = Time.time;
			// Zero marks the timer as unset. For example, if first seen at t=10 with a delay of 3,
			// a load is requested on the first visible frame at t of 13 or later in which the
			// manager has no load running.
			if( last_visible_time - start_visible_time >= visible_delay_time &&  PictureDataManager.instance.IsLoading() == false)
				PictureDataManager.instance.LoadPicture(this);
			break;
		case State.Loading:
			break;
		case State.Load:
			break;
		}
	}

	public void OnInvisible(MeshSprite ms) {
		if(state == State.Load) {
			if(last_invisible_time == 0)
				last_invisible_time = Time.time;
			if( Time.time - last_invisible_time > 3) {

				OnUnload(PictureDataManager.instance.default_picture);
				PictureDataManager.instance.AddUnloadedPictureCount();

				ms.SetTexture(PictureDataManager.instance.default_picture);
			}
		}
	}
}

} // TelteLor.UI

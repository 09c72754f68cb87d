/*
 * Keeps groups of UI objects posed a fixed distance in front of the camera. MainUI_Tracker is a
 * persistent singleton that collects its child groups at Start and forwards each camera update to
 * them. A group moves only while at least one of its direct children is active; it learns this
 * from a MainUI_Tracker_Source added to each child. When a child turns on, the group catches up in
 * LateUpdate to the last pose it was given.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.MainUI {
	public class MainUI_Tracker : MonoBehaviour {
		private MainUI_Tracker_Group[] groups;

		public static MainUI_Tracker instance;

		private void Awake() {
			instance = this;
			// Detached to the scene root so that DontDestroyOnLoad applies to this object and
			// keeps it across scene loads.
			transform.parent = null;
			DontDestroyOnLoad(gameObject);
		}

		private void Start() {
			Init();
		}

		private void Update() {}

		private void OnDestroy() {
			if (instance == this)
				instance = null;
		}

		public void Init() {
			if (Application.isPlaying) {
				transform.parent = null;
				groups = GetComponentsInChildren<MainUI_Tracker_Group>();
			}
		}

		public static void UpdateNow(Transform cam_tr) {
			if (instance != null)
				instance._UpdateNow(cam_tr);
		}

		public void _UpdateNow(Transform cam_tr) {
			// Until Init runs at Start, groups is null and updates are dropped.
			if (groups == null)
				return;

			foreach (MainUI_Tracker_Group g in groups)
				g._UpdateNow(cam_tr);
		}
	}

	public class MainUI_Tracker_Group : MonoBehaviour {
		private Transform tr;
		private int   enabled_count;
		private Vector3 target_tr;
		private Quaternion target_rot;

		private bool late_update_now = false;

		/// <summary>
		/// Sources whose objects are active; because it is a set, a repeated enable counts once.
		/// </summary>
		private HashSet<MainUI_Tracker_Source> enabled_set = new HashSet<MainUI_Tracker_Source>();

		private void Awake() {
			tr = transform;
		}

		private void Start() {
			Init();
		}

		private void Update() {}

		public void Init() {
			tr = transform;

			if (Application.isPlaying) {
				enabled_set.Clear();

				// Only direct children get a source. Adding one to an active child runs its
				// OnEnable right away, which registers it here.
				foreach (Transform t in tr) {
					t.gameObject.AddComponent<MainUI_Tracker_Source>();
				}
			}

			_UpdateNow(Camera.main.transform);
		}

		/// <summary>
		/// TransformPoint places the group this far along the camera's forward axis: 1 unit by
		/// default, and 0.7 while FieldControl.instance exists.
		/// </summary>
		Vector3 offset_pos       = new Vector3(0f,0f,1f);
		Vector3 offset_pos_field = new Vector3(0f,0f,0.7f);

		public void LateUpdate() {
			// Set by OnEnableChild, so a group that sat idle jumps to the last pose cached by
			// _UpdateNow.
			if (late_update_now) {
				if (enabled_set.Count > 0) {
					if (tr.position != target_tr)
						tr.position = target_tr;
					if (tr.rotation != target_rot)
						tr.rotation = target_rot;
				}

				late_update_now = false;
			}
		}

		public void _UpdateNow(Transform cam_tr) {
			if (tr == null)
				tr = transform;

			if (GarriNex.Field.FieldControl.instance != null) {
				target_tr = cam_tr.TransformPoint(offset_pos_field);
			} else {
				target_tr = cam_tr.TransformPoint(offset_pos);
			}
			target_rot = cam_tr.rotation;

			// The target is cached even when no child is active, so LateUpdate can use it later.
			if (enabled_set.Count <= 0)
				return;
			
			tr.position = target_tr;
			tr.rotation = target_rot;
		}

		public void OnEnableChild(MainUI_Tracker_Source s) {
			enabled_set.Add(s);
			late_update_now = true;
		}

		public void OnDisableChild(MainUI_Tracker_Source s) {
			enabled_set.Remove(s);
			if (enabled_count < 0)
				enabled_count = 0;
		}
	}

	public class MainUI_Tracker_Source : MonoBehaviour {
		private MainUI_Tracker_Group parent;

		private void OnEnable() {
			// Looks up the group on the parent once and reuses it for later enables and disables.
			if (parent == null)
				parent = transform.parent.GetComponent<MainUI_Tracker_Group>();
			parent.OnEnableChild(this);
		}

		private void OnDisable() {
			if (parent == null)
				parent = transform.parent.GetComponent<MainUI_Tracker_Group>();
			parent.OnDisableChild(this);
		}

		private void Start() {
		}

		private void Update() {
		}
	}
}

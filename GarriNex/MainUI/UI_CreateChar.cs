/*
 * Shows the character creation list, with one row per entry in char_infos and a single description
 * panel that moves under the selected row. The instance is created on first access from a
 * Resources prefab, attached to the camera and deactivated. Show hides the templates, builds the
 * rows and fades in. Hide destroys every class model and fades out, and the panel is deactivated
 * when the fade ends.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.MainUI
{
	using TelteLor.MiniJSON;
	using TelteLor.UI;
	using TelteLor.Scene;

	using GarriNex.SandBox;

	public class UI_CreateChar : ScrollBoardControl
	{
		public UI_CreateChar_Item item_source;
		public UI_CreateChar_Desc desc;

		public CharCreateInfo[] char_infos;

		AlphaFader alpha_fader;

		public override void Start() {
			base.Start();
		}

		void MakeCharList() {
			RemoveAllItems();
			var board_item_list = new List<UI_CreateChar_Item>();

			// Each row is cloned from the hidden template and parented under scroll_root before
			// PostBuildItemList runs.
			foreach( CharCreateInfo cci in char_infos ) {
				var item_result = UnityEngine.Object.Instantiate(item_source.gameObject) as UnityEngine.GameObject;
				item_result.SetActive(true);
				ChildAttachData.AttachToParent(scroll_root, item_result);

				var board_item = item_result.GetComponent<UI_CreateChar_Item>();
				board_item.owner = this;
				board_item.Setup(cci);
				board_item_list.Add(board_item);
			}
			this.items = board_item_list.ToArray();

			this.PostBuildItemList();
		}

		void MakeCharModels() {
		}

		/// <summary>
		/// Selects the first entry of char_infos, whatever class it holds.
		/// </summary>
		void SelectWarrior() {
			this.OnSelChanged(this.items[0]);
		}

	    protected override void OnSelChanged(ScrollBoardItem new_item) {
			if(this.selected_item) {
				this.selected_item.OnDeselected();
				(this.selected_item as UI_CreateChar_Item).DetachDesc();
			}

			new_item.OnSelected();
			this.selected_item = new_item;

			desc.gameObject.SetActive(true);
			ChildAttachData.AttachToParent(new_item.transform, desc.gameObject);
			desc.Setup((new_item as UI_CreateChar_Item).info);
			(new_item as UI_CreateChar_Item).AttachDesc(desc);

			// Restarting the fade from transparent replays it whenever the panel moves to another
			// row.
			desc.SetFadeOut();
			desc.FadeIn();

			this.force_scroll_to_item = new_item;
			this.force_scroll_to_top = true;
	    }

	    /// <summary>
	    /// Clicking the selected row again collapses it, hides the panel and leaves nothing
	    /// selected.
	    /// </summary>
	    protected override void OnSameSelClicked() {
			if(this.selected_item) {
				this.selected_item.OnDeselected();
				(selected_item as UI_CreateChar_Item).DetachDesc();
				desc.gameObject.SetActive(false);
				this.selected_item = null;
			}
	    }

		#region singleton
		static UI_CreateChar _instance;
	    public static UI_CreateChar instance { 
			get {
				if(_instance == null) {
					// If the loaded prefab has no UI_CreateChar component, _instance stays null
					// and the next access loads the prefab again.
					var prefab_obj = UnityEngine.Object.Instantiate(Resources.Load("ui/UI_CreateChar", typeof(GameObject))) as GameObject;
					_instance = prefab_obj.GetComponent<UI_CreateChar>();
					if(_instance != null) {
						MainUI_AttachData.AttachToCamera(_instance);
						prefab_obj.SetActive(true);
						_instance.SendMessage("InitSingleton");
					}
				}
				return _instance;
			}
	    }

		void InitSingleton() {
			this.alpha_fader = this.GetComponent<AlphaFader>();
			this.gameObject.SetActive(false);
		}
		#endregion

		public void Show() {
			this.gameObject.SetActive(true);
			alpha_fader.FadeIn();

			item_source.transform.parent = this.transform;
			item_source.gameObject.SetActive(false);

			desc.transform.parent = this.transform;
			desc.gameObject.SetActive(false);

			MakeCharModels();

			MakeCharList();
		}

		public void Hide() {
			// Models built when rows were selected are destroyed here, so reopening the list
			// builds them again on selection.
			foreach( var cci in char_infos ) {
				if (cci.model != null) {
					UnityEngine.Object.Destroy(cci.model.gameObject);
					cci.model = null;
				}
			}

			alpha_fader.FadeOut();
		}

		void OnFadeEnd(bool is_fade_out) {
			if(is_fade_out) {
				this.gameObject.SetActive(false);
			}
		}
	}
}

/*
 * Moves a UI object under a named group child of the global MainUI_Tracker and adds
 * MainUI_Tracker_Source to it. Recording the local transform also stores the current parent's name
 * as the target group.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	[ExecuteInEditMode()]
	public class MainUI_AttachData : TelteLor.Scene.ChildAttachData
	{
		// UI_Tracker prefab 내의 그룹이름으로 구분한다(_never, _innig, _always)
		public string target_group = "group_shared_never";	
		public void Attach()
		{
			// MainUI_Tracker.instance must already be set; MainControl.Awake publishes it.
			Transform t = MainUI_Tracker.instance.transform.Find(target_group);
			if(t==null)
			{
				Debug.LogError("can't find target group : "+target_group);
				return;
			}

			TelteLor.Scene.ChildAttachData.AttachToParent(t, this);
			this.gameObject.AddComponent<MainUI_Tracker_Source>();
		}

		public override void UpdateLocalTransform()
		{
			base.UpdateLocalTransform();
			target_group = this.transform.parent.gameObject.name;
		}
		
		public static void AttachToCamera(Component c)
		{
			// Components without MainUI_AttachData are ignored.
			MainUI_AttachData attach_ui_data = c.GetComponent<MainUI_AttachData>();
			if(attach_ui_data!=null)
			{
				attach_ui_data.Attach();
			}
		}
	}
}

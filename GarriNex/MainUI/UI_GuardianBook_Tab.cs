/*
 * Tab button that switches its frame texture and title colour between a selected and an unselected
 * look.
 */
using UnityEngine;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_GuardianBook_Tab : ButtonControl
	{
		public FrameBoard image;
		public Texture[] texs;
		public int index;
		public TextLabel title;

		public UI_GuardianBook_Tab(){
		}
		
		/// <summary>
		/// texs needs at least two entries: index 0 is the selected texture and index 1 the
		/// unselected one.
		/// </summary>
		public void SetSelect(bool b){
			if(b){
				image.SetTexture(texs[0]);
				title.SetColor(Color.white);
			}else{
				image.SetTexture(texs[1]);
				title.SetColor(new Color(0.3921f, 0.3294f, 0.3215f));
			}
		}
	}
}

/*
 * A button holding a board, wait and search roots, a wait-time label and two board textures.
 */
using TelteLor.UI;
using UnityEngine;
using GarriNex.MainUI;

namespace GarriNex.MainUI
{
	public class UI_Co_op_SearchButton : ButtonControl
	{
		public FrameBoard board;
		
		public Transform wait_root;
		public Transform search_root;
		
		public TextLabel wait_time;
		
		public UnityEngine.Texture board_search;
		public UnityEngine.Texture board_wait;
	}
}

/*
 * Moves a tip marker over a target each frame and shows one of four text boards, chosen by the
 * screen quadrant the target falls in. Setup sets the target and text and hides the boards. Init
 * must run first, because Update relies on the cached transform and the label start positions it
 * saves.
 */
using UnityEngine;

using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_Tutorial_TipGuide : MonoBehaviour {
		public Transform[] board_roots; 
		public FrameBoard[] boards; 
		public TextLabel[] texs; 

		Transform tr; 
		Transform target_tr;
		Collider target_col;
	
		private float depth; 
		private Vector3[] init_pos = new Vector3[4];

		bool use_touch_tip_string = false;

		int last_sc_index = -1;

		public void Init()
		{
			tr = this.transform; 
			for(int i = 0 ; i < texs.Length;i++)
			{
				init_pos[i] = texs[i].transform.localPosition; 
			}
		}
	
		// Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () { 
			
			if(target_col == null && target_tr == null)
				return; 

			Vector3 tr_pos = Vector3.zero;


			Vector3 cur_tr_pos = Camera.main.WorldToScreenPoint(tr.position);
			
			if(target_col != null)
			{
				tr_pos = Camera.main.WorldToScreenPoint(target_col.bounds.center);
			}
			else if(target_tr != null)
			{
				tr_pos = Camera.main.WorldToScreenPoint(target_tr.position);
			}
			
			// Keeps the marker's own screen depth, so only its x and y follow the target.
			tr_pos.z = cur_tr_pos.z;
			
			this.tr.position = Camera.main.ScreenToWorldPoint(tr_pos);
			
			// 화면 가운데 위치에 대한 비교

			int x = 0; 
			int y = 0;

			if(tr_pos.x > Screen.width/2f)
				x = 1;

			if(tr_pos.y > Screen.height/2f)
				y = 1;

			// The quadrants map to 0 bottom-left, 1 bottom-right, 2 top-left and 3 top-right. For
			// example, a point at (800, 200) on a 1024×768 screen gives x=1 and y=0, so the index
			// is 1.
			int index = x + y * 2; 

			if(last_sc_index != index && use_touch_tip_string)
			{	
				for(int i = 0; i < 4; i++)
				{
					board_roots[i].gameObject.SetActive(i == index);
				}
				last_sc_index = index; 
			}


			// board root tr의 활성화 여부에 따라 텍스트의 시작 지점을 조정해 준다. 
			if(last_sc_index == 3 || last_sc_index == 1)
			{
				// Boards 1 and 3 sit on the right half, so their label is shifted left from its
				// Init position by its measured width times its scale.
				Vector3 texStart = texs[last_sc_index].GetTotalBegin(); 
				Vector3 texEnd = texs[last_sc_index].GetTotalEnd(); 
				Vector3 offset = texEnd - texStart; 

				Transform textTr = texs[last_sc_index].transform; 
				textTr.localPosition = init_pos[last_sc_index] + new Vector3(-offset.x * textTr.localScale.x,0,0);
			}
		}

		public void Setup(Transform t, string text)
		{
			target_tr = t;
			target_col = null; 

			use_touch_tip_string = !string.IsNullOrEmpty(text);

			if(use_touch_tip_string)
			{
				TextLabel.TextBlock[] blocks = UI_Tutorial.instance.MakeTextBlocks(text);
				foreach(TextLabel tex in texs)
				{
					tex.SetTextBlocks(blocks);
				}
			}
			

			
			foreach(Transform boardRoot in board_roots)
			{
				boardRoot.gameObject.SetActive(false);
			}
			// Resetting to -1 forces the next Update to activate the board for the current
			// quadrant.
			last_sc_index = -1;
		}

		public void Setup(Collider c, string text)
		{
			target_col = c;
			target_tr = null; 

			use_touch_tip_string = !string.IsNullOrEmpty(text);

			if(use_touch_tip_string)
			{
				TextLabel.TextBlock[] blocks = UI_Tutorial.instance.MakeTextBlocks(text);
				foreach(TextLabel tex in texs)
				{
					tex.SetTextBlocks(blocks);
				}
			}
			

			foreach(Transform boardRoot in board_roots)
			{
				boardRoot.gameObject.SetActive(false);
			}
			last_sc_index = -1;
		}
	}
}

/*
 * A fading detail panel for a co-op slot, holding the loading indicator, the info sections, face
 * pictures, the top-player and own name, rank and damage labels, reward slots and buttons. The
 * item field links the panel back to a UI_Co_op_ItemSlot and is hidden from the inspector, so it
 * is set from code, not in the editor.
 */
using UnityEngine;
using TelteLor.UI;

using GarriNex.MainUI;
using GarriNex.SandBox;


namespace GarriNex.MainUI
{
	public class UI_Co_op_ItemSlot_Desc : AlphaFader
	{
		public Transform loading;
		public Transform part_base_info;
		public Transform part_dealt_damage;
		public Transform part_reward_info;
		public Transform part_my_info;
		public Transform part_top_player;
		
		[HideInInspector]
		public UI_Co_op_ItemSlot item;
		
		public MeshSprite icon_best_reward_base;
		public MeshSprite icon_best_reward;
		
		public ButtonControl btn_disabled;
		public ButtonControl btn_select;
		
		public PictureControl top_face;
		public PictureControl my_face;
		
		public PictureControl[] other_face;
		
		public TextLabel text_top_player_name;
		public NumberTextLabel text_top_player_dealt;
		
		public TextLabel text_my_rank;
		public TextLabel text_my_name;
		public NumberTextLabel text_my_dealt;
		
		public TextLabel text_others;
		
		public UI_ItemSlot[] reward_slot;
		
		public ButtonControl btn_enter;
		public ButtonControl btn_get_reward;
		
		public FrameBoard board;
		
		public void SetDetailInfo()
		{
		}
	}
}

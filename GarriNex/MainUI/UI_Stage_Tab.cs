/*
 * Styles a tab button. Selected tabs use board_texs[1] and a white title; unselected tabs use
 * board_texs[0] and a gray-brown title. The texture goes to frame_board when it is set and to
 * board otherwise, so board_texs needs at least two entries.
 */
using UnityEngine;

using TelteLor.UI;

namespace GarriNex.MainUI
{
public class UI_Stage_Tab : TelteLor.UI.ButtonControl
{
	public MeshSprite	board;
	public FrameBoard	frame_board;
	public TextLabel	txt_title;
	
	public Texture[] board_texs;
	
	public int	tab_index;
	
	public void SetSelect( bool b )
	{
		if( b )
		{
		if( frame_board != null )
			frame_board.SetTexture( board_texs[1] );
		else
			board.SetTexture( board_texs[1] );
			
			if( txt_title != null )
			txt_title.SetColor( Color.white );
		}
		else
		{
		if( frame_board != null )
			frame_board.SetTexture( board_texs[0] );
		else
			board.SetTexture( board_texs[0] );
			
			if( txt_title != null )
			txt_title.SetColor( new Color( 0.3921f, 0.3294f, 0.3215f ) );
		}
		
	}
}
}

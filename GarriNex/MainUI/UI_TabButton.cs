/*
 * Tab button whose SetCheck switches the board's look: checked shows tap02_select with render
 * queue offset 2, and unchecked shows tap02 with offset 0.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
    public class UI_TabButton : TelteLor.UI.ButtonControl
    {
        public TelteLor.UI.MeshSprite board;
        public int index;

        public Texture tap02_select;
        public Texture tap02;

        public void SetCheck(bool bCheck)
        {
            if (bCheck)
            {
                board.SetTexture(tap02_select);
                board.render_queue_offset = 2;
            }
            else
            {
                board.SetTexture(tap02);
                board.render_queue_offset = 0;
            }
        }
    }
}

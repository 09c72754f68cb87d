/*
 * Tooltip for a status icon. Show fills in the name and tip text from the icon's effect, lines the
 * arrow up with the icon and fades in; Hide deactivates it at once without fading.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.Field
{
    /// <summary>
    /// 버프/디버프 아이콘의 툴팁
    /// </summary>
    public class UI_Status_Desc : AlphaFader
    {
        public TextLabel            tip_desc;
        public TextLabel            tip_name;
        public MeshSprite           tip_arrow;

        public void Show( UI_StatusIcon icon )
        {
            // A null icon or an empty slot leaves the tooltip unchanged.
            if( icon == null )
            {
                return;
            }

            if( icon.GetStatusEffect() == null )
            {
                return;
            }

            StatusEffectResult se = icon.GetStatusEffect();

            tip_name.SetText( se.GetName() );
            tip_desc.SetText( se.GetTipText() );

            // 툴팁 이미지 위치 조정
            Vector3 icon_pos_screen = Camera.main.WorldToScreenPoint( icon.transform.position );
            Vector3 tip_arrow_pos_screen = Camera.main.WorldToScreenPoint( tip_arrow.transform.position );

            tip_arrow.transform.position = Camera.main.ScreenToWorldPoint(
                new Vector3( icon_pos_screen.x, tip_arrow_pos_screen.y, tip_arrow_pos_screen.z ) );

            // 보여주자
            gameObject.SetActive( true );
            SetFadeOut();
            FadeIn();
        }

        public void Hide()
        {
            gameObject.SetActive( false );
        }
    }
}

/*
 * Shows one status effect slot. Setup stores the effect and either hides the icon and the optional
 * turn label for a null effect, or shows the effect's icon and its remaining turns.
 * GetStatusEffect hands the stored effect to the tooltip.
 */
using UnityEngine;

using TelteLor.UI;

using GarriNex.SandBox;

namespace GarriNex.Field
{
    /// <summary>
    /// 버프/디버프의 인터페이스를 담당하는 UI 객체
    /// </summary>
    public class UI_StatusIcon : MonoBehaviour
    {
        // 버프 이미지
        public MeshSprite           icon;
        // 남은 턴
        public TextLabel            remain_turn;
        // 클릭 처리용
        public Collider             col;

        // 스테이터스
        private StatusEffectResult  status_effect;
        
        // implementation =======================
        public StatusEffectResult GetStatusEffect()
        {
            return status_effect;
        }

        void Start()
        {

        }

        void Update()
        {

        }

        // Public
        public void Setup( StatusEffectResult status )
        {
            status_effect = status;

            // null 이면 공석
            if( status == null )
            {
                icon.gameObject.SetActive( false );
                // remain_turn may be unassigned, so it is checked in both branches.
                if(remain_turn != null)
                    remain_turn.gameObject.SetActive( false );
            }
            else
            {
                icon.gameObject.SetActive( true );
                icon.SetTexture( status_effect.GetIconTexture(), TelteLor.Scene.AssetType.etc );

                if( remain_turn != null )
                {
                    remain_turn.gameObject.SetActive( true );
                    // Remaining turns are persistence halved and rounded up, e.g. 5 gives 3 and 4
                    // gives 2.
                    int turn = (int)Mathf.Ceil( status.persistence / 2.0f );
                    remain_turn.SetText( turn.ToString() );
                }
            }
        }
    }
}

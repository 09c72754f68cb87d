/*
 * Pooled pop-up for a newly applied status effect, driven by a small state machine in Update.
 * Setup places it in a row by index, moves the pivot to one side and sets a staggered start time.
 * MoveTo slides the pivot to the origin, Stay holds it for 1.6 seconds, and FadeOut hides the icon
 * and fades out. The finished fade-out despawns it to the pool, and despawning ends its alpha
 * fading.
 */
using UnityEngine;

using TelteLor.UI;
using TelteLor.Scene;

using GarriNex.SandBox;

namespace GarriNex.Field
{
    /// <summary>
    /// 버프/디버프 아이콘
    /// </summary>
    public class UI_StatusIcon_Effect : AlphaFader
    {
        // 버프 이미지
        public MeshSprite           icon;
        // 배경
        public MeshSprite           board;
        // Title
        public TextLabel            txt_name;

        // 고정 위치
        public Transform            pivot;

        // 왼쪽 영웅이다
        public bool                 left_side;

        // 순서
        Step                        step;
        float                       step_end_time;
        /// <summary>
        /// MoveTo waits until this time, so rows with a higher index start later.
        /// </summary>
        float                       unlock_time;
        Vector3                     target_pos;

        // ============================
        public enum Step
        {
            MoveTo,
            Stay,
            FadeOut,
        }

        // ============================

        // Item Pool 에서 Despawn 되면
        void OnPool_Despawn()
        {
            // Fade 종료해서 스프라이트 매니저에게서 뺀다.
            RenderBase.EndAlphaFading( this.transform );
        }

        public override void Update()
        {
            base.Update();

            if( step == Step.MoveTo )
            {
                // 대기 중
                if( Time.time >= unlock_time )
                {
                    // 이동 중
                    if( pivot.localPosition != target_pos )
                    {
                        // Speed scales with the remaining distance, with a floor of 0.01 per
                        // frame; e.g. 0.332 away at 0.016 s per frame moves about 0.053.
                        // MoveTowards never overshoots, so the pivot lands on target_pos and the
                        // step switches to Stay.
                        float move_len = (target_pos - pivot.localPosition).magnitude * Time.deltaTime * 10.0f;
                        if( move_len < 0.01f )
                        {
                            move_len = 0.01f;
                        }

                        pivot.localPosition = Vector3.MoveTowards( pivot.localPosition, target_pos, move_len );
                    }
                    // 도착
                    else
                    {
                        step = Step.Stay;
                        step_end_time = Time.time + 1.6f;
                    }
                }
            }
            else if( step == Step.Stay )
            {
                if( Time.time >= step_end_time )
                {
                    step = Step.FadeOut;
                    icon.gameObject.SetActive( false );

                    // The colour fields inherited from the fader are reset to white before the
                    // fade-out starts.
                    target_color = Color.white;
                    cur_color = Color.white;

                    FadeOut();
                }
            }
        }

        /// <summary>
        /// Rows stack downward by index, e.g. index 2 sits at y = 2 × -0.04942699, about -0.0989.
        /// </summary>
        public void Setup( StatusEffectResult se, int index )
        {                      
            // 액티브 인덱스에 따라 Y 위치 조정.
            transform.localPosition = new Vector3( 0, index * -0.04942699f, 0 );

            // ready
            target_pos = Vector3.zero;
            // Left-side heroes start the pivot at negative x and slide right; others start at
            // positive x and slide left toward target_pos.
            pivot.localPosition = left_side ? new Vector3( -0.3320799f, 0, 0 ) : new Vector3( 0.3320799f, 0, 0 );

            txt_name.SetText( se.GetName() );
            icon.SetTexture( se.GetIconTexture(), AssetType.etc );
            icon.gameObject.SetActive( true );
            board.SetTexture( se.GetBackTexture(), AssetType.etc );

            // Each row waits 0.1 s per index before moving, e.g. index 3 starts 0.3 s later.
            unlock_time = Time.time + index * 0.1f;
            step = Step.MoveTo;
        }
        
        // Fade 처리
        void OnFadeEnd( bool is_fade_out )
        {
            // 페이드 끝
            if( is_fade_out )
            {
                Pool.Despawn( transform );
            }

        }
    }

}

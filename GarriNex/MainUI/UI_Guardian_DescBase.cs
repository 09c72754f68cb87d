/*
 * Fills a description panel for a guardian-box item and resizes its background board to fit.
 * Setup(item, showtype) picks the regular or material menu, then calls the virtual Setup,
 * RefreshDesc and RefreshBoardSize in that order. Subclasses override these three steps for each
 * kind of item. The board always grows from the size captured in Awake, so repeated refreshes
 * never stack. The resulting scroll_height is read back through GetDescScrollHeight and drawn as a
 * red editor gizmo.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_Guardian_DescBase : AlphaFader
    {
        public ScrollBoardControl scroll_owner;

        // 설명 리스트 컨트롤을 위한 정보
        public FrameBoard board;
        /// <summary>
        /// Board size captured in Awake before any resize; RefreshBoardSize always adds to this
        /// value, not to the current size.
        /// </summary>
        protected Vector2 org_board_size = new Vector2();
        public float ref_line_height;
        public float ref_line_scroll_height;

        public TextLabel txt_name;
        public TextLabel txt_quality;

        public TextLabel txt_desc;
        
        /// <summary>
        /// Scroll height with no extra lines; RefreshBoardSize adds ref_line_scroll_height for each
        /// extra line.
        /// </summary>
        public float org_scroll_height;
        public Transform root_menu;
        public Transform root_material_menu;
        

        protected UI_Guardian_BoardV2.ShowType show_type;                       // 현재 누구를 위해 show_type을 설정할지 정보로 가지고 있는다.


        /// <summary>
        /// Extra text lines beyond the board's base layout. The base code never assigns it, so it
        /// stays 0 unless a subclass sets it. UI_Guardian_Desc_Guardian resets it to 0.
        /// </summary>
        protected int additional_line_count;
		protected UI_Guardian_Item desc_target_slot;

        /// <summary>
        /// Set only by RefreshBoardSize, so it reads 0 until that has run once.
        /// </summary>
        protected float scroll_height;

        /// <summary>
        /// Reads activeSelf, so it reflects the toggling done in Setup(item, showtype) even while a
        /// parent object is inactive.
        /// </summary>
        protected bool IsMaterialMenu
        {
            get { return root_material_menu.gameObject.activeSelf; }
        }
        private void Awake()
        {
            base.Awake();

            org_board_size.x = board.size.x;
            org_board_size.y = board.size.y;
        }
        
        public void Setup(UI_Guardian_Item item, UI_Guardian_BoardV2.ShowType showtype)
        {
            desc_target_slot = item;
            show_type = showtype;
            // Only ShowType.Menu shows the regular menu. Every other show type shows the
            // material-selection menu.
            if (showtype == UI_Guardian_BoardV2.ShowType.Menu)
            {
                root_menu.gameObject.SetActive(true);
                root_material_menu.gameObject.SetActive(false);
            }
            else
            {
                root_menu.gameObject.SetActive(false);
                root_material_menu.gameObject.SetActive(true);
            }

            // The menu roots must be toggled before this call, because subclass Setup overrides
            // branch on IsMaterialMenu.
            Setup();
            RefreshDesc();
            RefreshBoardSize();
        }

		public virtual void Setup()
		{
            GameItem stone = desc_target_slot.GetGuardianStone();
            if (stone != null)
            {
                txt_name.SetText(stone.GetName());
                txt_desc.SetText(stone.GetDesc());
                if(txt_quality != null)
                {
                    txt_quality.SetText(GameItem.GetItemQualityName(stone.GetQuality()));
                }
            }
        }

        public virtual void RefreshDesc()
        {
            GameItem stone = desc_target_slot.GetGuardianStone();
            if (stone != null)
            {
                txt_desc.SetText(stone.GetDesc());
            }
        }

        /// <summary>
        /// Example: original board 300x200, ref_line_height 20 and 3 extra lines give a 300x260
        /// board. With org_scroll_height 150 and ref_line_scroll_height 10, scroll_height becomes
        /// 180.
        /// </summary>
        public virtual void RefreshBoardSize()
        {
            float extent_height = additional_line_count * ref_line_height;
            Vector2 extent_vec = new Vector2(org_board_size.x, org_board_size.y + extent_height);

            board.SetSize(extent_vec);

            scroll_height = org_scroll_height + additional_line_count * ref_line_scroll_height;
        }

        public virtual float GetDescScrollHeight()
        {
            return scroll_height;
        }

        /// <summary>
        /// Only a fade-out deactivates the object; a fade-in leaves it as it is.
        /// </summary>
        public virtual void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Editor aid: a white line marks the local origin and a red line marks scroll_height below
        /// it, both spanning x from -0.2 to 2.5 in local space.
        /// </summary>
        public void OnDrawGizmos()
        {
            Vector3 start_pos = new Vector3(-0.2f, 0f, 0f);
            Vector3 end_pos = new Vector3(2.5f, 0f, 0f);

            Vector3 start_scroll_pos = new Vector3(-0.2f, -1f * scroll_height, 0f);
            Vector3 end_scroll_pos = new Vector3(2.5f, -1f * scroll_height, 0f);

            Gizmos.color = Color.white;
            Gizmos.DrawLine(this.transform.TransformPoint(start_pos), this.transform.TransformPoint(end_pos));

            Gizmos.color = Color.red;
            Gizmos.DrawLine(this.transform.TransformPoint(start_scroll_pos), this.transform.TransformPoint(end_scroll_pos));
        }   
    }
}

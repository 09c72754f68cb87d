/*
 * One talent slot. It holds the passive skill it shows, shrinks while pressed, toggles a selection
 * sprite and an optional downward connector line, and plays an upgrade effect. The board calls
 * OnDown, OnUp, OnSelected and OnDeselected from its touch handling. Setup stores the skill, and
 * RefreshData also runs every frame from Update.
 */
using UnityEngine;

using GarriNex.SandBox;
using GarriNex.Effect;
using TelteLor.UI;
using TelteLor.Audio;

namespace GarriNex.MainUI
{
    public class UI_Training_Talent_Item : MonoBehaviour
    {
        public UI_Training_Talent_Row owner;

        public new Collider col;

        public Transform scale_pivot;
        public MeshSprite board;
        public MeshSprite icon;
        public MeshSprite select;
        public TextLabel level;
        public TextLabel talent_name;

        public UI_Training_Talent_Item_Line line_down;
        public UI_Training_Talent_Item_Line line_right;

        public Texture frame_skill;
        public Texture frame_lock;

        /// <summary>
        /// Scale captured in Awake; both pressing and releasing start from it.
        /// </summary>
        Vector3 or_scale;

        bool locked;

        SkillPassive pc_skill;

        public SkillPassive GetSkill()
        {
            return pc_skill;
        }

        void Awake()
        {
            or_scale = scale_pivot.localScale;
        }

        void Start()
        {
        }

        void Update()
        {
            RefreshData();
        }

        public void Setup(SkillPassive ps)
        {
            pc_skill = ps;
            RefreshData();
        }

        void RefreshData()
        {
        }

        public void OnDown()
        {
            if (IsLocked())
                return;

            // Shrinks to 95% of the original scale, for example from 1.0 to 0.95.
            scale_pivot.localScale = or_scale * 0.95f;

            SoundEffectModule.PlayFromResources("audio_common/battle@skill_button_touch", 0f);
        }

        public void OnUp()
        {
            // Has no lock check; on a locked slot the scale is already the original.
            scale_pivot.localScale = or_scale;
        }

        public void OnSelected()
        {
            select.gameObject.SetActive(true);
        }

        public void OnDeselected()
        {
            select.gameObject.SetActive(false);
        }

        public void ShowDownLine(bool b)
        {
            // A slot without a down line ignores this call.
            if (line_down != null)
                line_down.gameObject.SetActive(b);
        }

        public bool IsLocked()
        {
            return locked;
        }

        public void StartEffect()
        {
            // The effect is parented to the scale pivot, and a floating text spawns at the pivot's
            // world position.
            Effect_BasicParam.Spawn("ui_skill_upgrade", TelteLor.Scene.AssetType.etc, scale_pivot, scale_pivot);
            GarriNex.Field.UI_Damage.Spawn_SkillGarriNex(scale_pivot.position);
        }
    }
}

/*
 * Displays one guardian's icon, type frame and grade stars in the skill selection UI, and toggles
 * a passive buff effect for it. Setup fills every visual and turns all effects off, while
 * SetupForCinema sets only the guardian, hides the name and sets the stars. CheckBuffState later
 * decides whether the buff effect is shown.
 */
using UnityEngine;
using TelteLor.UI;

namespace GarriNex.Field
{
    public class UI_SelectSkill_GuardianInfo : MonoBehaviour
    {
        public MeshSprite icon;
        public MeshSprite type_icon;
        public MeshSpriteArray star;
        public TextLabel txt_name;
        public GameObject effect_passive_buff;
        public GameObject effect_series_star;
        public GameObject effect_series_moon;
        public GameObject effect_series_sun;
        public GameObject effect_week;

        [HideInInspector]
        public GarriNex.SandBox.Guardian guardian;

        void Start()
        {
        }

        void Update()
        {
        }

        public void Setup(GarriNex.SandBox.Guardian g)
        {
            // Kept so that CheckBuffState can compare this guardian's type.
            guardian = g;
            icon.SetTexture(guardian.GetIconTexturePath());
            type_icon.SetTexture(GarriNex.SandBox.Guardian.GetGuardianTypeFrame(guardian.GetGuardianType()));
            txt_name.gameObject.SetActive(false);
            star.Setup(g.GetGrade());

            effect_passive_buff.gameObject.SetActive(false);
            effect_series_star.gameObject.SetActive(false);
            effect_series_moon.gameObject.SetActive(false);
            effect_series_sun.gameObject.SetActive(false);
            effect_week.gameObject.SetActive(false);
        }

        public void SetupForCinema(GarriNex.SandBox.Guardian g)
        {
            guardian = g;
            txt_name.gameObject.SetActive(false);
            star.Setup(g.GetGrade());
        }

        /// <summary>
        /// Shows the buff effect when leader is true, or when guardian_type is nonzero and equals
        /// this guardian's type, so 0 never matches. If no guardian has been set up, the effect is
        /// hidden.
        /// </summary>
        public void CheckBuffState(bool leader, int guardian_type)
        {
            if (guardian != null)
            {
                if (leader == true)
                {
                    effect_passive_buff.SetActive(true);
                }
                else if (guardian_type != 0 && guardian.GetGuardianType() == guardian_type)
                {
                    effect_passive_buff.SetActive(true);
                }
                else
                {
                    effect_passive_buff.SetActive(false);
                }
            }
            else
            {
                effect_passive_buff.SetActive(false);
            }
        }
    }
}

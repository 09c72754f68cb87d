/*
 * Keeps the attack total for one block color during a turn. Show resets it to zero, AddAttack adds
 * to it, and AddCombo doubles it and starts a short scale pulse that Update plays out. Hide fades
 * the slot out, and OnFadeEnd then deactivates it.
 */
using UnityEngine;

namespace GarriNex.TimeKiller
{
    public class TK_AttackSlot : TK_Block
    {
        public TelteLor.UI.NumberTextLabel	attack_label;
        public Transform					combo_scale_root;
		
		int attack;

		float combo_effect_time = 0f;
		public float combo_duration = 0.1f;
		public float combo_scale = 0.2f;

		public void Show(int color)
		{
			attack = 0;
			attack_label.SetValueNow(attack);
			SetColor(color);
			gameObject.SetActive(true);
			tr = transform;
		}

		public void AddAttack(int a)
		{
			attack += a;
			attack_label.SetValue(attack, 20);
		}

		public void AddCombo()
		{
			attack *= 2;
			attack_label.SetValue(attack, 10);
			combo_effect_time = combo_duration;
		}

		public void Hide()
		{
			TelteLor.UI.AlphaFader af = GetComponent<TelteLor.UI.AlphaFader>();
			af.SetFadeIn();
			af.FadeOut();
		}

		public override void OnFadeEnd (bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}

		public override void Update ()
		{
			if (combo_effect_time > 0f)
			{
				// Progress runs from 0 to 1 as the timer drains, so the sine peaks halfway
				// through: with the defaults 0.1 and 0.2, the scale reaches 1.2 at 0.05 s and
				// falls back toward 1.
				float cs = 1f + combo_scale * Mathf.Sin((1f - combo_effect_time / combo_duration) * Mathf.PI);
				combo_scale_root.localScale = new Vector3(cs, cs, 0f);
				combo_effect_time -= Time.deltaTime;
				if (combo_effect_time <= 0f)
				{
					// The last frame's sine value rarely lands on exactly 1, so the scale is reset
					// here.
					combo_scale_root.localScale = Vector3.one;
				}
			}
		}

		public int GetAttack()
		{
			return attack;
		}
    }
}

/*
 * Animates a displayed number toward a target over several frames. SetValue sets the target and a
 * speed, and Update steps cur_value and rewrites the TextLabel with thousands grouping until the
 * value reaches the target.
 */
using UnityEngine;

namespace TelteLor.UI {
[RequireComponent(typeof(TextLabel))]
public class NumberTextLabel : MonoBehaviour {
	TextLabel ds_text;
	long cur_value = -1;
	long target_value = -1;
	long ani_speed;

	void Awake() {
		ds_text = GetComponent<TextLabel>();
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if(target_value != cur_value) {
			// The step is speed times frame time, truncated toward zero, but always at least one
			// unit in the speed's direction; any overshoot is clamped onto the target.
			long diff = (long)( ani_speed * Time.deltaTime);
			if(diff == 0) {
				if(ani_speed < 0)
					diff = -1;
				else
					diff = 1;
			}
				
			cur_value += diff;
			
			if(diff > 0 && cur_value > target_value)
				cur_value = target_value;
			else if(diff < 0 && cur_value < target_value)
				cur_value = target_value;
			
			ds_text.SetText(cur_value.ToString("N0"));
		}
	}
	
	public void SetValue(long v) {
		target_value = v;
		// The speed is three times the remaining distance per second. For example, 0 to 300 gives
		// 900, about 15 per frame at 60 fps, so the count finishes in roughly a third of a second.
		ani_speed = (target_value - cur_value) * 3;
	}

	public void SetValue(long v, long speed_multi) {
		target_value = v;
		ani_speed = (target_value - cur_value) *  speed_multi;
	} 

	public void SetValueNow(long v) {
		cur_value = target_value = v;
		ds_text = GetComponent<TextLabel>();
		ds_text.SetText(cur_value.ToString("N0"));
	}

	public void SetValue_StartEnd(long s, long t) {
		SetValueNow(s);
		SetValue(t);
	}

	public bool IsAniEnd() {
		return target_value == cur_value;
	}

	public long GetCurValue() {
		return cur_value;
	}
};

} // TelteLor.UI

/*
 * Turns the direct children of this object on or off depending on whether its world position lies
 * inside the stage UI clipper. It rechecks only when the transform has moved, and toggles only
 * when visibility flips.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	/// <summary>
	/// 自分以下のUI部品について、画面内にあるかをチェックして、GameObject.SetActive()する
	/// </summary>
	public class UI_Stage_Normal_CullChild : MonoBehaviour
	{
		Transform tr;
		bool visible = true;

		void Start()
		{
			tr = transform;
		}

		void Update()
		{
			if (tr.hasChanged) {
				// Clearing the flag means the next check happens only after the transform moves
				// again.
				tr.hasChanged = false;
				if (UI_Stage_Normal.instance.clipper.IsPositionInside(tr.position)) {
					if (visible == false) {
						foreach (Transform t in tr) {
							t.gameObject.SetActive(true);
						}
						visible = true;
					}
				}
				else {
					if (visible == true) {
						foreach (Transform t in tr) {
							t.gameObject.SetActive(false);
						}
						visible = false;
					}
				}
			}
		}

	}
}

/*
 * In edit mode only, moves the object to x = step*width whenever step changes; for example, step 2
 * with width 30 gives x = 60.
 */
using UnityEngine;

namespace GarriNex
{
	namespace Field
	{
		[ExecuteInEditMode]
		public class FieldBgModel : MonoBehaviour
		{
			public	float	width;
			public	float	step = 1.0f;
			float	last_step;

			void	Start () {
			}
			
			void	Update () {
				if( !Application.isPlaying ) {
					if( last_step != step ) {
						transform.localPosition = new Vector3( step * width , 0 , 0 );
						last_step = step;
					}
				}
			}
		}
	}
}

/*
 * Scrolls mat's main texture offset by speed per second, and wraps each component by one when it
 * passes 1 or drops below 0. For example, 1.02 becomes 0.02.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	public class MaterialOffsetAnimation : MonoBehaviour {
	
		public	Material	mat;
		public	Vector2		speed;
	
		// Use this for initialization
		void Start () {
		
		}
	
		// Update is called once per frame
		void Update () {
			if( mat == null )
			{
				return;
			}
		
			Vector2	t =	mat.mainTextureOffset + speed * Time.deltaTime;
		
			mat.mainTextureOffset += speed * Time.deltaTime;
			if( t.x > 1.0f )
			{
				t.x--;
			}
			if( t.y > 1.0f )
			{
				t.y--;
			}
			if( t.x < 0.0f )
			{
				t.x++;
			}
			if( t.y < 0.0f )
			{
				t.y++;
			}
			mat.mainTextureOffset = t;
		}
	}
}

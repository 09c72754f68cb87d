using UnityEngine;
namespace TelteLor.Scene
{
	/// <summary>
	/// Scrolls the shared material of a given renderer, which moves every object using that
	/// material.
	/// </summary>
	public class MaterialOffsetAnimation2 : MonoBehaviour {
	
		// MaterialOffsetAnimation가 아마 안될건데.. (sharedMaterial은 복사가 안되니까 이렇게 하자
		public	Renderer	renderer;
		public	Vector2		speed;
		// Use this for initialization
		void Start () {
		
		}
	
		// Update is called once per frame
		void Update () {
			if( renderer == null )
			{
				return;
			}
		
			// Changes to the shared material are not undone on exit.
			Material	mat = renderer.sharedMaterial;
			if ( mat == null )
			{
				return;
			}
			// Same wrap as the single-material version: one unit per frame, into 0..1.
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

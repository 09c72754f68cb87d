/*
 * Exposes a text label whose shader is picked per component through a public field.
 */
using UnityEngine;

namespace TelteLor.UI
{
	[ExecuteInEditMode, RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class TextLabel_CustomShader : TextLabel
	{
		public Shader shader = null;

		public override Shader GetShader ()
		{
			return shader;
		}
	}
}

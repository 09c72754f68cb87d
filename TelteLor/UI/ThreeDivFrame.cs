using UnityEngine;

namespace TelteLor.UI
{
    // A frame cut in three (two caps and a stretched middle) from one texture.
    public class ThreeDivFrame : RenderBase
    {
        public void SetShader(Shader s)
        {
            GetComponent<Renderer>().material.shader = s;
        }

        public void SetTexture(Texture tex)
        {
            GetComponent<Renderer>().material.mainTexture = tex;
        }
    }
}

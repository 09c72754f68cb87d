using UnityEngine;

namespace TelteLor.UI
{
    // A frame cut in three (two caps and a stretched middle) from one texture.
    public class ThreeDivFrame : RenderBase
    {
        public void SetShader(Shader s)
        {
        }

        public void SetTexture(Texture tex)
        {
        }
    }
}

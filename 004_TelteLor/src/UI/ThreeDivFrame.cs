using UnityEngine;

namespace TelteLor.UI
{
    // A frame cut in three (two caps and a stretched middle) from one texture.
    public class ThreeDivFrame : RenderBase
    {
        public Shader shader;
        public Texture texture;

        public void SetShader(Shader s)
        {
            shader = s;
        }

        public void SetTexture(Texture tex)
        {
            texture = tex;
        }
    }
}

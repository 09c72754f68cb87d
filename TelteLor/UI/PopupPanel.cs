using UnityEngine;

namespace TelteLor.UI
{
    // A modal panel: fades in and out like AlphaFader and maps the back key to synced_back_button.
    public class PopupPanel : AlphaFader
    {
        public Transform scale_pivot;
    }
}

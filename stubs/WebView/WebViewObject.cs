// Stand-in for the unity-webview plugin's WebViewObject: only declared as a field, never used.
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
}

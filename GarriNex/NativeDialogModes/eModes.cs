/*
 * Names two native dialog modes: a webview dialog and a share dialog.
 */
using NativeDialogModes;
using UnityEngine;

namespace NativeDialogModes
{
	public enum eModes
	{
		WEBVIEW_DIALOG_MODE,
		FAST_APP_SWITCH_SHARE_DIALOG,
	}
}

/*
 * Shows the string for text_id from MultiLangTable on a sibling label, fetching it again whenever
 * text_id changes or the table's revision_id differs from the one last applied.
 */
using UnityEngine;

namespace TelteLor.UI {
	[RequireComponent(typeof(TextLabel))]
public class MultiLangTextLabel : MonoBehaviour {
	public string text_id;
	string last_text_id;

	int lang_revision_id = -1;


	// Use this for initialization
	void Awake () {
		gameObject.tag = "MultiLanguage";
	}

	public void RefreshMultiLanguage()
	{
		this.Update();
	}

	// Update is called once per frame
	void Update () {
		// lang_revision_id is set only inside UpdateText, so a frame with no table instance does
		// not record the revision as applied.
		if(last_text_id != text_id || lang_revision_id != MultiLangTable.revision_id) {
			if(MultiLangTable.instance != null)
				UpdateText();
			last_text_id = text_id;

		}
	}

	void UpdateText() {
		TextLabel label = GetComponent<TextLabel>();
		if(label != null)
			label.SetText(MultiLangTable.GetString(text_id));
		else
		{
			TextLabel_CustomShader custom_label = GetComponent<TextLabel_CustomShader>();
			custom_label.SetText(MultiLangTable.GetString(text_id));
		}

		lang_revision_id = MultiLangTable.revision_id;
	}

}

} // TelteLor.UI

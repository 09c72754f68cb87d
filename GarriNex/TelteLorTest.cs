/*
 * Test behaviour that wires two buttons to handlers by method name, caps the frame rate at 60 and
 * hides the source fader. The spawn handler loads an asset bundle from the persistent data path
 * and logs how many objects it holds, then each object's type and name.
 */
using UnityEngine;
using System.Collections;
using TelteLor.UI;

public class TelteLorTest : MonoBehaviour
{
	public ButtonControl btn_spawn = null;
	public ButtonControl btn_clear = null;
	public TextLabel txt = null;
	public AlphaFader source = null;
	public Transform root = null;

	int child_count = 0;
	
	void Start()
	{
		btn_spawn.SetCallback( gameObject , "OnBtnSpawn" );
		btn_clear.SetCallback( gameObject , "OnBtnClear" );

		Application.targetFrameRate = 60;
		source.gameObject.SetActive( false );
	}

	void Update()
	{
	}

	IEnumerator OnBtnSpawn( ButtonControl b )
	{
		string file_path = Application.persistentDataPath + "/xCwQuGzSxRv2cCkHbLHy7m1cbLMc";
		// A null result means the file was missing or unreadable.
		AssetBundle ab = AssetBundle.CreateFromFile( file_path );

		if( ab != null )
		{
			Object[] objs = ab.LoadAll();
			Debug.LogError( objs.Length );
			foreach( Object o in objs )
			{
				Debug.Log( o.GetType().Name + ":" + o.name );
			}
		}
		else
		{
			Debug.LogError( "wejnwkjenf" );
		}

		yield break;
	}

	void OnBtnClear( ButtonControl b )
	{
	}
}

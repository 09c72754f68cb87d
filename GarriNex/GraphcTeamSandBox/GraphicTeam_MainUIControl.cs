using UnityEngine;
using GarriNex.MainUI;
using GarriNex.GraphicTeam_MainUI;

namespace GarriNex.GraphcTeamSandBox {
    public class GraphicTeam_MainUIControl : MonoBehaviour {
		
		public GraphicTeam_BgManager bgman;

	    // Use this for initialization
	    void Start ()
	    {
			// Starts the sandbox scene on the square, blending from the pub path.
			bgman.MoveToSquare(false);
	    }
	
	    // Update is called once per frame
	    void Update ()
	    {	
	    }

	}
}

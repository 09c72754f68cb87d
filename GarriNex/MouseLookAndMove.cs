/*
 * Free-fly camera controller: holding the right mouse button turns the object with mouse movement.
 * W/S and A/D move it along the main camera's forward and right axes, E/Q move it straight up or
 * down, and holding Left Shift multiplies each step by ten.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Mouse Look")]
public class MouseLookAndMove : MonoBehaviour
{
	public enum RotationAxes
	{
		MouseXAndY = 0,
		MouseX = 1,
		MouseY = 2,
	}
	public  RotationAxes    axes            = RotationAxes.MouseXAndY;
	public  float           sensitivityX    = 15F;
	public  float           sensitivityY    = 15F;
    public float move_sensitivity = 0.5f;

    public float minimumX = -360F;
	public float maximumX = 360F;
	
	public float minimumY = -60F;
    public float maximumY = 60F;

    /// <summary>
    /// Tracks whether the right button is held, between its down and up events.
    /// </summary>
    private bool mouse_down = false;
    /// <summary>
    /// Keeps pitch apart from the transform so the clamp works on an unwrapped angle;
    /// localEulerAngles would report -10 as 350.
    /// </summary>
    float rotationY      = 0F;
	
	void Update ()
	{
        if (Input.GetMouseButtonDown(1))
        {
            mouse_down = true;
        }
        
        if (Input.GetMouseButtonUp(1))
        {
            mouse_down = false;
        }
        
		if (mouse_down)
        {
            ProcessMouseInput();
        }
		
		ProcessKeyboardInput();
	}

    void ProcessMouseInput()
    {

        if (axes == RotationAxes.MouseXAndY)
        {
			float rotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * this.sensitivityX;

            rotationY +=Input.GetAxis("Mouse Y") * this.sensitivityY;
			// Example: rotationY 55 plus a mouse step of 10 clamps to 60. The value is applied
			// negated, so moving the mouse up tilts the view up.
			rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);		
			transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
        }
        else if (axes == RotationAxes.MouseX)
        {
            transform.Rotate(0, Input.GetAxis("Mouse X") * this.sensitivityX, 0); 
        }
        else
        {
			rotationY += Input.GetAxis("Mouse Y") * this.sensitivityY;
			rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
            transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
        }
	}

	void ProcessKeyboardInput()
	{
        // Steps are applied per frame, not scaled by deltaTime, so the distance covered per second
        // rises with frame rate; Shift turns 0.5 into 5.
        float s = this.move_sensitivity;
        if (Input.GetKey(KeyCode.LeftShift))
        {
            s *= 10.0f;
        }

		if(Input.GetKey(KeyCode.W)){
			// Directions come from Camera.main, not this transform, and are added to the local
			// position.
			transform.localPosition += Camera.main.transform.forward * s;
		}
		
		if(Input.GetKey(KeyCode.S)){
			transform.localPosition += -Camera.main.transform.forward * s;
		}
		
		if(Input.GetKey(KeyCode.A)){
			transform.localPosition += -Camera.main.transform.right * s;
		}
		
		if(Input.GetKey(KeyCode.D)){
			transform.localPosition += Camera.main.transform.right * s;
		}
		
		if(Input.GetKey(KeyCode.E)){
			Vector3 pos = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
			pos.y += s;
			transform.localPosition = pos;
		}
		
		if(Input.GetKey(KeyCode.Q)){
			Vector3 pos = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
			pos.y -= s;
			transform.localPosition = pos;
		}

    }
	
	void Start ()
	{
		// Make the rigid body not change rotation
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
	}

}

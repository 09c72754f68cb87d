/*
 * Test driver that spawns an active copy of spawn_target on left-click, drags it across the screen
 * at its own depth, and destroys it on release when delete_at_up is set. The component moves its
 * own transform, which Update repositions every frame. It first follows an action camera, then
 * applies a decaying shake around the rest position cur_pos. Public methods start and end the
 * action camera and darken or restore the main camera background.
 */
using System;
using UnityEngine;

[Serializable]
public class SpawnTest : MonoBehaviour
{
    public GameObject spawn_target;
    public bool delete_at_up;
    public bool action_camera_test;

    private GameObject spawn_instance;
    private Vector3 last_pos;
    private float pick_depth;
    private Transform tr;
    private Vector3 cur_pos;
    private Vector3 shake_power;
    private bool action_camera;
    private Transform action_camera_pos;
    private Transform action_camera_target;
    private Vector3 action_start_pos;
    private Quaternion action_start_rot;
    private Color bg_color_back;

    public SpawnTest()
    {
        delete_at_up = true;
        action_camera_test = true;
        shake_power = Vector3.zero;
    }

    public virtual void Awake()
    {
        // cur_pos is the rest position that Process_Shake returns the transform to every frame.
        tr = transform;
        cur_pos = tr.position;
    }

    public virtual void Start()
    {
        if (spawn_target == null)
            return;
        // The template is hidden, and Instantiate copies its inactive state, so the clone is
        // activated explicitly.
        spawn_target.gameObject.SetActive(false);
    }

    public virtual void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            spawn_instance =
                (GameObject)Instantiate(spawn_target);
            spawn_instance.gameObject.SetActive(true);
            // The screen-space depth is kept so the drag moves the object in a plane parallel to
            // the screen at that distance.
            pick_depth =
                Camera.main.WorldToScreenPoint(
                    spawn_instance.transform.position).z;
            last_pos = Input.mousePosition;
        }
        if (Input.GetMouseButton(0))
        {
            // Both mouse positions are converted at the same depth, and their world difference is
            // added, so the object keeps its offset from the cursor.
            var prev_world = Camera.main.ScreenToWorldPoint(
                new Vector3(last_pos.x, last_pos.y, pick_depth));
            var cur_world = Camera.main.ScreenToWorldPoint(
                new Vector3(
                    Input.mousePosition.x,
                    Input.mousePosition.y,
                    pick_depth));
            if (spawn_instance != null)
                spawn_instance.transform.position =
                    spawn_instance.transform.position
                    + (cur_world - prev_world);
            last_pos = Input.mousePosition;
        }
        if (delete_at_up && Input.GetMouseButtonUp(0)
            && spawn_instance != null)
        {
            Destroy(spawn_instance);
            // This stops Process_ActionCamera from reading children of the destroyed instance.
            action_camera = false;
        }
        // The action camera runs first so that it sets cur_pos before the shake offset is applied
        // around it.
        Process_ActionCamera();
        Process_Shake();
    }

    public virtual void Process_Shake()
    {
        if (shake_power != Vector3.zero)
        {
            // At deltaTime 0.02 damping is 0.8, and the sign flips each frame, so the shake
            // oscillates while shrinking; at deltaTime 0.1 or more it stops at once.
            var damping = 1f - Time.deltaTime * 10f;
            if (!(damping >= 0))
                damping = 0;
            shake_power = -shake_power * damping;
            if (!(shake_power.magnitude >= 0.001f))
                shake_power = Vector3.zero;
            // Only x and y are used, along the transform's right and up axes.
            tr.position = cur_pos + tr.right * shake_power.x
                + tr.up * shake_power.y;
        }
        else
        {
            tr.position = cur_pos;
        }
    }

    public virtual void Process_ActionCamera()
    {
        if (!action_camera)
            return;
        var dir = action_camera_target.position
            - action_camera_pos.position;
        tr.rotation = Quaternion.LookRotation(dir);
        tr.position = action_camera_pos.position;
        // Updating cur_pos keeps the shake centred on the action camera position.
        cur_pos = action_camera_pos.position;
    }

    public virtual void Shake(Vector3 power)
    {
        // Calls accumulate, so several impulses in one frame add together.
        shake_power += power;
    }

    public virtual Transform FindChild(
        Transform root_obj, string name)
    {
        // The search includes the root itself and returns the first name match in hierarchy order.
        var children = root_obj.GetComponentsInChildren<Transform>();
        foreach (var child in children)
            if (child.name == name)
                return child;
        return null;
    }

    public virtual void Start_ActionCamera(object e)
    {
        if (!action_camera_test)
            return;
        // The Camera01 pair is tried first and the Camera02 pair only if either Camera01 child is
        // missing; spawn_instance must be set.
        action_camera_pos = FindChild(
            spawn_instance.transform, "Camera01");
        action_camera_target = FindChild(
            spawn_instance.transform, "Camera01.Target");
        if (action_camera_pos == null
            || action_camera_target == null)
        {
            action_camera_pos = FindChild(
                spawn_instance.transform, "Camera02");
            action_camera_target = FindChild(
                spawn_instance.transform, "Camera02.Target");
        }
        if (action_camera_pos == null
            || action_camera_target == null)
            return;
        action_camera = true;
        // The pose is saved here for End_ActionCamera to restore.
        action_start_pos = tr.position;
        action_start_rot = tr.rotation;
    }

    public virtual void End_ActionCamera()
    {
        if (action_camera)
        {
            action_camera = false;
            // cur_pos is reset too; otherwise the next Process_Shake would move the transform back
            // to the action camera spot.
            tr.position = cur_pos = action_start_pos;
            tr.rotation = action_start_rot;
        }
    }

    public virtual void Start_BgBlackOut() {
        bg_color_back = Camera.main.backgroundColor;
        // Multiplying a Color scales all four channels, alpha included.
        Camera.main.backgroundColor = bg_color_back * 0.5f;
    }

    public virtual void End_BgBlackOut() =>
        Camera.main.backgroundColor = bg_color_back;
}

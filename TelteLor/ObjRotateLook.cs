using UnityEngine;

// Turns the object about y to face tr_target_obj; with auto_end it stops once facing it.
public class ObjRotateLook : MonoBehaviour
{
    public Transform tr_target_obj;
    // Fraction of the remaining turn done per second.
    public float speed = 5;

    bool rotating;
    bool auto_end;

    public void StartRotateObj(bool auto_end)
    {
        this.auto_end = auto_end;
        rotating = true;
    }

    public void EndRotageObj()
    {
        rotating = false;
    }

    void Update()
    {
        if (rotating == false)
            return;

        Vector3 dir = tr_target_obj.position - transform.position;
        dir.y = 0;
        Quaternion look = Quaternion.LookRotation(dir);
        transform.rotation = Quaternion.Slerp(transform.rotation, look, Mathf.Clamp01(speed * Time.deltaTime));
        if (auto_end && transform.rotation == look)
            rotating = false;
    }
}

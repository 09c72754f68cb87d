using UnityEngine;

// Moves the object from start_pos to target_pos once StartMoveObj is called.
public class ObjMovePos : MonoBehaviour
{
    public enum MoveType
    {
        Speed,
    }

    public Transform start_pos;
    public Transform target_pos;
    public MoveType move_type;
    // World units per second.
    public float speed = 1;

    bool moving;

    public void StartMoveObj()
    {
        transform.position = start_pos.position;
        moving = true;
    }

    void Update()
    {
        if (moving == false)
            return;

        transform.position = Vector3.MoveTowards(transform.position, target_pos.position, speed * Time.deltaTime);
        moving = transform.position != target_pos.position;
    }
}

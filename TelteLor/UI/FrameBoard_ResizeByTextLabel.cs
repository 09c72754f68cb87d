/*
 * Keeps a FrameBoard sized to a TextLabel. Whenever the label's revision id changes, the label's
 * world bounds are mapped into the board's local space, and their extent, floored at min_x and
 * min_y and padded by a margin on both sides, becomes the board size.
 */
using UnityEngine;

namespace TelteLor.UI
{
  [RequireComponent (typeof (FrameBoard))]
  [ExecuteInEditMode]
  public class FrameBoard_ResizeByTextLabel : MonoBehaviour
  {
    public TextLabel target_label;
    public float margin_x = 0.1f;
    public float margin_y = 0.1f;
    public float reserved_line_size;
    public float min_x;
    public float min_y;
    FrameBoard fb;
    int revision_id = -1;

    void Awake ()
    {
      fb = GetComponent<FrameBoard> ();
    }

    void Start ()
    {

    }

    void Update ()
    {
      if (target_label == null) {
        return;
      }

      if (revision_id == target_label.GetRevisionID ()) {
        return;
      }

      revision_id = target_label.GetRevisionID ();

      Vector3 begin = target_label.GetTotalBegin_World ();
      Vector3 end = target_label.GetTotalEnd_World ();

      begin = fb.transform.InverseTransformPoint (begin);
      end = fb.transform.InverseTransformPoint (end);

      float size_x = Mathf.Abs (end.x - begin.x);
      float size_y = Mathf.Abs (end.y - begin.y) + reserved_line_size;

      if (size_x < min_x) {
        size_x = min_x;
      }

      if (size_y < min_y) {
        size_y = min_y;
      }

      // Example: a label 1.0 wide with min_x 0.5 and margin_x 0.1 gives a width of 1.2.
      size_x += margin_x * 2;
      size_y += margin_y * 2;

      fb.SetSize (new Vector3 (size_x, size_y));

    }
  }
}

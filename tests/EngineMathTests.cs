using UnityEngine;
using Xunit;

public class EngineMathTests
{
	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + " got " + actual);
	}

	[Fact]
	public void QuaternionRotatesVectorsLikeUnity()
	{
		Near(Vector3.right, Quaternion.Euler(0f, 90f, 0f) * Vector3.forward);
		Near(Vector3.up, Quaternion.AngleAxis(90f, Vector3.right) * Vector3.back);
		Near(new Vector3(30f, 45f, 60f), Quaternion.Euler(30f, 45f, 60f).eulerAngles);
		Vector3 dir = new Vector3(3f, -1f, 2f);
		Near(dir.normalized, Quaternion.LookRotation(dir) * Vector3.forward);
		Quaternion q = Quaternion.Euler(10f, 20f, 30f);
		Near(Vector3.forward, Quaternion.Inverse(q) * (q * Vector3.forward));
		Near(Quaternion.Euler(0f, 45f, 0f) * Vector3.forward, Quaternion.Slerp(Quaternion.identity, Quaternion.Euler(0f, 90f, 0f), 0.5f) * Vector3.forward);
	}

	[Fact]
	public void VectorMoveTowardsStopsAtTarget()
	{
		Near(new Vector3(1f, 0f, 0f), Vector3.MoveTowards(Vector3.zero, new Vector3(5f, 0f, 0f), 1f));
		Near(new Vector3(5f, 0f, 0f), Vector3.MoveTowards(new Vector3(4.5f, 0f, 0f), new Vector3(5f, 0f, 0f), 1f));
		Assert.Equal(3f, Mathf.MoveTowards(2f, 3f, 5f));
		Color32 c = new Color(1f, 0.5f, 0f, 1f);
		Assert.Equal(128, c.g);
	}

	[Fact]
	public void CameraScreenPointRoundTrip()
	{
		Camera cam = new GameObject("cam").AddComponent<Camera>();
		cam.transform.position = new Vector3(1f, 2f, -10f);
		cam.transform.rotation = Quaternion.Euler(10f, 20f, 0f);
		Vector3 ahead = cam.transform.position + cam.transform.rotation * new Vector3(0f, 0f, 5f);
		Vector3 center = cam.WorldToScreenPoint(ahead);
		Assert.Equal(Screen.width * 0.5f, center.x, 2);
		Assert.Equal(Screen.height * 0.5f, center.y, 2);
		Assert.Equal(5f, center.z, 3);
		Vector3 world = new Vector3(0.5f, 1.5f, 3f);
		Near(world, cam.ScreenToWorldPoint(cam.WorldToScreenPoint(world)));
	}
}

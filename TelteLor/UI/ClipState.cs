namespace TelteLor.UI
{
	// How a clipper cuts a drawn rect (Clipper.ClipRect and the renderers that keep the last one).
	public enum ClipState
	{
		Invisible,
		Entire,
		Partial,
		Clipped,
		Visible,
		PreAppear,
		ClipOut,
	}
}

namespace TelteLor.UI
{
    // One item of a ScrollBoardControlH: the row's height easing serves as the item's width.
    public class ScrollBoardItemH : ScrollBoardItem
    {
        public float width { get { return height; } set { height = value; } }
        public float target_width { get { return target_height; } set { target_height = value; } }
    }
}

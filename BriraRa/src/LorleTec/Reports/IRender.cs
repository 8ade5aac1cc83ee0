namespace LorleTec.Reports
{
    /// <summary>
    /// Drawing back end of a page. Coordinates and sizes are in millimetres from the top-left
    /// corner of the page.
    /// </summary>
    public interface IRender
    {
        void DrawString(string s, Font font, Color color, Rectangle rect, StringAlignment alignment);
        void DrawLine(float width, Color color, Point pt1, Point pt2);
        void DrawRectangle(float width, Color color, Rectangle rect);
        void DrawImage(string filename, Rectangle destrect);
    }
}

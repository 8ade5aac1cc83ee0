/*
 * Horizontal and vertical alignment values share one enum, with Left first and therefore zero.
 */
namespace LorleTec.Reports
{
    public enum StringAlignment
    {
        Left,
        Right,
        Center,
        Top,
        Bottom,
        Near
    }
}

namespace LorleTec.Reports
{
    /// <summary>
    /// Size of a measured text, in millimetres.
    /// </summary>
    public struct TextSize
    {
        public static readonly TextSize Empty = new TextSize(0);

        public double Width { get; set; }

        public TextSize(double width)
        {
            Width = width;
        }
    }
}

/*
 * Holds a font's name, size and style, fixed by the constructor and read-only to other classes.
 */
namespace LorleTec.Reports
{
    public class Font
    {
        public string Name { get; private set; }

        public float Size { get; private set; }

        public FontStyle Style { get; private set; }

        public Font(string name, float size, FontStyle style)
        {
            Name = name;
            Size = size;
            Style = style;
        }
    }
}

/*
 * A mutable value holding an integer position and size; Empty is all zeros. Because it is a
 * struct, a Rectangle read from a property is a copy, so changing its X or Y alone does not alter
 * the owner. Build a new one, or assign a changed local back, as the fields' RenderField methods
 * do.
 */
namespace LorleTec.Reports
{
    public struct Rectangle
    {
        private int x;
        private int y;
        private int width;
        private int height;

        public static readonly Rectangle Empty = new Rectangle(0, 0, 0, 0);
        public int X
        {
            get
            {
                return x;
            }

            set
            {
                x = value;
            }
        }

        public int Y
        {
            get
            {
                return y;
            }

            set
            {
                y = value;
            }
        }

        public int Width
        {
            get
            {
                return width;
            }

            set
            {
                width = value;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }

            set
            {
                height = value;
            }
        }

        public Rectangle(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }
    
}

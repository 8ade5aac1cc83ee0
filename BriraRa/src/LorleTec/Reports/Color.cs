/*
 * Holds a colour as four bytes, alpha, red, green and blue, each of which can be changed alone
 * through its property. The constructor is private, so new values come from FromArgb.
 */
namespace LorleTec.Reports
{
    public struct Color
    {
        private byte a;
        private byte r;
        private byte g;
        private byte b;

        public byte A
        {
            get
            {
                return a;
            }

            set
            {
                a = value;
            }
        }

        public byte R
        {
            get
            {
                return r;
            }

            set
            {
                r = value;
            }
        }

        public byte G
        {
            get
            {
                return g;
            }

            set
            {
                g = value;
            }
        }

        public byte B
        {
            get
            {
                return b;
            }

            set
            {
                b = value;
            }
        }
        private Color(byte a, byte r, byte g, byte b)
        {
            this.a = a;
            this.r = r;
            this.g = g;
            this.b = b;
        }

        /// <summary>
        /// Splits a packed 0xAARRGGBB value by shifting and masking each byte. For example,
        /// 0x80FF0000 gives A 0x80, R 0xFF, G 0 and B 0. A value with no alpha byte, such as
        /// 0xFF0000, gives A 0.
        /// </summary>
        public static Color FromArgb(uint argb)
        {
            byte t = (byte)((argb >> 24) & 0xff);
            byte r = (byte)((argb >> 16) & 0xff);
            byte g = (byte)((argb >> 8) & 0xff);
            byte b = (byte)((argb) & 0xff);
            return new Color(t, r, g, b);
        }
    }
}

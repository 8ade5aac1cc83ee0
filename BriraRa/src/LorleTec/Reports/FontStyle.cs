/*
 * Font style flags that combine with OR: Bold | Italic is 3.
 */
using System;

namespace LorleTec.Reports
{
    [Flags]
    public enum FontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }
}

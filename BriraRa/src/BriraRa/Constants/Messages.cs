/*
 * Holds a const placeholder text for a value that does not exist.
 */
using System;

namespace BriraRa.Constants
{
    public class Messages
    {
        public const String Inesistente = "<INESISTENTE>";
    }
}

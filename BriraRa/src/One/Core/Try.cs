/*
 * Runs a delegate and discards any exception it throws. The generic form returns resultOnException
 * instead, so Execute(() => int.Parse("x"), -1) gives -1.
 */
using System;

namespace One.Core
{
    public static class Try
    {   
        public static void Execute(Action function)
        {
            try { function(); }
            catch { }
        }

        public static T Execute<T>(Func<T> function, T resultOnException)
        {
            try { return function(); }
            catch { return resultOnException; }
        }
    }
}

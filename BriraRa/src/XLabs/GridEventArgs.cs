/*
 * Event argument carrying one value of type T, set only through the constructor.
 */
using System;

namespace XLabs
{
    public class GridEventArgs<T> : EventArgs
    {
        public GridEventArgs(T value)
        {
            Value = value;
        }

        public T Value
        {
            get;
            private set;
        }
    }
}

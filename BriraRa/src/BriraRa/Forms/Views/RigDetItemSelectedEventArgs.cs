/*
 * Event arguments subclass that adds no fields, so instances carry no data.
 */
using System;

namespace BriraRa.Forms.Views
{
    internal class RigDetItemSelectedEventArgs : EventArgs
    {
        #region Constructors

        public RigDetItemSelectedEventArgs()
        {
        }

        #endregion
    }
}

using System;

namespace BriraRa.Forms.Controls
{
    /// <summary>
    /// Entry of the editing forms: confirming the text (the return key) raises Accept; Cancel
    /// stands for the escape key, which only a platform keyboard handler can raise.
    /// </summary>
    public class Entry : Xamarin.Forms.Entry
    {
        public event EventHandler Accept;
        public event EventHandler Cancel;

        public Entry()
        {
            Completed += (s, e) => Accept?.Invoke(this, EventArgs.Empty);
        }
    }
}

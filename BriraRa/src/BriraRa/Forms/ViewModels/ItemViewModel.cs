/*
 * Holds one list entry's text, detail line, tap command and an attached value of any type. Text
 * and Detail raise change notifications only when the new string differs, while TapCommand and
 * Value are plain properties that notify nothing when replaced.
 */
using BriraRa.Common.UI;
using System.Windows.Input;

namespace BriraRa.Forms.ViewModels
{
    public class ItemViewModel<T> : One.ViewModels.ViewModel
    {
        public ItemViewModel() { }

        private string text;
        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;

                    this.NotifyPropertyChanged("Text");
                }
            }
        }

        private string detail;
        public string Detail
        {
            get { return detail; }
            set
            {
                if (detail != value)
                {
                    detail = value;

                    this.NotifyPropertyChanged("Detail");
                }
            }
        }

        public ICommand TapCommand { get; set; }

        public T Value { get; set; }
    }
}

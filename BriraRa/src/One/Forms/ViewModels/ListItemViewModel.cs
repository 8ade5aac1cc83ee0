/*
 * Bindable list row holding a text, a detail, the source object it wraps, and a background colour.
 * Each property raises change notifications through ObservableObject's SetAndNotifyIfChanged.
 * Implementing IComparable on Text lets List.Sort order these rows, as SearchListViewModel does
 * with its results.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using LorleTec.Foundations;

namespace One.Forms.ViewModels
{
    public class ListItemViewModel<T> : ObservableObject, IComparable
    {
        private string text;
        private string detail;
        private T itemSource;
        private Color backgroundColor = Color.Transparent;

        /// <summary>
        /// The shorter constructors default detail to "" and the source to default(T).
        /// </summary>
        public ListItemViewModel(string text) : this(text, "", default) { }

        public ListItemViewModel(string text, T itemSource) : this(text, "", itemSource) { }

        public ListItemViewModel(string text, string detail) : this(text, detail, default) { }

        public ListItemViewModel(string text, string detail, T itemSource) {
            this.text = text;
            this.detail = detail;
            this.itemSource = itemSource;
        }

        public virtual string Text {
            get => text;
            set => SetAndNotifyIfChanged(ref text, value);
        }

        public virtual string Detail {
            get => detail;
            set => SetAndNotifyIfChanged(ref detail, value);
        }
        public virtual T ItemSource {
            get => itemSource;
            set => SetAndNotifyIfChanged(ref itemSource, value);
        }

        public virtual Color BackgroundColor {
            get => backgroundColor;
            set => SetAndNotifyIfChanged(ref backgroundColor, value);
        }

        /// <summary>
        /// Comparison ignores case. A null or foreign object compares as "", so "apple" sorts
        /// before "Banana" and any text sorts after a null argument.
        /// </summary>
        public int CompareTo(object obj) {
            string otherText = (obj as ListItemViewModel<T>)?.Text ?? "";
            return string.Compare(Text ?? "", otherText ?? "", true);
        }
    }
}

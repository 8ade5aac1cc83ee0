// Stand-in for the dialogs that Xamarin.Forms' Android platform opens for Page.DisplayAlert and
// DisplayActionSheet: each stays open, above the page, until the host's user presses one
// of its buttons or the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class FormsDialog
    {
        static readonly List<FormsDialog> open = new List<FormsDialog>();
        readonly Action<string> press;
        readonly Action cancel;

        FormsDialog(string title, string message, IEnumerable<string> buttons, Action<string> press, Action cancel)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            this.press = press;
            this.cancel = cancel;
        }

        /// <summary>The open dialogs, the newest last.</summary>
        public static IReadOnlyList<FormsDialog> Open
        {
            get
            {
                lock (open)
                    return open.ToList();
            }
        }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        internal static void Subscribe(object subscriber)
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
                Show(new FormsDialog(args.Title, args.Message, new[] { args.Accept, args.Cancel },
                    button => args.SetResult(button == args.Accept && args.Accept != null),
                    () => args.SetResult(false))));

            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) =>
                Show(new FormsDialog(args.Title, null, new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Cancel }),
                    button => args.SetResult(button),
                    () => args.SetResult(null))));
        }

        static void Show(FormsDialog dialog)
        {
            lock (open)
                open.Add(dialog);
        }

        /// <summary>Presses the button with this text; the dialog closes and gives its answer.</summary>
        public void Press(string button)
        {
            if (!Buttons.Contains(button))
                throw new ArgumentException("The dialog has no button " + button);
            Close();
            press(button);
        }

        /// <summary>The back button: the dialog closes as cancelled.</summary>
        public void Cancel()
        {
            Close();
            cancel();
        }

        void Close()
        {
            lock (open)
                open.Remove(this);
        }
    }
}

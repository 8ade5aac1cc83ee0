/*
 * Sends error, info, query and choice requests to the user interface through Xamarin.Forms
 * MessagingCenter under fixed message keys, so that whatever has subscribed to those keys can show
 * them. The overloads that return a Task build a TaskCompletionSource and place its completion
 * inside the OnAccept or OnCancel callbacks on the message. The caller therefore awaits the user's
 * answer, which arrives when the subscriber invokes one of those callbacks. Every send takes the
 * same static lock, and one lazily created instance is exposed through Service.
 */
using System;
using System.Threading.Tasks;
using One.Core;
using One.Core.Services;
using Xamarin.Forms;

namespace One.Forms.Platform
{
    public class MessageService : IMessageService
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory only once, even when several threads
        /// read Service at the same moment.
        /// </summary>
        private static Lazy<MessageService> service = new Lazy<MessageService>(() => new MessageService());
        public static MessageService Service => service.Value;

        public void Error(object sender, Exception ex) {
            Error(sender, new ErrorMessage(ex));
        }

        /// <summary>
        /// Every send in this class locks on this one object, so messages sent from different
        /// threads are handed to MessagingCenter one at a time.
        /// </summary>
        private static readonly object syncObject = new object();

        public void Error(object sender, ErrorMessage args) {
            lock (syncObject) {
                MessagingCenter.Send(sender, "messages.Error", args);
            }
        }

        /// <summary>
        /// The returned task completes only when a subscriber invokes OnAccept, and then it
        /// completes with true. If nothing ever calls OnAccept, the task stays pending.
        /// </summary>
        public Task Info(object sender, string message) {
            var tsc = new TaskCompletionSource<bool>();
            var args = new DisplayMessage()
            {
                Message = message,
                OnAccept = () => { tsc.TrySetResult(true); }
            };
            lock (syncObject) {
                MessagingCenter.Send(sender, "messages.Info", args);
            }
            return tsc.Task;
        }

        public void Info(object sender, DisplayMessage args) {
            lock (syncObject) {
                MessagingCenter.Send(sender, "messages.Info", args);
            }
        }

        public void Query(object sender, QueryMessage args) {
            lock (syncObject) {
                MessagingCenter.Send(sender, "messages.Query", args);
            }
        }

        /// <summary>
        /// OnAccept completes the task with true and OnCancel completes it with false. When the
        /// caller omits the labels, the buttons read "Ok" and "Annulla".
        /// </summary>
        public Task<bool> Query(object sender, string message, string acceptLabel = "Ok", string cancelLabel = "Annulla") {
            var tsc = new TaskCompletionSource<bool>();
            var args = new QueryMessage()
            {
                Message = message,
                AcceptLabel = acceptLabel,
                CancelLabel = cancelLabel,
                OnAccept = () => { try { tsc.TrySetResult(true); } catch (Exception ex) { tsc.TrySetException(ex); } },
                OnCancel = () => { try { tsc.TrySetResult(false); } catch (Exception ex) { tsc.TrySetException(ex); } }
            };
            try {
                lock (syncObject) {
                    MessagingCenter.Send(sender, "messages.Query", args);
                }
            }
            catch (Exception ex) {
                tsc.TrySetException(ex);
            }
            return tsc.Task;
        }

        public Task<string> Choice(object sender, string title, params string[] buttons) {
            return Choice(sender, new ChoiceMessage() {
                Message = title,
                Buttons = buttons
            });
        }

        /// <summary>
        /// The caller's message is copied into a new ChoiceMessage whose callbacks first run the
        /// caller's own OnAccept or OnCancel and then complete the task. Accept passes through the
        /// chosen button text, and cancel yields null. If the caller's callback throws, the task
        /// faults instead of completing.
        /// </summary>
        public Task<string> Choice(object sender, ChoiceMessage args) {

            var tsc = new TaskCompletionSource<string>();
            var cmd = new ChoiceMessage()
            {
                Message = args.Message,
                Buttons = args.Buttons,
                CancelLabel = args.CancelLabel,
                DestroyLabel = args.DestroyLabel,
                OnAccept = (result) => {
                    try {
                        args.OnAccept?.Invoke(result);
                        tsc.TrySetResult(result);
                    }
                    catch (Exception ex) {
                        tsc.TrySetException(ex);
                    }
                },
                OnCancel = () => {
                    try {
                        args.OnCancel?.Invoke();
                        tsc.TrySetResult(null);
                    }
                    catch (Exception ex) {
                        tsc.TrySetException(ex);
                    }
                }
            };
            // An exception raised while sending reaches the caller as a faulted task, not as a
            // thrown exception.
            try {
                lock (syncObject) {
                    MessagingCenter.Send(sender, "messages.Choice", cmd);
                }
            }
            catch (Exception ex) {
                tsc.TrySetException(ex);
            }
            return tsc.Task;
        }
    }
}

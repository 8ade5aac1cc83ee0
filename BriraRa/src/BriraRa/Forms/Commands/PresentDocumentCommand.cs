/*
 * Base for commands that show a document. Execute takes a Documento and, on the main thread,
 * builds its view model and DocumentPage, wraps the page in a NavigationPage and pushes it modally
 * on the stored navigation. A save on that page is relayed as this command's DocumentSaved event.
 */
using One.Forms.Commands;
using BriraRa.Entities;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    internal abstract class PresentDocumentCommand : AsyncCommand<object>
    {
        protected INavigation navigation;

        public PresentDocumentCommand(INavigation navigation) : base()
        {
            this.navigation = navigation;
        }
        public event EventHandler DocumentSaved;
        
        public override Task Execute(object parameter) 
        {
            var tsc = new TaskCompletionSource<Boolean>();

            // Bad parameters are not thrown: they fault the returned task, which otherwise
            // completes only after the modal push.
            try
            {
                if (parameter == null)
                {
                    throw new ArgumentNullException("Il documento da visualizzare non può essere (null)");
                }

                var document = parameter as Documento;

                if (document == null)
                {
                    throw new ArgumentException(String.Format("Tipo parametro non supportato {0}", parameter.GetType().FullName));
                }

                Application.Current.InvokeOnMainThread(async () =>
                {
                    try
                    {
                        var documentPage = new DocumentPage(new BriraRa.Forms.ViewModels.DocumentViewModel(this.navigation, document));
                        documentPage.DocumentSaved += DocumentPage_DocumentSaved;
                        // Wrapping gives the modal page its own navigation bar; on Windows the bar
                        // gets white text on blue.
                        NavigationPage nav = new NavigationPage(documentPage);
                        if (Application.Current.IsWindows)
                        {
                            nav.BarTextColor = Color.White;
                            nav.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                        }
                        await this.navigation.PushModalAsync(nav);
                        tsc.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tsc.SetException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                tsc.SetException(ex);
            }

            return tsc.Task;
        }

        /// <summary>
        /// The handler detaches itself on the first save, so each opened page raises DocumentSaved
        /// on this command at most once, with the command as sender.
        /// </summary>
        private void DocumentPage_DocumentSaved(object sender, EventArgs e)
        {
            ((DocumentPage)sender).DocumentSaved -= DocumentPage_DocumentSaved;
            this.DocumentSaved?.Invoke(this, EventArgs.Empty);
        }
    }
}

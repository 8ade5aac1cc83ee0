/*
 * Opens a saved document: given a DocTesKey it reads the document from the repository and hands it
 * to PresentDocumentCommand to show modally.
 */
using One.Core;
using One.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Repositories;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
	internal class EditDocumentCommand : PresentDocumentCommand
	{
		public EditDocumentCommand(INavigation navigation) : base(navigation)
		{
		}

		public override Task Execute(object parameter)
		{
            return Task.Run(() =>
            {
                try
                {
                    // Null or non-key parameters throw here, but the catch below shows these, read
                    // failures and presentation failures as an error message instead of faulting
                    // the task.
                    if (parameter == null)
                    {
                        throw new ArgumentNullException("Il documento da aprire non può essere (null)");
                    }

                    DocTesKey docKey = parameter as DocTesKey;

                    if (docKey == null)
                    {
                        throw new ArgumentException(String.Format("Tipo parametro non supportato {0}", parameter.GetType().FullName));
                    }

                    var doc = new DocumentiRepository(Application.Current.One).Read(docKey);
                    // Wait blocks the background task until the page has been pushed.
                    base.Execute(doc).Wait();
                }
                catch (Exception ex)
                {
                    Services.Messages.Error(this, new ErrorMessage(ex));
                }
            });
        }

        /// <summary>
        /// Shows the opening-document text while running.
        /// </summary>
        protected override void SetIsRunning(bool newValue, string message = null)
        {
            if (newValue)
            {
                message = "Apertura documento...";
            }
            base.SetIsRunning(newValue, message);
        }
    }
}

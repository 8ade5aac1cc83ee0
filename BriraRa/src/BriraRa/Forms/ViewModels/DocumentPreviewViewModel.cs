/*
 * Shows the lines of the browser's selected document and offers commands on it. Setting
 * DocTesViewModel passes its document to FilterDocTes, and that change first rebuilds the print
 * and email commands and then lets the base class read the lines. A null selection clears both the
 * filter and the results. Saving an edit rereads these lines, while deleting rereads the browser's
 * document list.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using BriraRa.Entities;
using Xamarin.Forms;
using BriraRa.Repositories;
using BriraRa.Forms.Commands;
using BriraRa.Messaging;
using One.Forms.Commands;
using One.Core;

namespace BriraRa.Forms.ViewModels
{
	public class DocumentPreviewViewModel : DocumentBrowserDocRigListViewModel
	{
		DocumentBrowserDocItemViewModel docTesViewModel;
		DocumentBrowserViewModel documentBrowserView;
		bool isDocTesVisible;

		public DocumentBrowserDocItemViewModel DocTesViewModel
		{
			get
			{
				return docTesViewModel;
			}
			set
			{
				if (SetAndNotifyIfChanged(ref docTesViewModel, value))
				{
					// Clearing the selection empties the filter and the shown lines, and no read
					// is started.
					if (docTesViewModel == null)
					{
						this.FilterDocTes = null;

						ClearResults();
					}
					else
					{
						this.FilterDocTes = docTesViewModel.DocTes;
					}
				}
			}
		}

		public DocumentBrowserViewModel DocumentBrowserView
		{
			get { return documentBrowserView; }
			set { SetAndNotifyIfChanged(ref documentBrowserView, value); }
		}

		public bool IsDocTesVisible
		{
			get { return isDocTesVisible; }
			set { SetAndNotifyIfChanged(ref isDocTesVisible, value); }
		}

		public bool ExistsPDF { get; internal set; }

		public string PDFDocumentFile { get; internal set; }

		public ICommand EditDocument { get; private set; }

		public ICommand PrintDocument { get; private set; }

		public ICommand EmailDocument { get; private set; }

		public ICommand OpenPDFDocument { get; private set; }

		public ICommand DeleteDocument { get; private set; }

		public ICommand ShowDocColCommand { get; private set; }

		public bool CanPrintDocument { get; internal set; }

		/// <summary>
		/// The preview of the browser's selected document: it opens the document for editing and
		/// deletes it, then reads again the lines or the browser's list.
		/// </summary>
		public DocumentPreviewViewModel(INavigation navigation, DocumentBrowserViewModel documentBrowserViewModel, DocumentBrowserDocItemViewModel docTesViewModel)
			: base(navigation, documentBrowserViewModel)
		{
			DocumentBrowserView = documentBrowserViewModel;

			var editCommand = new EditDocumentCommand(navigation);
			// After the editor saves the document, this preview's lines are read again.
			editCommand.DocumentSaved += EditCommand_DocumentSaved;
			EditDocument = editCommand;

			DeleteDocument = new DelegateCommand<DocTesKey>(async (command, docTesKey) =>
			{
				try
				{
					// Answering "No" leaves the document and both lists untouched.
					if (await Application.Current.Messages.Query("Sei sicuro di voler eliminare questo documento?", "Si", "No"))
					{
						new DocumentiRepository(Application.Current.One).Delete(docTesKey);
						// Other listeners learn of the deletion through MessagingCenter. The
						// browser's list is reread, not this preview's lines.
						MessagingCenter.Send(Application.Current, new DocumentDeletedMessage());
						await documentBrowserViewModel.DocumentList.Read();
					}
				}
				catch (Exception ex)
				{
					Application.Current.Messages.Error(ex);
				}
			});

			// This is assigned last, so the edit and delete commands already exist when the
			// FilterDocTes change triggers UpdatePrintCommand and the read.
			DocTesViewModel = docTesViewModel;
		}

		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FilterDocTes")
			{
				// This runs before the base handler, so the commands match the new document before
				// its lines are read.
				this.UpdatePrintCommand();
			}

			base.OnPropertyChanged(e);
		}

		void UpdatePrintCommand()
		{
			try
			{
				// While the current document can be printed, the print and email commands are
				// created once and reused across documents. They receive the key as their command
				// parameter instead of capturing FilterDocTes.
				if (FilterDocTes != null && DocumentUtils.CanPrintDocument(FilterDocTes.Key))
				{
					if (PrintDocument == null)
					{
						PrintDocument = new ViewModelCommandProxy(this, new DelegateCommand<DocTesKey>(async (command, docTesKey) =>
						{
							try
							{
								await DocumentUtils.PrintDocument(navigation, docTesKey);
							}
							catch (Exception ex)
							{
								Application.Current.Messages.Error(ex);
							}
						}));

						NotifyPropertyChanged(() => PrintDocument);
					}

					if (EmailDocument == null)
					{
						EmailDocument = new ViewModelCommandProxy(this, new DelegateCommand<DocTesKey>(async (command, docTesKey) =>
						{
							try
							{
								var repository = new DocumentiRepository(Application.Current.One);
								var doc = repository.Read(docTesKey);

								// Without email attachment support, a WarningException is thrown.
								// The catch below shows it as an error.
								if (One.Forms.Net.Email.AreAttachmentsSupported)
								{
									await DocumentUtils.SendDocumentEmail(navigation, doc, repository);
								}
								else
								{
									throw new One.Core.WarningException("Nessun servizio email configurato");
								}

							}
							catch (Exception ex)
							{
								App.Current.Messages.Error(ex);
							}

						}));

						NotifyPropertyChanged(() => EmailDocument);
					}

				}
				else
				{
					// When there is no document or it cannot be printed, both commands are removed
					// and bindings are notified even if they were already null.
					PrintDocument = null;
					EmailDocument = null;

					NotifyPropertyChanged(() => PrintDocument);
					NotifyPropertyChanged(() => EmailDocument);
				}
			}
			catch (One.Core.WarningException)
			{
			}
		}

		private async void EditCommand_DocumentSaved(object sender, EventArgs e)
		{
			try
			{
				await Read();
			}
			catch (Exception ex)
			{
				Services.Messages.Error(this, new ErrorMessage(ex));
			}
		}
	}
}

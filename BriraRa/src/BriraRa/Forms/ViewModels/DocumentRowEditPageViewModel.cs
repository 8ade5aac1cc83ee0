/*
 * Backs the page that edits one document row (DocRig), either a new row built from an
 * ArticoloViewModel or an existing row that is edited in place or copied. Each constructor builds
 * a working row with docView.Doc.NewRow and assigns it through the DocRig setter, which hooks
 * DocRig_PropertyChanged. Each then runs InitCommon, InitRigDet, SetUserEditPrivileges,
 * CheckingAllUms, InitTipoOmag and InitCommands, though the two paths call SetUserEditPrivileges
 * at different points. Later edits to the row come back through DocRig_PropertyChanged as UI
 * notifications. Every read of HasErrors re-runs ValidateData, which sets ErrorMessage and its
 * background colour, while lot and serial editing keeps the DocRigDets list in step with
 * DocRig.DocRigDets.
 */
using One.ViewModels;
using One.Forms.Commands;
using BriraRa.Entities;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using LorleTec.Core.Utils;
using LorleTec.Core.Data;
using One.Core.Data;
using One.Common.Constants;
using static BriraRa.Constants.TbAgenti;
using BriraRa.Constants;
using BriraRa.Repositories;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
	/// <summary>
	/// The base ViewModel supplies SetAndNotifyIfChanged and NotifyPropertyChanged, and
	/// OnPropertyChanged is overridden near the end of the class to react to this view model's own
	/// notifications.
	/// </summary>
	public class DocumentRowEditPageViewModel : ViewModel
	{
		private BriraRa.Entities.DocRig templateDocRig;

		private BriraRa.Entities.DocRig docRig;
		/// <summary>
		/// Set only on the edit path, never for a new or copied row. ValidateData reads it for the
		/// promo checks and, when inShoppingCart is true, to measure the change in quantity against
		/// the stored row.
		/// </summary>
		private BriraRa.Entities.DocRig originalDocRig;
		private string labelDoneText;
		/// <summary>
		/// False for a new or copied row and true when an existing row is edited. ValidateData uses
		/// it to test only the change in QtaMag rather than the whole amount.
		/// </summary>
		private bool inShoppingCart;
		private bool showUmMag;
		private bool hasPrivDesArt;
		private bool hasPrivCauMag;
		private bool hasPrivPrz;
		private bool hasPrivSco1;
		private bool hasPrivSco2;
		private bool hasPrivSco3;
		private bool hasPrivSco4;
		private bool hasPrivSco5;
		private bool hasPrivSco6;
		private bool hasPrivOmag;
		private bool hasUMs;
		/// <summary>
		/// Cached result of the last ValidateData run. The HasErrors getter refreshes it before
		/// returning it.
		/// </summary>
		private bool hasErrors;
		private bool hasWarnings;
		private string errorMessageBackgroundColor = "red";
		private string errorMessage;
		private ILookupItem selectedTipoOmag;
		/// <summary>
		/// Filled by CheckingAllUms: the article's extra units come first and its base unit is
		/// always appended last. ChangeSelectedUM and GetAvailableUMsStringList both rely on that
		/// last position and on the count.
		/// </summary>
		private List<BriraRa.Entities.ArticoloUm> codUms = new List<BriraRa.Entities.ArticoloUm>();
		private List<ILookupItem> tipiOmaggio = new List<ILookupItem>();
		private ILookupItem selectedTbCauMag;
		private List<ILookupItem> tbCauMags = new List<ILookupItem>();
		private DocumentViewModel docView;
		private DocRigDetViewModel selectedDocRigDet;
		private ObservableCollection<DocRigDetViewModel> docRigDets;
		private ICommand deleteDocRigDetCommand;
		private bool canEditQtaRow = true;
		private Xamarin.Forms.Color docRigDetStatusColor;
		/// <summary>
		/// Must be set before SetupViewModel runs, because it picks the copy mode and whether
		/// originalDocRig is kept.
		/// </summary>
		private bool copyRow = false;
		private TbIva selectedCodIva;
		/// <summary>
		/// Loaded on the first read of CodiciIva and then reused, so the SelectedCodIva lookups
		/// compare against the same instances.
		/// </summary>
		private IEnumerable<TbIva> codiciIva;
		private ICommand searchLottiCommand;
		private decimal marOp;
		private Xamarin.Forms.Color marOpColor = Xamarin.Forms.Color.Green;
		private bool isMarOpVisible;
		private bool isSwitchMarOpVisible;
		/// <summary>
		/// Rebuilt by InitCommon. It always holds the row's own TbMag, and it can also hold the
		/// anag's TbMags and the agent's TbMag in front.
		/// </summary>
		private IList<TbMag> tbMags = new List<TbMag>();
		public DocRigDetEditViewModel docRigDetEditViewModel;
		private TbMag selectedTbMag;

		/// <summary>
		/// New-row constructor: the price lists and last-sale data come straight from the article
		/// view model, and the row starts with quantity 1.
		/// </summary>
		public DocumentRowEditPageViewModel(DocumentViewModel viewModel, ArticoloViewModel articolo)
		{

			ListinoAcq = articolo.ListinoAcq;
			ListinoMin = articolo.ListinoMin;
			isMarOpVisible = viewModel.IsPrzAcqVisible && App.Current.Options.CheckMarOpRig != OptionGenericCheck.NoCheck;
			isSwitchMarOpVisible = viewModel.IsSwitchPrzAcqVisible;
			docView = viewModel;
			// Assigning through the property subscribes DocRig_PropertyChanged before any values
			// are set, so the assignments below can already raise row notifications.
			DocRig = viewModel.Doc.NewRow();
			DocRig.CodArt = articolo.Articolo.CodArt;
			ArticoloUltVen = articolo.ArticoloUltVen;

			// On this path privileges are computed before the quantity and the lookups are set up.
			// SetupViewModel computes them only after InitRigDet.
			SetUserEditPrivileges();
			// EndInit sits in finally so the row always leaves init mode, even when the unit
			// conversion below throws.
			docRig.BeginInit();
			try
			{
				DocRig.Qta = 1M;
				// Replenishment documents start from the article's daily sales instead of 1. When
				// the units match, ignoring case, Qta and QtaMag both get the daily sales, so
				// DailySales 12 gives 12 and 12.
				if (viewModel.IsDocReintegro && articolo.DailySales > 0)
				{
					// Applicazione automatica quantità di vendita
					if (String.Compare(DocRig.CodUm, DocRig.CodUmMag, true) == 0)
					{
						DocRig.QtaMag = DocRig.Qta = articolo.DailySales;
					}
					else
					{
						// The units differ, so QtaMag takes the daily sales and Qta gets the
						// amount converted into the row unit, rounded by the NrDecQta option. The
						// current Qta of 1 is passed as well.
						DocRig.Qta = ArticoloUm.ConvertToUm2(DocRig.Key.Az, DocRig.CodArt, DocRig.CodUm, DocRig.CodUmMag, articolo.DailySales, DocRig.Qta, Application.Current.Options.NrDecQta);
						DocRig.QtaMag = articolo.DailySales;
					}
				}
			}
			finally
			{
				docRig.EndInit();
			}

			inShoppingCart = false;
			// Button caption for a new row. SetupViewModel sets "Salva" instead for edited and
			// copied rows.
			labelDoneText = "Aggiungi";
			InitCommon();
			InitRigDet(articolo.Articolo);
			CheckingAllUms();
			InitTipoOmag();
			InitCommands();

			// Plain string inequality, so unlike the check above this comparison is
			// case-sensitive.
			if (docRig.CodUm != docRig.CodUmMag)
			{
				ShowUmMag = true;
			}
			else
			{
				ShowUmMag = false;
			}
		}

		/// <summary>
		/// Edits an existing row by chaining to the template constructor with copyRow false.
		/// </summary>
		public DocumentRowEditPageViewModel(DocumentViewModel viewModel, BriraRa.Entities.DocRig currentDocRig) 
			: this(viewModel, currentDocRig, false)
		{
		}

		/// <summary>
		/// Template constructor: the price lists come from the template's article and the
		/// document's Anag. copyRow decides whether SetupViewModel edits the template row or makes
		/// a new row from it.
		/// </summary>
		public DocumentRowEditPageViewModel(DocumentViewModel viewModel, BriraRa.Entities.DocRig templateDocRig, bool copyRow)
		{
			ListinoAcq = GetListinoAcq(templateDocRig.Articolo, viewModel.Doc.Anag);
			ListinoMin = GetListinoMin(templateDocRig.Articolo, viewModel.Doc.Anag);
			ArticoloUltVen = GetArticoloUltVen(viewModel.Doc.Anag.Key, viewModel.Doc.AnagDest.Key, templateDocRig.Articolo.Key);

			docView = viewModel;
			this.copyRow = copyRow;
			SetupViewModel(templateDocRig);
		}

		/// <summary>
		/// Turns the ArticoloFreq record for this anag, article and destination into the last sale
		/// shown to the user. A missing destination is looked up with an empty code. Any missing
		/// key or record yields an empty ArticoloUltVen, never null.
		/// </summary>
		private Repositories.ArticoloUltVen GetArticoloUltVen(AnagKey anagKey, AnagDestKey anagDestKey, ArticoloKey articoloKey)
		{
			Repositories.ArticoloUltVen articoloUltVen = null;
			if (anagKey != null && articoloKey != null)
			{
				ArticoloFreq articoloFreq = new Repositories.ArticoliFreqRepository(Application.Current.One).Get(anagKey, articoloKey.Cod, anagDestKey?.Cod ?? "");
				if (articoloFreq != null)
				{
					articoloUltVen = new Repositories.ArticoloUltVen
					{
						DocKey = new DocTesKey
						{
							Az = articoloFreq.Key.Az,
							Tipo = articoloFreq.UltDocTipo,
							Anno = articoloFreq.UltDocAnno,
							Serie = articoloFreq.UltDocSerie,
							Nr = articoloFreq.UltDocNr
						},
						Data = articoloFreq.UltDocData,
						Prz = articoloFreq.UltDocPrz,
						Sco1 = articoloFreq.UltDocSco1,
						Sco2 = articoloFreq.UltDocSco2,
						Sco3 = articoloFreq.UltDocSco3,
						Sco4 = articoloFreq.UltDocSco4,
						Sco5 = articoloFreq.UltDocSco5,
						Sco6 = articoloFreq.UltDocSco6,
						Qta = articoloFreq.UltDocQtaMag
					};
				}
			}
			return articoloUltVen ?? new Repositories.ArticoloUltVen();
		}

		/// <summary>
		/// Gives null when there is no article. It gives the article's DefaultListino only when
		/// there is neither an anag nor a CodLisPrzAcq option. Otherwise the article resolves the
		/// list from the option, the anag and the current time.
		/// </summary>
		private Listino GetListinoAcq(Articolo articolo, Anag anag)
		{
			if (articolo != null)
			{
				if (anag is null && String.IsNullOrEmpty(Application.Current.Options.CodLisPrzAcq))
				{
					return articolo.DefaultListino;
				}
				else
				{
					return articolo.GetListinoAcq(Application.Current.Options.CodLisPrzAcq, anag, DateTime.Now);
				}
			}
			return null;
		}
		/// <summary>
		/// Same choice as GetListinoAcq, but driven by the ListinoPrzMin option and resolved
		/// through GetListinoMin.
		/// </summary>
		private Listino GetListinoMin(Articolo articolo, Anag anag)
		{
			if (articolo != null)
			{
				if (anag is null && String.IsNullOrEmpty(Application.Current.Options.ListinoPrzMin))
				{
					return articolo.DefaultListino;
				}
				else
				{
					return articolo.GetListinoMin(Application.Current.Options.ListinoPrzMin, anag, DateTime.Now);
				}
			}
			return null;
		}
		/// <summary>
		/// Builds the working row from the template inside BeginInit/EndInit. The copy is assigned
		/// to DocRig only after EndInit, so DocRig_PropertyChanged does not see the copying itself.
		/// </summary>
		private void SetupViewModel(BriraRa.Entities.DocRig templateDocRig)
		{
			BriraRa.Entities.DocRig newDocRig = docView.Doc.NewRow();
			this.templateDocRig = templateDocRig;
			isMarOpVisible = (docView?.IsPrzAcqVisible ?? false) && Application.Current.Options.CheckMarOpRig != OptionGenericCheck.NoCheck;
			isSwitchMarOpVisible = docView?.IsSwitchPrzAcqVisible ?? false;

			newDocRig.BeginInit();
			try
			{
				if (copyRow)
				{
					// A copy keeps the fresh key from NewRow, and Ord is aligned to that new row
					// number.
					templateDocRig.CopyTo(newDocRig, CopyMode.DiffKeyOnly);
					inShoppingCart = false;
					newDocRig.Ord = newDocRig.Key.Riga;
				}
				else
				{
					// Editing copies everything, then restores the template's Riga. ValidateData
					// relies on this to leave the row being edited out of the sum of same-article
					// rows.
					templateDocRig.CopyTo(newDocRig, CopyMode.FullCopy);
					this.originalDocRig = templateDocRig;
					newDocRig.Key.Riga = templateDocRig.Key.Riga;
					inShoppingCart = true;
				}
			}
			finally
			{
				newDocRig.EndInit();
			}
			DocRig = newDocRig;

			LabelDoneText = "Salva";
			InitCommon();
			InitRigDet(docRig.Articolo);
			SetUserEditPrivileges();
			CheckingAllUms();
			InitTipoOmag();
			InitCommands();

			if (docRig.CodUm != docRig.CodUmMag)
			{
				ShowUmMag = true;
			}
			else
			{
				ShowUmMag = false;
			}
		}

		public string DispEffettiva { get; private set; }

		public IList<TbMag> TbMags { get { return tbMags; } }
		public bool CanChangeTbMag { get; private set; }
		public TbMag SelectedTbMag
		{
			get
			{
				return selectedTbMag;
			}
			set
			{
				SetAndNotifyIfChanged(ref selectedTbMag, value);
			}
		}

		/// <summary>
		/// Builds the availability text, the TbMag choices and the movement-cause lookup for the
		/// current row. Example: row TbMag 1, anag TbMags 1 and 2, agent CodMag 3 gives the list 3,
		/// 1, 2. With no anag TbMags the list holds only the row's own TbMag.
		/// </summary>
		private void InitCommon()
		{
			DispEffettiva = ReadDispEffettiva(docRig.Key.Az, docRig.DocTipo, docRig.CodArt);

			Repositories.TbMagRepository tbMagsRepository = new Repositories.TbMagRepository(App.Current.One);
			BriraRa.Entities.DocRig docRowToEdit = docRig;
			tbMags.Clear();
			// Writes the backing field directly, so OnPropertyChanged does not fire and does not
			// write CodMag back to the row.
			selectedTbMag = tbMagsRepository.Read(new TbMagKey(docRowToEdit.Key.Az, docRowToEdit.CodMag));
			tbMags.Add(selectedTbMag);

			if (docView.Doc.TbMagsAnag?.Count > 0)
			{
				foreach (var tbMag in docView.Doc.TbMagsAnag)
				{
					if (!tbMags.Any(item => tbMag.Key.Az == item.Key.Az && tbMag.Key.Cod == item.Key.Cod))
					{
						tbMags.Add(tbMag);
					}
				}
				if (!tbMags.Any(item => docRowToEdit.Key.Az == item.Key.Az && docView.Doc.TbAgente.CodMag == item.Key.Cod))
				{
					TbMag tbMagAgente = tbMagsRepository.Read(new TbMagKey(docRowToEdit.Key.Az, docView.Doc.TbAgente.CodMag));
					tbMags.Insert(0, tbMagAgente);
				}
			}
			// The picker is offered only when there is more than one TbMag to choose from.
			CanChangeTbMag = tbMags.Count > 1;

            TbCauMagRepository tbCauMagRepository = new Repositories.TbCauMagRepository(App.Current.One);
			tbCauMags = new List<ILookupItem>();
			foreach (TbCauMag tbCauMed in tbCauMagRepository.GetAll().OrderBy(item => item.DesSint)
				.ThenBy(item => item.Des)
				.ThenBy(item => item.Key.Cod))
			{
				// Together with the check below this keeps only Uscita causes for replenishment
				// documents and only Entrata causes for all other documents. The list is already
				// sorted by DesSint, Des and Cod.
				if (docView.IsDocReintegro || tbCauMed.TipoXE == (byte)Constants.CauMagTipiXE.Entrata)
				{
					if (!docView.IsDocReintegro || tbCauMed.TipoXE == (byte)Constants.CauMagTipiXE.Uscita)
					{
						// The label falls back from DesSint to Des and then to "Codice: " followed
						// by the code.
						string des = tbCauMed.DesSint;
						if (string.IsNullOrEmpty(des))
						{
							des = tbCauMed.Des;
						}
						if (string.IsNullOrEmpty(des))
						{
							des = "Codice: " + tbCauMed.Key.Cod;
						}
						tbCauMags.Add(new LookupItem(tbCauMed.Key.Cod, des));
					}
				}
			}
			// Stays null when the row's CodCau is not among the filtered causes. It is assigned to
			// the field, so the row is not written back.
			selectedTbCauMag = tbCauMags.FirstOrDefault(o => (string)o.Value == docRowToEdit.CodCau);
		}

		/// <summary>
		/// Joins one value per GetDispEffettiva entry with " / ", using "N.d." for the whole text
		/// when nothing comes back. Example: values 5 and 0 with ShowDispNd on, where the second
		/// position's code is in the anag's TbMags, gives 5 (formatted with QtyDisplayFormat) then
		/// " / N.d. ◆".
		/// </summary>
		private string ReadDispEffettiva(short codAz, string docTipo, string codArt)
		{
			ProgrMagRepository progrMagRepository = new ProgrMagRepository(Application.Current.One);
			Documento doc = docView?.Doc;
			var showDispCodMags = App.Current.GetDispCodMags(doc);
			decimal[] dispEffettiva = progrMagRepository.GetDispEffettiva(codAz, docTipo, codArt, showDispCodMags);
			bool showDispNd = Application.Current.Options.ShowDispNd;
			string docRigDispEffettiva = "N.d.";
			if (dispEffettiva != null && dispEffettiva.Length > 0)
			{
				docRigDispEffettiva = "";
				int index = 0;
				foreach (decimal disp in dispEffettiva)
				{
					// The text is non-empty once a value has been appended, so the separator goes
					// before every value after the first.
					if (!string.IsNullOrEmpty(docRigDispEffettiva))
					{
						docRigDispEffettiva += " / ";
					}
					if (showDispNd && disp <= 0)
					{
						docRigDispEffettiva += "N.d.";
					}
					else
					{
						docRigDispEffettiva += string.Format("{0}", disp.ToString(Application.Current.QtyDisplayFormat));
					}
					//trattino selezione
					if (showDispCodMags != null && index < showDispCodMags.Length && doc != null)
					{
						if (doc.TbMagsAnag.Any(tbMag => tbMag.Key.Cod.ToString() == showDispCodMags[index]))
						{
							docRigDispEffettiva += " ◆";
						}
					}
					index += 1;
				}
			}
			return docRigDispEffettiva;
		}

		/// <summary>
		/// Sets up the lot and serial detail rows of the row. When either option equals 1 the
		/// article's own GesLotti or GesMatr flags decide. Any other non-zero option enables
		/// details for every article, so GestLotti 2 with GestMatr 0 always enables them.
		/// </summary>
		private void InitRigDet(Articolo articolo)
		{
			if (Application.Current.Options.GestLotti == 1 || Application.Current.Options.GestMatr == 1)
			{
				IsRigDetEnabled = articolo.GesLotti || articolo.GesMatr;
			}
			else
			{
				IsRigDetEnabled = Application.Current.Options.GestLotti != 0 || Application.Current.Options.GestMatr != 0;
			}

			if (deleteDocRigDetCommand is null)
			{
				// Created only once per instance and shared by every detail view model. A detail
				// is removed from the list only if the row's DeleteDetRow reports success, and
				// errors go to the message service instead of escaping the command.
				deleteDocRigDetCommand = new DelegateCommand<object>(
					(command, args) =>
					{
						try
						{
							DocRigDetViewModel toDelete = args as DocRigDetViewModel;
							if (toDelete != null && DocRig.DeleteDetRow(toDelete.DocRigDet))
							{
								docRigDets.Remove(toDelete);
							}
							SelectedDocRigDet = null;
							ResetDocRigDetEditViewModel();
						}
						catch (Exception ex)
						{
							Application.Current.Messages.Error(ex, null);
						}
					});
			}

			// Reading of ArticoloLotto and ProgrLotto

			IEnumerable<ArticoloLotto> articoliLotti = new Repositories.ArticoliLottiRepository(App.Current.One).GetAll()
				.Where(item => item.Key.Az == DocRig.Key.Az && item.Key.CodArt == DocRig.CodArt);
			// Lot stock is read for the codes in the ShowDispCodMags option, split on commas with
			// empty entries dropped.
			ProgrLotto[] progrLotti = new Repositories.ProgrLottiRepository(App.Current.One).GetEsisOrDispEffettiva(
				DocRig.Key.Az, DocRig.DocTipo, DocRig.CodArt, Application.Current.Options.ShowDispCodMags.Split(',', StringSplitOptions.RemoveEmptyEntries));

			docRigDets = new ObservableCollection<DocRigDetViewModel>();
			foreach (var docRigDet in DocRig.DocRigDets)
			{
				// A lot without an ArticoloLotto record gets SqlDateMin as its expiry. Stock sums
				// every ProgrLotto entry with the same lot code, ignoring case, across all
				// returned codes.
				DateTime dataScad = articoliLotti.FirstOrDefault(item => item.Key.Cod == docRigDet.CodLotto)?.DataScad ?? SqlLiterals.SqlDateMin;
				decimal esis = progrLotti.Where(item => String.Compare(item.Key.CodLotto, docRigDet.CodLotto, true) == 0)?.Sum(item => item?.Esis ?? 0) ?? 0;
				docRigDets.Add(CreateDocRigDetViewModel(docRigDet, dataScad, esis));
			}
			ResetDocRigDetEditViewModel();
			// Row quantity is locked only when the article manages lots and already has detail
			// rows. A null article counts as not managing lots.
			CanEditQtaRow = !(articolo?.GesLotti).GetValueOrDefault() || docRigDets.Count == 0;
		}

		/// <summary>
		/// The stripe colour uses the count of docRigDets at call time: an even count gives Default
		/// and an odd count gives WhiteSmoke. The caller must therefore add each item after
		/// creating it for the stripes to alternate.
		/// </summary>
		private DocRigDetViewModel CreateDocRigDetViewModel(DocRigDet docRigDet, DateTime dataScad, decimal esis)
		{
			return new DocRigDetViewModel(docRigDet, dataScad, esis)
			{
				BackgroundColor = (docRigDets.Count % 2 == 0 ? Xamarin.Forms.Color.Default : Xamarin.Forms.Color.WhiteSmoke),
				DeleteCommand = deleteDocRigDetCommand
			};
		}

		private void InitCommands()
		{
			// Turns the row into a descriptive row: CodArt becomes "D", the old description is
			// kept, all six discounts are zeroed and the old article code is put in front of the
			// notes. The command can run only while the row exists and is not already descriptive.
			ChangeCodArtInDes = new DelegateCommand<object>((cmd, args) =>
			{
				String origArtCod = docRig.CodArt;
				String origDesArt = docRig.DesArt;
				DocRig.CodArt = "D";
				DocRig.DesArt = origDesArt;
				// Azzeriamo gli sconti
				DocRig.Sco1 = 0;
				DocRig.Sco2 = 0;
				DocRig.Sco3 = 0;
				DocRig.Sco4 = 0;
				DocRig.Sco5 = 0;
				DocRig.Sco6 = 0;
				// Aggiungiamo una riga all'inizio delle note della riga per informare l'utente dell'articolo originale
				var noteString = $"Articolo: {origArtCod}";
				if (string.IsNullOrEmpty(docRig.Note))
				{
					DocRig.Note = noteString;
				}
				else
				{
					docRig.Note = noteString + "\n" + docRig.Note;
				}
				// IsArtDescr is now true, so the privileges are recomputed and the discount flags
				// notified, letting the UI unlock the discount fields.
				SetUserEditPrivileges();
				NotifyPropertyChanged(() => HasPrivSco1);
				NotifyPropertyChanged(() => HasPrivSco2);
				NotifyPropertyChanged(() => HasPrivSco3);
				NotifyPropertyChanged(() => HasPrivSco4);
				NotifyPropertyChanged(() => HasPrivSco5);
				NotifyPropertyChanged(() => HasPrivSco6);
			}, null, args => docRig != null && !IsArtDescr);

			// Applies the edit buffer to the detail rows. A lot needs a code and a non-zero
			// quantity; otherwise a serial code is tried. An existing entry with the same code,
			// ignoring case, is updated in place, and only new entries are added to both the row
			// and the list.
			SaveDocRigDetCommand = new DelegateCommand<object>((cmd, args) =>
			{
				ProgrLottiRepository progrLottiRepository = new ProgrLottiRepository(App.Current.One);

				// Lotti
				if (!string.IsNullOrEmpty(DocRigDetEditViewModel.CodLotto) && DocRigDetEditViewModel.Qta != 0)
				{
					DocRigDet docRigDet = DocRig.DocRigDets.FirstOrDefault(item => string.Compare(item.CodLotto, DocRigDetEditViewModel.CodLotto, true) == 0);
					// Only a newly created lot gets its expiry and stock looked up and a view
					// model added. An updated lot already has its entry in DocRigDets.
					bool bAdd = (docRigDet == null);
					if (bAdd)
					{
						docRigDet = DocRig.NewDetRow();
					}
					docRigDet.CodLotto = DocRigDetEditViewModel.CodLotto;
					docRigDet.Qta = DocRigDetEditViewModel.Qta;

					IEnumerable<ArticoloLotto> articoliLotti = new Repositories.ArticoliLottiRepository(App.Current.One).GetAll()
						.Where(item => item.Key.Az == DocRig.Key.Az && item.Key.CodArt == DocRig.CodArt);
					ProgrLotto[] progrLotti = progrLottiRepository.GetEsisOrDispEffettiva(DocRig.Key.Az, DocRig.DocTipo, DocRig.CodArt, Application.Current.Options.ShowDispCodMags.Split(',', StringSplitOptions.RemoveEmptyEntries));

					if (bAdd)
					{
						DateTime dataScad = articoliLotti.FirstOrDefault(item => item.Key.Cod == docRigDet.CodLotto)?.DataScad ?? SqlLiterals.SqlDateMin;
						decimal esis = progrLotti.Where(item => String.Compare(item.Key.CodLotto, docRigDet.CodLotto, true) == 0)?.Sum(item => item?.Esis ?? 0) ?? 0;
						DocRig.AddDetRow(docRigDet);
						docRigDets.Add(CreateDocRigDetViewModel(docRigDet, dataScad, esis));
					}
					SelectedDocRigDet = null;
					ResetDocRigDetEditViewModel();
				}
				else
				{
					// Matricole
					if (!string.IsNullOrEmpty(DocRigDetEditViewModel.CodMatr))
					{
						DocRigDet docRigDet = DocRig.DocRigDets.FirstOrDefault(item => string.Compare(item.CodMatr, DocRigDetEditViewModel.CodMatr, true) == 0);
						// In this branch bAdd is true when the serial already exists, so the new
						// detail is added on !bAdd.
						bool bAdd = (docRigDet != null);
						if (docRigDet == null)
						{
							docRigDet = DocRig.NewDetRow();
						}
						docRigDet.CodMatr = this.DocRigDetEditViewModel.CodMatr;
						// Each serial counts as a quantity of 1.
						docRigDet.Qta = 1;
						if (!bAdd)
						{
							DocRig.AddDetRow(docRigDet);
							docRigDets.Add(CreateDocRigDetViewModel(docRigDet, SqlLiterals.SqlDateMin, 0));
						}
						SelectedDocRigDet = null;
						ResetDocRigDetEditViewModel();
						// Row quantity becomes the total of the detail quantities, so three serial
						// rows give Qta 3.
						DocRig.Qta = 0;
						foreach (var row in docRigDets)
						{
							DocRig.Qta += row.DocRigDet.Qta;
						}
					}
					else
					{
						// Reached when there is no serial code and the lot code or lot quantity is
						// missing.
						Application.Current.Messages.Info("Attenzione, codice lotto/matricola o quantità non specificate");
					}
				}
			}
			);
			// Opens the lot-selection popup with the row and a copy of the current detail list.
			// The result comes back through DocumentRowLottiPage_Confirmed. Errors, including
			// those from PushAsync, are reported rather than thrown.
			searchLottiCommand = new DelegateCommand<object>(async (command, args) =>
			{
				try
				{
					DocumentRowLottiPage page = new DocumentRowLottiPage(
						new DocumentRowLottiPageViewModel(DocRig, new List<DocRigDetViewModel>(DocRigDets)));
					page.Confirmed += DocumentRowLottiPage_Confirmed;
					await PopupNavigation.Instance.PushAsync(page);
				}
				catch (Exception ex)
				{
					Application.Current.Messages.Error(ex, null);
				}
			});

		}

		/// <summary>
		/// A null or empty selection leaves the details as they were. Otherwise every detail of the
		/// row is replaced by one lot per selected item with its quantity, and DocRigDets is
		/// swapped for a new collection so its setter notifies the UI.
		/// </summary>
		private void DocumentRowLottiPage_Confirmed(object sender, List<ArticoloLottoViewModel> e)
		{
			if (e?.Count > 0)
			{
				// Replacing Lotti
				List<DocRigDetViewModel> docRigDetsOut = new List<DocRigDetViewModel>();

				DocRig.DocRigDets?.Clear();
				foreach (var elem in e)
				{
					DocRigDet docRigDet = DocRig.NewDetRow();
					docRigDet.CodLotto = elem.Cod;
					docRigDet.Qta = elem.Qta;

					ProgrLottiRepository progrLottiRepository = new ProgrLottiRepository(App.Current.One);
					IEnumerable<ArticoloLotto> articoliLotti = new Repositories.ArticoliLottiRepository(App.Current.One).GetAll()
						.Where(lotto => lotto.Key.Az == DocRig.Key.Az && lotto.Key.CodArt == DocRig.CodArt);
					ProgrLotto[] progrLotti = progrLottiRepository.GetEsisOrDispEffettiva(DocRig.Key.Az, DocRig.DocTipo, DocRig.CodArt, Application.Current.Options.ShowDispCodMags.Split(',', StringSplitOptions.RemoveEmptyEntries));
					DateTime dataScad = articoliLotti.FirstOrDefault(lotto => lotto.Key.Cod == docRigDet.CodLotto)?.DataScad ?? SqlLiterals.SqlDateMin;
					decimal esis = progrLotti.Where(progr => String.Compare(progr.Key.CodLotto, docRigDet.CodLotto, true) == 0)?.Sum(progr => progr?.Esis ?? 0M) ?? 0;

					DocRig.AddDetRow(docRigDet);

					docRigDetsOut.Add(CreateDocRigDetViewModel(docRigDet, dataScad, esis));
				}
				DocRigDets = new ObservableCollection<DocRigDetViewModel>(docRigDetsOut);
			}
		}

		/// <summary>
		/// Maps row property changes to view model notifications. The HasErrors notifications make
		/// bindings read HasErrors again, which re-runs ValidateData. The TotRigImp notification is
		/// what OnPropertyChanged reacts to by recalculating the margin.
		/// </summary>
		private void DocRig_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Imp" || e.PropertyName == "ImpLordo")
			{
				NotifyPropertyChanged(() => TotRigImp);
				NotifyPropertyChanged(() => HasErrors);
			}
			else
			{
				if (e.PropertyName == nameof(DocRig.CodArt))
				{
					SetUserEditPrivileges();
					NotifyPropertyChanged(nameof(ShowCodIva));
				}
				else
				{
					if (e.PropertyName == nameof(DocRig.CodIva))
					{
						SelectedCodIva = CodiciIva.FirstOrDefault(x => x.Key.Cod == DocRig.CodIva);
					}
					else
					{
						if (e.PropertyName == "DesArt")
						{
							NotifyPropertyChanged(() => HasErrors);
						}
						else
						{
							if (e.PropertyName == "QtaMag")
							{
								NotifyPropertyChanged(() => HasErrors);
							}
							else
							{
								// Discounts 2 to 6 each depend on the one before being non-zero,
								// so any change to a property whose name starts with "Sco"
								// refreshes them. Sco1 depends on no other discount.
								if (e.PropertyName.StartsWith("Sco"))
								{
									NotifyPropertyChanged(() => HasPrivSco2);
									NotifyPropertyChanged(() => HasPrivSco3);
									NotifyPropertyChanged(() => HasPrivSco4);
									NotifyPropertyChanged(() => HasPrivSco5);
									NotifyPropertyChanged(() => HasPrivSco6);
								}
								else
								{
									if (e.PropertyName == "TotQtaMagRigDet")
									{
										// Compares the row quantity with the total of its details.
										// With QtaMag 10 and 6 assigned the colour is OrangeRed,
										// an equal total gives Green and a larger total gives
										// Default.
										if (docRig.QtaMag > docRig.TotQtaMagRigDet)
										{
											DocRigDetStatusColor = Xamarin.Forms.Color.OrangeRed;
										}
										else
										{
											if (docRig.QtaMag == docRig.TotQtaMagRigDet)
											{
												DocRigDetStatusColor = Xamarin.Forms.Color.Green;
											}
											else
											{
												DocRigDetStatusColor = Xamarin.Forms.Color.Default;
											}
										}
									}
									else
									{
										if (e.PropertyName == nameof(DocRig.CodMag))
										{
											// SelectedTbMag becomes null when the new CodMag is
											// not in tbMags.
											TbMag tbMag = tbMags.FirstOrDefault(item => item.Key.Az == DocRig.Key.Az && item.Key.Cod == DocRig.CodMag);
											SelectedTbMag = tbMag;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		public bool CanEditQtaRow
		{
			get { return canEditQtaRow; }
			private set { SetAndNotifyIfChanged(ref canEditQtaRow, value); }
		}

		public bool IsGesLottiEnabled
		{
			get { return Application.Current.Options.GestLotti != 0; }
		}

		public bool IsGesMatrEnabled
		{
			get { return Application.Current.Options.GestMatr != 0; }
		}

		public DocumentViewModel DocView
		{
			get { return docView; }
		}

		public Xamarin.Forms.Color DocRigDetStatusColor
		{
			get { return docRigDetStatusColor; }
			set { SetAndNotifyIfChanged(ref docRigDetStatusColor, value); }
		}

		/// <summary>
		/// The handler moves from the old row to the new one. The ReferenceEquals check keeps a
		/// repeated assignment of the same row from subscribing twice.
		/// </summary>
		public BriraRa.Entities.DocRig DocRig
		{
			get { return docRig; }
			private set
			{
				if (!ReferenceEquals(docRig, value))
				{
					if (docRig != null)
					{
						docRig.PropertyChanged -= DocRig_PropertyChanged;
					}
					docRig = value;
					if (docRig != null)
					{
						docRig.PropertyChanged += DocRig_PropertyChanged;
					}
					NotifyPropertyChanged("DocRig");
				}
			}
		}

		public ObservableCollection<DocRigDetViewModel> DocRigDets
		{
			get { return docRigDets; }
			private set { SetAndNotifyIfChanged(ref docRigDets, value); }
		}

		public DocRigDetViewModel SelectedDocRigDet
		{
			get { return selectedDocRigDet; }
			set { SetAndNotifyIfChanged(ref selectedDocRigDet, value); }
		}

		/// <summary>
		/// Shows the gross amount or the net amount of the row, depending on the
		/// DocShowValRigaLordo option.
		/// </summary>
		public decimal TotRigImp
		{
			get
			{
				if (Application.Current.Options.DocShowValRigaLordo)
				{
					return docRig.ImpLordo;
				}
				return docRig.Imp;
			}
		}

		public string LabelDoneText
		{
			get { return labelDoneText; }
			private set
			{
				if (labelDoneText != value)
				{
					labelDoneText = value;
					NotifyPropertyChanged("LabelDoneText");
				}
			}
		}

		public int UMCount { get { return codUms.Count; } }

		public bool ShowUmMag
		{
			get { return showUmMag; }
			private set
			{
				if (showUmMag != value)
				{
					showUmMag = value;
					NotifyPropertyChanged("ShowUmMag");
				}
			}
		}

		public bool HasUMs
		{
			get { return hasUMs; }
			private set
			{
				if (hasUMs != value)
				{
					hasUMs = value;
					NotifyPropertyChanged("HasUMs");
				}
			}
		}

		public bool HasPrivPrz
		{
			get
			{
				return hasPrivPrz;
			}

			private set
			{
				SetAndNotifyIfChanged(ref hasPrivPrz, value);
			}
		}

		public bool HasPrivCauMag
		{
			get
			{
				return hasPrivCauMag;
			}

			private set
			{
				SetAndNotifyIfChanged(ref hasPrivCauMag, value);
			}
		}

		public bool HasPrivSco1
		{
			get
			{
				return hasPrivSco1;
			}

			private set
			{
				SetAndNotifyIfChanged(ref hasPrivSco1, value);
			}
		}

		/// <summary>
		/// The stored privilege counts only for a Normale TipoOmag row, and only when Sco1 is not
		/// editable, is already non-zero, or the row is descriptive. With privileges on Sco1 and
		/// Sco2 and Sco1 at 0, Sco2 stays locked until Sco1 is filled. Sco3 to Sco6 follow the same
		/// chain.
		/// </summary>
		public bool HasPrivSco2
		{
			get
			{
				return hasPrivSco2 && docRig.TipoOmag == (byte)TipiOmag.Normale && (!hasPrivSco1 || docRig.Sco1 != 0 || IsArtDescr);
			}

			private set
			{
				SetAndNotifyIfChanged(ref hasPrivSco2, value);
			}
		}

		public bool HasPrivSco3
		{
			get
			{
				return hasPrivSco3 && docRig.TipoOmag == (byte)TipiOmag.Normale && (!hasPrivSco2 || docRig.Sco2 != 0 || IsArtDescr);
			}

			private set
			{
				SetAndNotifyIfChanged(ref hasPrivSco3, value);
			}
		}

		public bool HasPrivSco4
		{
			get
			{
				return hasPrivSco4 && docRig.TipoOmag == (byte)TipiOmag.Normale && (!hasPrivSco3 || docRig.Sco3 != 0 || IsArtDescr);
			}

			private set
			{
				SetAndNotifyIfChanged(ref hasPrivSco4, value);
			}
		}

		public bool HasPrivSco5
		{
			get
			{
				return hasPrivSco5 && docRig.TipoOmag == (byte)TipiOmag.Normale && (!hasPrivSco4 || docRig.Sco4 != 0 || IsArtDescr);
			}

			private set
			{
				SetAndNotifyIfChanged(ref hasPrivSco5, value);
			}
		}

		public bool HasPrivSco6
		{
			get
			{
				return hasPrivSco6 && docRig.TipoOmag == (byte)TipiOmag.Normale && (!hasPrivSco5 || docRig.Sco5 != 0 || IsArtDescr);
			}

			private set
			{
				SetAndNotifyIfChanged(ref hasPrivSco6, value);
			}
		}

		public bool HasPrivOmag
		{
			get
			{
				return hasPrivOmag;
			}

			private set
			{
				SetAndNotifyIfChanged(ref hasPrivOmag, value);
			}
		}

		public bool HasPrivDesArt
		{
			get
			{
				return hasPrivDesArt;
			}

			private set
			{
				SetAndNotifyIfChanged(ref hasPrivDesArt, value);
			}
		}

		public bool IsRigDetEnabled { get; private set; }

		/// <summary>
		/// The edit buffer for lot and serial input is created on first access when none has been
		/// set.
		/// </summary>
		public DocRigDetEditViewModel DocRigDetEditViewModel { get => docRigDetEditViewModel ?? (docRigDetEditViewModel = new DocRigDetEditViewModel()); private set => SetAndNotifyIfChanged(ref docRigDetEditViewModel, value); }

		/// <summary>
		/// Indicates if rows is being added or changed (the row has been fully loaded from the docs).
		/// </summary>
		public bool InShoppingCart
		{
			get
			{
				return inShoppingCart;
			}

			private set
			{
				SetAndNotifyIfChanged(ref inShoppingCart, value);
			}
		}

		/// <summary>
		/// Every read runs the full validation, which can also change ErrorMessage, its colour and
		/// HasWarnings as a side effect.
		/// </summary>
		public bool HasErrors
		{
			get
			{
				ValidateData();
				return hasErrors;
			}
		}

		/// <summary>
		/// Only reflects the last ValidateData run, which the HasErrors getter triggers.
		/// </summary>
		public bool HasWarnings
		{
			get
			{
				return hasWarnings;
			}
		}

		public string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
			private set
			{
				SetAndNotifyIfChanged(ref errorMessage, value);
			}
		}

		public string ErrorMessageBackgroundColor
		{
			get
			{
				return errorMessageBackgroundColor;
			}
			private set
			{
				SetAndNotifyIfChanged(ref errorMessageBackgroundColor, value);
			}
		}

		/// <summary>
		/// Writes the chosen type to the row. Any type other than Normale zeroes all six discounts
		/// and notifies their privileges, because the getters for discounts 2 to 6 require Normale.
		/// </summary>
		public ILookupItem SelectedTipoOmag
		{
			get
			{
				return selectedTipoOmag;
			}

			set
			{
				if (SetAndNotifyIfChanged(ref selectedTipoOmag, value))
				{
					docRig.TipoOmag = (byte)selectedTipoOmag.Value;
					if (docRig.TipoOmag != (byte)TipiOmag.Normale)
					{
						docRig.Sco1 = 0;
						docRig.Sco2 = 0;
						docRig.Sco3 = 0;
						docRig.Sco4 = 0;
						docRig.Sco5 = 0;
						docRig.Sco6 = 0;
						NotifyPropertyChanged(() => HasPrivSco1);
						NotifyPropertyChanged(() => HasPrivSco2);
						NotifyPropertyChanged(() => HasPrivSco3);
						NotifyPropertyChanged(() => HasPrivSco4);
						NotifyPropertyChanged(() => HasPrivSco5);
						NotifyPropertyChanged(() => HasPrivSco6);
					}
				}
			}
		}

		public List<ILookupItem> TipiOmaggio
		{
			get { return tipiOmaggio; }
		}

		public ILookupItem SelectedTbCauMag
		{
			get
			{
				return selectedTbCauMag;
			}

			set
			{
				if (SetAndNotifyIfChanged(ref selectedTbCauMag, value))
				{
					docRig.CodCau = (string)selectedTbCauMag.Value;
				}
			}
		}

		public List<ILookupItem> TbCauMags
		{
			get { return tbCauMags; }
		}

		/// <summary>
		/// True for the article codes "D" and "M", ignoring case.
		/// </summary>
		public bool ShowCodIva
		{
			get
			{
				return DocRig?.CodArt?.Equals("D", StringComparison.OrdinalIgnoreCase) == true ||
					   DocRig?.CodArt?.Equals("M", StringComparison.OrdinalIgnoreCase) == true;
			}
		}

		/// <summary>
		/// Writing CodIva raises the row's CodIva change, which sets this property again to the
		/// same cached item. SetAndNotifyIfChanged then reports no change and the loop stops.
		/// </summary>
		public TbIva SelectedCodIva
		{
			get
			{
				return selectedCodIva;
			}
			set
			{
				if (SetAndNotifyIfChanged(ref selectedCodIva, value))
				{
					DocRig.CodIva = value.Key.Cod;
				}
			}
		}

		/// <summary>
		/// The repository is queried only while nothing is cached, and an empty list stands in for
		/// a null result.
		/// </summary>
		public IEnumerable<TbIva> CodiciIva
		{
			get
			{
				if (codiciIva == null)
				{
					TbIvaRepository repository = new TbIvaRepository(Application.Current.One);
					codiciIva = repository.GetAll();
				}
				return (codiciIva ?? new List<TbIva>());
			}
		}

		public ICommand SearchLottiCommand
		{
			get { return searchLottiCommand; }
		}

		/// <summary>
		/// Builds the gift-type list from the DocTipiOmag option, a comma list of
		/// "code=description" entries. An entry without a description takes the description of the
		/// TipiOmag value, so "1=A,3" gives (1, "A") and (3, description of value 3). Any entry
		/// whose code fails to parse as a byte replaces the whole list with all TipiOmag values.
		/// </summary>
		private void InitTipoOmag()
		{
			bool defTipoOmag = string.IsNullOrEmpty(Application.Current.Options.DocTipiOmag);
			if (!defTipoOmag)
			{
				string[] values = Application.Current.Options.DocTipiOmag.Split(',');
				try
				{
					List<ILookupItem> list = new List<ILookupItem>();
					foreach (string value in values)
					{
						string[] item = value.Split('=');
						byte cod;
						string des;
						if (item.Length > 1)
						{
							cod = byte.Parse(item[0]);
							des = item[1];
						}
						else
						{
							cod = byte.Parse(item[0]);
							des = LookupItem.ExtractDescriptionFromEnum(typeof(TipiOmag), (TipiOmag)cod);
						}
						list.Add(new LookupItem(cod, des));
					}
					tipiOmaggio = list;
				}
				catch
				{
					defTipoOmag = true;
				}
			}
			if (defTipoOmag)
			{
				tipiOmaggio = LookupItem.NewListFromEnum<byte>(typeof(TipiOmag));
			}
			// Stays null when the row's TipoOmag is not in the list.
			selectedTipoOmag = tipiOmaggio.FirstOrDefault(o => (byte)o.Value == docRig.TipoOmag);
		}

		/// <summary>
		/// A row without PromoCod takes its privileges from the current agent. A "PV" document
		/// (admin) or a descriptive row grants everything except the movement cause. FlgPrzNetto
		/// blocks all discounts even then, and each discount otherwise needs its own bit in
		/// PrivSco. A promo row locks everything, and its price stays editable unless EditPrzPromo
		/// is NoEdit.
		/// </summary>
		private void SetUserEditPrivileges()
		{
			if (String.IsNullOrEmpty(docRig.PromoCod))
			{
				bool admin = string.Compare(DocView.Doc.DocTipo, "PV", true) == 0;
				bool orderAdmin = string.Compare(DocView.Doc.DocTipo, "OV", true) == 0;
				if (admin || IsArtDescr || Application.Current.CurrentProfile.TbAgente.PrivPrz != 0)
				{
					HasPrivPrz = true;
				}
				else
				{
					HasPrivPrz = false;
				}
				TbAgenti.PrivSconti privSco = (TbAgenti.PrivSconti)Application.Current.CurrentProfile.TbAgente.PrivSco;
				HasPrivSco1 = !docRig.FlgPrzNetto && (admin || IsArtDescr || (privSco & TbAgenti.PrivSconti.Sco1) == TbAgenti.PrivSconti.Sco1);
				HasPrivSco2 = !docRig.FlgPrzNetto && (admin || IsArtDescr || (privSco & TbAgenti.PrivSconti.Sco2) == TbAgenti.PrivSconti.Sco2);
				HasPrivSco3 = !docRig.FlgPrzNetto && (admin || IsArtDescr || (privSco & TbAgenti.PrivSconti.Sco3) == TbAgenti.PrivSconti.Sco3);
				HasPrivSco4 = !docRig.FlgPrzNetto && (admin || IsArtDescr || (privSco & TbAgenti.PrivSconti.Sco4) == TbAgenti.PrivSconti.Sco4);
				HasPrivSco5 = !docRig.FlgPrzNetto && (admin || IsArtDescr || (privSco & TbAgenti.PrivSconti.Sco5) == TbAgenti.PrivSconti.Sco5);
				HasPrivSco6 = !docRig.FlgPrzNetto && (admin || IsArtDescr || (privSco & TbAgenti.PrivSconti.Sco6) == TbAgenti.PrivSconti.Sco6);

				HasPrivOmag = admin || IsArtDescr || Application.Current.CurrentProfile.TbAgente.PrivOmag != 0;
				HasPrivDesArt = admin || IsArtDescr || Application.Current.CurrentProfile.TbAgente.PrivDesArt != 0;
				// Movement cause is never editable on "PV" or "OV" documents, whatever the agent's
				// privilege.
				HasPrivCauMag = !admin && !orderAdmin && Application.Current.CurrentProfile.TbAgente.PrivCauMag != 0; // false per documenti PV e OV
			}
			else
			{
				//Profilo non editabile se riga articolo in una promo
				if (Application.Current.Options.EditPrzPromo == EditField.NoEdit)
				{
					HasPrivPrz = false;
				}
				else
				{
					HasPrivPrz = true;
				}
				HasPrivCauMag = false;
				HasPrivSco1 = false;
				HasPrivSco2 = false;
				HasPrivSco3 = false;
				HasPrivSco4 = false;
				HasPrivSco5 = false;
				HasPrivSco6 = false;
				HasPrivOmag = false;
				HasPrivDesArt = false;
			}
		}

		/// <summary>
		/// Lists the article's extra units from the repository and appends its base unit last.
		/// hasUMs is true only when more than that one entry exists. It is set on the field, so no
		/// HasUMs notification is raised.
		/// </summary>
		private void CheckingAllUms()
		{
			codUms.Clear();

			var articoloUMRepository = new ArticoliUmRepository(Application.Current.One);
			foreach (var codUm in articoloUMRepository.GetAll(docRig.Articolo.Key.Az, docRig.Articolo.CodArt))
			{
				codUms.Add(new ArticoloUm(new ArticoliUmKey { Az = docRig.Articolo.Key.Az, CodArt = docRig.Articolo.CodArt, CodUm = codUm }));
			}

			codUms.Add(new ArticoloUm(new ArticoliUmKey { Az = docRig.Articolo.Key.Az, CodArt = docRig.Articolo.CodArt, CodUm = docRig.Articolo.CodUm }));

			if (codUms.Count == 1)
			{
				hasUMs = false;
			}
			else
			{
				hasUMs = true;
			}
		}

		/// <summary>
		/// Walks every entry except the last (the base unit). Choosing CodUmMag resets the unit and
		/// copies QtaMag into Qta on each pass. A matching extra unit switches CodUm, shows the
		/// stock unit and returns without converting Qta. An unknown code, or a list holding only
		/// the base unit, changes nothing.
		/// </summary>
		public void ChangeSelectedUM(String newCodUm)
		{
			for (int i = 0; i < UMCount - 1; i++)
			{
				if (newCodUm != DocRig.CodUmMag)
				{
					if (newCodUm == codUms[i].Key.CodUm)
					{
						DocRig.CodUm = codUms[i].Key.CodUm;
						ShowUmMag = true;
						DocRig.NotifyPropertyChanged("CodUm");
						DocRig.NotifyPropertyChanged("Qta");
						return;
					}
				}
				else
				{
					DocRig.CodUm = DocRig.CodUmMag;
					DocRig.Qta = DocRig.QtaMag;
					ShowUmMag = false;
					DocRig.NotifyPropertyChanged("CodUm");
					DocRig.NotifyPropertyChanged("Qta");
				}
			}
		}

		/// <summary>
		/// Returns one fewer than the count of units, leaving out the row's current unit. Units [A,
		/// B] with CodUm B give [A].
		/// </summary>
		public string[] GetAvailableUMsStringList()
		{
			string[] available = new string[UMCount - 1];
			int n = 0;
			for (int i = 0; i < UMCount; i++)
			{
				if (codUms[i].Key.CodUm != docRig.CodUm)
				{
					available[n] = codUms[i].Key.CodUm;
					n++;
				}
			}
			return available;
		}

		public ICommand ChangeCodArtInDes { get; private set; }

		public ICommand SaveDocRigDetCommand { get; private set; }

		/// <summary>
		/// An empty or null code counts as descriptive, as does "D" ignoring case. "M" does not,
		/// even though ShowCodIva accepts it.
		/// </summary>
		public bool IsArtDescr
		{
			get
			{
				string codArt = docRig?.CodArt ?? "";
				return codArt == "" || String.Compare(codArt, "D", true) == 0;
			}
		}

		public Listino ListinoAcq { get; private set; }
		public Listino ListinoMin { get; private set; }
		public Repositories.ArticoloUltVen ArticoloUltVen { get; private set; }

		public bool IsMarOpVisible
		{
			get { return isMarOpVisible; }
			set
			{
				SetAndNotifyIfChanged(ref isMarOpVisible, value);
			}
		}

		public bool IsSwitchMarOpVisible
		{
			get { return isSwitchMarOpVisible; }
			set
			{
				SetAndNotifyIfChanged(ref isSwitchMarOpVisible, value);
			}
		}

		public decimal MarOp
		{
			get { return marOp; }
			set
			{
				SetAndNotifyIfChanged(ref marOp, value);
			}
		}

		public Xamarin.Forms.Color MarOpColor
		{
			get { return marOpColor; }
			set
			{
				SetAndNotifyIfChanged(ref marOpColor, value);
			}
		}

		/// <summary>
		/// Checks run in order and the first error wins: description, quantity, stock for all rows
		/// of the article, promo limits, then the margin and a second stock check. A successful
		/// stock check with a message becomes a warning that replaces any margin warning.
		/// </summary>
		public void ValidateData()
		{
			var errorString = "";
			var warningString = "";
			// Total Qta of the other rows with the same article plus this row. Other rows of 3 and
			// 2 with this row at 4 give 9.
			var qtaMagOtherSum = docView.Doc.Rows.Where(dr => dr.Key.Riga != docRig.Key.Riga && dr.CodArt == docRig.CodArt).Sum(dr => dr.Qta) + docRig.Qta;

			if (docRig.DesArt.Length == 0)
			{
				errorString = string.Format("Descrizione articolo obbligatoria.", Application.Current.Title);
			}
			else if (docRig.DesArt.Length > DocRig.DesMaxLength)
			{
				errorString = string.Format("La lunghezza della descrizione articolo può essere al massimo di {0} caratteri.", DocRig.DesMaxLength);
			}
			else if (docRig.QtaMag <= 0)
			{
				errorString = "Inserire la quantità";
			}
			else
			{
				if (!DocumentViewModel.ValidateQta(docView.Doc, DocRig.CodArt, qtaMagOtherSum, out string message))
				{
					errorString = message;
				}
				else
				{
					// Promo limits apply only when editing a stored row. Copies and new rows have
					// no originalDocRig.
					if (originalDocRig != null)
					{
						// Validate rows of Promo
						switch (originalDocRig.Promo.Tipo)
						{
							case TipiPromo.PREZZO:
							case TipiPromo.ESPANSIONE:
								{
									// per editing e Maggiorazione
									if (Application.Current.Options.EditPrzPromo == EditField.Maggiorazione)
									{
										PromoRig promoRig = new PromoRigRepository(App.Current.One).Read(new PromoRigKey(docRig.Key.Az, docRig.PromoCod, docRig.PromoRiga));
										if (docRig.Prz < promoRig?.Prz)
										{
											errorString = string.Format("Prezzo non applicabile perché inferiore al prezzo della Promo: {0:#,###,##0.00} €", promoRig?.Prz);
											// This break leaves the switch, so the child-row
											// quantity check is skipped once the price check
											// fails.
											break;
										}
									}
									foreach (DocRig childRow in docView.Doc.FindChildRows(originalDocRig))
									{
										PromoRig childPromoRig = childRow.Promo.PromoRigCollection.FirstOrDefault(r => String.Compare(r.CodArt, childRow.CodArt, true) == 0);
										if (childPromoRig != null)
										{
											if (docRig.QtaMag < childPromoRig.QtaMag)
											{
												errorString = $"Promo non applicabile per quantità inferiori a {childPromoRig.QtaMag}";
												// This break leaves only the loop, so the first
												// child whose promo quantity is not reached sets the
												// error.
												break;
											}
										}
									}
									break;
								}
							default:
								break;
						}
					}

				}
			}

			if (String.IsNullOrEmpty(errorString))
			{
				// The price-minimum result takes precedence over the margin result. In Avverti
				// mode both only produce warnings; any other check mode turns them into errors.
				if (!docRig.IsPromo && App.Current.Options.CheckMarOpRig != OptionGenericCheck.NoCheck)
				{
					if (!UpdateMarOp(out decimal currMarOp, out bool validByMarOp, out bool validByPrzNetto))
					{
						if (App.Current.Options.CheckMarOpRig == OptionGenericCheck.Avverti)
						{
							if (!validByPrzNetto)
							{
								warningString = "Attenzione prezzo impostato inferiore al prezzo minimo";
							}
							else
							{
								if (!validByMarOp)
								{
									warningString = $"Attenzione margine operativo al {currMarOp}%";
								}
							}
						}
						else
						{
							if (!validByPrzNetto)
							{
								errorString = "Prezzo impostato inferiore al prezzo minimo";
							}
							else
							{
								if (!validByMarOp)
								{
									errorString = $"Margine operativo {currMarOp}% non valido";
								}
							}
						}
					}
				}
				if (String.IsNullOrEmpty(errorString))
				{
					decimal qtaToTest;
					// An edited row tests only the change, so an original QtaMag of 5 raised to 8
					// tests 3. A zero change skips the stock check.
					if (inShoppingCart)
					{
						qtaToTest = DocRig.QtaMag - originalDocRig.QtaMag;
					}
					else
					{
						qtaToTest = DocRig.QtaMag;
					}
					if (qtaToTest != 0)
					{
						if (DocumentViewModel.ValidateQta(docView.Doc, DocRig.CodArt, qtaToTest, out string message))
						{
							if (!string.IsNullOrEmpty(message))
							{
								warningString = message;
							}
						}
						else
						{
							errorString = message;
						}
					}
				}
			}
			// Flags notify only when they change. Errors show on red and warnings on orange, and
			// with neither the message is cleared while the background colour stays as it was.
			bool newHasErrors = errorString != "";
			bool newHasWarnings = warningString != "";

			if (newHasErrors != hasErrors)
			{
				hasErrors = newHasErrors;
				NotifyPropertyChanged(() => HasErrors);
			}
			if (newHasWarnings != hasWarnings)
			{
				hasWarnings = newHasWarnings;
				NotifyPropertyChanged(() => HasWarnings);
			}
			if (hasErrors)
			{
				ErrorMessageBackgroundColor = "red";
				ErrorMessage = errorString;
			}
			else
			{
				if (hasWarnings)
				{
					ErrorMessageBackgroundColor = "orange";
					ErrorMessage = warningString;
				}
				else
				{
					ErrorMessage = "";
				}
			}
		}

		/// <summary>
		/// Clears the lot, serial and unit fields and proposes the quantity still to assign. Qta 10
		/// with details of 4 and 3 proposes 3. When nothing remains the buffer keeps its old
		/// quantity, and with Qta 0 or no details nothing is touched.
		/// </summary>
		public void ResetDocRigDetEditViewModel()
		{
			if (DocRig?.Qta > 0)
			{
				if (DocRig?.DocRigDets != null)
				{
					var q = new List<DocRigDet>(DocRig.DocRigDets).Sum(drd => drd.Qta);
					DocRigDetEditViewModel.CodLotto = "";
					DocRigDetEditViewModel.CodMatr = "";
					DocRigDetEditViewModel.CodUm = "";
					if (DocRig.Qta - q > 0)
					{
						DocRigDetEditViewModel.Qta = DocRig.Qta - q;
					}
				}
			}
		}

		/// <summary>
		/// Syncs the view model's own changes back. A new detail selection is loaded into the edit
		/// buffer, with null when the selection is cleared. A TbMag choice is written to the row's
		/// CodMag, and a total change recalculates the margin.
		/// </summary>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.PropertyName == nameof(SelectedDocRigDet))
			{
				DocRigDetEditViewModel.SetProperties(SelectedDocRigDet?.DocRigDet);
			}
			else
			{
				if (e.PropertyName == nameof(SelectedTbMag))
				{
					// A missing or zero TbMag code keeps the row's CodMag, and only a row still at
					// 0 falls back to the agent's CodMag.
					if (SelectedTbMag?.Key?.Cod != null && SelectedTbMag?.Key.Cod != 0)
					{
						DocRig.CodMag = SelectedTbMag.Key.Cod;
					}
					else
					{
						if (DocRig.CodMag == 0)
						{
							DocRig.CodMag = Application.Current.CurrentProfile.TbAgente.CodMag;
						}
					}
				}
				else
				{
					if (e.PropertyName == nameof(TotRigImp))
					{
						UpdateMarOp(out _, out _, out _);
					}
				}
			}
		}

		/// <summary>
		/// Checks if the current DocRig row has a valid marOp and prz net
		/// </summary>
		private bool UpdateMarOp(out decimal currMarOp, out bool validByMarOp, out bool validByPrzNetto)
		{
			currMarOp = 0.0M;
			validByMarOp = false;
			validByPrzNetto = false;
			bool result = ListinoAcq != null ? docRig.ValidateMarOp(ListinoAcq.PrzNetto, ListinoMin.PrzNetto, out currMarOp, out validByMarOp, out validByPrzNetto) : true;
			validByMarOp = ListinoAcq != null ? validByMarOp : true;
			validByPrzNetto = ListinoAcq != null ? validByPrzNetto : true;
			if (validByMarOp)
			{
				MarOpColor = Xamarin.Forms.Color.Green;
			}
			else
			{
				MarOpColor = Xamarin.Forms.Color.Red;
			}
			MarOp = currMarOp;
			return result;
		}
	}
}

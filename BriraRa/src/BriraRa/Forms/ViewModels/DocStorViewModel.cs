using System.Windows.Input;
using LorleTec.Foundations;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
	/// <summary>
	/// Presents one stored document as a list row: a number label, a short type name and optional
	/// links to an article view model and a plus command. The three-argument constructor first runs
	/// the one-argument one and then ties the article view model to this document.
	/// </summary>
	public class DocStorViewModel : ObservableObject
	{
		private string info;
		private string desDocTipo;
		private ArticoloViewModel articoloViewModel;
		private ICommand plusClickedCommand;

		public DocStorViewModel(BriraRa.Entities.DocStorEntity docStor, ArticoloViewModel articoloViewModel, ICommand plusClickedCommand) : this(docStor)
		{
			this.articoloViewModel = articoloViewModel;
			// The article view model is given the same document, so both refer to one record.
			this.articoloViewModel.DocStor = docStor;
			this.plusClickedCommand = plusClickedCommand;
		}

		public DocStorViewModel(BriraRa.Entities.DocStorEntity docStor)
		{
			this.DocStor = docStor;

			// For example, Nr 15 with Serie "A" gives "15-A"; a blank series leaves just "15".
			this.info = docStor.Key.Nr.ToString();
			if (!string.IsNullOrEmpty(docStor.Key.Serie) && !string.IsNullOrWhiteSpace(docStor.Key.Serie))
				this.info += "-" + docStor.Key.Serie;

			// Matching is case-sensitive, and any type not listed leaves DesDocTipo null.
			switch (docStor.DocTipo)
			{
				case "BV":
					this.desDocTipo = "DDT";
					break;

				case "FV":
				case "FD":
					this.desDocTipo = "Fat.";
					break;

				case "BA":
					this.desDocTipo = "Bol. Acq.";
					break;

				case "FA":
					this.desDocTipo = "Fat. Acq";
					break;

				case "OA":
					this.desDocTipo = "Ord. Acq";
					break;

				case "OV":
					this.desDocTipo = "Imp.";
					break;
			}
		}

		public BriraRa.Entities.DocStorEntity DocStor { get; private set; }

		public string DocStorInfo
		{
			get { return info; }
		}

		public string DesDocTipo
		{
			get { return desDocTipo; }
		}

		public ArticoloViewModel ArticoloViewModel
		{
			get { return articoloViewModel; }
		}

		public ICommand ShowDocColCommand { get; set; }
		public ICommand PlusClickedCommand 
		{ 
			get { return plusClickedCommand; } 
		}

		public string PlusImage
		{
			get 
			{
				// UWP loads images from the Assets\Images folder; other platforms use the bare
				// file name.
				if (Device.RuntimePlatform == Device.UWP)
					return @"Assets\Images\Plus.png";
				else
					return @"Plus.png";
			}
		}

		public string ForwardImage
		{
			get 
			{
				if (Device.RuntimePlatform == Device.UWP)					
					return @"Assets\Images\Forward.png";
				else
					return @"Forward.png"; 
			}
		}
	}
}

/*
 * Presents a Contatto as a customer-list item, passing its name, address, coordinates and details
 * through to the shared list-item properties. It carries no scadenze data: IsScadInfoVisible reads
 * false and TotIns and TotScad read zero, so the inherited TotEsp is zero too.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using BriraRa.Constants;
using BriraRa.Entities;

namespace BriraRa.Forms.ViewModels
{
	internal class CustomerListContattoViewModel : CustomerListItemViewModel
	{
		private bool isMobile;

		public CustomerListContattoViewModel(Contatto contatto) : this (contatto, null, null)
		{
		}

		/// <summary>
		/// Passing the same command for both slots makes the base pick the single NewDocument.png
		/// image. The one-argument constructor does the same with two nulls.
		/// </summary>
		public CustomerListContattoViewModel(Contatto contatto, ICommand newDocumentCommand) : this (contatto, newDocumentCommand, newDocumentCommand)
		{
        }

        public CustomerListContattoViewModel(Contatto contatto, ICommand newDocumentCommand, ICommand newDefaultDocumentCommand) : base (newDocumentCommand, newDefaultDocumentCommand)
		{
            if (contatto == null)
                throw new ArgumentNullException("contatto");

			Contatto = contatto;

			// Mobile status is fixed at construction by a case-insensitive match of Tipo against
			// the database code of the mobile contact type.
			this.isMobile = String.Compare(Contatto.Tipo, TipiContatto.Mobile.GetDbCod(), true) == 0;
        }

		#region Properties

		public Contatto Contatto
		{
			get;
			private set;
		}

		public override object ItemSource
		{
			get => Contatto;
		}

		public override string SortKey
		{
			get => Contatto.Des ?? "";
		}

		public override string Des
		{
			get => Contatto.Des;
		}

		public override string IndirizzoCompleto
		{
			get => Contatto.IndirizzoCompleto;
		}

		public override double Lat
		{
			get => Contatto.Lat;
		}

		public override double Long
		{
			get => Contatto.Long;
		}

		public override Color Color
		{
			get => Color.Default;
		}

		public override bool IsMobile
		{
			get => this.isMobile;
		}

		public override string Details
		{
			get => Contatto.Details;
		}

		public override string Icon
		{
			get => Device.RuntimePlatform == "UWP" ? "Assets\\Images\\LeadSmall.png" : "LeadSmall.png";
		}

        public override bool IsScadInfoVisible
        {
			// The setter still stores the value in the base, but this getter ignores it, so the
			// totals stay hidden for a contact.
			get => false;

            set => base.IsScadInfoVisible = value;
		}

        public override decimal TotIns
        {
            get => 0;
		}

        public override decimal TotScad
        {
			get => 0;
		}

        public override string ParIvaInfo
        {
			get => Contatto.ParIvaInfo;
        }
        
        #endregion
    }
}

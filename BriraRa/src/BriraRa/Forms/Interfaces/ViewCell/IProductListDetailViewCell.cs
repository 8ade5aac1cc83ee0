using System.Windows.Input;

namespace BriraRa.Forms.Interfaces.ViewCell
{
    /// <summary>
    /// A product row as ProductListWideViewCell binds it (its x:DataType). ArticoloViewModel implements it.
    /// </summary>
    public interface IProductListDetailViewCell
    {
        string Des { get; }

        string Prz { get; }

        decimal DispEffettivaDec { get; }

        /// <summary>
        /// The image file, relative to the catalogue folder.
        /// </summary>
        string NomeImmagine { get; }

        /// <summary>
        /// The image shown when NomeImmagine is empty; null when the row has none.
        /// </summary>
        string ImageGes => null;

        /// <summary>
        /// The image shown in place of NomeImmagine while the product is in promotion; null when the row has none.
        /// </summary>
        string BoxImage => null;

        /// <summary>
        /// The image of the lots badge; null for the standard badge.
        /// </summary>
        string SupplierImage => null;

        bool InPromo { get; }

        bool IsFreq { get; }

        bool GesLotti { get; }

        bool GesMatr { get; }

        bool InCart { get; }

        bool IsBusy { get; }

        /// <summary>
        /// Adds the row's product to the document; null when the catalogue adds nothing.
        /// </summary>
        ICommand PlusClickedCommand { get; }
    }
}

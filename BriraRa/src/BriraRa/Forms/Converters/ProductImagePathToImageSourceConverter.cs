using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;
using One;
using BriraRa.Forms;

namespace BriraRa.Forms.Converters
{
    internal class ProductImagePathToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// The placeholder images are created once per process, inside the static constructor, and
        /// shared by every binding.
        /// </summary>
        static readonly ImageSource imageNotFound;
        static readonly ImageSource imageVideo;
        static readonly ImageSource imageGenericDoc;
        static readonly ImageSource imagePdfDoc;
        static readonly string[] videoExts = { "mpg", "mp4", "mov", "wmv", "avi", "mpeg", "webm", "3gp", "3gpp", "divx", "mkv", "flv", "swf", "svf" };
        static readonly string[] imageExts = { "jpg", "bmp", "png", "gif", "tif", "jpeg", "svg" };


        static ProductImagePathToImageSourceConverter()
        {
            // UWP needs the Assets\Images path. The other platforms resolve the bare file name
            // from their own resources.
            if (Device.RuntimePlatform == Device.UWP)
            {
                imageNotFound = ImageSource.FromFile(@"Assets\Images\ImgNotFoundMedium.png");

                imageVideo = ImageSource.FromFile(@"Assets\Images\MimeVideo.png");

                imageGenericDoc = ImageSource.FromFile(@"Assets\Images\MimeDocument.png");

                imagePdfDoc = ImageSource.FromFile(@"Assets\Images\MimePdfDocument.png");
            }
            else
            {
                imageNotFound = ImageSource.FromFile("ImgNotFoundMedium.png");

                imageVideo = ImageSource.FromFile("MimeVideo.png");

                imageGenericDoc = ImageSource.FromFile("MimeDocument.png");

                imagePdfDoc = ImageSource.FromFile("MimePdfDocument.png");
            }
        }

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && !(value is string))
                throw new ArgumentException(string.Format("ProductImagePathToImageSourceConverter non può essere bindinato con '{0}:{1}' ma ad una istanza di System.String", value.GetType(), value));

            // Converto il null|empty in stringa vuota e carico la path del Catalogo
            string s = value == null ? "" : (string)value;
            // A null or empty value combines to the catalog folder itself. File.Exists is false
            // for a folder, so that case ends at imageNotFound.
            string path = Path.Combine(Application.Current.CurrentProfile.CatalogPath, s);

            // Verifico se la immagine esiste a catalogo altrimenti provo la ricerca in Cartella Images in caso di Mnt2+
            // assente il percorso nei legami articolo/immagini
            if (!File.Exists(path) && s.StartsWith(@"Images\", StringComparison.OrdinalIgnoreCase))
            {
                // Visto che esiste il legame verso una immagine e questa non esiste provo a vedere se è in cartella immagini
                path = Path.Combine(Application.Current.CurrentProfile.CatalogPath, s.Substring(s.LastIndexOfAny(new[] { '\\', '/' }) + 1));
            }

            ImageSource imageSource;

            if (File.Exists(path))
            {
                // Order matters: video is checked before image, then pdf, and everything else gets
                // the generic document icon.
                if (IsVideo(path))
                    imageSource = imageVideo;
                else if (IsImage(path))
                    imageSource = ImageSource.FromFile(path); // Hei visto che è una immagine ce la faccio vedere
                else if (IsPdf(path))
                    imageSource = imagePdfDoc;
                else
                    imageSource = imageGenericDoc; // Vedo che ci sono anche file pdf legati agli articoli

            }
            else
            {
                imageSource = imageNotFound;
            }

            return imageSource;
        }

        /// <summary>
        /// Restituisce un valore che indica se il file specificato è un pdf.
        /// </summary>
        /// <param name="imageSourceFile">Nome di un file a fornirsi a Imagine.</param>
        /// <returns>true in caso di pdf, false in caso contrario.</returns>
        bool IsPdf(string imageSourceFile)
        {
            return (imageSourceFile ?? "").EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Restituisce un valore che indica se il file specificato è una immagine suportata da Xamarin.
        /// </summary>
        /// <param name="imageSourceFile">Nome di un file a fornirsi a Imagine.</param>
        /// <returns>true in caso di immagine, false in caso contrario.</returns>
        bool IsImage(string imageSourceFile)
        {
            // Path.GetExtension includes the leading dot, which Substring(1) strips. For example,
            // "A.JPG" becomes "jpg".
            string ext = Path.GetExtension(imageSourceFile).ToLower();

            if (ext.Length > 0)
            {
                ext = ext.Substring(1);
                foreach (string i in imageExts)
                {
                    if (ext == i)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Restituisce un valore che indica se il file specificato è un video.
        /// </summary>
        /// <param name="imageSourceFile">Nome di un file a fornirsi a Imagine.</param>
        /// <returns>true in caso di video, false in caso contrario.</returns>
        bool IsVideo(string imageSourceFile)
        {
            string ext = Path.GetExtension(imageSourceFile).ToLower();

            if (ext.Length > 0)
            {
                ext = ext.Substring(1);
                foreach (string i in videoExts)
                {
                    if (ext == i)
                        return true;
                }
            }

            return false;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ProductImagePathToImageSourceConverter: non è possibile eseguire la conversione opposta");
        }
    }
}

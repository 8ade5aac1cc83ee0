/*
 * Shows a document's stored signature and replaces it with a newly drawn one. It works the same
 * way as the call signature page but targets a Documento. Stored JPEG bytes are decoded and
 * doubled in size for the drawing surface. On confirm, the capture is halved, encoded as JPEG at
 * quality 100 into Firma, and the modal is popped. IsSignatureDirty gates the confirm command, and
 * each change of that flag makes the command re-evaluate CanExecute. Title and Watermark identify
 * the document by number, series and date, and the watermark also uses the document type's
 * description.
 */
using One.ViewModels;
using One.Forms.Commands;
using BriraRa.Forms.Controls.Signature;
using BriraRa.Entities;
using System.Windows.Input;
using Xamarin.Forms;
using System;
using BriraRa.Constants;
using SkiaSharp;

namespace BriraRa.Forms.ViewModels
{
    class AcquireSignaturePageViewModel : ViewModel
    {
        Documento documento;

        SKImage image;

        public AcquireSignaturePageViewModel(INavigation navigation, Documento documento)
        {
            this.documento = documento;

            if (documento.Firma != null)
            {
                // Doubling here pairs with the halving in ConfirmCommand: a stored 300x100 image
                // is edited at 600x200 and saved back at 300x100.
                using (SKImage tmp = SKImage.FromEncodedData(documento.Firma))
                    image = ResizeImage(tmp, tmp.Width * 2, tmp.Height * 2);
            }

            ConfirmCommand = new DelegateCommand<SignatureAcquireView>(async (command, arg) =>
            {
                // A null result means nothing new was drawn, so Firma stays as it was while the
                // page still closes.
                using (SKImage temp = arg.GetUpdateSignature())
                {
                    if (temp != null)
                    {
                        using (SKImage tmp = ResizeImage(temp, temp.Width / 2, temp.Height / 2))
                        using (SKData encodedData = tmp.Encode(SKEncodedImageFormat.Jpeg, 100))
                            documento.Firma = encodedData.ToArray();
                    }
                }
                await navigation.PopModalAsync();
            },
            null,
            args => IsSignatureDirty);

            CancelCommand = new DelegateCommand<Object>(async (command, arg) =>
            {
                await navigation.PopModalAsync();
            });

            Title = $"Firma documento {documento.Key.Nr}/'{documento.Key.Serie}' del {documento.Data:dd/MM/yyyy}";
        }

        private SKImage ResizeImage(SKImage image, int newWidth, int newHeight)
        {
            // The surface matches the target size; drawing into the full rectangle scales the
            // source to fit without keeping aspect ratio.
            using (SKSurface surface = SKSurface.Create(new SKImageInfo(newWidth, newHeight, SKImageInfo.PlatformColorType, SKAlphaType.Premul)))
            using (SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                FilterQuality = SKFilterQuality.High
            })
            {
                surface.Canvas.DrawImage(image, new SKRect(0, 0, newWidth, newHeight), paint);
                surface.Canvas.Flush();
                return surface.Snapshot();
            }
        }
        public SKImage SignatureImage {
			get { return image; }
		}

        bool isSignatureDirty;

		public bool IsSignatureDirty {
			get { return isSignatureDirty; }
			set {
				// Only a real change re-queries the command, so repeated writes of the same value
				// do nothing.
				if (SetAndNotifyIfChanged (ref isSignatureDirty, value))
					((DelegateCommand<SignatureAcquireView>)ConfirmCommand).NotifyCanExecuteChanged ();
			}
		}

        public string Watermark {
            // Unlike Title, this starts with the document type's description instead of a fixed
            // word.
            get { return $"{documento.TbDocTipo.Des} {documento.Key.Nr}/'{documento.Key.Serie}' del {documento.Data:dd/MM/yyyy}"; }
        }

		public ICommand ConfirmCommand { get; }
		public ICommand CancelCommand { get; }
	}
}

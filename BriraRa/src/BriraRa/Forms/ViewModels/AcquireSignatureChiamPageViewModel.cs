/*
 * Shows a call's stored signature and replaces it with a newly drawn one. The constructor decodes
 * the saved JPEG bytes into an image at twice their size for the drawing surface. The confirm
 * command halves the captured image, re-encodes it as JPEG into the call's Firma, and closes the
 * modal page. Confirm is only enabled while IsSignatureDirty is true, and the setter re-queries
 * the command whenever that flag flips.
 */
using System;
using One.ViewModels;
using One.Forms.Commands;
using BriraRa.Forms.Controls.Signature;
using BriraRa.Entities;
using System.Windows.Input;
using Xamarin.Forms;
using SkiaSharp;

namespace BriraRa.Forms.ViewModels
{
    class AcquireSignatureChiamPageViewModel : ViewModel
    {
        Chiamata chiamata;

        SKImage image;

        public AcquireSignatureChiamPageViewModel(INavigation navigation, Chiamata chiamata)
        {
            this.chiamata = chiamata;

            if (chiamata.Firma != null)
            {
                // The stored image is doubled for display, e.g. 300x100 becomes 600x200; the
                // confirm path halves it again so the saved size stays stable across edits.
                using (SKImage tmp = SKImage.FromEncodedData(chiamata.Firma))
                    image = ResizeImage(tmp, tmp.Width * 2, tmp.Height * 2);
            }

			ConfirmCommand = new DelegateCommand<SignatureAcquireView>(async (command, arg) =>
			{
                using (SKImage temp = arg.GetUpdateSignature())
                {
                    // With no new drawing, Firma keeps its old bytes, but the page is still
                    // closed.
                    if (temp != null)
                    {
                        // Integer halving: a 601x201 capture is saved as 300x100.
                        using (SKImage tmp = ResizeImage(temp, temp.Width / 2, temp.Height / 2))
                        using (SKData encodedData = tmp.Encode(SKEncodedImageFormat.Jpeg, 100))
                            chiamata.Firma = encodedData.ToArray();
                    }
                }
				// Pops only after Firma is written, so the caller sees the new bytes when the
				// modal returns.
				await navigation.PopModalAsync();
			},
			null,
			args => IsSignatureDirty);

			CancelCommand = new DelegateCommand<Object>(async (command, arg) =>
			{
    			await navigation.PopModalAsync();
			});

            Title = $"Firma chiamata {chiamata.Key.Nr} del {chiamata.Data:dd/MM/yyyy}";
        }

        private SKImage ResizeImage(SKImage image, int newWidth, int newHeight)
        {
            // Draws the whole source stretched into a newWidth x newHeight rectangle with
            // high-quality filtering and returns a snapshot, which the caller must dispose.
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
				// The cast relies on ConfirmCommand being the DelegateCommand built in the
				// constructor.
				if (SetAndNotifyIfChanged (ref isSignatureDirty, value))
					((DelegateCommand<SignatureAcquireView>)ConfirmCommand).NotifyCanExecuteChanged ();
			}
		}

        public string Watermark {
            get { return $"Chiamata {chiamata.Key.Nr} del {chiamata.Data:dd/MM/yyyy}"; }
        }

		public ICommand ConfirmCommand { get; }
		public ICommand CancelCommand { get; }
	}
}

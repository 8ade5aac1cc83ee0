/*
 * Pushes a product detail page for the given article onto the navigation stack. The view model and
 * page are built on the calling thread, and the push runs on the main thread. The returned task
 * completes after the push or faults with the push's error.
 */
using One.Core;
using One.Forms.Commands;
using BriraRa.Constants;
using BriraRa.Forms.ViewModels;
using System;
using System.Threading.Tasks;
using LorleTec = LorleTec.Reports;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    class ShowProductDetailsCommand : AsyncCommand<ArticoloViewModel>
    {
        Xamarin.Forms.INavigation navigation;


        public ShowProductDetailsCommand(INavigation navigation)
        {
            this.navigation = navigation;
        }

        public override Task Execute(ArticoloViewModel parameter)
        {
            ProductPage page;
            var tsc = new TaskCompletionSource<bool>();
            try
            {
                // A null parameter or a failing view model throws here, synchronously from
                // Execute, before any task is returned.
                ProductPageViewModel productViewModel = new ProductPageViewModel(navigation, parameter.Articolo.Key);
                page = new ProductPage(productViewModel);
                Application.Current.InvokeOnMainThread(async () =>
                {
                    try
                    {
                        await navigation.PushAsync(page);
                        tsc.SetResult(true);
                    }
                    catch (Exception e)
                    {
                        tsc.SetException(e);
                    }
                });
            }
            catch (Exception e)
            {
                throw e;
            }
            // Returned unfinished; it completes only after the main-thread push sets a result or
            // an exception.
            return tsc.Task;
        }       
    }
}

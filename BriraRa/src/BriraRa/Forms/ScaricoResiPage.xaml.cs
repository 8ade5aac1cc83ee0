/*
 * A page bound to a ScaricoResiViewModel, whose asynchronous Initialize runs once, when the page
 * first appears.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using BriraRa.Forms.Views;
using One.Forms;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace BriraRa.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScaricoResiPage : ContentPage
	{
		BriraRa.Forms.ViewModels.ScaricoResiViewModel viewModel;

		public ScaricoResiPage()
		{
			InitializeComponent();
		}

		internal ScaricoResiPage(BriraRa.Forms.ViewModels.ScaricoResiViewModel viewModel) : this()
		{
			BindingContext = this.viewModel = viewModel;

			// Errors from Initialize go to App.Current.Messages.Error instead of escaping the
			// async callback; the parameterless constructor sets up none of this.
			this.OnFirstAppearing(async (page) =>
			{
				try
				{
					await this.viewModel.Initialize();
				}
				catch (Exception ex)
				{
					App.Current.Messages.Error(ex);
				}
			});
		}
	}
}

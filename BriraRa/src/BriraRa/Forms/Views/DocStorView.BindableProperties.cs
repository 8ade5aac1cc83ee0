/*
 * Registers the bindable properties of a partial content view so its items, title flag, title text
 * and command can be set from XAML or bindings; each defaults to two-way binding, so values
 * changed inside the view flow back to the bound source.
 */
using BriraRa.Forms.ViewModels;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    public partial class DocStorView : ContentView
    {
        /// <summary>
        /// Accepts any IEnumerable and defaults to null.
        /// </summary>
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DocStorView), null, BindingMode.TwoWay);
        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static BindableProperty ShowTitleProperty = BindableProperty.Create(nameof(ShowTitle), typeof(bool), typeof(DocStorView), false, BindingMode.TwoWay);
        public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(DocStorView), null, BindingMode.TwoWay);
        public static BindableProperty ArticoloProperty = BindableProperty.Create("Articolo", typeof(string), typeof(ArticoloViewModel), null, BindingMode.TwoWay);
        /// <summary>
        /// Registered by a literal name, which bindings must match exactly.
        /// </summary>
        public static BindableProperty PlusClickedCommandProperty = BindableProperty.Create("PlusClickedCommand", typeof(ICommand), typeof(DocStorView), null, BindingMode.TwoWay);
    }
}

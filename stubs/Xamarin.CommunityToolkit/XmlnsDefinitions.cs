// Stand-in for Xamarin.CommunityToolkit's XAML namespace: the XAML files name xmlns:xct="http://xamarin.com/schemas/2020/toolkit".
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

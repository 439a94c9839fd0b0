/*
 * Shows the second passage the same way, reloading App.src2 into wv2 whenever the page appears and
 * keeping the navigation bar hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlbeLia.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class Passage2 : ContentPage
	{
		public string devicetype;

		public Passage2 ()
		{
			InitializeComponent ();
			devicetype = Device.RuntimePlatform;
			wv2.Source = App.src2;
			NavigationPage.SetHasNavigationBar (this, false);
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			wv2.Source = App.src2;
			NavigationPage.SetHasNavigationBar (this, false);
		}
	}
}

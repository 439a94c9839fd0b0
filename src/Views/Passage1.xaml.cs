/*
 * Shows the first passage: web view wv1 takes App.src1 at construction and each time the page
 * appears, so day/night changes show on return; the navigation bar stays hidden.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlbeLia.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class Passage1 : ContentPage, INotifyPropertyChanged
	{
		public string devicetype;

		public Passage1 ()
		{
			InitializeComponent ();
			devicetype = Device.RuntimePlatform;
			wv1.Source = App.src1;
			NavigationPage.SetHasNavigationBar (this, false);
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			wv1.Source = App.src1;
			NavigationPage.SetHasNavigationBar (this, false);
		}
	}
}

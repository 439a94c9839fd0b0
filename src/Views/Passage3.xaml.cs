/*
 * Full-screen page that shows App.src3 in a web view, setting the source and hiding the navigation
 * bar both at construction and on every appearance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AlbeLia.ViewModels;




namespace AlbeLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Passage3 : ContentPage
    {
       

        public string devicetype;
      

        public Passage3()
        {
            InitializeComponent();

            devicetype = Device.RuntimePlatform;

            // Indexing Properties throws if the "darkmode" key has never been stored.
            string dt = Application.Current.Properties["darkmode"].ToString();

            wv3.Source = App.src3;

            NavigationPage.SetHasNavigationBar(this, false);

       
           

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // run this code every time the page comes into view

            string dt = Application.Current.Properties["darkmode"].ToString();
            // Reassigned on each appearance so the web view uses whatever App.src3 holds at that
            // moment.
            wv3.Source = App.src3;

            NavigationPage.SetHasNavigationBar(this, false);

        }



       

    }
}

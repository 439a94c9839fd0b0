/*
 * Runs the login page: it shows either a sign-in form or a profile panel, starts a location lookup
 * when the page is built, and on sign-in fetches an OAuth-style token and then a profile from the
 * web API. The lookup runs without being awaited and stores its result in App.position, which the
 * login request later reads. Profile values are written to Application.Current.Properties and
 * saved, and the constructor reads them back on later visits. Logout clears the stored username
 * and password and resets the shared App login flag and icon.
 */
using System;
using System.Threading.Tasks;

namespace AlbeLia.Views {
    
    
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Login : Xamarin.Forms.ContentPage {
        
        public string user;
        
        public Login()
        {
            this.InitializeComponent();
            // GetLocation is async void, so the constructor does not wait for it; App.position may
            // still be unset when the user taps login.
            this.GetLocation();
            if(App.IsLoggedIn)
            {
                this.LoginPanel.IsVisible = false;
                this.ProfilePanel.IsVisible = true;
                // The Properties indexer throws if a key is missing, so this branch relies on the
                // keys written by LoginUser (username) and btnLogin_Clicked (the rest) on an
                // earlier sign-in.
                this.un.Text = Xamarin.Forms.Application.Current.Properties["username"].ToString();
                this.fn.Text = Xamarin.Forms.Application.Current.Properties["firstname"].ToString();
                this.ln.Text = Xamarin.Forms.Application.Current.Properties["lastname"].ToString();
                this.city.Text = Xamarin.Forms.Application.Current.Properties["city"].ToString();
                this.st.Text = Xamarin.Forms.Application.Current.Properties["state"].ToString();
                this.email.Text = Xamarin.Forms.Application.Current.Properties["email"].ToString();
                this.completed.Text = Xamarin.Forms.Application.Current.Properties["completed"].ToString();
                this.totalDays.Text = Xamarin.Forms.Application.Current.Properties["totalDays"].ToString();
                this.totalYears.Text = Xamarin.Forms.Application.Current.Properties["totalYears"].ToString();
                this.began.Text = Xamarin.Forms.Application.Current.Properties["began"].ToString();
                this.lastRead.Text = Xamarin.Forms.Application.Current.Properties["last_read"].ToString();
                this.lr.Text = Xamarin.Forms.Application.Current.Properties["longestRun"].ToString();
            }
            else
            {
                this.LoginPanel.IsVisible = true;
                this.ProfilePanel.IsVisible = false;
            }
	}

        private async void GetLocation()
        {
            // The result may be null when no fix can be obtained; that null is stored as is.
            App.position = await GetCurrentPosition();
        }

        /// <summary>
        /// Gets the current position, if unable to acquire one
        /// it will return null.
        /// </summary>
        /// <returns>The current position or null.</returns>
        public static async Task<Plugin.Geolocator.Abstractions.Position> GetCurrentPosition()
        {
            Plugin.Geolocator.Abstractions.Position position = null;
            try
            {
                var locator = Plugin.Geolocator.CrossGeolocator.Current;
                // The Geolocator plugin takes this accuracy in metres.
                locator.DesiredAccuracy = 50;

                // A cached fix is returned at once, so the slower live request below only runs
                // when there is none.
                position = await locator.GetLastKnownLocationAsync();

                if (position != null)
                {
                    //got a cached position, so let's use it.
                    return position;
                }

                if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                {
                    //not available or enabled
                    return null;
                }

                // Waits up to 20 seconds with no cancellation token, asking for heading too; a
                // timeout or other exception is swallowed below and leaves position null.
                position = await locator.GetPositionAsync(TimeSpan.FromSeconds(20), null, true);

            }
            catch (Exception)
            {
            }

            return position;
        }

        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.IsBusy = true;
                // The token must be stored before LoginUser runs, because that method reads
                // App.token for its Authorization header.
                App.token = await this.GetToken();
                Models.Profile p = await this.LoginUser();
                // A null profile means the API returned a non-success status; nothing is stored
                // and the page still closes below.
                if(p != null)
                {
                    Xamarin.Forms.Application.Current.Properties["firstname"] = p.firstname;
                    Xamarin.Forms.Application.Current.Properties["lastname"] = p.lastname;
                    Xamarin.Forms.Application.Current.Properties["email"] = p.email;
                    Xamarin.Forms.Application.Current.Properties["city"] = p.city;
                    Xamarin.Forms.Application.Current.Properties["state"] = p.state;
                    Xamarin.Forms.Application.Current.Properties["began"] = p.began;
                    Xamarin.Forms.Application.Current.Properties["completed"] = p.completed;
                    Xamarin.Forms.Application.Current.Properties["dt_created"] = p.dt_created;
                    Xamarin.Forms.Application.Current.Properties["dt_last_login"] = p.dt_last_login;
                    Xamarin.Forms.Application.Current.Properties["last_read"] = p.last_read;
                    // Key names here differ from the model's fields, such as longest_run to
                    // longestRun; the constructor reads these same keys.
                    Xamarin.Forms.Application.Current.Properties["longestRun"] = p.longest_run;
                    Xamarin.Forms.Application.Current.Properties["totalDays"] = p.total_days;
                    Xamarin.Forms.Application.Current.Properties["totalYears"] = p.total_years;
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                }
                this.IsBusy = false;
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
                // Any failure in the token, login or save steps lands here; the page stays open so
                // the user can retry.
                this.IsBusy = false;
            }
        }

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async Task<Models.Token> GetToken()
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                // The password grant sends the fixed credentials in this string, not the fields
                // the user typed; those are sent by LoginUser.
                var content = new System.Net.Http.StringContent("grant_type=password&username=user@mail.example&password=<password>", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                var result = await client.PostAsync(App.ApiUrl + "/Token", content);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<AlbeLia.Models.Token>(result.Content.ReadAsStringAsync().Result);
            }
        }

        private async Task<Models.Profile> LoginUser()
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "bearer " + App.token.access_token);
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                // User name and password are URL-escaped, with null text sent as empty.
                // Coordinates use the invariant culture so the decimal separator is always a dot,
                // giving for example latlon=45.5,-73.6, and App.position must already be set by
                // GetLocation.
                var result = await client.GetAsync(App.ApiUrl + "/api/Login?u=" + Uri.EscapeDataString(this.username.Text ?? "") + "&p=" + Uri.EscapeDataString(this.password.Text ?? "") + "&latlon=" + App.position.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + App.position.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&device=" + Xamarin.Forms.Device.RuntimePlatform);
                if (result.IsSuccessStatusCode)
                {
                    Xamarin.Forms.Application.Current.Properties["username"] = this.username.Text;
                    // The password is not kept on the device.
                    Xamarin.Forms.Application.Current.Properties["password"] = "";
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                    // The shared login flag and icon are set only after the username is saved, so
                    // the constructor's logged-in branch finds that key.
                    App.IsLoggedIn = true;
                    App.AccountIcon = "loggedIn.png";
                    var content = await result.Content.ReadAsStringAsync();
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<AlbeLia.Models.Profile>(content);
                }
                else
                {
                    return null;
                }
            }
        }

        private async void btnLogout_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.Application.Current.Properties["username"] = "";
            // Only the username and password are cleared; the profile keys stay stored but are not
            // read while IsLoggedIn is false.
            Xamarin.Forms.Application.Current.Properties["password"] = "";
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
            App.IsLoggedIn = false;
            App.AccountIcon = "account.png";
            await Navigation.PopAsync();
        }
    }
}

/*
 * Tabbed home page that signs the reader in at startup and holds shared reading state. The
 * constructor starts a location lookup without waiting and titles the three tabs from the n1, n2
 * and n3 properties. It then hands the pending position to DoLogin, which gets a token into
 * App.token and passes the position on to LogActivity. Toolbar handlers share the three readings,
 * open Login, and switch the passage HTML between day and night.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using AlbeLia.Models;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlbeLia.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MainPage : TabbedPage
	{
		public ImageSource SpecificImage { get; set; }

		public MainPage ()
		{
			InitializeComponent ();
			SpecificImage = ImageSource.FromFile ("night.png");
			// darkmode must hold day or night before daynight_Clicked reads it; day matches the
			// night.png icon, which offers the opposite mode.
			Application.Current.Properties["darkmode"] = "day";
			// Started but not awaited, so the lookup runs while the constructor goes on; DoLogin
			// awaits it.
			Task<Position> position = GetLocation ();
			// The casts need n1, n2 and n3 to be stored as strings in the application properties
			// already.
			page1.Title = (string)Application.Current.Properties["n1"];
			page2.Title = (string)Application.Current.Properties["n2"];
			page3.Title = (string)Application.Current.Properties["n3"];
			if (Device.RuntimePlatform != Device.Android && Device.RuntimePlatform != Device.iOS)
			{
				share.Icon = "Assets\\share.png";
			}
			// DoLogin is async void, so the constructor returns before the token request finishes,
			// and IsBusy shows progress meanwhile.
			DoLogin (position);
		}

		private Task<Position> GetLocation ()
		{
			return GetCurrentPosition ();
		}

		private async void share_clicked (object sender, EventArgs e)
		{
			IShare sharer = CrossShare.Current;
			var properties = Application.Current.Properties;
			var message = new ShareMessage
			{
				Text = "I'm reading " + properties["n1"] + ", " + properties["n2"] + " & " + properties["n3"] + " with My Daily Bread. https://mdbapp.example"
			};
			await sharer.Share (message, null);
		}

		private async void account_Clicked (object sender, EventArgs e)
		{
			await Navigation.PushAsync (new Login ());
		}

		/// <summary>
		/// Any failure is swallowed, and IsBusy is cleared then too.
		/// </summary>
		private async void DoLogin (Task<Position> position)
		{
			try
			{
				IsBusy = true;
				await GetToken (await position);
				IsBusy = false;
			}
			catch (Exception)
			{
				IsBusy = false;
			}
		}

		private async Task GetToken (Position position)
		{
			using (var client = new HttpClient ())
			{
				var credentials = new StringContent ("grant_type=password&username=reader@example.com&password=YOUR_PASSWORD", Encoding.UTF8, "application/x-www-form-urlencoded");
				HttpResponseMessage response = await client.PostAsync (App.ApiUrl + "/Token", credentials);
				// The body is parsed into App.token, whose access_token LogActivity and
				// GetAudioFiles send as a bearer header.
				App.token = JsonConvert.DeserializeObject<Token> (response.Content.ReadAsStringAsync ().Result);
				await LogActivity (position);
			}
		}

		private async Task<Profile> LogActivity (Position position)
		{
			// Once IsLoggedIn is set, calls return null without a request, so activity is not sent
			// again while the flag stays set.
			if (App.IsLoggedIn)
			{
				return null;
			}
			using (var client = new HttpClient ())
			{
				client.DefaultRequestHeaders.Add ("Authorization", "bearer " + App.token.access_token);
				client.DefaultRequestHeaders.Add ("Accept", "application/json");
				// Invariant culture keeps the dot decimal, so a fix at 51.5, -0.12 gives
				// 51.5,-0.12 rather than 51,5,-0,12, leaving the comma as the only separator.
				string latlon = position.Latitude.ToString (CultureInfo.InvariantCulture) + "," + position.Longitude.ToString (CultureInfo.InvariantCulture);
				HttpResponseMessage response = await client.GetAsync (App.ApiUrl + "/api/login/newactivity?latlon=" + latlon + "&device=" + Device.RuntimePlatform);
				if (response.IsSuccessStatusCode)
				{
					// The flag is set only on a success status, so after a failed call the next
					// call tries again.
					App.IsLoggedIn = true;
					IsBusy = false;
					string json = await response.Content.ReadAsStringAsync ();
					return JsonConvert.DeserializeObject<Profile> (json);
				}
				IsBusy = false;
				return null;
			}
		}

		public async Task GetAudioFiles ()
		{
			// Zero-padding and keeping the last two characters gives fixed-width parts: 7 March
			// yields 003 and 007, trimmed to 03 and 07, so dateCode is D0307.
			string month = "00" + DateTime.Today.Month.ToString ();
			string day = "00" + DateTime.Today.Day.ToString ();
			month = month.Substring (month.Length - 2, 2);
			day = day.Substring (day.Length - 2, 2);
			string dateCode = "D" + month + day;
			using (var client = new HttpClient ())
			{
				client.DefaultRequestHeaders.Add ("Authorization", "bearer " + App.token.access_token);
				client.DefaultRequestHeaders.Add ("Accept", "application/json");
				HttpResponseMessage response = await client.GetAsync (App.ApiUrl + "/api/Login/GetAudioFiles?dt_code=" + dateCode);
				if (response.IsSuccessStatusCode)
				{
					// List order decides the mapping: entries 0, 1 and 2 fill the audio for
					// passages 1, 2 and 3.
					List<AudioFile> audioFiles = JsonConvert.DeserializeObject<List<AudioFile>> (await response.Content.ReadAsStringAsync ());
					if (audioFiles != null)
					{
						App.passage1Audio = audioFiles[0].filedata;
						App.passage2Audio = audioFiles[1].filedata;
						App.passage3Audio = audioFiles[2].filedata;
					}
				}
			}
		}

		/// <summary>
		/// Awaits the fix without blocking the caller. It prefers the last known fix and only then
		/// asks for a new one with a 20 second timeout. It returns null when location is unavailable
		/// or on any exception.
		/// </summary>
		public static async Task<Position> GetCurrentPosition ()
		{
			Position position = null;
			try
			{
				IGeolocator locator = CrossGeolocator.Current;
				locator.DesiredAccuracy = 50;
				position = await locator.GetLastKnownLocationAsync ();
				if (position != null)
				{
					return position;
				}
				if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
				{
					return null;
				}
				position = await locator.GetPositionAsync (TimeSpan.FromSeconds (20), null, true);
			}
			catch (Exception)
			{
			}
			return position;
		}

		/// <summary>
		/// Any stored value other than day or night leaves everything unchanged; each branch
		/// rebuilds all three passage pages from p1 to p3 and shows the icon of the other mode.
		/// </summary>
		private void daynight_Clicked (object sender, EventArgs e)
		{
			var properties = Application.Current.Properties;
			string mode = properties["darkmode"].ToString ();
			if (mode == "day")
			{
				properties["darkmode"] = "night";
				daynight.IconImageSource = ImageSource.FromFile ("day.png");
				// Passage1 and Passage2 reload App.src1 and App.src2 in OnAppearing, so the new
				// colours show when their tab appears again.
				App.src1.Html = "<html><body style='background-color:#121212;color:#FFF;opacity:.6;'>" + properties["p1"] + "</body></html>";
				App.src2.Html = "<html><body style='background-color:#121212;color:#FFF;opacity:.6;'>" + properties["p2"] + "</body></html>";
				App.src3.Html = "<html><body style='background-color:#121212;color:#FFF;opacity:.6;'>" + properties["p3"] + "</body></html>";
			}
			else if (mode == "night")
			{
				properties["darkmode"] = "day";
				daynight.IconImageSource = ImageSource.FromFile ("night.png");
				App.src1.Html = "<html><body style='background-color:#fff;color:#000'>" + properties["p1"] + "</body></html>";
				App.src2.Html = "<html><body style='background-color:#fff;color:#000'>" + properties["p2"] + "</body></html>";
				App.src3.Html = "<html><body style='background-color:#fff;color:#000'>" + properties["p3"] + "</body></html>";
			}
		}
	}
}

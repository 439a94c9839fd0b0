/*
 * Seeds the app's persistent key-value properties with defaults, refreshes the stored reading
 * passages for today's date, and wraps each passage in a themed HTML page before showing the main
 * page. The constructor runs first. It ensures the passage keys exist, and it overwrites them when
 * the saved Bible version is "ESV". It then fills the three shared HtmlWebViewSource objects,
 * choosing colours from the "darkmode" value. OnStart later adds empty defaults for profile and
 * reading-progress keys. The static fields hold state that other pages share: passage text,
 * sign-in token and flag, location and font size.
 */
namespace AlbeLia
{
    using AlbeLia.Models;
    using AlbeLia.Views;
    using Plugin.Geolocator.Abstractions;
    using System;
    using System.Net.Http;
    using System.Threading;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Nothing in this class assigns these strings, so they stay null until other code sets
        /// them.
        /// </summary>
        public static string passage1Name, passage2Name, passage3Name,
                             passage1Content, passage2Content, passage3Content, 
                             passage1Audio, passage2Audio, passage3Audio,
                             AccountIcon;
        public static Token token;
        public static bool IsLoggedIn;
        public static Position position;
        public static int FontSize;
        /// <summary>
        /// These three sources are created once, when the type is first used. The constructor only
        /// replaces their Html, so the same three objects are reused across constructions.
        /// </summary>
        public static HtmlWebViewSource src1 = new HtmlWebViewSource();
        public static HtmlWebViewSource src2 = new HtmlWebViewSource();
        public static HtmlWebViewSource src3 = new HtmlWebViewSource();
        public App()
        {
            InitializeComponent();

            // Each key is seeded before it is read, because Properties is a dictionary. Reading a
            // missing key in the ToString calls below would throw KeyNotFoundException instead of
            // yielding an empty value.
            if (!Application.Current.Properties.ContainsKey("p1"))
                Application.Current.Properties["p1"] = "";
            if (!Application.Current.Properties.ContainsKey("p2"))
                Application.Current.Properties["p2"] = "";
            if (!Application.Current.Properties.ContainsKey("p3"))
                Application.Current.Properties["p3"] = "";
            if (!Application.Current.Properties.ContainsKey("n1"))
                Application.Current.Properties["n1"] = "";
            if (!Application.Current.Properties.ContainsKey("n2"))
                Application.Current.Properties["n2"] = "";
            if (!Application.Current.Properties.ContainsKey("n3"))
                Application.Current.Properties["n3"] = "";
            if (!Application.Current.Properties.ContainsKey("darkmode"))
                Application.Current.Properties["darkmode"] = "";
            // Because the default is "ESV", a first run always takes the refresh branch below.
            if (!Application.Current.Properties.ContainsKey("bibleversion"))
                Application.Current.Properties["bibleversion"] = "ESV";
            // Only the exact value "ESV" triggers a refresh. Any other saved version leaves the
            // previously stored names and passages untouched. Under "ESV", all six values are
            // overwritten on every construction.
            if (Application.Current.Properties["bibleversion"].ToString() == "ESV")
            {
                Passages passages = new Passages();
                Passages get_passage = passages.Get(DateTime.Today);
                Application.Current.Properties["n1"] = get_passage.passageName1;
                Application.Current.Properties["n2"] = get_passage.passageName2;
                Application.Current.Properties["n3"] = get_passage.passageName3;
                Application.Current.Properties["p1"] = get_passage.passage1;
                Application.Current.Properties["p2"] = get_passage.passage2;
                Application.Current.Properties["p3"] = get_passage.passage3;
            }

            // Only "night" selects the dark page. The seeded "" or any other value gives the light
            // one. For example, "night" yields background #000 with text #fff.
            var currentTheme = Application.Current.Properties["darkmode"].ToString();
            if (currentTheme == "night")
            {
                // The stored passage is concatenated as-is, so any markup it contains is rendered
                // by the web view rather than shown as text.
                App.src1.Html = "<html><body style='background-color:#000;color:#fff'>" + Application.Current.Properties["p1"] + "</body></html>";
                App.src2.Html = "<html><body style='background-color:#000;color:#fff'>" + Application.Current.Properties["p2"] + "</body></html>";
                App.src3.Html = "<html><body style='background-color:#000;color:#fff'>" + Application.Current.Properties["p3"] + "</body></html>";
            }
            else
            {
                App.src1.Html = "<html><body style='background-color:#fff;color:#000'>" + Application.Current.Properties["p1"] + "</body></html>";
                App.src2.Html = "<html><body style='background-color:#fff;color:#000'>" + Application.Current.Properties["p2"] + "</body></html>";
                App.src3.Html = "<html><body style='background-color:#fff;color:#000'>" + Application.Current.Properties["p3"] + "</body></html>";
            }

            // Sign-in state is reset on each construction. A saved username does not by itself mark
            // the user as signed in.
            App.IsLoggedIn = false;
            // Credentials default to empty strings so later reads find the keys present.
            if (!Application.Current.Properties.ContainsKey("username"))
                Application.Current.Properties["username"] = "";
            if (!Application.Current.Properties.ContainsKey("password"))
                Application.Current.Properties["password"] = "";

            // The main page is created last, after the passage properties and the three HTML
            // sources have been filled.
            MainPage = new NavigationPage(new MainPage());
        }

        /// <summary>
        /// Runs after the constructor when the app starts. It seeds profile and reading-progress
        /// keys with empty strings, so counters such as totalDays and longestRun read as "" rather
        /// than a number until something stores a value.
        /// </summary>
        protected override void OnStart()
        {
            if (!Application.Current.Properties.ContainsKey("firstname"))
                Application.Current.Properties["firstname"] = "";
            if (!Application.Current.Properties.ContainsKey("lastname"))
                Application.Current.Properties["lastname"] = "";
            if (!Application.Current.Properties.ContainsKey("city"))
                Application.Current.Properties["city"] = "";
            if (!Application.Current.Properties.ContainsKey("state"))
                Application.Current.Properties["state"] = "";
            if (!Application.Current.Properties.ContainsKey("email"))
                Application.Current.Properties["email"] = "";
            if (!Application.Current.Properties.ContainsKey("completed"))
                Application.Current.Properties["completed"] = "";
            if (!Application.Current.Properties.ContainsKey("totalDays"))
                Application.Current.Properties["totalDays"] = "";
            if (!Application.Current.Properties.ContainsKey("totalYears"))
                Application.Current.Properties["totalYears"] = "";
            if (!Application.Current.Properties.ContainsKey("began"))
                Application.Current.Properties["began"] = "";
            if (!Application.Current.Properties.ContainsKey("last_read"))
                Application.Current.Properties["last_read"] = "";
            if (!Application.Current.Properties.ContainsKey("longestRun"))
                Application.Current.Properties["longestRun"] = "";
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
        /// <summary>
        /// Settable only within this assembly and null until assigned. Nothing in this class
        /// assigns it.
        /// </summary>
        public static CancellationTokenSource CancellationToken { get; internal set; }
        /// <summary>
        /// The backend that every call goes to: the environment variable API_URL, else the live
        /// service.
        /// </summary>
        public static string ApiUrl => Environment.GetEnvironmentVariable("API_URL") ?? "https://mdbapi.example";
    }
}

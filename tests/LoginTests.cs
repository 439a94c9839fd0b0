/*
 * Checks sign-in, sign-out and the saved profile by typing into the console host, then reading
 * App.IsLoggedIn, the JSON Properties file and the printed Account page. Each run gets its own
 * Properties file from Hosted. LogOutThenLogIn waits on page titles between steps, since Input
 * acts only on the page that is current.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace AlbeLia.Tests
{
    public class LoginTests : Hosted
    {
        /// <summary>
        /// The start signs in with the app's own account, so the Login page first shows the profile
        /// panel: log out there, then log in as the given user.
        /// </summary>
        void LogOutThenLogIn(string username, string password)
        {
            Start();
            // The start's busy state must clear before Account is pressed; after Logout and after
            // Login the test waits for a page titled My Daily Bread.
            WaitFor(page => !page.Contains("(busy)"));
            Host.Input("Account");
            Host.Input("Logout");
            WaitFor(page => page.StartsWith("== My Daily Bread"));
            Host.Input("Account");
            Host.Input("Username=" + username);
            Host.Input("Password=" + password);
            Host.Input("Login");
            WaitFor(page => page.StartsWith("== My Daily Bread"));
        }

        /// <summary>
        /// Reads every value as a string; a key missing from the file throws at the indexer.
        /// </summary>
        Dictionary<string, string> Saved() => JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(PropertiesFile));

        [Fact]
        public void LoginSavesTheProfileThatAccountThenShows()
        {
            LogOutThenLogIn("ruth@example.com", "gleaning");

            Assert.True(App.IsLoggedIn);
            Assert.Equal("Ruth", Saved()["firstname"]);
            Assert.Equal("ruth@example.com", Saved()["username"]);
            Assert.Equal("", Saved()["password"]);
            Host.Input("Account");
            // The profile prints as label then value, one per line, ending at the Logout button.
            Assert.Contains("Username\nruth@example.com\nFirst Name\nRuth\nLast Name\nMoab\nCity\nBethlehem\nState\nJudah\n"
                + "Email\nruth@example.com\nCompleted\n5\nTotal Days\n2131\nTotal Years\n5\nFirst Began\n2019-01-01\n"
                + "Last Read\n2026-12-01\nLongest Run\n412\n[Logout]", Host.Draw());
        }

        [Fact]
        public void SavedProfileSurvivesARestart()
        {
            LogOutThenLogIn("ruth@example.com", "gleaning");
            // Sleep then Start mimics a restart, since the new host reads the same Properties
            // file.
            Host.Sleep();
            Start();
            WaitFor(page => !page.Contains("(busy)"));
            Host.Input("Account");

            Assert.Contains("Username\nruth@example.com\nFirst Name\nRuth\n", Host.Draw());
        }

        [Fact]
        public void WrongPasswordLeavesTheUserSignedOutWithNothingSaved()
        {
            LogOutThenLogIn("ruth@example.com", "wrong");

            Assert.False(App.IsLoggedIn);
            Assert.Equal("", Saved()["firstname"]);
            Assert.Equal("", Saved()["username"]);
            Host.Input("Account");
            // The Account page shows the empty login form rather than a profile.
            Assert.Contains("Username=\nPassword=\n[Login]\n[Cancel]", Host.Draw());
            Host.Input("Cancel");
            Assert.IsType<Views.MainPage>(Host.CurrentPage);
        }

        [Fact]
        public void LoginWithNoFixStaysOnTheLoginPageNotBusy()
        {
            Start(position: null);
            WaitFor(page => !page.Contains("(busy)"));
            Host.Input("Account");
            Host.Input("Username=ruth@example.com");
            Host.Input("Password=gleaning");
            Host.Input("Login");
            WaitFor(page => !page.Contains("(busy)"));

            Assert.False(App.IsLoggedIn);
            Assert.IsType<Views.Login>(Host.CurrentPage);
        }

        [Fact]
        public void LogoutClearsTheSavedLoginAndSignsOut()
        {
            LogOutThenLogIn("ruth@example.com", "gleaning");
            Host.Input("Account");
            Host.Input("Logout");
            WaitFor(page => page.StartsWith("== My Daily Bread"));

            Assert.False(App.IsLoggedIn);
            Assert.Equal("", Saved()["username"]);
            Assert.Equal("", Saved()["password"]);
        }
    }
}

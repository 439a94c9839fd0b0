using System;
using System.IO;
using MdbApi;
using Xunit;

namespace AlbeLia.Tests
{
    public class MainPageTests : Hosted
    {
        const string Day = "<html><body style='background-color:#fff;color:#000'>";
        const string Night = "<html><body style='background-color:#121212;color:#FFF;opacity:.6;'>";

        [Fact]
        public void DayNightSwitchesTheTabsToNightAndBack()
        {
            Start();
            Host.Input("Day/Night");
            string night = Host.Draw();
            Host.Input("Day/Night");
            string day = Host.Draw();

            // Split yields one more piece than there are matches, so three night bodies give four
            // pieces.
            Assert.Equal(3, night.Split(Night).Length - 1);
            Assert.DoesNotContain(Day, night);
            Assert.Equal(3, day.Split(Day).Length - 1);
        }

        [Fact]
        public void ShareHandsOnTodaysThreeNames()
        {
            Start();
            var output = new StringWriter();
            var console = Console.Out;
            // Console.Out is restored in finally, so a failing Share cannot leave later tests
            // writing into this buffer.
            Console.SetOut(output);
            try
            {
                Host.Input("Share");
            }
            finally
            {
                Console.SetOut(console);
            }

            // The expected text is built from the names the app saved as n1 to n3, not from fixed
            // strings.
            string[] names = { (string)Host.App.Properties["n1"], (string)Host.App.Properties["n2"], (string)Host.App.Properties["n3"] };
            Assert.Contains("Shared: I'm reading " + names[0] + ", " + names[1] + " & " + names[2] + " with ", output.ToString());
        }

        [Fact]
        public void StartSignsInAndLogsTheActivityWithItsPosition()
        {
            // Activities is static and shared by all tests, so it is emptied before this start for
            // Single to hold.
            Backend.Activities.Clear();
            Start();
            WaitFor(page => !page.Contains("(busy)"));

            Assert.True(App.IsLoggedIn);
            var activity = Assert.Single(Backend.Activities);
            Assert.Equal("51.5,-0.12", activity.LatLon);
            Assert.Equal("ConsoleHost", activity.Device);
        }

        [Fact]
        public void StartWithNoFixLeavesThePageNotBusyAndSignedOut()
        {
            Start(position: null);
            WaitFor(page => !page.Contains("(busy)"));

            Assert.False(App.IsLoggedIn);
        }

        [Fact]
        public void AccountOpensTheLoginPage()
        {
            Start();
            WaitFor(page => !page.Contains("(busy)"));
            Host.Input("Account");

            Assert.IsType<Views.Login>(Host.CurrentPage);
            Assert.Contains("[Logout]", Host.Draw());
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using AlbeLia.Example;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace AlbeLia.Tests
{
    /// <summary>
    /// Starts the backend stand-in once on a free loopback port and points API_URL at it. Every
    /// test class is in this one collection, so the tests, which share Xamarin.Forms' static
    /// state, run one at a time.
    /// </summary>
    public class BackendFixture : IDisposable
    {
        public readonly WebApplication Backend = MdbApi.Backend.Start(new[] { "--urls", "http://127.0.0.1:0" });

        public BackendFixture() => Environment.SetEnvironmentVariable("API_URL", Backend.Urls.First());

        public void Dispose() => Backend.StopAsync().Wait();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<BackendFixture>
    {
    }

    /// <summary>
    /// Runs the app in the example host, as a user would, with its own Properties file.
    /// </summary>
    [Collection("app")]
    public abstract class Hosted : IDisposable
    {
        protected readonly string PropertiesFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        protected ConsoleHost Host;

        protected ConsoleHost Start(string position = "51.5,-0.12")
        {
            Environment.SetEnvironmentVariable("GEOLOCATOR_POSITION", position);
            Host = new ConsoleHost(PropertiesFile);
            Host.Start();
            return Host;
        }

        /// <summary>Redraws the page until it satisfies the condition, as a user waits.</summary>
        protected string WaitFor(Func<string, bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                string page = Host.Draw();
                if (condition(page))
                    return page;
                Thread.Sleep(100);
            }
            throw new TimeoutException(Host.Draw());
        }

        public void Dispose()
        {
            Host?.Sleep();
            File.Delete(PropertiesFile);
        }
    }
}

/*
 * Calls the app's public methods directly rather than through page text: today's audio download
 * and the token refresh loop, which runs until App.CancellationToken is cancelled. The last test
 * points API_URL at a closed port and counts exceptions that the scheduler reports as unobserved
 * after a garbage collection.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlbeLia.Models;
using AlbeLia.Views;
using Xunit;

namespace AlbeLia.Tests
{
    public class PublicCallsTests : Hosted
    {
        [Fact]
        public async Task GetAudioFilesFillsTheThreeReadingsForToday()
        {
            Start();
            WaitFor(page => !page.Contains("(busy)"));

            await ((MainPage)Host.CurrentPage).GetAudioFiles();

            // The date code is D plus month and day, so 7 January gives D0107.
            string code = "D" + DateTime.Today.ToString("MMdd");
            Assert.Equal(code + " reading 1", Encoding.UTF8.GetString(Convert.FromBase64String(App.passage1Audio)));
            Assert.Equal(code + " reading 2", Encoding.UTF8.GetString(Convert.FromBase64String(App.passage2Audio)));
            Assert.Equal(code + " reading 3", Encoding.UTF8.GetString(Convert.FromBase64String(App.passage3Audio)));
        }

        [Fact]
        public async Task RefreshRenewsTheTokenUntilCancelled()
        {
            App.token = null;
            Task refresh = Authentication.Refresh();

            // Each wait gives up after five seconds without failing; the asserts below then catch
            // a token that never came or never changed.
            SpinWait.SpinUntil(() => App.token?.access_token != null, 5000);
            string first = App.token?.access_token;
            SpinWait.SpinUntil(() => App.token.access_token != first, 5000);
            App.CancellationToken.Cancel();

            Assert.NotNull(first);
            Assert.NotEqual(first, App.token.access_token);
            // WhenAny returns the refresh task only if it ends within three seconds of the cancel.
            Assert.Same(refresh, await Task.WhenAny(refresh, Task.Delay(3000)));
        }

        [Fact]
        public async Task RefreshObservesTheFailuresOfAnUnreachableBackend()
        {
            int unobserved = 0;
            EventHandler<UnobservedTaskExceptionEventArgs> count = (sender, e) => Interlocked.Increment(ref unobserved);
            string api = Environment.GetEnvironmentVariable("API_URL");
            Environment.SetEnvironmentVariable("API_URL", "http://127.0.0.1:1");
            TaskScheduler.UnobservedTaskException += count;
            try
            {
                Task refresh = Authentication.Refresh();
                await Task.Delay(2500);
                App.CancellationToken.Cancel();
                await refresh;
                // Collecting and waiting for finalizers makes faulted tasks that nobody awaited
                // raise UnobservedTaskException before the count is read.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            finally
            {
                TaskScheduler.UnobservedTaskException -= count;
                Environment.SetEnvironmentVariable("API_URL", api);
            }

            Assert.Equal(0, unobserved);
        }
    }
}

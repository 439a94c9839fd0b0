/*
 * Keeps App.token refreshed in a background loop: Refresh installs a new cancellation source on
 * App, then about once a second posts a password-grant form to the API's Token endpoint and stores
 * the deserialized reply. The loop only stops when App.CancellationToken is cancelled elsewhere,
 * and because it rereads that shared field each pass, calling Refresh again makes every running
 * loop follow the newest source.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using AlbeLia.Views;
using AlbeLia.ViewModels;
using AlbeLia.Models;
using System.Threading;







namespace AlbeLia.Models
{
    public static class Authentication
    {
        public static async Task Refresh()
        {
            App.CancellationToken = new CancellationTokenSource();

            while (!App.CancellationToken.IsCancellationRequested)
            {
                // Network, deserialization and cancellation exceptions are all discarded here, so
                // the loop simply tries again until cancellation is requested.
                try
                {
                    App.CancellationToken.Token.ThrowIfCancellationRequested();

                    // ContinueWith runs even when the delay is cancelled, so the inner check skips
                    // the request; Unwrap makes the await wait for the inner request to finish.
                    await Task.Delay(1000, App.CancellationToken.Token).ContinueWith(async arg =>
                    {
                        if (!App.CancellationToken.Token.IsCancellationRequested)
                        {
                            App.CancellationToken.Token.ThrowIfCancellationRequested();

                            using (HttpClient client = new HttpClient())
                            {
                                var request = new StringContent("grant_type=password&username=user@example.com&password=PASSWORD_PLACEHOLDER", Encoding.UTF8, "application/x-www-form-urlencoded");

                                var response = await client.PostAsync(App.ApiUrl + "/Token", request);

                                // Whatever body the server returns is deserialized into Token and
                                // replaces App.token.
                                App.token = JsonConvert.DeserializeObject<Token>(response.Content.ReadAsStringAsync().Result);

                            }
                        }
                    }).Unwrap();

                }
                catch (Exception)
                {
                }
            }
        }

    }
}

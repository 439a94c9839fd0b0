using System;
using System.Net.Http;
using System.Threading.Tasks;
using AlbeLia.Models;
using Newtonsoft.Json;
using Xunit;

namespace AlbeLia.Tests
{
    public class StartTests : Hosted
    {
        [Fact]
        public async Task StartShowsTodaysReadingsInTheDayTheme()
        {
            string code = "D" + DateTime.Today.ToString("MMdd");
            var today = JsonConvert.DeserializeObject<Passages>(await new HttpClient().GetStringAsync(Environment.GetEnvironmentVariable("API_URL") + "/api/Login/GetPassages?dt_code=" + code));

            // Draw comes right after Start with no waiting, so the readings must already be in
            // place when Start returns.
            string page = Start().Draw();

            Assert.Contains("-- " + today.passageName1 + "\n<html><body style='background-color:#fff;color:#000'>" + today.passage1 + "</body></html>", page);
            Assert.Contains("-- " + today.passageName2 + "\n<html><body style='background-color:#fff;color:#000'>" + today.passage2 + "</body></html>", page);
            Assert.Contains("-- " + today.passageName3 + "\n<html><body style='background-color:#fff;color:#000'>" + today.passage3 + "</body></html>", page);
        }
    }
}

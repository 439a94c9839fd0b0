using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace AlbeLia.Models
{
    public partial class Passages
    {
        /// <summary>
        /// Fetches the date's three readings, blocking as its caller expects. The date code is
        /// built as in GetAudioFiles: 25 March gives "D0325".
        /// </summary>
        public Passages Get(DateTime date)
        {
            string dateCode = "D" + date.Month.ToString("00") + date.Day.ToString("00");
            using (var client = new HttpClient())
            {
                string json = client.GetStringAsync(App.ApiUrl + "/api/Login/GetPassages?dt_code=" + dateCode).Result;
                return JsonConvert.DeserializeObject<Passages>(json);
            }
        }
    }
}

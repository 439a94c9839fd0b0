// Stand-in for the app's backend, which can't be had here: a plain sign-in, an activity log and
// readings made from the date code. Start it with --urls http://127.0.0.1:PORT.
using System.Text.RegularExpressions;

MdbApi.Backend.Start(args).WaitForShutdown();

namespace MdbApi
{
    public static class Backend
    {
        public static WebApplication Start(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();

            app.MapGet("/api/Login/GetPassages", (string? dt_code) =>
            {
                if (!IsDateCode(dt_code))
                    return Results.BadRequest();
                string[] books = { "Genesis", "Psalms", "Matthew" };
                string[] names = books.Select(book => book + " " + int.Parse(dt_code!.Substring(1, 2)) + ":" + int.Parse(dt_code.Substring(3))).ToArray();
                return Results.Json(new
                {
                    passageName1 = names[0],
                    passageName2 = names[1],
                    passageName3 = names[2],
                    passage1 = "<p>" + names[0] + " (" + dt_code + ", reading 1)</p>",
                    passage2 = "<p>" + names[1] + " (" + dt_code + ", reading 2)</p>",
                    passage3 = "<p>" + names[2] + " (" + dt_code + ", reading 3)</p>",
                });
            });

            app.Start();
            return app;
        }

        static bool IsDateCode(string? code) =>
            code != null && Regex.IsMatch(code, "^D(0[1-9]|1[0-2])(0[1-9]|[12][0-9]|3[01])$");
    }
}

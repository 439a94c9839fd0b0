// Stand-in for the app's backend, which can't be had here: a plain sign-in, an activity log, the
// accounts in accounts.json, and readings and recordings made from the date code. Start it with
// --urls http://127.0.0.1:PORT.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

MdbApi.Backend.Start(args).WaitForShutdown();

namespace MdbApi
{
    public record Activity(string User, string LatLon, string Device, DateTime Time);

    public static class Backend
    {
        static readonly ConcurrentDictionary<string, string> users = new();

        static readonly JsonNode accounts = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")))!;

        public static readonly ConcurrentQueue<Activity> Activities = new();

        public static WebApplication Start(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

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

            app.MapGet("/api/Login/GetAudioFiles", (HttpRequest request, string? dt_code) =>
            {
                if (UserOf(request) == null)
                    return Results.Unauthorized();
                if (!IsDateCode(dt_code))
                    return Results.BadRequest();
                return Results.Json(Enumerable.Range(1, 3).Select(reading =>
                    new { dt_code, filedata = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(dt_code + " reading " + reading)) }));
            });

            app.MapPost("/Token", async (HttpRequest request) =>
            {
                var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
                string? username = form?["username"], password = form?["password"];
                if ((string?)form?["grant_type"] != "password" || string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                    return Results.BadRequest(new { error = "invalid_grant" });
                string token = Guid.NewGuid().ToString("N");
                users[token] = username;
                return Results.Json(new { access_token = token, token_type = "bearer", expires_in = 1209599 });
            });

            app.MapGet("/api/login/newactivity", (HttpRequest request, string? latlon, string? device) =>
            {
                if (UserOf(request) is not string user)
                    return Results.Unauthorized();
                var activity = new Activity(user, latlon ?? "", device ?? "", DateTime.UtcNow);
                Activities.Enqueue(activity);
                Console.WriteLine("activity: " + activity);
                return Results.Text(accounts[user]?["profile"]?.ToJsonString() ?? "{}", "application/json");
            });

            app.MapGet("/api/Login", (HttpRequest request, string? u, string? p) =>
            {
                var account = u == null ? null : accounts[u];
                if (UserOf(request) == null || account == null || (string?)account["password"] != p)
                    return Results.Unauthorized();
                return Results.Text(account["profile"]!.ToJsonString(), "application/json");
            });

            app.Start();
            return app;
        }

        static bool IsDateCode(string? code) =>
            code != null && Regex.IsMatch(code, "^D(0[1-9]|1[0-2])(0[1-9]|[12][0-9]|3[01])$");

        static string? UserOf(HttpRequest request)
        {
            string[] header = request.Headers.Authorization.ToString().Split(' ', 2);
            return header.Length == 2 && header[0].Equals("bearer", StringComparison.OrdinalIgnoreCase)
                && users.TryGetValue(header[1], out var user) ? user : null;
        }
    }
}

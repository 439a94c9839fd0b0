// Stand-in for the device's geolocation plug-in (Xam.Plugin.Geolocator, not served here): only
// the members that the app calls. The fix comes from the environment variable
// GEOLOCATOR_POSITION ("51.5,-0.12"); where it is unset the device has no fix.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new Geolocator();

        class Geolocator : IGeolocator
        {
            public double DesiredAccuracy { get; set; }

            public bool IsGeolocationAvailable => Fix() != null;

            public bool IsGeolocationEnabled => Fix() != null;

            public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Fix());

            /// <summary>
            /// The timeout, token and includeHeading arguments are ignored and the result comes at
            /// once in this stub, unlike the plugin, which waits up to the timeout for a fix.
            /// </summary>
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false) => Task.FromResult(Fix());

            static Position Fix()
            {
                string[] pair = Environment.GetEnvironmentVariable("GEOLOCATOR_POSITION")?.Split(',');
                if (pair == null || pair.Length != 2)
                    return null;
                return new Position
                {
                    Latitude = double.Parse(pair[0], CultureInfo.InvariantCulture),
                    Longitude = double.Parse(pair[1], CultureInfo.InvariantCulture)
                };
            }
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }

    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

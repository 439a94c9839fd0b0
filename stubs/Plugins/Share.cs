// Stand-in for the device's share sheet (Xam.Plugin.Share, not served here): only the members
// that the app calls. Sharing writes the message's text on standard output.
using System;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new ConsoleShare();

        class ConsoleShare : IShare
        {
            public Task<bool> Share(ShareMessage message, ShareOptions options = null)
            {
                Console.WriteLine("Shared: " + message.Text);
                return Task.FromResult(true);
            }
        }
    }
}

namespace Plugin.Share.Abstractions
{
    public interface IShare
    {
        Task<bool> Share(ShareMessage message, ShareOptions options = null);
    }

    public class ShareMessage
    {
        public string Text { get; set; }
    }

    public class ShareOptions
    {
    }
}

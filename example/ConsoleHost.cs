// The example host: a console program that does the phone platform's part for the app's shared
// code. It keeps Properties in a JSON file, draws the current page as text and takes taps and
// typing from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AlbeLia.Example
{
    /// <summary>
    /// Acts as Xamarin.Forms' platform services, system resource provider and Properties store at
    /// once; Start creates the app, then Input and Draw alternate on one thread.
    /// </summary>
    public class ConsoleHost : IPlatformServices, ISystemResourcesProvider, IDeserializer
    {
        readonly string propertiesFile;

        public App App { get; private set; }

        public ConsoleHost(string propertiesFile)
        {
            this.propertiesFile = propertiesFile;
            // Device.PlatformServices is static, so a newer host takes over from this one.
            Device.PlatformServices = this;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<IDeserializer>(this);
        }

        public static void Main(string[] args)
        {
            var host = new ConsoleHost(args.Length > 0 ? args[0] : "properties.json");
            host.Start();
            // The empty first line lets the opening page draw before any input; it matches only a
            // toolbar item or button whose text is empty.
            string line = "";
            do
            {
                host.Input(line);
                Console.Write(host.Draw());
            }
            while ((line = Console.ReadLine()) != null && line != "quit");
            host.Sleep();
        }

        public void Start()
        {
            App = new App();
            App.SendStart();
        }

        public void Sleep() => App.SendSleepAsync().Wait();

        /// <summary>
        /// Fails unless Start has run and MainPage is a NavigationPage; gives the page on top of
        /// its stack.
        /// </summary>
        public Page CurrentPage => ((NavigationPage)App.MainPage).CurrentPage;

        /// <summary>
        /// Taps the toolbar item or visible button with this text, or types "Placeholder=value"
        /// into the entry with that placeholder.
        /// </summary>
        public void Input(string line)
        {
            // Only shown entries and buttons can be reached, while toolbar items are searched in
            // full; entries win over toolbar items, which win over buttons, and a line matching
            // nothing does nothing.
            var views = Visible(CurrentPage).ToList();
            // Splitting at the first '=' only keeps later ones in the value: "Password=a=b" types
            // "a=b". If no shown entry has that placeholder, the whole line is matched against
            // toolbar and button texts.
            string[] typed = line.Split(new[] { '=' }, 2);
            var entry = views.OfType<Entry>().FirstOrDefault(e => typed.Length == 2 && e.Placeholder == typed[0]);
            if (entry != null)
                entry.Text = typed[1];
            else if (CurrentPage.ToolbarItems.FirstOrDefault(t => t.Text == line) is IMenuItemController item)
                item.Activate();
            else
                views.OfType<Button>().FirstOrDefault(b => b.Text == line)?.SendClicked();
        }

        public string Draw()
        {
            var page = CurrentPage;
            // The " (busy)" mark follows IsBusy, so callers poll Draw until it disappears.
            var text = new StringBuilder("== " + page.Title + (page.IsBusy ? " (busy)" : "") + "\n");
            foreach (var item in page.ToolbarItems)
                text.Append("[" + item.Text + "] ");
            text.Append("\n");
            // Elements come depth-first, each before its children; layouts print nothing, and a
            // NavigationPage prints as a heading over the contents that follow it.
            foreach (var element in Visible(page))
            {
                if (element is NavigationPage tab)
                    text.Append("-- " + tab.Title + "\n");
                else if (element is WebView web)
                    text.Append((web.Source as HtmlWebViewSource)?.Html + "\n");
                else if (element is Label label)
                    text.Append(label.Text + "\n");
                else if (element is Entry entry)
                    text.Append(entry.Placeholder + "=" + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + "\n");
                else if (element is Button button)
                    text.Append("[" + button.Text + "]\n");
            }
            return text.ToString();
        }

        /// <summary>
        /// Pre-order walk of the logical tree that drops any VisualElement whose IsVisible is false
        /// along with its whole subtree; the starting element itself is neither checked nor
        /// returned.
        /// </summary>
        static IEnumerable<Element> Visible(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is VisualElement visual && !visual.IsVisible)
                    continue;
                yield return child;
                foreach (var descendant in Visible(child))
                    yield return descendant;
            }
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            // A missing file gives null, not an empty dictionary. Json.NET fills object values by
            // their JSON type, so an int saved earlier comes back as a long.
            IDictionary<string, object> properties = File.Exists(propertiesFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(propertiesFile))
                : null;
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(propertiesFile, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public bool IsInvokeRequired => false;

        public string RuntimePlatform => "ConsoleHost";

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Work handed here runs at once on the calling thread, so pages changed by a background
        /// task change on that task's thread.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        /// <summary>
        /// This member and the ones after it throw NotSupportedException, so Device.StartTimer, for
        /// one, fails in this host.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();
    }
}

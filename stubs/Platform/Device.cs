// The Android device stand-in: plays Android's part for the app. It starts the launcher activity, runs all app
// code on one UI thread, keeps the activity stack, the open dialogs, the toasts and the intents sent to other
// apps, inflates layouts and menus from the app's Resources folder, takes the user's commands and prints the
// screen after each, once the app is idle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace DeviceStandIn
{
    public class Device
    {
        static readonly XNamespace AndroidXml = "http://schemas.android.com/apk/res/android";
        static readonly string ResourceFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        readonly UiContext ui = new UiContext();
        readonly List<Activity> activities = new List<Activity>();
        readonly List<string> intents = new List<string>();
        internal readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        internal readonly List<string> Toasts = new List<string>();
        Type resources;
        Dictionary<string, string> strings;

        /// <summary>The app's own files go to home (Environment.SpecialFolder.Personal).</summary>
        public Device(string home, string externalStorage)
        {
            Directory.CreateDirectory(home);
            Directory.CreateDirectory(externalStorage);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", home);
            ExternalStorage = externalStorage;
        }

        public static Device Current { get; private set; }

        /// <summary>What ConnectivityManager reports.</summary>
        public bool Online { get; set; } = true;

        /// <summary>Whether an app that opens PDF files is installed.</summary>
        public bool PdfViewer { get; set; } = true;

        public string ExternalStorage { get; }
        public int ScreenWidth { get; set; } = 1080;

        Activity Top => activities.LastOrDefault();

        /// <summary>Starts the app's MainLauncher activity; returns the screen once the app is idle.</summary>
        public string Start(Assembly app)
        {
            Current = this;
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            resources = app.GetType(launcher.Namespace + ".Resource");
            strings = XDocument.Load(Path.Combine(ResourceFolder, "values", "Strings.xml")).Root.Elements("string")
                .ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
            return Do(() => StartActivity(new Intent(null, launcher)));
        }

        /// <summary>Carries out one command of the user's; returns the screen once the app is idle.</summary>
        public string Command(string line)
        {
            var words = line.Trim().Split(' ', 3);
            string Word(int i) => words.Length > i ? words[i] : "";
            // A dialog is modal: the screen under it takes no input until it is answered.
            if (Dialogs.Count > 0 && new[] { "tap", "item", "type", "pick", "menu", "up", "pull" }.Contains(words[0]))
                return "a dialog is open: answer it first\n" + Screen();
            switch (words[0])
            {
                case "tap": return Do(() => Find<View>(Word(1)).PerformClick());
                case "item": return Do(() => Find<ViewGroup>(Word(1)).Children.ElementAt(int.Parse(Word(2))).PerformClick());
                case "type": return Do(() => Find<TextView>(Word(1)).Text = Word(2));
                case "pick": return Do(() => Find<Spinner>(Word(1)).SetSelection(int.Parse(Word(2))));
                case "menu": return Do(() => Top.OnOptionsItemSelected(Top.Menu.Items.First(i => i.Item.ItemId == Id(Word(1))).Item));
                case "up": return Do(() => Top.OnOptionsItemSelected(new MenuItem { ItemId = Android.Resource.Id.Home }));
                case "pull": return Do(() => Find<SwipeRefreshLayout>(Word(1)).Pull());
                case "answer": return Do(() => Answer(Word(1)));
                case "net": Online = Word(1) == "on"; break;
                case "viewer": PdfViewer = Word(1) == "on"; break;
                case "screen": break;
                default: return $"unknown command: {line}\n";
            }
            return Screen();
        }

        /// <summary>
        /// The title, the visible views as an indented tree, the menu, the open dialogs, then the toasts, intents
        /// and errors since the last print.
        /// </summary>
        public string Screen()
        {
            var screen = new StringBuilder(Top == null ? "== (no activity)\n" : $"== {Top.Title} ({Top.GetType().Name})\n");
            Print(Top?.Content, "  ", screen);
            if (Top?.Menu.Items.Count > 0)
                screen.AppendLine("menu: " + string.Join(", ", Top.Menu.Items.Select(i => $"{ResourceName("Id", i.Item.ItemId)} \"{i.Title}\"")));
            foreach (var dialog in Dialogs)
                screen.AppendLine($"dialog: \"{dialog.Title}\" \"{dialog.Message}\" " + string.Join(" ", dialog.Buttons.Select(b => $"[{b.Text}]")));
            Toasts.ForEach(toast => screen.AppendLine($"toast: \"{toast}\""));
            intents.ForEach(intent => screen.AppendLine($"intent: {intent}"));
            ui.Errors.ForEach(error => screen.AppendLine($"error: {error}"));
            Toasts.Clear();
            intents.Clear();
            ui.Errors.Clear();
            return screen.ToString();
        }

        internal void StartActivity(Intent intent)
        {
            if (intent.Component == null)
            {
                // Only a PDF intent can fail, and only with PdfViewer off. Every other intent to
                // another app is recorded as handled, whereas Android throws when no app matches.
                if (intent.Type == "application/pdf" && !PdfViewer)
                    throw new ActivityNotFoundException();
                intents.Add(intent.ToString());
                return;
            }
            // The new activity is created and its OnCreate runs right here, inside the caller's
            // call, unlike Android, which starts it later from the main loop.
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            // With no Label the title stays null here, while Android falls back to the app's
            // label.
            activity.Title = Text(intent.Component.GetCustomAttribute<ActivityAttribute>()?.Label);
            activities.Add(activity);
            activity.Create();
        }

        /// <summary>
        /// Takes the activity off the stack with no lifecycle call, and actions it has already
        /// posted still run.
        /// </summary>
        internal void Finish(Activity activity) => activities.Remove(activity);
        internal void RunOnUiThread(Action action) => ui.Send(_ => action(), null);

        internal View Inflate(int layout, Context context) =>
            Build(XDocument.Load(Path.Combine(ResourceFolder, "layout", ResourceName("Layout", layout) + ".axml")).Root, context);

        internal void InflateMenu(int menu, Menu target)
        {
            foreach (var item in XDocument.Load(Path.Combine(ResourceFolder, "menu", ResourceName("Menu", menu) + ".xml")).Root.Elements("item"))
                target.Items.Add((new MenuItem { ItemId = Id(Name((string)item.Attribute(AndroidXml + "id"))) }, Text((string)item.Attribute(AndroidXml + "title"))));
        }

        internal string ResourceName(string kind, int value) =>
            resources.GetNestedType(kind).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == value)?.Name ?? value.ToString();

        int Id(string name) => (int)resources.GetNestedType("Id").GetField(name).GetValue(null);
        static string Name(string reference) => reference.Substring(reference.IndexOf('/') + 1);
        string Text(string value) => value != null && value.StartsWith("@string/") ? strings[Name(value)] : value;

        View Build(XElement element, Context context)
        {
            var name = element.Name.LocalName.Split('.').Last();
            var type = typeof(View).Assembly.GetTypes().First(t => t.Name == name && typeof(View).IsAssignableFrom(t));
            // Each element becomes the View subclass named by the last part of its tag. Only id,
            // visibility, text and src are read, and layout attributes are ignored, unlike
            // Android.
            var view = (View)Activator.CreateInstance(type, context);
            string Attribute(string attribute) => (string)element.Attribute(AndroidXml + attribute);
            if (Attribute("id") != null)
                view.Id = Id(Name(Attribute("id")));
            if (Attribute("visibility") != null)
                view.Visibility = Enum.Parse<ViewStates>(Attribute("visibility"), true);
            if (view is TextView text && Attribute("text") != null)
                text.Text = Text(Attribute("text"));
            if (view is ImageView image && Attribute("src") != null)
                image.Shows = Name(Attribute("src"));
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Build(child, context));
            return view;
        }

        /// <summary>The first visible view with the id named, as the user sees it.</summary>
        T Find<T>(string id) where T : View =>
            Visible(Top.Content).OfType<T>().FirstOrDefault(v => v.Id == Id(id)) ?? throw new InvalidOperationException($"no visible {typeof(T).Name} {id}");

        static IEnumerable<View> Visible(View view) =>
            view == null || view.Visibility != ViewStates.Visible ? Enumerable.Empty<View>() : new[] { view }.Concat(view.Children.ToList().SelectMany(Visible));

        void Answer(string button)
        {
            var dialog = Dialogs.Last();
            var handler = dialog.Buttons.First(b => b.Text == button).Handler;
            Dialogs.Remove(dialog);
            handler?.Invoke(dialog, new DialogClickEventArgs());
        }

        void Print(View view, string indent, StringBuilder screen)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            screen.AppendLine(indent + view.GetType().Name + (view.Id == 0 ? "" : " " + ResourceName("Id", view.Id)) + view.Describe());
            foreach (var child in view.Children)
                Print(child, indent + "  ", screen);
        }

        /// <summary>Runs the action on the UI thread, then waits until the app is idle; returns the screen.</summary>
        string Do(Action action)
        {
            ui.Post(_ => action(), null);
            var deadline = DateTime.UtcNow.AddSeconds(60);
            for (var quiet = 0; quiet < 3 && DateTime.UtcNow < deadline; Thread.Sleep(20))
            {
                // Each pass lays the visible views out, so lists fill from their adapters as on Android.
                ui.Send(_ => Visible(Top?.Content).ToList().ForEach(v => v.Populate()), null);
                quiet = ui.QueueEmpty && (ui.Operations == 0 || Dialogs.Count > 0) ? quiet + 1 : 0;
            }
            return Screen();
        }

        /// <summary>The UI thread: runs what is posted in order; counts the async work that has not finished.</summary>
        class UiContext : SynchronizationContext
        {
            readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            readonly Thread thread;
            int operations;

            internal UiContext()
            {
                thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var action in queue.GetConsumingEnumerable())
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception e)
                        {
                            // The exception is listed and the loop carries on, unlike Android,
                            // where an unhandled exception on the main thread ends the app.
                            Errors.Add($"{e.GetType().Name}: {e.Message}");
                        }
                    }
                }) { IsBackground = true };
                thread.Start();
            }

            internal List<string> Errors { get; } = new List<string>();
            internal bool QueueEmpty => queue.Count == 0;
            internal int Operations => Volatile.Read(ref operations);

            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref operations);
            /// <summary>
            /// The base class returns a new context, while returning this instance keeps every
            /// operation on the one counter that Do reads.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;

            /// <summary>
            /// The base class runs the callback on the calling thread, but this runs it on the UI
            /// thread and blocks until it ends. Called from the UI thread itself, it runs at once,
            /// because waiting there would never end.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == thread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(_ =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    }, null);
                    done.Wait();
                }
            }
        }
    }
}

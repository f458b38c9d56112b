// Stand-in for Mono.Android and the Android support libraries (activities, context, intents, dialogs, toasts,
// connectivity, storage), ModernHttpClient, FFImageLoading and Calligraphy: the members the app calls, their
// state kept for the device stand-in (DeviceStandIn.Device), which plays the part of Android.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using DeviceStandIn;

namespace Java.Lang
{
    public class Object { }

    public class String : Object
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = path;
        }

        public string AbsolutePath { get; }
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
        /// <summary>
        /// In this stub no permission changes and the result only reports whether the path exists,
        /// unlike Java, whose setReadable changes the read permission.
        /// </summary>
        public bool SetReadable(bool readable) => Exists();

        /// <summary>
        /// Removes only files in this stub, unlike Java, whose delete also removes an empty
        /// directory.
        /// </summary>
        public bool Delete()
        {
            var existed = Exists();
            System.IO.File.Delete(AbsolutePath);
            return existed;
        }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Device.Current.ExternalStorage);
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string value;

        Uri(string value)
        {
            this.value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public override string ToString() => value;
    }

    public class NetworkInfo
    {
        /// <summary>
        /// Always true in this stub, while Android can report a network that is not connected.
        /// </summary>
        public bool IsConnected => true;
    }

    public class ConnectivityManager
    {
        /// <summary>Null while the device is offline.</summary>
        public NetworkInfo ActiveNetworkInfo => Device.Current.Online ? new NetworkInfo() : null;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified, Portrait }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearWhenTaskReset = 0x80000, NewTask = 0x10000000 }

    public class ActivityNotFoundException : Exception { }

    public class DialogClickEventArgs : EventArgs { }

    public abstract class Context
    {
        public const string ConnectivityService = "connectivity";

        /// <summary>
        /// Any service other than connectivity gives null in this stub, unlike Android, which
        /// returns the named service.
        /// </summary>
        public object GetSystemService(string name) => name == ConnectivityService ? new Android.Net.ConnectivityManager() : null;
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        /// <summary>Opens an activity of the app, or hands the intent to another app.</summary>
        public void StartActivity(Intent intent) => Device.Current.StartActivity(intent);
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Type Component { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, string value) => Put(name, value);
        /// <summary>
        /// An extra stored as a string makes this cast throw, unlike Android, which returns the
        /// default for an extra of the wrong type.
        /// </summary>
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var value) ? (int)value : defaultValue;
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? (string)value : null;

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        Intent Put(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        public override string ToString() => $"{Action} {Data}" + (Type == null ? "" : $" ({Type})");
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        public Intent Intent { get; internal set; }
        public string Title { get; set; }
        public MenuInflater MenuInflater => new MenuInflater(this);
        internal View Content { get; private set; }
        internal Menu Menu { get; } = new Menu();

        /// <summary>
        /// Runs attach, create and options-menu creation in one go with a null bundle, and no
        /// OnStart, OnResume or later lifecycle call follows, unlike Android.
        /// </summary>
        internal void Create()
        {
            AttachBaseContext(this);
            OnCreate(null);
            OnCreateOptionsMenu(Menu);
        }

        protected virtual void AttachBaseContext(Context @base) { }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public void SetContentView(int layoutResID) => Content = Device.Current.Inflate(layoutResID, this);
        public void SetContentView(View view) => Content = view;
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);
        public void RunOnUiThread(Action action) => Device.Current.RunOnUiThread(action);
        /// <summary>
        /// Only takes the activity off the stack, and unlike Android no OnDestroy or other
        /// lifecycle call follows.
        /// </summary>
        public void Finish() => Device.Current.Finish(this);
    }
}

namespace Android.Support.V7.App
{
    using Android.App;

    public class ActionBar
    {
        public bool DisplayHomeAsUp { get; private set; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class AlertDialog
    {
        internal string Title, Message;
        internal bool Cancelable = true;
        internal List<(string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) => Set(() => dialog.Title = title);
            public Builder SetMessage(string message) => Set(() => dialog.Message = message);
            public Builder SetCancelable(bool cancelable) => Set(() => dialog.Cancelable = cancelable);
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(() => dialog.Buttons.Add((text, handler)));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(() => dialog.Buttons.Add((text, handler)));

            public AlertDialog Show()
            {
                Device.Current.Dialogs.Add(dialog);
                return dialog;
            }

            Builder Set(Action change)
            {
                change();
                return this;
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Device.Current.Toasts.Add(text);
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }
        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public override string ToString() => $"#{R:X2}{G:X2}{B:X2}";
    }
}

namespace UK.CO.Chrisjenx.Calligraphy
{
    /// <summary>No fonts on this device: the context is used as it is.</summary>
    public static class CalligraphyContextWrapper
    {
        public static Context Wrap(Context context) => context;
    }
}

namespace ModernHttpClient
{
    /// <summary>
    /// A plain HttpClientHandler in this stub, unlike ModernHttpClient, which sends requests
    /// through the platform's native network stack.
    /// </summary>
    public class NativeMessageHandler : HttpClientHandler { }
}

namespace FFImageLoading.Views
{
    public class ImageViewAsync : Android.Widget.ImageView
    {
        public ImageViewAsync(Context context) : base(context) { }
    }
}

namespace FFImageLoading
{
    using FFImageLoading.Views;

    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();
        public TaskParameter LoadUrl(string url) => new TaskParameter(url);
    }

    public class TaskParameter
    {
        readonly string url;
        int retries, delay;
        Action success;

        internal TaskParameter(string url)
        {
            this.url = url;
        }

        public TaskParameter Retry(int retryCount, int millisecondDelay)
        {
            retries = retryCount;
            delay = millisecondDelay;
            return this;
        }

        public TaskParameter Success(Action action)
        {
            success = action;
            return this;
        }

        /// <summary>
        /// Downloads the image, trying again up to the retry count, shows it in the view and then runs
        /// the success action, back on the thread that called.
        /// </summary>
        public async void Into(ImageViewAsync imageView)
        {
            // There is no image cache here, so each call downloads again, unlike FFImageLoading,
            // which caches. Retries are extra attempts, so Retry(3, 500) tries up to four times,
            // 500 ms apart.
            using (var client = new HttpClient())
            {
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        var image = await client.GetByteArrayAsync(url);
                        imageView.Shows = $"{url} ({image.Length} bytes)";
                        success?.Invoke();
                        return;
                    }
                    catch (Exception) when (attempt < retries)
                    {
                        await Task.Delay(delay);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
        }
    }
}

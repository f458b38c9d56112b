/*
 * Runs the start screen. It shows MainLayout, waits for BaseManager to create the tables, and only
 * then attaches the button handlers. Three buttons start activities of the app, and the fourth
 * hands a view intent for the registration URL to another app.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using UK.CO.Chrisjenx.Calligraphy;

namespace Zalvitra
{
    /// <summary>
    /// The start screen: creates the tables, then opens the programme, the question form, the
    /// partners or the congress registration page.
    /// </summary>
    [Activity(Label = "Kongres 590", MainLauncher = true, Theme = "@style/CongressTheme.BlockList", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.MainLayout);

            // Every table exists before any screen reads one.
            await new BaseManager().CreateTables();

            // A tap made while the tables are still being created does nothing, because no handler
            // is attached yet.
            FindViewById<Button>(Resource.Id.programmeButton).Click += (sender, e) => StartActivity(new Intent(this, typeof(BlockListActivity)));
            FindViewById<Button>(Resource.Id.askQuestionButton).Click += (sender, e) => StartActivity(new Intent(this, typeof(AskQuestionActivity)));
            FindViewById<Button>(Resource.Id.partnersButton).Click += (sender, e) => StartActivity(new Intent(this, typeof(PartnerListActivity)));
            FindViewById<Button>(Resource.Id.joinCongressButton).Click += (sender, e) =>
            {
                // The URL is read at each tap, not once at start.
                var url = new BaseRepository().GetJoinCongressUrl();
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
            };
        }

        protected override void AttachBaseContext(Context @base)
        {
            // Calligraphy applies its fonts only to views inflated through the wrapped context, so
            // the wrap has to happen here, before OnCreate inflates MainLayout.
            base.AttachBaseContext(CalligraphyContextWrapper.Wrap(@base));
        }
    }
}

/*
 * Shows sponsor groups as a title over a grid of logos per group, filling the grid from the local
 * database when it holds data and from the sponsors API otherwise. LoadSponsors runs once at
 * creation and builds the views through SetupUI. RefreshPartners, started from the refresh menu
 * item, downloads again and rebuilds the views only when the download returns groups. Both paths
 * share SponsorsGroups and the progress overlay. A successful download is also written to the
 * database by SponsorRepository, so the next start takes the cached path.
 */
namespace Zalvitra
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics;
    using Android.Net;
    using Android.OS;
    using Android.Support.V7.App;
    using Android.Support.V7.Widget;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    using Toolbar = Android.Support.V7.Widget.Toolbar;

    /// <summary>
    /// This class implements Partner List Activity.
    /// </summary>
    [Activity(
        Label = "PARTNERZY",
        Theme = "@style/CongressTheme.PartnersList",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class PartnerListActivity : AppCompatActivity
    {
        /// <summary>
        /// Saves an information about Sponsors Groups.
        /// </summary>
        private List<SponsorGroup> SponsorsGroups;

        private Toolbar toolbar;
        private FrameLayout progressLayout;
        private LinearLayout partnersContainer;
        /// <summary>
        /// SetupUI appends every title and grid to this container. RefreshPartners empties it
        /// before rebuilding.
        /// </summary>
        private LinearLayout partnersLogoContainer;

        /// <summary>
        /// This method triggered after activity creation.
        /// </summary>
        /// <param name="savedInstanceState">Bundle object.</param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.PartnersListLayout);
            this.FindViews();
            this.SetActionBar();
            // LoadSponsors is async void, so OnCreate returns before any data arrives. The
            // progress overlay stays visible until LoadSponsors hides it.
            this.LoadSponsors();
        }

        /// <summary>
        /// Method implementing finding Views in layout.xml.
        /// </summary>
        private void FindViews()
        {
            this.toolbar = this.FindViewById<Toolbar>(Resource.Id.PartnersListActivityToolbar);
            this.progressLayout = this.FindViewById<FrameLayout>(Resource.Id.PartnersListProgressBarLayout);
            this.partnersContainer = this.FindViewById<LinearLayout>(Resource.Id.PartnersContainer);
            this.partnersLogoContainer = this.FindViewById<LinearLayout>(Resource.Id.PartnersLogoContainer);
        }

        /// <summary>
        /// This methos setting up the ActionBar.
        /// </summary>
        private void SetActionBar()
        {
            this.SetSupportActionBar(this.toolbar);
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        /// <summary>
        /// This method implements loading of Partners.
        /// </summary>
        private async void LoadSponsors()
        {
            var db = new SponsorManager();
            // Cache first: if the database holds any groups, the UI is built from them and no
            // request is made. After that, only the refresh button fetches newer data.
            this.SponsorsGroups = await db.GetList();

            if (this.SponsorsGroups.Count > 0)
            {
                this.SetupUI();
                this.progressLayout.Visibility = ViewStates.Gone;

                return;
            }

            var cm = (ConnectivityManager)this.GetSystemService(ConnectivityService);
            var activeNetwork = cm.ActiveNetworkInfo;
            // ActiveNetworkInfo is null when no network is active, which counts as offline here.
            bool networkIsPresent = activeNetwork != null && activeNetwork.IsConnected;

            if (!networkIsPresent)
            {
                LinearLayout connectionError = this.FindViewById<LinearLayout>(Resource.Id.PartnersListConnectionErrorView);
                // The connection error branch hides the progress overlay inside this action,
                // because it never reaches the hide call at the end of the else branch.
                this.RunOnUiThread(() =>
                {
                    connectionError.Visibility = ViewStates.Visible;
                    this.progressLayout.Visibility = ViewStates.Gone;
                });
            }
            else
            {
                try
                {
                    var repository = new SponsorRepository();
                    // This call also saves the downloaded groups to the database before returning
                    // them.
                    this.SponsorsGroups = await repository.LoadSponsors();

                    // A successful download with no groups shows the load-error view instead of an
                    // empty screen.
                    if (this.SponsorsGroups.Count > 0)
                    {
                        this.SetupUI();
                    }
                    else
                    {
                        var loadError = this.FindViewById<LinearLayout>(Resource.Id.PartnersListLoadErrorView);
                        loadError.Visibility = ViewStates.Visible;
                    }
                }
                catch (OperationCanceledException)
                {
                    LinearLayout poorConnectionError = this.FindViewById<LinearLayout>(Resource.Id.PartnersListpoorConnectionView);
                    this.RunOnUiThread(() => { poorConnectionError.Visibility = ViewStates.Visible; });
                }
                catch (WebException e)
                {
                    LinearLayout poorConnectionError = this.FindViewById<LinearLayout>(Resource.Id.PartnersListpoorConnectionView);
                    LinearLayout serverErrorView = this.FindViewById<LinearLayout>(Resource.Id.PartnersListServerErrorView);

                    // Only a timeout counts as a poor connection. ConnectFailure and every other
                    // status show the server error view, so those two cases share one outcome.
                    switch (e.Status)
                    {
                        case WebExceptionStatus.Timeout:
                            this.RunOnUiThread(() => { poorConnectionError.Visibility = ViewStates.Visible; });
                            break;
                        case WebExceptionStatus.ConnectFailure:
                            this.RunOnUiThread(() => { serverErrorView.Visibility = ViewStates.Visible; });
                            break;
                        default:
                            this.RunOnUiThread(() => { serverErrorView.Visibility = ViewStates.Visible; });
                            break;
                    }
                }
                catch (Exception)
                {
                    // Any other failure, including bad JSON or a database error during the save,
                    // shows the server error view.
                    LinearLayout serverErrorView = this.FindViewById<LinearLayout>(Resource.Id.PartnersListServerErrorView);
                    this.RunOnUiThread(() => { serverErrorView.Visibility = ViewStates.Visible; });
                }

                // None of the catch blocks return, so the overlay is hidden after a success, an
                // empty result or any failure.
                this.progressLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// This method initializing the UI.
        /// </summary>
        private void SetupUI()
        {
            // Groups are drawn in list order. Each one adds a title TextView and then a GridView
            // to partnersLogoContainer, so calling this twice without clearing the container
            // duplicates every group.
            foreach (SponsorGroup group in this.SponsorsGroups)
            {
                int width = 0;
                int cellHeight = 0;
                int space = 15; // space between rows
                int height = 0;

                var titleLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                // Leaves 40 pixels above and below each group title.
                titleLayoutParams.SetMargins(0, 40, 0, 40);
                var title = new TextView(this);
                title.LayoutParameters = titleLayoutParams;
                title.Text = group.Title;
                title.TextAlignment = TextAlignment.Center;
                title.Gravity = GravityFlags.Center;
                title.SetTextColor(Color.Black);
                title.SetTextSize(ComplexUnitType.Sp, 24);
                this.partnersLogoContainer.AddView(title);

                // Cell sizes come from the screen width, which is known before the first layout
                // pass measures the views. For example, at width 1080: fullWidth 1020, main cell
                // height 940, half width 510, half cell height 480.
                var fullWidth = this.Resources.DisplayMetrics.WidthPixels - 60;
                // Main cells are 80 pixels shorter than they are wide, and half cells 30 pixels
                // shorter than half the width.
                var mainCellHeight = fullWidth - 80;
                var halfWidth = fullWidth / 2;
                var halfHeight = halfWidth - 30;

                var grid = new GridView(this);
                grid.LayoutParameters = new AbsListView.LayoutParams(
                    AbsListView.LayoutParams.MatchParent,
                    AbsListView.LayoutParams.WrapContent);

                // The same 15-pixel gap goes between rows and columns, and the height formulas
                // below count it once per row.
                grid.SetVerticalSpacing(space);
                grid.SetHorizontalSpacing(space);
                grid.SetGravity(GravityFlags.Center);

                // Main sponsors get one full-width logo per row. Any other type gets two per row.
                if (group.Type == SponsorGroup.MAIN_SPONSORS)
                {
                    width = fullWidth;
                    cellHeight = mainCellHeight;

                    grid.SetNumColumns(1);
                    // The grid height is set from the row count: one row per sponsor, each
                    // cellHeight plus space. For example, 2 sponsors at a screen width of 1080
                    // give 2 * (940 + 15) = 1910.
                    grid.LayoutParameters.Height = group.Sponsors.Count * (cellHeight + space);

                    // The adapter is given the cell size, so every logo cell gets the same fixed
                    // width and height.
                    var adapter = new PartnerListAdapter(this, group.Sponsors, width, cellHeight);
                    grid.Adapter = adapter;
                    adapter.NotifyDataSetChanged();
                }
                else
                {
                    grid.SetNumColumns(2);
                    width = halfWidth;
                    cellHeight = halfHeight;

                    // Integer division counts only full rows of two. For example, 5 sponsors with
                    // cellHeight 480 give 2 * 495 = 990, and the odd sponsor adds one more row,
                    // for 1485.
                    height = (group.Sponsors.Count / 2) * (cellHeight + space);

                    if ((group.Sponsors.Count % 2) != 0)
                    {
                        // An odd count leaves one logo alone on a last row that still needs full
                        // height.
                        height += cellHeight + space;
                    }

                    grid.LayoutParameters.Height = height;
                    var adapter = new PartnerListAdapter(this, group.Sponsors, width, cellHeight);
                    grid.Adapter = adapter;
                    adapter.NotifyDataSetChanged();
                }

                // The grid goes directly under its title, before the next group's title.
                this.partnersLogoContainer.AddView(grid);
            }
        }

        /// <summary>
        /// Method triggered when any navigation button is clicked.
        /// </summary>
        /// <param name="item">Button clicked.</param>
        /// <returns>Default.</returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The refresh item reloads from the network and keeps the activity open. Any other
            // item, including the Up arrow enabled in SetActionBar, closes the activity.
            if (item.ItemId == Resource.Id.refreshButton)
            {
                this.RefreshPartners();

                return true;
            }

            this.Finish();
            return true;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // This inflates the menu that holds the refresh button checked in
            // OnOptionsItemSelected.
            MenuInflater.Inflate(Resource.Menu.PartnersListActivityMenu, menu);
            return true;
        }

        /// <summary>
        /// Method used to apply custom fonts in the Activity.
        /// </summary>
        /// <param name="base">Context.</param>
        protected override void AttachBaseContext(Context @base)
        {
            // Wraps the context with Calligraphy so the activity's views use the custom fonts.
            base.AttachBaseContext(UK.CO.Chrisjenx.Calligraphy.CalligraphyContextWrapper.Wrap(@base));
        }

        /// <summary>
        /// This method trigers refrshing partner list.
        /// </summary>
        private async void RefreshPartners()
        {
            // Unlike the first load, a failed refresh keeps the logos already shown and reports
            // the problem only in a toast.
            this.progressLayout.Visibility = ViewStates.Visible;
            var cm = (ConnectivityManager)this.GetSystemService(ConnectivityService);
            var activeNetwork = cm.ActiveNetworkInfo;
            bool networkIsPresent = activeNetwork != null && activeNetwork.IsConnected;

            if (networkIsPresent)
            {
                try
                {
                    var repository = new SponsorRepository();
                    // SponsorsGroups is replaced even when the result is empty. In that case the
                    // old views stay and no toast is shown.
                    this.SponsorsGroups = await repository.LoadSponsors();

                    if (this.SponsorsGroups.Count > 0)
                    {
                       // The container is cleared first, because SetupUI only appends and would
                       // otherwise add the new groups under the old ones.
                       this.partnersLogoContainer.RemoveAllViews();
                       this.SetupUI();
                       Toast.MakeText(this, "Lista została pomyślnie zaktualizowana.", ToastLength.Long).Show();
                    }
                }
                catch (OperationCanceledException)
                {
                     // A cancelled request, meaning the timeout fired, is reported as a connection
                     // too weak to update.
                     Toast.MakeText(this, "Połączenie Internetowe jest zbyt słabe aby przeprowadzić aktualizację.", ToastLength.Long).Show();
                }
                catch (WebException)
                {
                    Toast.MakeText(this, "Bład połączenia podczas aktulizowania listy Partnerów.", ToastLength.Long).Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(this, "Błąd podczas aktualizowania listy Partnerów.", ToastLength.Long).Show();
                }
            }
            else
            {
                Toast.MakeText(this, "Proszę nawiązać połączenie z Internetem.", ToastLength.Long).Show();
            }

            // The overlay is hidden on every path, including when there is no network.
            this.progressLayout.Visibility = ViewStates.Gone;
        }
    }
}

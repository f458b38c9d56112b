/*
 * Shows blocks in a pull-to-refresh list and opens a block's own screen when one is tapped.
 * OnCreate binds the views and sets up the toolbar. PopulateList then reads blocks through
 * BlockManager. Only when that returns none and the device reports a connection does it download
 * blocks and then speakers, turning each kind of failure into one of the error panels. A swipe
 * refresh repeats the download. The menu loads the agenda through AgendaLoader, or refreshes it
 * after a yes/no dialog from ShowAlert. Every path reads or replaces the blocks held by the shared
 * adapter field.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Threading.Tasks;
using Zalvitra.Helper;
using Android.Graphics;
using System.Net;
using Newtonsoft.Json;
using System.Net.Http;
using SQLite.Net;
using Newtonsoft.Json.Linq;
using UK.CO.Chrisjenx.Calligraphy;

namespace Zalvitra
{
    [Activity(Label = "@string/blocks_list_activity_label", Theme = "@style/CongressTheme.BlockList", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BlockListActivity : AppCompatActivity
    {
        Android.Support.V7.Widget.Toolbar toolbar;
        RecyclerView listView;
        LinearLayout emptyView;
        LinearLayout serverErrorView;
        LinearLayout connectionError;
        LinearLayout poorConnectionError;
        FrameLayout progressLayout;
        /// <summary>
        /// PopulateList assigns this before its first await, so it exists once OnCreate returns and
        /// before any swipe or tap can reach it.
        /// </summary>
        BlockListAdapter adapter;
        SwipeRefreshLayout refreshLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.BlockListLayout);

            FindViews();
            SetActionBar();

            PopulateList();
        }

        void FindViews()
        {
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            listView = FindViewById<RecyclerView>(Resource.Id.listView);
            progressLayout = FindViewById<FrameLayout>(Resource.Id.progressLayout);
            emptyView = FindViewById<LinearLayout>(Resource.Id.emptyView);
            serverErrorView = FindViewById<LinearLayout>(Resource.Id.serverErrorView);
            connectionError = FindViewById<LinearLayout>(Resource.Id.connectionError);
            poorConnectionError = FindViewById<LinearLayout>(Resource.Id.poorConnectionError);
            refreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.refreshLayout);
            // The handler is attached before PopulateList runs, so a swipe during the first load
            // already reaches RefreshLayout_Refresh.
            refreshLayout.Refresh += RefreshLayout_Refresh;
        }

        void SetActionBar()
        {
            SetSupportActionBar(toolbar);
            // The up arrow has no case of its own in OnOptionsItemSelected, so it falls to the
            // default branch and closes this screen.
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        async void PopulateList()
        {
            adapter = new BlockListAdapter();
            listView.SetLayoutManager(new LinearLayoutManager(listView.Context));
            listView.SetAdapter(adapter);
            listView.SetItemClickListener((rv, position, view) =>
            {
                // Taps are refused while a refresh runs, because the refresh replaces
                // adapter.Blocks and a position from the old rows could then index the new list.
                if (refreshLayout.Refreshing == false)
                {
                    var context = view.Context;
                    Intent intent = new Intent(context, typeof(BlockSingleActivity));
                    // block_id and block_title are the extra keys the started screen receives,
                    // both read from the block at the tapped position.
                    intent.PutExtra("block_id", adapter.GetBlockItem(position).Id);
                    intent.PutExtra("block_title", adapter.GetBlockItem(position).Title);
                    context.StartActivity(intent);
                }
                else
                {
                    Toast.MakeText(this, "Proszę czekać, trwa odświeżanie listy.", ToastLength.Short).Show();
                }
            });
            //LOAD BLOCKS
            adapter.Blocks = await new BlockManager().GetList();

            // A non-empty result skips the network altogether. Only an empty one leads to the
            // connectivity check and the download below.
            if (adapter.Blocks.Count > 0)
            {
                RunOnUiThread(() =>
                {
                    //listing downloaded blocks
                    adapter.NotifyDataSetChanged();
                    //hiding progress layout
                    progressLayout.Visibility = ViewStates.Gone;
                });
            }
            else
            {
                //CHECK IF DEVICE IS CONNECTED TO THE INTERNET
                var connectivityManager = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
                // ActiveNetworkInfo is null when no network is active, which is why it is checked
                // before IsConnected.
                var activeConnection = connectivityManager.ActiveNetworkInfo;
                if ((activeConnection != null) && activeConnection.IsConnected)
                {
                    // Blocks are assigned before speakers load. So when only the speaker step
                    // throws, the adapter keeps the new blocks while a catch shows an error panel
                    // instead of notifying the list.
                    try
                    {
                        //TRY TO DOWNLOAD BLOCKS, SPEAKERS AND AGENDA
                        adapter.Blocks = await new BlockRepository().LoadBlocks();
                        //download speakers data, we need to do it after blocks and panels are downloaded
                        await new SpeakerRepository().UpdateSpeakers();


                        RunOnUiThread(() =>
                        {
                            // A download that succeeds but brings no blocks shows the empty view
                            // rather than an error panel.
                            if (adapter.Blocks.Count > 0)
                            {
                                //listing downloaded blocks
                                adapter.NotifyDataSetChanged();
                            }
                            else
                            {
                                //if downloaded blocks are empty show empty view
                                emptyView.Visibility = ViewStates.Visible;
                            }
                        });
                    }
                    catch (OperationCanceledException)
                    {   //user is still waiting to connect
                        // After a failed first load the swipe gesture is turned off, and this
                        // screen never turns it back on, so the error panel stays in place.
                        refreshLayout.Enabled = false;
                        RunOnUiThread(() =>
                        {
                            poorConnectionError.Visibility = ViewStates.Visible;
                        });
                    }
                    catch (WebException e)
                    {
                        refreshLayout.Enabled = false;
                        // Only Timeout maps to the poor-connection panel, the same one a cancelled
                        // request shows. ConnectFailure and any other status show the server error
                        // panel.
                        switch (e.Status)
                        {
                            case WebExceptionStatus.ConnectFailure:
                                RunOnUiThread(() =>
                                {
                                    serverErrorView.Visibility = ViewStates.Visible;
                                });
                                break;
                            case WebExceptionStatus.Timeout:
                                RunOnUiThread(() =>
                                {
                                    poorConnectionError.Visibility = ViewStates.Visible;
                                });
                                break;
                            default:
                                RunOnUiThread(() =>
                                {
                                    serverErrorView.Visibility = ViewStates.Visible;
                                });
                                break;
                        }


                    }
                    catch (Exception)
                    {
                        // Anything that is neither a cancellation nor a WebException also shows
                        // the server error panel.
                        refreshLayout.Enabled = false;
                        RunOnUiThread(() =>
                        {
                            serverErrorView.Visibility = ViewStates.Visible;
                        });
                    }
                    //hiding progress layout
                    progressLayout.Visibility = ViewStates.Gone;
                }
                else
                {   //if There is not internet conection and we cannot load data show error message
                    // The offline branch never tries the network. It shows the no-connection panel
                    // and hides the progress overlay in one UI-thread step.
                    refreshLayout.Enabled = false;
                    RunOnUiThread(() =>
                    {
                        connectionError.Visibility = ViewStates.Visible;
                        progressLayout.Visibility = ViewStates.Gone;
                    });
                }
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.block_list_menu, menu);
            // Returning true makes the inflated menu appear.
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every item is consumed. The two agenda actions start async helpers that are not
            // awaited, so the menu returns at once while they run.
            switch (item.ItemId)
            {
                case Resource.Id.action_load_agenda:
                    LoadAgenda();
                    return true;
                case Resource.Id.action_refresh_agenda:
                    RefreshAgenda();
                    return true;
                // This branch also catches the up arrow enabled in SetActionBar, so pressing it
                // finishes this activity.
                default:
                    Finish();
                    return true;
            }
        }

        protected override void AttachBaseContext(Context @base)
        {
            // Wrapping the base context lets the Calligraphy library apply its fonts to the views
            // this activity inflates.
            base.AttachBaseContext(CalligraphyContextWrapper.Wrap(@base));
        }

        /// <summary>
        /// Swipe refresh swallows errors: the list shows the blocks the adapter holds, the old ones
        /// when the download fails and the new ones when only the speakers fail.
        /// </summary>
        private async void RefreshLayout_Refresh(object sender, EventArgs e)
        {
            var connectivityManager = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
            var activeConnection = connectivityManager.ActiveNetworkInfo;

            // The same null-then-IsConnected check as the first load. When offline, only a toast
            // is shown and the adapter is left untouched.
            if (activeConnection != null && activeConnection.IsConnected)
            {
                try
                {
                    //TRY TO DOWNLOAD BLOCKS, SPEAKERS AND AGENDA
                    adapter.Blocks = await new BlockRepository().LoadBlocks();
                    //download speakers data, we need to do it after blocks and panels are downloaded
                    await new SpeakerRepository().UpdateSpeakers();


                    // The error views are hidden only when the refresh brings at least one block;
                    // an empty reply leaves them as they were.
                    if (adapter.Blocks.Count > 0)
                    {
                        RunOnUiThread(() =>
                        {
                            //hide all error views
                            poorConnectionError.Visibility = ViewStates.Gone;
                            serverErrorView.Visibility = ViewStates.Gone;
                            connectionError.Visibility = ViewStates.Gone;

                            //listing downloaded blocks
                            adapter.NotifyDataSetChanged();
                        });
                    }
                }
                catch (OperationCanceledException)
                {   //user is still waiting to connect
                }
                catch (WebException)
                {
                }
                catch(Exception)
                {

                }

                // The adapter's blocks may have been replaced even when the reply was empty or the
                // speakers failed, so the rows are redrawn from them.
                adapter.NotifyDataSetChanged();
            }
            else
            {   //if There is not internet conection and we cannot load data show error message
                Toast.MakeText(this, "Do odświeżenia listy Bloków niezbędne jest aktywne połączenie internetowe.", ToastLength.Short).Show();
            }

            // The spinner is stopped in every branch, online or offline, success or failure. This
            // also lets rows be tapped again, since the click handler checks Refreshing.
            refreshLayout.Refreshing = false;
        }

        async void LoadAgenda()
        {
            // The overlay is shown before the connection check and hidden once Load finishes,
            // whatever the connection state.
            progressLayout.Visibility = ViewStates.Visible;
            var connectivityManager = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
            var activeConnection = connectivityManager.ActiveNetworkInfo;
            // The connection state is passed to Load instead of being used to refuse the action
            // offline, as RefreshAgenda does.
            bool isConnected = ( activeConnection != null && activeConnection.IsConnected );
            await new AgendaLoader().Load(this, isConnected);
            progressLayout.Visibility = ViewStates.Gone;
        }

        async void RefreshAgenda()
        {
            // A No answer returns at once, without showing the overlay or checking the network.
            if (await ShowAlert("Odświeżanie Agendy Forum Nova", "Czy na pewno chcesz teraz pobrać najnowszą wersję Agendy Forum Nova?"))
            {
                progressLayout.Visibility = ViewStates.Visible;
                var connectivityManager = (ConnectivityManager)GetSystemService(Context.ConnectivityService);
                var activeConnection = connectivityManager.ActiveNetworkInfo;
                bool isConnected = (activeConnection != null && activeConnection.IsConnected);
                if (isConnected)
                {
                    // Refresh runs only inside this branch, so its isConnected argument is always
                    // true here.
                    await new AgendaLoader().Refresh(this, isConnected);
                }
                else
                {
                    Toast.MakeText(this, "Do odświeżenia Agendy niezbędne jest aktywne połączenie internetowe.", ToastLength.Short).Show();
                }
                progressLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Turns the dialog's button callbacks into a task: the Tak button completes it with true
        /// and Nie with false.
        /// </summary>
        public Task<bool> ShowAlert(string title, string message)
        {
            var tcs = new TaskCompletionSource<bool>();
            var alert = new Android.Support.V7.App.AlertDialog.Builder(this);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton("Tak", (senderAlert, args) =>
            {
                tcs.SetResult(true);
            });
            alert.SetNegativeButton("Nie", (senderAlert, args) =>
            {
                tcs.SetResult(false);
            });
            alert.Show();
            // The task is returned while the dialog is still open. It completes on a button press,
            // not when Show returns.
            return tcs.Task;
        }
    }
}

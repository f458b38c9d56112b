/*
 * Shows one block's panels. The title comes from the block_title extra and a vertical RecyclerView
 * is built in code. Once BlockManager has read the panels for the block_id extra, they go to a
 * SpeakerPanelListAdpter.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;

namespace Zalvitra
{
    /// <summary>
    /// One block: its title and its panels by start time, from the extras block_id and block_title.
    /// </summary>
    [Activity(Theme = "@style/CongressTheme.BlockList", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BlockSingleActivity : AppCompatActivity
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Title = Intent.GetStringExtra("block_title");
            var listView = new RecyclerView(this);
            listView.SetLayoutManager(new LinearLayoutManager(this));
            SetContentView(listView);

            // A missing block_id reads as 0, and the list stays empty until this await returns.
            var panels = await new BlockManager().GetPanels(Intent.GetIntExtra("block_id", 0));
            listView.SetAdapter(new SpeakerPanelListAdpter(panels));
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Any menu item closes the screen, the home arrow included.
            Finish();
            return true;
        }
    }
}

/*
 * Supplies a RecyclerView with one row per entry of Blocks. OnCreateViewHolder inflates
 * block_list_item and keeps its blockTitle view in a ViewHolder, and OnBindViewHolder writes the
 * Title of the block at that position into that view.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace Zalvitra
{
    /// <summary>
    /// Lists the blocks by title.
    /// </summary>
    public class BlockListAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Changes to this list show on screen only after one of the adapter's notify methods is
        /// called.
        /// </summary>
        public List<Block> Blocks = new List<Block>();

        public override int ItemCount
        {
            get
            {
                return Blocks.Count;
            }
        }

        /// <summary>
        /// A position outside 0 to Count - 1 throws, as the list indexer does.
        /// </summary>
        public Block GetBlockItem(int position)
        {
            return Blocks[position];
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as ViewHolder;
            vh.Title.Text = Blocks[position].Title;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.block_list_item, parent, false);
            return new ViewHolder(view);
        }

        public class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Title { get; set; }

            public ViewHolder(View view) : base(view)
            {
                Title = view.FindViewById<TextView>(Resource.Id.blockTitle);
            }
        }
    }
}

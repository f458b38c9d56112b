namespace Zalvitra
{
    using System.Collections.Generic;

    using Android.Content;
    using Android.Views;
    using Android.Widget;

    using FFImageLoading.Views;

    using FFImageLoading;

    /// <summary>
    /// Class implementing Partner List Adapter.
    /// </summary>
    public class PartnerListAdapter : BaseAdapter
    {
        private Context context;
        private List<Sponsor> sponsors;

        private int width;
        private int height;

        /// <summary>
        /// Every cell uses the same width and height given here.
        /// </summary>
        public PartnerListAdapter(Context c, List<Sponsor> sponsors, int cellWidth, int cellHeight)
        {
            this.context = c;
            this.sponsors = sponsors;

            this.width = cellWidth;
            this.height = cellHeight;
        }

        public override int Count
        {
            get
            {
                return this.sponsors.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Items are always null. GetView reads sponsors straight from the list by position.
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ImageViewAsync Image;

            // New cells get their size, placeholder, padding and background once. Recycled cells
            // keep these and only receive a new image request, or the placeholder below.
            if (convertView == null)
            {
                Image = new ImageViewAsync(this.context);
                Image.LayoutParameters = new AbsListView.LayoutParams(this.width, this.height);
                Image.SetScaleType(ImageView.ScaleType.Center);
                Image.SetImageResource(Resource.Drawable.holder);
                Image.SetPadding(20, 20, 20, 20);
                Image.SetBackgroundResource(Resource.Drawable.box_square);
            }
            else
            {
                Image = (ImageViewAsync)convertView;
            }

          // A sponsor with no ImagePath gets the placeholder, so a recycled cell drops the logo
          // of the sponsor it showed before.
          if (this.sponsors[position].ImagePath != null)
          {
              // The load retries up to 3 times, 200 ms apart. The scale type switches from Center,
              // used for the placeholder, to FitCenter only after the logo loads.
              ImageService.Instance.LoadUrl(this.sponsors[position].ImagePath).Retry(3, 200).Success(() => { Image.SetScaleType(ImageView.ScaleType.FitCenter); }).Into(Image);
          }
          else
          {
              Image.SetScaleType(ImageView.ScaleType.Center);
              Image.SetImageResource(Resource.Drawable.holder);
          }

            return Image;
        }
    }
}

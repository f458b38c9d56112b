using System;
using Android.Support.V7.Widget;
using Android.Views;

namespace Zalvitra.Helper
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Calls the action with the row's adapter position whenever a row of the list is tapped.
        /// </summary>
        public static void SetItemClickListener(this RecyclerView recyclerView, Action<RecyclerView, int, View> action)
        {
            recyclerView.ChildViewAttachedToWindow += (sender, e) =>
            {
                var view = e.View;
                view.Click += (s, args) => action(recyclerView, recyclerView.GetChildAdapterPosition(view), view);
            };
        }
    }
}

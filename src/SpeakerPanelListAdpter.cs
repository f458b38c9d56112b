/*
 * Binds a list of Panel objects to RecyclerView rows inflated from the news_list_item layout,
 * showing title, start time, room and language. OnCreateViewHolder inflates a row, and its
 * ViewHolder caches the row's TextViews once. OnBindViewHolder then fills them for each position,
 * hiding the room and language lines when empty and tinting label views when the list is for a
 * moderator.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;

namespace Zalvitra
{
	public class SpeakerPanelListAdpter : RecyclerView.Adapter
	{
		/// <summary>
		/// Held by reference, not copied; ItemCount and OnBindViewHolder read it directly.
		/// </summary>
		public List<Panel> Panels;
		public bool IsModerator;

		public SpeakerPanelListAdpter(List<Panel> panels, bool isModerator = false)
		{
			this.Panels = panels;
			this.IsModerator = isModerator;
		}

		public override int ItemCount
		{
			get
			{
				return Panels.Count;
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// The cast works because OnCreateViewHolder only ever creates this ViewHolder type.
			var vh = holder as ViewHolder;
			var panel = Panels[position];

			vh.Title.Text = panel.Title;

			// Label colors are only set when IsModerator is true and never reset, so a recycled
			// row keeps whatever color its views already had.
			if(IsModerator)
			{
				vh.TitleTitle.SetTextColor(BlockColors.ModeratorColor());
			}

			// HH is the 24-hour clock and MMMM the full month name in the current culture.
			vh.Date.Text = panel.StartDate.ToString("HH:mm, dd MMMM yyyy");
			vh.Date.Visibility = ViewStates.Visible;
			vh.DateTitle.Visibility = ViewStates.Visible;
			if(IsModerator)
				vh.DateTitle.SetTextColor(BlockColors.ModeratorColor());

			// Value and label are toggled together; Gone frees their space, and setting Visible
			// again is needed because a recycled row may have been hidden by an earlier bind.
			if (!String.IsNullOrEmpty(panel.Room))
			{
				vh.Room.Text = panel.Room;
				vh.Room.Visibility = ViewStates.Visible;
				vh.RoomTitle.Visibility = ViewStates.Visible;
				if(IsModerator)
					vh.RoomTitle.SetTextColor(BlockColors.ModeratorColor());
			}
			else
			{
				vh.Room.Visibility = ViewStates.Gone;
				vh.RoomTitle.Visibility = ViewStates.Gone;
			}

			if (!String.IsNullOrEmpty(panel.Language))
			{
				vh.Language.Text = panel.Language;
				vh.Language.Visibility = ViewStates.Visible;
				vh.LanguageTitle.Visibility = ViewStates.Visible;
				if(IsModerator)
					vh.LanguageTitle.SetTextColor(BlockColors.ModeratorColor());
			}
			else
			{
				vh.Language.Visibility = ViewStates.Gone;
				vh.LanguageTitle.Visibility = ViewStates.Gone;
			}
			
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// Passing parent with attachToRoot false gives the row layout params from the
			// RecyclerView while leaving attaching to it.
			var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.news_list_item, parent, false);
			return new ViewHolder(view);
		}
		public class ViewHolder : RecyclerView.ViewHolder
		{
			public TextView Title
			{
				get; set;
			}

			public TextView TitleTitle
			{
				get; set;
			}

			public TextView Date
			{
				get; set;
			}

			public TextView DateTitle
			{
				get; set;
			}

			public TextView Room
			{
				get; set;
			}

			public TextView RoomTitle
			{
				get; set;
			}

			public TextView Language
			{
				get; set;
			}

			public TextView LanguageTitle
			{
				get; set;
			}

			public View View { get; set; }
			public ViewHolder(View view) : base(view)
			{
				View = view;

				// Looked up once per row so later binds reuse these references instead of
				// searching the view tree again.
				this.TitleTitle = view.FindViewById<TextView>(Resource.Id.title_title);
				this.Title = view.FindViewById<TextView>(Resource.Id.title);
				this.Date = view.FindViewById<TextView>(Resource.Id.date);
				this.DateTitle = view.FindViewById<TextView>(Resource.Id.date_title);
				this.Room = view.FindViewById<TextView>(Resource.Id.room);
				this.RoomTitle = view.FindViewById<TextView>(Resource.Id.room_title);
				this.Language = view.FindViewById<TextView>(Resource.Id.language);
				this.LanguageTitle = view.FindViewById<TextView>(Resource.Id.language_title);
			}
		}
	}
}

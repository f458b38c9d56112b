/*
 * SQLite entity for one of a speaker's links, tied to the speaker by SpeakerId. The constants name
 * the Type values this code knows, and Position is kept as a plain int.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;

namespace Zalvitra
{
	public class SpeakerSocialMedia
	{
		public const string WEBSITE_TYPE = "website";
		public const string FACEBOOK_TYPE = "facebook";
		public const string TWITTER_TYPE = "twitter";
		public const string LINKEDIN_TYPE = "linkedin";
		public const string GOLDENLINE_TYPE = "goldenline";
		public const string GOOGLE_PLUS_TYPE = "google_plus";
		public const string E_MAIL_TYPE = "e-mail";
        [PrimaryKey]
        public int Id { get; set; }

		[ForeignKey(typeof(Speaker))]
		public int SpeakerId { get; set; }

		/// <summary>
		/// Meant to hold one of the TYPE strings above, but nothing here limits it to them.
		/// </summary>
		public string Type { get; set; }

		public string Url { get; set; }

		public int Position { get; set; }

	}
}

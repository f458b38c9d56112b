/*
 * Queries panels and the people linked to them through join rows: SpeakerPanel links speakers to
 * panels and ModeratorPanel links moderators, whose ids are looked up in the Speaker table. Each
 * lookup loads the matching join rows first, then fetches each related record one at a time with
 * GetAsync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System.Net.Http;
using System.Linq;
using SQLite.Net.Async;
using SQLiteNetExtensionsAsync.Extensions;

namespace Zalvitra
{
	public class PanelManager : BaseManager
	{
		public PanelManager()
		{
		}

		public async Task<Panel> GetPanel(int id)
		{
			return await this.db.GetAsync<Panel>(id);
		}

		public async Task<List<Panel>> GetByBlockIds(List<int> blockIds)
		{
			var AssociatedPanelsList = new List<Panel>();

			// Loads every panel without recursing into children and filters in memory, so cost
			// grows with the whole table; matches keep stored order, and an empty blockIds gives
			// an empty list.
			var Panels = (await this.db.GetAllWithChildrenAsync<Panel>(null, false));

			foreach (var panel in Panels)
			{
				if (blockIds.IndexOf(panel.Block) != -1)
				{
					AssociatedPanelsList.Add(panel);
				}
			}
			return AssociatedPanelsList;	
		} 

		public async Task<List<Panel>> GetSpeakerPanels(int speakerId)
		{
			var PanelsList = new List<Panel>();

			// Unlike the speaker and moderator lookups, panel ids are not de-duplicated here, so
			// two join rows for the same panel add that panel twice.
			var SpeakerPanels = await this.db.GetAllWithChildrenAsync<SpeakerPanel>(sp => sp.SpeakerId.Equals(speakerId), false);

			foreach (var speakerPanel in SpeakerPanels)
			{
				var panelResult = await this.db.GetAsync<Panel>(speakerPanel.PanelId);
				PanelsList.Add(panelResult);
			}
			return PanelsList;		
		}

		public async Task<List<Speaker>> GetPanelSpeakers(int panelId)
		{
			var SpeakerList = new List<Speaker>();

			// Distinct keeps one lookup per speaker: join rows with speaker ids 4, 4, 9 lead to
			// two fetches, for 4 and 9.
			var speakerIds = (await this.db.GetAllWithChildrenAsync<SpeakerPanel>(sp => sp.PanelId.Equals(panelId), false))
				.Select(sp => sp.SpeakerId)
				.Distinct()
				.ToList();

			foreach (var id in speakerIds)
			{
				var speaker = await this.db.GetAsync<Speaker>(id);
				SpeakerList.Add(speaker);
			}

			return SpeakerList;
		}

		public async Task<List<Speaker>> GetPanelModerators(int panelId)
		{
			var ModeratorList = new List<Speaker>();

			var ModeratorIds = (await this.db.GetAllWithChildrenAsync<ModeratorPanel>(mp => mp.PanelId.Equals(panelId), false))
				.Select(mp => mp.ModeratorId)
				.Distinct()
				.ToList();

			foreach (var id in ModeratorIds)
			{
				// Moderators are stored as Speaker records, so ModeratorId is looked up in the
				// Speaker table.
				var moderator = await this.db.GetAsync<Speaker>(id);
				ModeratorList.Add(moderator);
			}
			return ModeratorList;
		}
	}
}

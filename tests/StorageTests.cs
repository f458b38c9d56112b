/*
 * Exercises the storage managers directly on a new SQLite file for each test, with no device or
 * server. xUnit builds a new instance per test, and its constructor points XDG_DOCUMENTS_DIR at a
 * new temporary folder and creates the tables, so no rows cross between tests. The sample
 * programme shares speakers between panels so the checks can show how links and duplicates come
 * back. Several tests write twice to show which writes replace the stored rows and which keep
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Zalvitra.Tests
{
    /// <summary>The managers on a fresh database file, opened as the app opens it.</summary>
    public class StorageTests
    {
        public StorageTests()
        {
            // Set for the whole process; it decides where the managers open the database file.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Directory.CreateTempSubdirectory().FullName);
            // Wait blocks the constructor, which cannot be async, until the tables exist.
            new BaseManager().CreateTables().Wait();
        }

        /// <summary>
        /// Each link number is used as both the link's Id and its Position.
        /// </summary>
        static Speaker Person(int id, string lastname, params int[] links) => new Speaker
        {
            Id = id,
            Lastname = lastname,
            SocialMedia = links.Select(l => new SpeakerSocialMedia { Id = l, Type = SpeakerSocialMedia.WEBSITE_TYPE, Position = l }).ToList(),
        };

        static Panel Talk(int id, int block, int hour, List<Speaker> speakers, List<Speaker> moderators) => new Panel
        {
            Id = id, Title = "P" + id, Block = block, StartDate = new DateTime(2017, 5, 5, hour, 0, 0), Speakers = speakers, Moderators = moderators,
        };

        static List<Block> Programme()
        {
            // Nowak speaks in panels 10 and 20 and is listed twice in 20; Adamczyk speaks in 10
            // and 11; Zieliński moderates 10.
            Speaker nowak = Person(1, "Nowak", 11, 12), adamczyk = Person(2, "Adamczyk", 21), zielinski = Person(3, "Zieliński", 31);
            return new List<Block>
            {
                new Block { Id = 1, Title = "B1", ColorCode = "#B", Panels = [Talk(10, 1, 14, [nowak, adamczyk], [zielinski]), Talk(11, 1, 9, [adamczyk], [])] },
                new Block { Id = 2, Title = "B2", ColorCode = "#A", Panels = [Talk(20, 2, 10, [nowak, nowak], [])] },
            };
        }

        [Fact]
        public async Task BlockManagerReplacesTheProgrammeAndReadsItBack()
        {
            var blocks = new BlockManager();
            await blocks.Insert([new Block { Id = 9, Title = "Old", ColorCode = "#0", Panels = [Talk(90, 9, 8, [Person(9, "Old", 91)], [Person(8, "Mod")])] }]);
            // The second insert replaces the first programme; the checks from the ThrowsAnyAsync
            // onward show block 9 and all its rows gone.
            await blocks.Insert(Programme());

            // Block 2 comes back before block 1, the reverse of insertion order.
            Assert.Equal(new[] { "B2", "B1" }, (await blocks.GetList()).Select(b => b.Title));
            Assert.Equal(new[] { 2, 1 }, await blocks.GetBlocksIds());
            Assert.Equal("B1", (await blocks.GetSingleBlock(1)).Title);
            var panels = await blocks.GetPanels(1);
            // Panel 11 at 9:00 comes before panel 10 at 14:00, so panels are ordered by start time
            // and panels[1] is panel 10.
            Assert.Equal(new[] { 11, 10 }, panels.Select(p => p.Id));
            Assert.Equal(new[] { "Adamczyk", "Nowak" }, panels[1].Speakers.Select(s => s.Lastname).Order());
            Assert.Equal("Zieliński", panels[1].Moderators.Single().Lastname);
            Assert.Equal(new[] { 11, 12 }, panels[1].Speakers.Single(s => s.Id == 1).SocialMedia.Select(l => l.Id).Order());

            // Asking for the removed block throws, while the list reads below return empty.
            await Assert.ThrowsAnyAsync<Exception>(() => blocks.GetSingleBlock(9));
            Assert.Empty(await blocks.GetPanels(9));
            Assert.Empty(await new PanelManager().GetPanelModerators(90));
            Assert.DoesNotContain(9, (await new SpeakerManager().GetSpeakers()).Select(s => s.Id));
        }

        [Fact]
        public async Task PanelManagerFindsPanelsAndEachPersonOnce()
        {
            await new BlockManager().Insert(Programme());
            var panels = new PanelManager();

            Assert.Equal("P10", (await panels.GetPanel(10)).Title);
            Assert.Equal(new[] { 10, 11 }, (await panels.GetByBlockIds([1])).Select(p => p.Id).Order());
            Assert.Empty(await panels.GetByBlockIds([]));
            // Panel 20 comes back twice, once for each time Nowak is listed in it, while
            // GetPanelSpeakers(20) below gives him only once.
            Assert.Equal(new[] { 10, 20, 20 }, (await panels.GetSpeakerPanels(1)).Select(p => p.Id).Order());
            Assert.Equal(new[] { "Adamczyk", "Nowak" }, (await panels.GetPanelSpeakers(10)).Select(s => s.Lastname).Order());
            Assert.Equal("Nowak", (await panels.GetPanelSpeakers(20)).Single().Lastname);
            Assert.Equal("Zieliński", (await panels.GetPanelModerators(10)).Single().Lastname);
            Assert.Empty(await panels.GetPanelModerators(11));
        }

        [Fact]
        public async Task SpeakerManagerKeepsStoredSpeakersThatTheUpdateLeavesOut()
        {
            await new BlockManager().Insert(Programme());
            var speakers = new SpeakerManager();
            // Adamczyk's id 2 gets a new surname and Borowski is added, while Nowak and Zieliński,
            // left out of the update, stay stored.
            await speakers.UpdateFreeSpeakers([Person(4, "Borowski"), Person(2, "Adamczyk-Nowa", 21)]);

            // Alphabetical by surname, not by id, which would give 2, 4, 1, 3.
            Assert.Equal(new[] { "Adamczyk-Nowa", "Borowski", "Nowak", "Zieliński" }, (await speakers.GetSpeakers()).Select(s => s.Lastname));
            // Nowak's links survive the update untouched.
            Assert.Equal(new[] { 11, 12 }, (await speakers.GetSpeaker(1)).SocialMedia.Select(l => l.Id).Order());
        }

        [Fact]
        public async Task NewsManagerListsTheNewestFirstAndReplacesTheStoredNews()
        {
            static News Item(int id, int day) => new News { Id = id, Date = new DateTime(2017, 5, day) };
            var news = new NewsManager();
            async Task<IEnumerable<int>> Ids() => (await news.GetList()).Select(n => n.Id);

            await news.UpdateList([Item(1, 1), Item(2, 3)]);
            await news.Insert([Item(3, 2)]);
            // Newest first: 2 (May 3), 3 (May 2), 1 (May 1), so Insert adds to what UpdateList
            // stored.
            Assert.Equal(new[] { 2, 3, 1 }, await Ids());

            // This update drops 1, 2 and 3 and stores only 4 and 5.
            await news.UpdateList([Item(4, 4), Item(5, 5)]);
            // An empty update keeps the stored news rather than clearing it.
            await news.UpdateList([]);
            Assert.Equal(new[] { 5, 4 }, await Ids());

            await news.UpdateSingle(Item(4, 6));
            // An unknown id is not added, so two items remain, and 4 now leads with May 6 over 5's
            // May 5.
            await news.UpdateSingle(Item(9, 7));
            Assert.Equal(new DateTime(2017, 5, 6), (await news.GetSingleNews(4)).Date);
            Assert.Equal(new[] { 4, 5 }, await Ids());
        }

        [Fact]
        public async Task SponsorManagerGivesEachGroupItsSponsorsByPosition()
        {
            static Sponsor Logo(int id, int position) => new Sponsor { Id = id, Title = "S" + id, Position = position };
            var sponsors = new SponsorManager();
            await sponsors.Insert(
            [
                new SponsorGroup { Id = 1, Type = SponsorGroup.MAIN_SPONSORS, Title = "Główny", Sponsors = [Logo(1, 1)] },
                new SponsorGroup { Id = 2, Type = SponsorGroup.SPONSORS, Title = "Partnerzy", Sponsors = [Logo(3, 2), Logo(2, 3), Logo(4, 1)] },
            ]);

            var groups = await sponsors.GetList();
            Assert.Equal(new[] { "Główny", "Partnerzy" }, groups.Select(g => g.Title));
            Assert.Equal(new[] { 1 }, groups[0].Sponsors.Select(s => s.Id));
            // Sorted by Position 1, 2, 3, which gives ids 4, 3, 2 regardless of the order
            // inserted.
            Assert.Equal(new[] { 4, 3, 2 }, groups[1].Sponsors.Select(s => s.Id));
        }
    }
}

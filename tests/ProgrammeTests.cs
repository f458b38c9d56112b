using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using SQLite;
using Xunit;

namespace Zalvitra.Tests
{
    /// <summary>The launcher and the programme, driven on the device as a user does.</summary>
    [Collection("congress")]
    public class ProgrammeTests
    {
        const string Agenda = "Zalvitra/agenda.pdf";
        readonly Congress congress;

        public ProgrammeTests(Congress congress)
        {
            this.congress = congress;
        }

        /// <summary>
        /// Read at each access, so it follows whatever value the process holds for the variable at
        /// that moment.
        /// </summary>
        static string DatabasePath => Path.Combine(Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR"), "congress-590.db");

        [Fact]
        public void LauncherShowsItsButtonsAndCreatesEveryTable()
        {
            var screen = Congress.Device().Screen();

            foreach (var button in new[] { "programmeButton", "askQuestionButton", "partnersButton", "joinCongressButton" })
                Assert.Contains("Button " + button, screen);
            var tables = new SQLiteConnection(DatabasePath).QueryScalars<string>("select name from sqlite_master where type = 'table'");
            // Order() sorts the names, so the check does not depend on the order in which
            // sqlite_master returns them.
            Assert.Equal(new[] { "Block", "ModeratorPanel", "News", "Panel", "Speaker", "SpeakerPanel", "SpeakerSocialMedia", "Sponsor", "SponsorGroup" }, tables.Order());
        }

        [Fact]
        public void JoiningTheCongressOpensTheRegistrationPage()
        {
            Assert.Contains("intent: android.intent.action.VIEW https://zalvitra.example/rejestracja#step-1", Congress.Device().Command("tap joinCongressButton"));
        }

        [Fact]
        public async Task ProgrammeIsDownloadedOnceThenListedFromStorage()
        {
            var device = Congress.Device();
            var screen = device.Command("tap programmeButton");
            Assert.Contains("blockTitle \"Gospodarka i finanse\"", screen);
            Assert.Contains("blockTitle \"Energia i klimat\"", screen);
            // Reads the speakers from storage, showing that opening the programme also saved them.
            Assert.Contains("Adamczyk", (await new SpeakerManager().GetSpeakers()).Select(s => s.Lastname));

            device.Command("up");
            device.Command("net off");
            // Both the device network and the server are off, so the listed block can only come
            // from storage.
            congress.Down(() => Assert.Contains("blockTitle \"Energia i klimat\"", device.Command("tap programmeButton")));
        }

        [Fact]
        public void ProgrammeWithEmptyStorageShowsWhyItHasNoBlocks()
        {
            // Each case uses a new device with empty storage, so the screen shows the cause: no
            // network, server down, or an empty list from the server.
            Assert.Contains("LinearLayout connectionError", Congress.Device(online: false).Command("tap programmeButton"));
            congress.Down(() => Assert.Contains("LinearLayout serverErrorView", Congress.Device().Command("tap programmeButton")));
            congress.Serving("blocks.json", "[]", () => Assert.Contains("LinearLayout emptyView", Congress.Device().Command("tap programmeButton")));
        }

        [Fact]
        public void PullToRefreshDownloadsTheProgrammeAgainOnlyOnline()
        {
            var device = Congress.Device();
            device.Command("tap programmeButton");
            var blocks = File.ReadAllText(Path.Combine(congress.Data, "blocks.json"));
            // The changed title separates an offline pull, which keeps "Energia i klimat", from an
            // online pull, which shows "Energia jutra".
            congress.Serving("blocks.json", blocks.Replace("Energia i klimat", "Energia jutra"), () =>
            {
                device.Command("net off");
                var screen = device.Command("pull refreshLayout");
                Assert.Contains("toast: \"Do odświeżenia listy Bloków niezbędne jest aktywne połączenie internetowe.\"", screen);
                Assert.Contains("\"Energia i klimat\"", screen);

                device.Command("net on");
                screen = device.Command("pull refreshLayout");
                Assert.Contains("\"Energia jutra\"", screen);
                // The refreshing indicator must be gone once the online pull has finished.
                Assert.DoesNotContain("refreshing", screen);
            });
            // The rows follow the downloaded blocks when the speakers fail and when none come back.
            congress.Serving("speakers.json", "{", () => Assert.Contains("\"Energia i klimat\"", device.Command("pull refreshLayout")));
            // An empty list from the server clears the rows that were shown before.
            congress.Serving("blocks.json", "[]", () => Assert.DoesNotContain("blockTitle", device.Command("pull refreshLayout")));
        }

        [Fact]
        public void TappingABlockListsItsPanelsByStartTime()
        {
            var device = Congress.Device();
            device.Command("tap programmeButton");
            var screen = device.Command("item listView 0");

            Assert.StartsWith("== Gospodarka i finanse (BlockSingleActivity)", screen);
            // The first >= 0 check matters because IndexOf returns -1 for a missing title, and -1
            // would also pass the less-than test.
            var first = screen.IndexOf("\"Przyszłość bankowości\"");
            Assert.True(first >= 0 && first < screen.IndexOf("\"Rynek pracy 2030\""));
            // Only the hour and the start of the day are matched, not the whole date text.
            Assert.Contains("date \"10:00, 05", screen);
            Assert.Contains("room \"Sala A\"", screen);
            Assert.Contains("language \"angielski\"", screen);
        }

        [Fact]
        public void AgendaIsDownloadedOnceAndOpenedInAViewer()
        {
            var device = Congress.Device();
            var local = Path.Combine(device.ExternalStorage, Agenda);
            device.Command("tap programmeButton");

            // The first menu tap downloads the agenda into the device's external storage and opens
            // it by its file URI with the PDF type.
            Assert.Contains($"intent: android.intent.action.VIEW file://{local} (application/pdf)", device.Command("menu action_load_agenda"));
            Assert.StartsWith("%PDF", File.ReadAllText(local));
            device.Command("net off");
            // With the network off the stored copy is opened again.
            Assert.Contains("intent: android.intent.action.VIEW file://", device.Command("menu action_load_agenda"));
            // With no viewer app, the same menu item reports the error in a dialog.
            device.Command("viewer off");
            Assert.Contains("dialog: \"Błąd\" \"Brak odpowiedniego programu do obsługi dokumentu Agendy.\" [OK]", device.Command("menu action_load_agenda"));

            // A new offline device has no stored agenda, so it gets the connection dialog instead.
            var offline = Congress.Device(online: false);
            offline.Command("tap programmeButton");
            Assert.Contains("dialog: \"Błąd Połączenia\"", offline.Command("menu action_load_agenda"));
        }

        [Fact]
        public void AgendaRefreshAsksFirstAndDownloadsOnlyOnYes()
        {
            var device = Congress.Device();
            var local = Path.Combine(device.ExternalStorage, Agenda);
            device.Command("tap programmeButton");

            Assert.Contains("[Tak] [Nie]", device.Command("menu action_refresh_agenda"));
            // Answering no downloads nothing: there is no toast and no file.
            var screen = device.Command("answer Nie");
            Assert.DoesNotContain("toast", screen);
            Assert.False(File.Exists(local));

            device.Command("menu action_refresh_agenda");
            screen = device.Command("answer Tak");
            Assert.Contains("toast: \"Plik Agendy został odświeżony.\"", screen);
            Assert.True(File.Exists(local));

            device.Command("menu action_refresh_agenda");
            // screen is assigned inside the lambda and checked after Down has restarted the
            // server.
            congress.Down(() => screen = device.Command("answer Tak"));
            Assert.Contains("dialog: \"Błąd\" \"Aktualnie nie można pobrać dokumentu Agendy.\"", screen);
            Assert.DoesNotContain("toast", screen);
            // The failed refresh leaves the earlier downloaded file in place.
            Assert.True(File.Exists(local));
        }

        [Fact]
        public void ModeratorPanelListColoursItsLabels()
        {
            // Starts a device and discards it before the adapter is built and bound directly
            // below.
            Congress.Device();
            var panel = new Panel { Title = "P", Room = "A", Language = "polski", StartDate = new DateTime(2017, 5, 5) };
            foreach (var moderator in new[] { true, false })
            {
                var adapter = new SpeakerPanelListAdpter([panel], moderator);
                var holder = (SpeakerPanelListAdpter.ViewHolder)adapter.OnCreateViewHolder(new LinearLayout(null), 0);
                adapter.OnBindViewHolder(holder, 0);
                // Comparing against the flag checks both ways: with the flag set each label
                // carries the moderator colour, and without it none does.
                foreach (var label in new[] { holder.TitleTitle, holder.DateTitle, holder.RoomTitle, holder.LanguageTitle })
                    Assert.Equal(moderator, label.Describe().Contains("color=" + BlockColors.ModeratorColor()));
            }
        }
    }
}

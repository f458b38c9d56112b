using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Zalvitra.Tests
{
    /// <summary>Asking a question and the partners' logos, driven on the device as a user does.</summary>
    [Collection("congress")]
    public class QuestionAndPartnerTests
    {
        /// <summary>
        /// The greyed, not-clickable state of the send button, matched as one whole line.
        /// </summary>
        const string Inactive = "Button sendQuestionButton \"WYŚLIJ PYTANIE\" color=#9DA1AB background=#C8CDD8 not-clickable";
        readonly Congress congress;

        public QuestionAndPartnerTests(Congress congress)
        {
            this.congress = congress;
        }

        [Fact]
        public void QuestionGoesToThePanelPickedInTheSpinner()
        {
            var device = Congress.Device();
            var screen = device.Command("tap askQuestionButton");
            // The spinner lists the panels of every block, as the server's session list flattens
            // them.
            foreach (var title in new[] { "Rynek pracy 2030", "Przyszłość bankowości", "Transformacja energetyczna" })
                Assert.Contains($"TextView \"{title}\"", screen);
            // With an empty field the tap shows nothing, not even a dialog.
            Assert.DoesNotContain("dialog", device.Command("tap sendQuestionButton"));

            device.Command("type QuestionField abc");
            // Typing replaces the text: a two-letter text leaves the button inactive, while the
            // four-character "Czy?" below activates it and is exactly what the server logs.
            Assert.Contains(Inactive, device.Command("type QuestionField ab"));
            // The trailing newline proves no not-clickable marker follows the colours.
            Assert.Contains("Button sendQuestionButton \"WYŚLIJ PYTANIE\" color=#FFFFFF background=#00245F\n", device.Command("type QuestionField Czy?"));
            screen = device.Command("tap sendQuestionButton");
            Assert.Contains("TextView confirmationText", screen);
            Assert.Contains("dialog: \"Dziękujemy\" \"Pytanie zostało wysłane.\" [OK]", screen);
            Assert.Contains("sendQuestionButton \"WYŚLIJ KOLEJNE PYTANIE\"", device.Command("answer OK"));
            // The spinner's default first entry sends to panel 12 of the sample data.
            Assert.True(congress.Logged("question for panel 12: Czy?"));

            // After a sent question the button starts a new one, clearing the field and hiding the
            // confirmation.
            screen = device.Command("tap sendQuestionButton");
            Assert.Contains("QuestionField \"\"", screen);
            Assert.Contains(Inactive, screen);
            Assert.DoesNotContain("confirmationText", screen);

            // Picking position 2 sends the next question to panel 21.
            device.Command("pick askQuestionSpinner 2");
            device.Command("type QuestionField Kiedy?");
            device.Command("tap sendQuestionButton");
            Assert.True(congress.Logged("question for panel 21: Kiedy?"));
        }

        [Fact]
        public void QuestionFormReportsConnectionErrorsAndKeepsTheText()
        {
            // Opening the form offline shows an error view, and with the server down a connection
            // dialog appears instead.
            Assert.Contains("LinearLayout connectionErrorView1", Congress.Device(online: false).Command("tap askQuestionButton"));
            congress.Down(() => Assert.Contains("dialog: \"Błąd Połączenia\"", Congress.Device().Command("tap askQuestionButton")));

            var device = Congress.Device();
            device.Command("tap askQuestionButton");
            device.Command("type QuestionField Czy zdążymy?");
            congress.Down(() =>
            {
                var screen = device.Command("tap sendQuestionButton");
                Assert.Contains("dialog: \"Błąd Połączenia\" \"Proszę spróbować później, wystąpił błąd połączenia.\" [OK]", screen);
                // The failed send keeps the typed text in the field.
                Assert.Contains("QuestionField \"Czy zdążymy?\"", screen);
            });
            device.Command("answer OK");
            // With the server back, the same kept text sends on the next tap.
            Assert.Contains("dialog: \"Dziękujemy\"", device.Command("tap sendQuestionButton"));
        }

        [Fact]
        public void PartnersAreDownloadedOnceThenShownFromStorage()
        {
            var device = Congress.Device();
            var screen = device.Command("tap partnersButton");
            Assert.Contains("TextView \"Partner Główny\"", screen);
            // The main partner grid has one column with a 1020x940 logo; the partners grid below
            // has two columns at 510x480 each.
            Assert.Contains("GridView columns=1 height=955", screen);
            Assert.Contains("ImageViewAsync [https://zalvitra.example/logos/1.png (70 bytes)] FitCenter 1020x940", screen);
            Assert.Contains("GridView columns=2 height=990", screen);
            Assert.Equal(3, Regex.Matches(screen, @"logos/\d.png \(70 bytes\)\] FitCenter 510x480").Count);

            device.Command("up");
            device.Command("net off");
            congress.Down(() =>
            {
                screen = device.Command("tap partnersButton");
                Assert.Contains("TextView \"Partner Główny\"", screen);
                Assert.Contains("TextView \"Partnerzy\"", screen);
                Assert.Contains("GridView columns=1 height=955", screen);
                // Four placeholders: one main logo plus three partner logos, none of which can
                // load with the server down.
                Assert.Equal(4, Regex.Matches(screen, @"ImageViewAsync \[holder\] Center").Count);
            });
        }

        [Fact]
        public void PartnersRefreshRebuildsTheGridsOnlyOnline()
        {
            var device = Congress.Device();
            device.Command("tap partnersButton");
            var sponsors = File.ReadAllText(Path.Combine(congress.Data, "sponsors.json"));
            congress.Serving("sponsors.json", sponsors.Replace("\"Partnerzy\"", "\"Partnerzy Kongresu\""), () =>
            {
                var screen = device.Command("menu refreshButton");
                Assert.Contains("toast: \"Lista została pomyślnie zaktualizowana.\"", screen);
                Assert.Contains("TextView \"Partnerzy Kongresu\"", screen);
                // Exactly two grids shows the refresh rebuilt them rather than adding new ones
                // beside the old.
                Assert.Equal(2, Regex.Matches(screen, "GridView").Count);

                device.Command("net off");
                // Offline, the refresh only asks for a connection and changes nothing.
                Assert.Contains("toast: \"Proszę nawiązać połączenie z Internetem.\"", device.Command("menu refreshButton"));
            });
        }

        [Fact]
        public void PartnersWithEmptyStorageShowWhyThereAreNoLogos()
        {
            // Each case uses a new device with empty storage, so the view shown names the cause.
            Assert.Contains("LinearLayout PartnersListConnectionErrorView", Congress.Device(online: false).Command("tap partnersButton"));
            congress.Serving("sponsors.json", "[]", () => Assert.Contains("LinearLayout PartnersListLoadErrorView", Congress.Device().Command("tap partnersButton")));
            congress.Down(() => Assert.Contains("LinearLayout PartnersListServerErrorView", Congress.Device().Command("tap partnersButton")));
        }
    }
}

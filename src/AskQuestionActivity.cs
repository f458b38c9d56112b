namespace Zalvitra
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics;
    using Android.Net;
    using Android.OS;
    using Android.Support.V7.App;
    using Android.Support.V7.Widget;
    using Android.Text;
    using Android.Views;
    using Android.Widget;

    using AlertDialog = Android.Support.V7.App.AlertDialog;
    using Toolbar = Android.Support.V7.Widget.Toolbar;

    /// <summary>
    /// Class implementing Ask Question Activity.
    /// </summary>
    [Activity(
        Label = "ZADAJ PYTANIE",
        Theme = "@style/CongressTheme.AskQuestion",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class AskQuestionActivity : AppCompatActivity
    {
        private Toolbar toolbar;
        private FrameLayout progressLayout;
        private MultiAutoCompleteTextView questionField;
        private ImageView questionPen;
        private TextView confirmationText;
        private List<Panel> availablePanels;
        private Button sendQuestionButton;

        /// <summary>
        /// Saves current id of selected Panel.
        /// </summary>
        private int panelId;

        /// <summary>
        /// Saves current color of pen icon.
        /// </summary>
        private bool isPenGreen;

        /// <summary>
        /// Saves if sended question.
        /// </summary>
        private bool isSended;

        /// <summary>
        /// This method trigered when Activity creates.
        /// </summary>
        /// <param name="savedInstanceState">Bundle object.</param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.AskQuestionLayout);
            // FindViews must run after SetContentView and before SetActionBar and UpdateSpinner,
            // because both use the toolbar and the progress layout it stores.
            this.FindViews();
            this.SetActionBar();
            // UpdateSpinner is async void, so OnCreate returns before the panel list arrives. The
            // progress layout stays visible until UpdateSpinner hides it.
            this.UpdateSpinner();
        }

        /// <summary>
        /// Method implementing finding Views in layout.xml.
        /// </summary>
        private void FindViews()
        {
            this.toolbar = this.FindViewById<Toolbar>(Resource.Id.startToolbar);
            this.progressLayout = this.FindViewById<FrameLayout>(Resource.Id.progressBarLayout);
        }

        /// <summary>
        /// This methos setting up the ActionBar.
        /// </summary>
        private void SetActionBar()
        {
            this.SetSupportActionBar(this.toolbar);
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        /// <summary>
        /// This method implements spinner.
        /// </summary>
        private async void UpdateSpinner()
        {
            // This checks the connection state only at this moment. A request can still fail
            // later, and the catch below handles that.
            var cm = (ConnectivityManager)this.GetSystemService(ConnectivityService);
            var activeNetwork = cm.ActiveNetworkInfo;
            bool networkIsPresent = activeNetwork != null && activeNetwork.IsConnected;

            if (!networkIsPresent)
            {
                LinearLayout connectionError = this.FindViewById<LinearLayout>(Resource.Id.connectionErrorView1);
                // With no network, the question form is never wired up. questionField, the pen,
                // the send button and availablePanels all stay null.
                this.RunOnUiThread(() => { connectionError.Visibility = ViewStates.Visible; });
            }
            else
            {
                try
                {
                    var repository = new PanelRepository();
                    this.availablePanels = await repository.GetPanelSelect();
                }
                catch (Exception)
                {
                    // Returning here skips the end of the method, so the progress layout is hidden
                    // first.
                    this.ShowAlert("Proszę spróbować później, wystąpił błąd połączenia.", "Błąd Połączenia");
                    this.progressLayout.Visibility = ViewStates.Gone;
                    return;
                }

                // The spinner shows titles only. spinner_ItemSelected maps the chosen title back
                // to its panel, so titles act as the lookup key.
                var items = new List<string>();
                foreach (var p in this.availablePanels)
                {
                    items.Add(p.Title);
                }

                this.sendQuestionButton = this.FindViewById<Button>(Resource.Id.sendQuestionButton);
                var spinner = this.FindViewById<Spinner>(Resource.Id.askQuestionSpinner);
                // When the adapter is set, the spinner reports its first item as selected. That
                // report gives panelId its starting value before the user chooses anything.
                spinner.ItemSelected += this.spinner_ItemSelected;

                var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, items);
                this.questionField = this.FindViewById<MultiAutoCompleteTextView>(Resource.Id.QuestionField);
                this.questionPen = this.FindViewById<ImageView>(Resource.Id.questionPen);
                this.confirmationText = this.FindViewById<TextView>(Resource.Id.confirmationText);

                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spinner.Adapter = adapter;
                this.questionField.TextChanged += this.QuestionField_TextChanged;
                // The button starts inactive. QuestionField_TextChanged activates it once the
                // question is longer than two characters. Attaching the click handler makes the
                // button clickable, so it is turned inactive after that.
                this.sendQuestionButton.Click += this.SendButton_Click;
                this.sendQuestionButton.Clickable = false;

                RelativeLayout askQuestionLayout = this.FindViewById<RelativeLayout>(Resource.Id.askQuestionLayout);
                // The form stays hidden until the panels are loaded and every handler is attached.
                askQuestionLayout.Visibility = ViewStates.Visible;
            }

            this.progressLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// This method trigered when item from Panel list is selected.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">ItemSelectedEventArgs object.</param>
        private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var spinner = (Spinner)sender;
            string selectedTitle = spinner.SelectedItem.ToString();

            // If two panels share a title, the id of the earlier one is always used.
            this.panelId = this.availablePanels.Where(p => p.Title == selectedTitle).Select(p => p.Id).First();
        }

        /// <summary>
        /// This method trigered when TextField's text changes.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">TextChangedEventArgs object.</param>
        private void QuestionField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Length counts the whole current text, not just the characters changed.
            var text = e.Text.ToString();

            // isPenGreen makes each branch run only when the length crosses the threshold.
            // Reaching 3 characters turns the pen and button active, and dropping back to 2 turns
            // them grey. Further typing in either state changes nothing.
            if (text.Length > 2 && this.isPenGreen == false)
            {
                this.questionPen.SetImageResource(Resource.Drawable.pencil_button);
                this.isPenGreen = true;
                this.sendQuestionButton.Clickable = true;
                this.sendQuestionButton.SetBackgroundColor(Color.Rgb(0, 36, 95));
                this.sendQuestionButton.SetTextColor(Color.White);
            }

            if (text.Length <= 2 && this.isPenGreen == true)
            {
                this.questionPen.SetImageResource(Resource.Drawable.pencil_button_grey);
                this.isPenGreen = false;
                this.sendQuestionButton.Clickable = false;
                this.sendQuestionButton.SetBackgroundColor(Color.Rgb(200, 205, 216));
                this.sendQuestionButton.SetTextColor(Color.Rgb(157, 161, 171));
            }

            // This only warns, and it fires on every change while the length is 180 or more: at
            // 180, at 181, and on each later edit.
            if (text.Length >= 180)
            {
                this.ShowAlert("Osiągnięto limit długości zadawanego pytania", "Kongres 590");
            }
        }

        /// <summary>
        /// This method trigered when send button is clicked.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">EventArgs object.</param>
        private async void SendButton_Click(object sender, EventArgs e)
        {
            // The overlay is shown for both branches and hidden at the end after success or
            // failure alike.
            this.progressLayout.Visibility = ViewStates.Visible;

            // After a successful send, the same button acts as "ask another question". It clears
            // the form instead of sending again.
            if (this.isSended == true)
            {
                this.confirmationText.Visibility = ViewStates.Gone;
                // Clearing the text raises TextChanged with length 0 while isPenGreen is still
                // true. That handler already turns the button grey and inactive.
                this.questionField.Text = string.Empty;
                this.questionPen.SetImageResource(Resource.Drawable.pencil_button_grey);
                this.isPenGreen = false;
                this.isSended = false;
                this.UpdateSendButton();
            }
            else
            {
                try
                {
                    var repository = new PanelRepository();
                    // panelId holds whatever the spinner last reported.
                    await repository.PostPanelQuestion(this.questionField.Text, this.panelId);

                    this.confirmationText.Visibility = ViewStates.Visible;
                    this.ShowAlert("Pytanie zostało wysłane.", "Dziękujemy");
                    // isSended is set only when the post returns without throwing, so any HTTP
                    // status that doesn't throw counts as sent.
                    this.isSended = true;
                    this.UpdateSendButton();
                }
                catch (OperationCanceledException)
                {
                    // A failed send leaves the text and isSended untouched, so pressing the button
                    // again retries.
                    this.ShowAlert("Proszę spróbować później, wystąpił błąd połączenia.", "Błąd Połączenia");
                }
                catch (System.Net.WebException)
                {
                    this.ShowAlert("Proszę spróbować później, wystąpił błąd połączenia.", "Błąd Połączenia");
                }
                catch (Exception)
                {
                    this.ShowAlert("Proszę spróbować później, wystąpił błąd połączenia.", "Błąd Połączenia");
                }
            }

            this.progressLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Method triggered when any navigation button is clicked.
        /// </summary>
        /// <param name="item">Button clicked.</param>
        /// <returns>Default.</returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every menu item, including the Up arrow enabled in SetActionBar, closes the
            // activity.
            this.Finish();
            return true;
        }

        /// <summary>
        /// Method used to apply custom fonts in the Activity.
        /// </summary>
        /// <param name="base">Context.</param>
        protected override void AttachBaseContext(Context @base)
        {
            // Wrapping the base context is what lets Calligraphy apply custom fonts to views
            // inflated by this activity.
            base.AttachBaseContext(UK.CO.Chrisjenx.Calligraphy.CalligraphyContextWrapper.Wrap(@base));
        }

        /// <summary>
        /// Updates Send Button text.
        /// </summary>
        private void UpdateSendButton()
        {
            if (this.isSended == true)
            {
                this.sendQuestionButton.Text = "WYŚLIJ KOLEJNE PYTANIE";
            }
            else
            {
                this.sendQuestionButton.Text = "WYŚLIJ PYTANIE";
            }
        }

        /// <summary>
        /// Shows Alert dialog.
        /// </summary>
        /// <param name="information">Information in Alert.</param>
        /// <param name="title">The title of Alert.</param>
        public void ShowAlert(string information, string title = "Kongres 590")
        {
            var alert = new AlertDialog.Builder(this);
            alert.SetTitle(title);
            alert.SetMessage(information);
            // The handler is empty, so OK only dismisses the dialog.
            alert.SetPositiveButton("OK", (senderAlert, args) => { });
            alert.Show();
        }
    }
}

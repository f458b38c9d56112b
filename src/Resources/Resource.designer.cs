// The app's resource ids (R), kept by hand: no Android build makes this file here.
namespace Zalvitra
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int box_square = 0x7f020000;
            public const int holder = 0x7f020001;
            public const int pencil_button = 0x7f020002;
            public const int pencil_button_grey = 0x7f020003;
        }

        public partial class Id
        {
            public const int PartnersContainer = 0x7f050000;
            public const int PartnersListActivityToolbar = 0x7f050001;
            public const int PartnersListConnectionErrorView = 0x7f050002;
            public const int PartnersListLoadErrorView = 0x7f050003;
            public const int PartnersListProgressBarLayout = 0x7f050004;
            public const int PartnersListServerErrorView = 0x7f050005;
            public const int PartnersListpoorConnectionView = 0x7f050006;
            public const int PartnersLogoContainer = 0x7f050007;
            public const int QuestionField = 0x7f050008;
            public const int action_load_agenda = 0x7f050009;
            public const int action_refresh_agenda = 0x7f05000a;
            public const int askQuestionButton = 0x7f05000b;
            public const int askQuestionLayout = 0x7f05000c;
            public const int askQuestionSpinner = 0x7f05000d;
            public const int blockTitle = 0x7f05000e;
            public const int confirmationText = 0x7f05000f;
            public const int connectionError = 0x7f050010;
            public const int connectionErrorView1 = 0x7f050011;
            public const int date = 0x7f050012;
            public const int date_title = 0x7f050013;
            public const int emptyView = 0x7f050014;
            public const int joinCongressButton = 0x7f050015;
            public const int language = 0x7f050016;
            public const int language_title = 0x7f050017;
            public const int listView = 0x7f050018;
            public const int partnersButton = 0x7f050019;
            public const int poorConnectionError = 0x7f05001a;
            public const int programmeButton = 0x7f05001b;
            public const int progressBarLayout = 0x7f05001c;
            public const int progressLayout = 0x7f05001d;
            public const int questionPen = 0x7f05001e;
            public const int refreshButton = 0x7f05001f;
            public const int refreshLayout = 0x7f050020;
            public const int room = 0x7f050021;
            public const int room_title = 0x7f050022;
            public const int sendQuestionButton = 0x7f050023;
            public const int serverErrorView = 0x7f050024;
            public const int startToolbar = 0x7f050025;
            public const int title = 0x7f050026;
            public const int title_title = 0x7f050027;
            public const int toolbar = 0x7f050028;
        }

        public partial class Layout
        {
            public const int AskQuestionLayout = 0x7f030000;
            public const int BlockListLayout = 0x7f030001;
            public const int MainLayout = 0x7f030002;
            public const int PartnersListLayout = 0x7f030003;
            public const int block_list_item = 0x7f030004;
            public const int news_list_item = 0x7f030005;
        }

        public partial class Menu
        {
            public const int PartnersListActivityMenu = 0x7f0c0000;
            public const int block_list_menu = 0x7f0c0001;
        }

        public partial class String
        {
            public const int blocks_list_activity_label = 0x7f060000;
        }

        public partial class Style
        {
            public const int CongressTheme_AskQuestion = 0x7f070000;
            public const int CongressTheme_BlockList = 0x7f070001;
            public const int CongressTheme_PartnersList = 0x7f070002;
        }
    }
}

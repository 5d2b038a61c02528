// Resource ids of the Android head, as the Android build keeps them in Resource.designer.cs.
// The layouts, drawables, menus and values under src/Resources carry the same names.

namespace Zaldevo.Droid
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int colorSurface = 0x7f030000;
            public const int toolbarNavigationButtonStyle = 0x7f030001;
        }

        public partial class Color
        {
            public const int surface = 0x7f050000;
        }

        public partial class Drawable
        {
            public const int casino = 0x7f070000;
            public const int deposit = 0x7f070001;
            public const int drawer_item_press = 0x7f070002;
            public const int ebingo = 0x7f070003;
            public const int eye = 0x7f070004;
            public const int ezreby = 0x7f070005;
            public const int feeds_alert_icon = 0x7f070006;
            public const int feeds_win_icon = 0x7f070007;
            public const int ic_visibility_info_account_primary_24dp = 0x7f070008;
            public const int ic_visibility_off_info_account_primary_24dp = 0x7f070009;
            public const int information = 0x7f07000a;
            public const int list_arrow = 0x7f07000b;
            public const int list_arrow_open = 0x7f07000c;
            public const int lottery = 0x7f07000d;
            public const int Menu_Accounts_Icon = 0x7f07000e;
            public const int Menu_Affiliate_Icon = 0x7f07000f;
            public const int Menu_Benefit_Icon = 0x7f070010;
            public const int Menu_Blog_icon = 0x7f070011;
            public const int Menu_CasinoVenues_Icon = 0x7f070012;
            public const int Menu_Challenge_Icon = 0x7f070013;
            public const int Menu_Diagnostic_Icon = 0x7f070014;
            public const int Menu_GameRules_Icon = 0x7f070015;
            public const int Menu_Info_Icon = 0x7f070016;
            public const int Menu_Live_Icon = 0x7f070017;
            public const int Menu_Logout_Icon = 0x7f070018;
            public const int Menu_Myaccount_Icon = 0x7f070019;
            public const int Menu_MyBonuses_Icon = 0x7f07001a;
            public const int Menu_News_Icon = 0x7f07001b;
            public const int Menu_Phone_Icon = 0x7f07001c;
            public const int Menu_Promo_Icon = 0x7f07001d;
            public const int Menu_Settings_Icon = 0x7f07001e;
            public const int Menu_Stakes_Icon = 0x7f07001f;
            public const int Menu_Support_Icon = 0x7f070020;
            public const int Menu_TechSupport_Icon = 0x7f070021;
            public const int Menu_Wallet_Icon = 0x7f070022;
            public const int message = 0x7f070023;
            public const int no_eye = 0x7f070024;
            public const int NotificationCasinoIcon = 0x7f070025;
            public const int NotificationIcon = 0x7f070026;
            public const int NotificationLiveIcon = 0x7f070027;
            public const int NotificationLotteryIcon = 0x7f070028;
            public const int NotificationSportIcon = 0x7f070029;
            public const int player = 0x7f07002a;
            public const int poker = 0x7f07002b;
            public const int register_header = 0x7f07002c;
            public const int shield = 0x7f07002d;
            public const int sport = 0x7f07002e;
            public const int sport_live_icon = 0x7f07002f;
        }

        public partial class Id
        {
            public const int Alert_AlertMsgView = 0x7f080000;
            public const int Alert_CancelButton = 0x7f080001;
            public const int Alert_OKButton = 0x7f080002;
            public const int Alert_ProgressBar = 0x7f080003;
            public const int Alert_SystemMsgView = 0x7f080004;
            public const int back = 0x7f080005;
            public const int btn_login = 0x7f080006;
            public const int busy_indicator = 0x7f080007;
            public const int cardView = 0x7f080008;
            public const int content_frame = 0x7f080009;
            public const int custom_toolbar = 0x7f08000a;
            public const int DetailLabelValue_LabelLg = 0x7f08000b;
            public const int DetailLabelValue_LabelSm = 0x7f08000c;
            public const int DetailLabelValue_ValueLg = 0x7f08000d;
            public const int DetailLabelValue_ValueSm = 0x7f08000e;
            public const int drawer_background_image = 0x7f08000f;
            public const int drawer_header_frame = 0x7f080010;
            public const int drawer_layout = 0x7f080011;
            public const int expandableAccountLayout = 0x7f080012;
            public const int forgotten_password = 0x7f080013;
            public const int header_buttons = 0x7f080014;
            public const int heading = 0x7f080015;
            public const int hud_badge = 0x7f080016;
            public const int icon = 0x7f080017;
            public const int img_drawer_arrow = 0x7f080018;
            public const int img_eye = 0x7f080019;
            public const int imgEye = 0x7f08001a;
            public const int imgFacebook = 0x7f08001b;
            public const int imgInsta = 0x7f08001c;
            public const int imgTwitter = 0x7f08001d;
            public const int imgYoutube = 0x7f08001e;
            public const int label = 0x7f08001f;
            public const int layout = 0x7f080020;
            public const int main_debug_listview = 0x7f080021;
            public const int MainFragment = 0x7f080022;
            public const int mvxExpandableList = 0x7f080023;
            public const int mvxExpandableMenuLayout = 0x7f080024;
            public const int mvxexpandableView = 0x7f080025;
            public const int nav_homepage = 0x7f080026;
            public const int nav_settings = 0x7f080027;
            public const int nav_view = 0x7f080028;
            public const int navigation_del_sol = 0x7f080029;
            public const int navigation_frame = 0x7f08002a;
            public const int navigation_home = 0x7f08002b;
            public const int offline_message = 0x7f08002c;
            public const int offlineLayout = 0x7f08002d;
            public const int password = 0x7f08002e;
            public const int progress = 0x7f08002f;
            public const int registration = 0x7f080030;
            public const int relative = 0x7f080031;
            public const int reload_button = 0x7f080032;
            public const int subheading = 0x7f080033;
            public const int text = 0x7f080034;
            public const int txtMenu = 0x7f080035;
            public const int username = 0x7f080036;
            public const int webView = 0x7f080037;
            public const int webviewLayout = 0x7f080038;
        }

        public partial class Layout
        {
            public const int account_group = 0x7f0b0000;
            public const int account_item = 0x7f0b0001;
            public const int Alert = 0x7f0b0002;
            public const int Button_Badge = 0x7f0b0003;
            public const int DebugActivity = 0x7f0b0004;
            public const int DetailLabelValue = 0x7f0b0005;
            public const int fragment_menu = 0x7f0b0006;
            public const int fragment_userinfo = 0x7f0b0007;
            public const int FragmentHomepage = 0x7f0b0008;
            public const int LoginActivity = 0x7f0b0009;
            public const int MainContainer = 0x7f0b000a;
            public const int menu_group = 0x7f0b000b;
            public const int menu_item = 0x7f0b000c;
            public const int Progress = 0x7f0b000d;
            public const int SettingsActivity = 0x7f0b000e;
            public const int view_debug_item = 0x7f0b000f;
        }

        public partial class Menu
        {
            public const int menu_nav = 0x7f0c0000;
            public const int menu_user = 0x7f0c0001;
        }

        public partial class Mipmap
        {
            public const int AppIcon = 0x7f0d0000;
        }

        public partial class String
        {
            public const int app_name = 0x7f0f0000;
            public const int close_drawer = 0x7f0f0001;
            public const int close_menu = 0x7f0f0002;
            public const int open_drawer = 0x7f0f0003;
            public const int open_menu = 0x7f0f0004;
        }

        public partial class Style
        {
            public const int TiposskTheme = 0x7f100000;
        }
    }
}

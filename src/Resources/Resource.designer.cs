// Generated from src/Resources by aapt (R.java), as the Android build does for the Resource class.
[assembly: Android.Runtime.ResourceDesigner("com.brilavan.diggersmap.Resource", IsApplication = true)]

namespace com.brilavan.diggersmap
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int menu = 0x7f010000;
        }
        public partial class Drawable
        {
            public const int antimony = 0x7f020000;
            public const int calcium = 0x7f020001;
            public const int coal = 0x7f020002;
            public const int copper = 0x7f020003;
            public const int garnet = 0x7f020004;
            public const int gem = 0x7f020005;
            public const int gold = 0x7f020006;
            public const int ic_cb_checked = 0x7f020007;
            public const int ic_cb_unchecked = 0x7f020008;
            public const int ic_menu_white_24dp = 0x7f020009;
            public const int iron = 0x7f02000a;
            public const int lead = 0x7f02000b;
            public const int limestone = 0x7f02000c;
            public const int mineral = 0x7f02000d;
            public const int palladium = 0x7f02000e;
            public const int phosphate = 0x7f02000f;
            public const int platinum = 0x7f020010;
            public const int quartz = 0x7f020011;
            public const int rhodium = 0x7f020012;
            public const int silver = 0x7f020013;
            public const int sulfur = 0x7f020014;
            public const int titanium = 0x7f020015;
            public const int zirconium = 0x7f020016;
        }
        public partial class Id
        {
            public const int about_webview = 0x7f060000;
            public const int action_settings = 0x7f06001b;
            public const int content_frame = 0x7f06000a;
            public const int dataset_list = 0x7f060014;
            public const int declaration_occurrence = 0x7f060020;
            public const int declaration_past_producer = 0x7f060021;
            public const int declaration_plant = 0x7f060022;
            public const int declaration_producer = 0x7f060023;
            public const int declaration_prospect = 0x7f060024;
            public const int declaration_unknown = 0x7f060025;
            public const int details_commodities = 0x7f060004;
            public const int details_favorite = 0x7f060007;
            public const int details_name = 0x7f060002;
            public const int details_position = 0x7f060005;
            public const int details_source = 0x7f060006;
            public const int details_status = 0x7f060003;
            public const int drawerLayout = 0x7f060009;
            public const int favorites_list = 0x7f060008;
            public const int locationMap = 0x7f06000c;
            public const int mainAdView = 0x7f06000d;
            public const int nav_about = 0x7f06001f;
            public const int nav_favorites = 0x7f06001d;
            public const int nav_map = 0x7f06001c;
            public const int nav_search = 0x7f06001e;
            public const int nav_view = 0x7f06000b;
            public const int search_button = 0x7f060011;
            public const int search_message = 0x7f060012;
            public const int search_results = 0x7f060013;
            public const int search_text = 0x7f060010;
            public const int settings_ad_free = 0x7f060018;
            public const int settings_bonus_pack = 0x7f060019;
            public const int settings_dataset = 0x7f060017;
            public const int settings_map_type = 0x7f060015;
            public const int settings_map_types = 0x7f060016;
            public const int settings_mega_pack = 0x7f06001a;
            public const int textView_description = 0x7f06000f;
            public const int textView_title = 0x7f06000e;
            public const int toolbar = 0x7f060001;
        }
        public partial class Layout
        {
            public const int About = 0x7f030000;
            public const int Details = 0x7f030001;
            public const int Favorites = 0x7f030002;
            public const int homeView = 0x7f030003;
            public const int MainActivity = 0x7f030004;
            public const int OverlayItem = 0x7f030005;
            public const int Search = 0x7f030006;
            public const int SelectDataset = 0x7f030007;
            public const int Settings = 0x7f030008;
        }
        public partial class Menu
        {
            public const int MapMenus = 0x7f050000;
            public const int nav_menu = 0x7f050001;
        }
        public partial class String
        {
            public const int BonusPackPopupMessage = 0x7f040005;
            public const int BonusPackSmallPopupMessage = 0x7f040006;
            public const int OrForPrice = 0x7f040003;
            public const int PurchaseTitle = 0x7f040004;
            public const int app_name = 0x7f040000;
            public const int loading = 0x7f040002;
            public const int mapTooltipFrom = 0x7f040001;
        }
    }
}

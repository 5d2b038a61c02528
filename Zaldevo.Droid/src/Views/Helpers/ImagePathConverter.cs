/*
 * Turns an icon name bound from view data into an Android drawable resource id for an MvvmCross
 * binding. Convert turns the bound value into a string and passes it to the static EncodeIcon
 * switch, which other code can also call directly without a converter instance. ConvertBack hands
 * the value back untouched. The converter keeps no state between calls.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Zaldevo.Droid.Views.Helpers
{
    /// <summary>
    /// The class has no fields, so one instance can serve any number of bindings without results
    /// depending on earlier conversions.
    /// </summary>
    public class ImagePathConverter : IMvxValueConverter
    {
        /// <summary>
        /// The targetType, parameter and culture arguments are ignored, so the result is always the
        /// int from EncodeIcon, boxed as object.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws; the string is matched without regard to case.
            return EncodeIcon(value.ToString());
        }
        /// <summary>
        /// Maps icon names from menu data to drawable resources, with names compared in lower case
        /// under the invariant culture, so "Menu_Casino_Icon" and "menu_casino_icon" give the same
        /// drawable.
        /// </summary>
        public static int EncodeIcon(string iconName)
        {
            // Every case label below must be written in lower case, because a label with any
            // capital letter can never equal the lowered input. A null iconName throws here.
            switch (iconName.ToLowerInvariant())
            {
                // Plain names map straight to the drawable of the same name, for example "Casino"
                // lowers to "casino" and returns Resource.Drawable.casino.
                case "casino": return Resource.Drawable.casino;
                case "deposit": return Resource.Drawable.deposit;
                case "ebingo": return Resource.Drawable.ebingo;
                case "ezreby": return Resource.Drawable.ezreby;
                case "information": return Resource.Drawable.information;
                case "lottery": return Resource.Drawable.lottery;
                case "sport": return Resource.Drawable.sport;
                case "shield": return Resource.Drawable.shield;
                case "message": return Resource.Drawable.message;
                case "player": return Resource.Drawable.player;
                case "poker" : return Resource.Drawable.poker;
                case "sport_live_icon": return Resource.Drawable.sport_live_icon;

                // Several keys share one drawable; this sport key shows the live-sport image, not
                // the plain sport one.
                case "menu_sport_icon": return Resource.Drawable.sport_live_icon;
                case "menu_live_icon": return Resource.Drawable.Menu_Live_Icon;
                // Several menu keys reuse plain drawables instead of their own. For example,
                // "Menu_Scratch_Icon" lowers to "menu_scratch_icon" and returns the ezreby
                // drawable at the case two lines below.
                case "menu_casino_icon": return Resource.Drawable.casino;
                case "menu_lottery_icon": return Resource.Drawable.lottery;
                case "menu_scratch_icon": return Resource.Drawable.ezreby;
                case "menu_blog_icon": return Resource.Drawable.Menu_Blog_icon;
                case "menu_promo_icon": return Resource.Drawable.Menu_Promo_Icon;
                case "menu_info_icon": return Resource.Drawable.Menu_Info_Icon;
                case "menu_wallet_icon": return Resource.Drawable.Menu_Wallet_Icon;
                case "menu_myaccount_icon": return Resource.Drawable.Menu_Myaccount_Icon;
                case "menu_mybonuses_icon": return Resource.Drawable.Menu_MyBonuses_Icon;
                case "menu_settings_icon": return Resource.Drawable.Menu_Settings_Icon;
                case "menu_logout_icon": return Resource.Drawable.Menu_Logout_Icon;
                case "menu_techsupport_icon": return Resource.Drawable.Menu_TechSupport_Icon;
                case "menu_phone_icon": return Resource.Drawable.Menu_Phone_Icon;
                case "menu_casinovenues_icon": return Resource.Drawable.Menu_CasinoVenues_Icon;
                case "menu_news_icon": return Resource.Drawable.Menu_News_Icon;
                case "menu_benefit_icon": return Resource.Drawable.Menu_Benefit_Icon;
                case "menu_affiliate_icon": return Resource.Drawable.Menu_Affiliate_Icon;
                case "menu_stakes_icon": return Resource.Drawable.Menu_Stakes_Icon;
                case "menu_challenge_icon": return Resource.Drawable.Menu_Challenge_Icon;
                case "menu_accounts_icon": return Resource.Drawable.Menu_Accounts_Icon;
                // Header keys reuse the plain shield, message and player drawables. Only
                // header_register_icon has its own drawable, register_header.
                case "header_shield_icon": return Resource.Drawable.shield;
                case "header_message_icon": return Resource.Drawable.message;
                case "header_player_icon": return Resource.Drawable.player;
                case "header_register_icon": return Resource.Drawable.register_header;
                case "feeds_win_icon": return Resource.Drawable.feeds_win_icon;
                // Feed message icons share the plain message drawable, while win and alert feed
                // icons each have their own.
                case "feeds_message_icon": return Resource.Drawable.message;
                case "feeds_alert_icon": return Resource.Drawable.feeds_alert_icon;
                case "menu_poker_icon" : return Resource.Drawable.poker;
                case "menu_gamerules_icon": return Resource.Drawable.Menu_GameRules_Icon;
                case "menu_diagnostic_icon": return Resource.Drawable.Menu_Diagnostic_Icon;
                case "menu_support_icon": return Resource.Drawable.Menu_Support_Icon;
                // Any unknown name falls back to the poker drawable rather than failing, so a
                // wrong icon name in the data shows as poker.
                default:
                    return Resource.Drawable.poker;
            }
        }

        /// <summary>
        /// The value is returned as given, so a two-way binding would write the drawable id back to
        /// the source, not an icon name.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

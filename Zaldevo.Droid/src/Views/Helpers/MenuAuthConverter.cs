/*
 * Filters a bound list of menu items by the current sign-in state before it is displayed. The app
 * service is resolved once from the MvvmCross IoC container when the converter is constructed, but
 * IsAuthenticated is read again on every conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross;
using MvvmCross.Converters;
using Zaldevo.Core.Service;
using Zaldevo.Core.ViewModels.Menu;

namespace Zaldevo.Droid.Views.Helpers
{
    public class MenuAuthConverter : IMvxValueConverter
    {
        IManageAppService _appService;
        public MenuAuthConverter()
        {
            _appService = Mvx.IoCProvider.Resolve<IManageAppService>();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Because of the "as" cast, any value that is not an IList of MenuItemViewModel
            // reaches the filter as null.
            var items = value as IList<MenuItemViewModel>;
            var isSignedIn = _appService.IsAuthenticated;
            // The result depends on the auth state at binding time, so it only changes when the
            // binding re-evaluates.
            return MenuHelper.Filter(items, isSignedIn);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

/*
 * A result holding an action and an optional URL: Continue, Handled or NavigateToNewUrl, and only
 * the last sets a URL. The three static factories build each case. Continue relies on the property
 * default, so a bare new instance equals Continue().
 */
using System;

namespace Zaldevo.Core.Service
{
   public class ShouldInterceptResult
    {
        public enum ResultAction
        {
            Continue = 0x00,
            Handled = 0x01,
            NavigateToNewUrl = 0x02      
        }

        public ResultAction Action { get; set; } = ResultAction.Continue;

        public string Url { get; set; }

        public static ShouldInterceptResult NavigateTo(string url)
        {
            return new ShouldInterceptResult { Action = ResultAction.NavigateToNewUrl, Url = url };
        }

        public static ShouldInterceptResult Handled()
        {
            return new ShouldInterceptResult { Action = ResultAction.Handled };
        }

        public static ShouldInterceptResult Continue()
        {
            return new ShouldInterceptResult();
        }

    }
}

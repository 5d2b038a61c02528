/*
 * Decides, for each URL a web view is about to load, whether the app handles it itself. The query
 * and fragment are stripped first, then the rest is matched as a PDF path, a tel link or a mailto
 * link; anything else lets loading continue. Tel and mailto links start an activity from whichever
 * activity is on top at that moment and are reported as handled, while PDFs are redirected to an
 * embedded viewer page.
 */
using System;
using Android.Content;
using Uri = Android.Net.Uri;
using MvvmCross.Platforms.Android;
using Zaldevo.Core.Service;
using Zaldevo.Droid.Control;

namespace Zaldevo.Droid.Control
{
    /// <summary>
    /// Sends PDF, tel and mailto links out of the web view; all other links continue as normal.
    /// </summary>
    public class RequestInterceptor : IRequestInterceptor
    {
        private IMvxAndroidCurrentTopActivity _activity;

        public RequestInterceptor(IMvxAndroidCurrentTopActivity activity)
        {
            _activity = activity;
        }

        public ShouldInterceptResult ShouldIntercept(string requesturl = null)
        {
            if (string.IsNullOrEmpty(requesturl))
            {
                return ShouldInterceptResult.Continue();
            }

            // Ignore URL params
            var firstPart = new System.Uri(requesturl).GetComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host | UriComponents.Port | UriComponents.Path, UriFormat.Unescaped);

            if (firstPart.ToLower().EndsWith(".pdf"))
            {
                return HandlePdf(firstPart);
            }
            else if(firstPart.StartsWith("tel:"))
            {
                var dialintent = new Intent(Intent.ActionDial, Uri.Parse(firstPart));
                _activity.Activity.StartActivity(dialintent);
                return ShouldInterceptResult.Handled();
            }
            else if (firstPart.StartsWith("mailto:"))
            {
                // The mailto-only SENDTO selector limits the send intent to mail apps. The address
                // is the link with its scheme and any leading slashes removed.
                var emailIntent = new Intent(Intent.ActionSendto);
                emailIntent.SetData(Uri.Parse("mailto:"));
                var email = new Intent(Intent.ActionSend);
                email.PutExtra(Intent.ExtraEmail, new string[] { firstPart.ToLowerInvariant().Replace("mailto:", "").TrimStart('/') });
                email.AddFlags(ActivityFlags.GrantReadUriPermission);
                email.AddFlags(ActivityFlags.GrantWriteUriPermission);
                email.Selector = emailIntent;
                // Falls back to a plain view intent when no app takes the send intent.
                if (email.ResolveActivity(_activity.Activity.PackageManager) != null)
                    _activity.Activity.StartActivity(email);
                else
                {
                    var intent = new Intent(Intent.ActionView, Uri.Parse(firstPart));
                    _activity.Activity.StartActivity(intent);
                }

                return ShouldInterceptResult.Handled();
            } 
            return ShouldInterceptResult.Continue();
        }

        private ShouldInterceptResult HandlePdf(string url)
        {
            // The viewer receives the URL with its query already dropped, appended without further
            // encoding.
            return ShouldInterceptResult.NavigateTo("https://drive.google.com/viewerng/viewer?embedded=true&url=" + url);
        }
    }
}

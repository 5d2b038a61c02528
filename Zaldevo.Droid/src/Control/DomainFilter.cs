/*
 * Decides how in-app web navigation is handled, using two app properties: a semicolon-separated
 * domain list under app-domains and a format string under app-pdfviewer. Each property is read
 * once through IPropertyReader and then cached. CheckDomain returns false when a URL's host lies
 * in a listed domain and true otherwise, and it logs the host. OpenInBrowser hands a URL to an
 * external viewer through the current top activity, and OpenInBrowserAsync does the same on the
 * main thread. ModifyUrl rewrites URLs ending in .pdf through the viewer format.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Zaldevo.Core.Configuration;
using Zaldevo.Droid.Control;
using MvvmCross.Platforms.Android;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Base;
using System.Collections.Generic;
using System.Linq;
using Zaldevo.Core.Service;

namespace Zaldevo.Droid.Control
{
    public class DomainFilter : IDomainFilter
    {
        private List<string> _domains;
        private string _pdfViewer;
        private IPropertyReader _reader;
        private IMvxAndroidCurrentTopActivity _activity;
        private IMvxMessenger _messenger;
        private IMvxMainThreadAsyncDispatcher _dispatcher;
        private ILogService _logservice;

        public DomainFilter(IPropertyReader reader
                            , IMvxAndroidCurrentTopActivity activity
                            , IMvxMessenger messenger
                            , IMvxMainThreadAsyncDispatcher mainthread
                            , ILogService logService)
        {
            _reader = reader;
            _activity = activity;
            _messenger = messenger;
            _dispatcher = mainthread;
            _logservice = logService;
        }

        private List<string> Domains
        {
            get
            {
                if (_domains == null)
                {
                    // Read on first use only. A missing or empty property gives an empty list, and
                    // then CheckDomain returns false for every URL. Entries are not trimmed, and
                    // empty entries produced by ';;' never match.
                    var domains = _reader.GetProperty("app-domains");

                    if (string.IsNullOrEmpty(domains))
                    {
                        _domains = new List<string>();
                    }
                    else
                    {
                        _domains = domains.Split(";").ToList();
                    }
                }

                return _domains;
            }
        }

        private string PdfViewer
        {
            get
            {
                // An empty string is cached for a missing property, so the null check stops it
                // being read again, and ModifyUrl then never rewrites.
                if (_pdfViewer == null)
                {
                    var viewer = _reader.GetProperty("app-pdfviewer");

                    if (string.IsNullOrEmpty(viewer))
                    {
                        _pdfViewer = string.Empty;
                    }
                    else
                    {
                        _pdfViewer = viewer;
                    }
                }

                return _pdfViewer;
            }
        }

        public bool CheckDomain(string url = null)
        {
            // Nulls
            if (string.IsNullOrEmpty(url))
                return false;

            if (Domains == null || Domains.Count == 0)
                return false;

            // The Uri constructor throws for strings that are not absolute URIs, and this call
            // sits outside the try block.
            var uhost = new Uri(url).Host;

            // In domain
            var ok = Domains.Any(x => HostMatchesDomain(uhost, x));
            
            // The host is logged as the event name, with the full URL as a property. Any failure
            // is swallowed, so logging never changes the result.
            try
            {
                if (!string.IsNullOrEmpty(uhost))
                {
                    _logservice.LogEvent(uhost, new Dictionary<string, string>{ {"Url", url} });
                }

            }
            catch { } // This is best effort


            return !ok;// We need to return false if we handled the intercept and true if we did not.
        }

        private static bool HostMatchesDomain(string host, string domain)
        {
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(domain))
                return false;

            // A leading dot matches subdomains only: '.c.d' matches 'x.c.d' but not 'c.d'.
            if (domain.StartsWith("."))
                return host.EndsWith(domain, StringComparison.OrdinalIgnoreCase);

            // Without a leading dot, 'a.b' matches 'a.b' and 'x.a.b' but not 'xa.b', because the
            // suffix test adds the dot.
            return host.Equals(domain, StringComparison.OrdinalIgnoreCase)
                || host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
        }

        public async Task OpenInBrowserAsync(string url)
        {
            // Passing false for maySkipDispatch sends the call through the dispatcher even when it
            // is already on the main thread.
            await _dispatcher.ExecuteOnMainThreadAsync(() =>
            {
                OpenInBrowser(url);
            }, false);
        }

        public void OpenInBrowser(string url)
        {
            // url must not be null, because Trim is called on it.
            url = url.Trim();

            var uri = Android.Net.Uri.Parse(url);
            var intent = new Intent(Intent.ActionView, uri);
            intent.SetFlags(ActivityFlags.ClearTop);
            _activity.Activity.StartActivity(intent);
        }

        public bool ModifyUrl(string url, out string newUrl)
        {
            var ret = false;

            newUrl = url;

            // Example: with the viewer format 'V{0}' and url 'doc.PDF', the lowercased test
            // matches and newUrl becomes 'Vdoc.PDF', keeping the original casing. When nothing
            // matches, newUrl equals url and the method returns false.
            if (!string.IsNullOrEmpty(newUrl) && !string.IsNullOrEmpty(PdfViewer) && newUrl.ToLower().EndsWith(".pdf"))
            {
                newUrl = string.Format(PdfViewer, url);
                ret = true;
            }

            return ret;
        }
    }
}

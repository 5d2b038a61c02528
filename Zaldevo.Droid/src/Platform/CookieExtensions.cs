/*
 * Parses one raw Set-Cookie header string into a System.Net.Cookie through a string extension
 * method, reading the name-value pair first and then each attribute in header order.
 */
using System;
using System.Globalization;
using System.Net;

namespace Zaldevo.Droid.Platform
{
    public static class CookieExtensions
    {
        /// <summary>
        /// Turns one Set-Cookie header value, such as "SessionId=abc; Path=/; HttpOnly", into a
        /// cookie. Name and value come from the first pair; Path, Domain, Expires, Max-Age, Secure
        /// and HttpOnly are read from the attributes, and unknown attributes are skipped.
        /// </summary>
        public static Cookie ToCookie(this string rawSetCookieHeader)
        {
            var parts = rawSetCookieHeader.Split(';');
            var pair = parts[0];
            // Only the first '=' separates name from value, so "a=b=c" gives name "a" and value
            // "b=c".
            var eq = pair.IndexOf('=');
            // With no '=', the whole trimmed pair becomes the name and the value is empty.
            var cookie = eq < 0
                ? new Cookie(pair.Trim(), string.Empty)
                : new Cookie(pair.Substring(0, eq).Trim(), pair.Substring(eq + 1).Trim());

            for (int i = 1; i < parts.Length; i++)
            {
                var attr = parts[i];
                var aeq = attr.IndexOf('=');
                // Keys are lowercased, so "Path" and "PATH" both match; a bare flag such as
                // "Secure" gets an empty value.
                var key = (aeq < 0 ? attr : attr.Substring(0, aeq)).Trim().ToLowerInvariant();
                var value = aeq < 0 ? string.Empty : attr.Substring(aeq + 1).Trim();

                switch (key)
                {
                    case "path":
                        cookie.Path = value;
                        break;
                    case "domain":
                        cookie.Domain = value;
                        break;
                    case "expires":
                        // An unparseable date leaves Expires unchanged.
                        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var expires))
                            cookie.Expires = expires;
                        break;
                    case "max-age":
                        // Both Expires and Max-Age write Expires, so whichever comes later in the
                        // header wins; Max-Age 3600 sets Expires an hour after now, in UTC.
                        if (int.TryParse(value, out var seconds))
                            cookie.Expires = DateTime.UtcNow.AddSeconds(seconds);
                        break;
                    case "secure":
                        cookie.Secure = true;
                        break;
                    case "httponly":
                        cookie.HttpOnly = true;
                        break;
                }
            }

            return cookie;
        }
    }
}

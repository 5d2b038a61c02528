using System;

namespace Zaldevo.Core
{
    /// <summary>
    /// Набор статических методов по работе с URI
    /// </summary>
    public static class UriHelper
    {
        public static bool CompareUriWithPath(Uri u1, Uri u2)
        {
            if (u1 == null || u2 == null)
                return false;
            return Uri.Compare(u1, u2, UriComponents.Host | UriComponents.Path,
                UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}

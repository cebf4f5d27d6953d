/*
 * Parses a cookie value shaped like a query string into a name/value collection whose names ignore
 * case, and writes it back as name=value pairs joined by '&'. ParseCookieValues chooses between
 * pair parsing in FillFromString and keeping the whole text as one unnamed value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Allevik.Framework.Core.StandardLib.Utility
{
    /// <summary>
    /// 清洗來自 Request Header
    /// </summary>
    public static class CookieHelper
    {
        /// <summary>
        /// Null input gives an empty collection. Text with no '&amp;' or '=' is kept whole, so
        /// "abc" becomes one entry with a null name and value "abc".
        /// </summary>
        public static CookieCollection ParseCookieValues(string cookieItemString)
        {
            var RawString = cookieItemString;
            var cookieCollection = new CookieCollection();
            if (RawString != null)
            {
                if (RawString.Contains('&') || RawString.Contains('='))
                {
                    cookieCollection.FillFromString(RawString);
                }
                else
                {
                    cookieCollection.Add(null, RawString);
                }
            }
            return cookieCollection;
        }

        /// <summary>
        /// For unit test
        /// </summary>
        /// <returns></returns>
        public static CookieCollection CreateCookieCollection()
        {
            return new CookieCollection();
        }
    }

    /// <summary>
    /// Write need assembly framework.web
    /// </summary>
    public class CookieCollection : NameValueCollection
    {
        /// <summary>
        /// Names compare with OrdinalIgnoreCase, so "Id" and "ID" share one entry.
        /// </summary>
        internal CookieCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public string ToCookieString()
        {
            var stB = new List<string>(AllKeys.Length);

            foreach (string key in AllKeys)
            {
                // The indexer joins repeated values of a name with commas. A null name
                // concatenates as empty, giving "=value".
                stB.Add(key + "=" + this[key]);
            }
            return string.Join("&", stB);
        }

        public override string ToString()
        {
            return ToCookieString();

        }

        // fill the cookie collection from the passed string
        internal void FillFromString(string s)
        {
            // Each segment up to the next '&' splits at its first '=' only, so "a=b=c&d" yields
            // a→"b=c" and an unnamed "d". The for loop's i++ steps past the '&'.
            int l = (s != null) ? s.Length : 0;
            for (int i = 0; i < l; i++)
            {
                int si = i;
                int ni = -1;
                while (i < l)
                {
                    char ch = s[i];
                    if (ch == '=')
                    {
                        if (ni < 0)
                        {
                            ni = i;
                        }
                    }
                    else if (ch == '&')
                    {
                        break;
                    }

                    i++;
                }

                string name = null;
                string value = null;
                if (ni >= 0)
                {
                    name = s.Substring(si, ni - si);
                    value = s.Substring(ni + 1, i - ni - 1);
                }
                else
                {
                    value = s.Substring(si, i - si);
                }

                base.Add(name, value);
                // A final '&' leaves no further segment for the loop, so "a=1&" also adds an
                // unnamed empty value.
                if ((i == l - 1) && (s[i] == '&'))
                {
                    base.Add(null, string.Empty);
                }
            }
        }
    }
}

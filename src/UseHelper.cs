/*
 * Talks to a licensing web service with query-string requests and answers local licence checks.
 * Every request goes through GetStuff, which returns the reply text, or a fixed failure message on
 * any exception. AssignLicenceToContactAndContactToOrms chains two requests, and the version,
 * use-logging and OTD calls identify the user by the site licence number when there is one,
 * otherwise by email address. The licence checks compare against the config or the current Windows
 * account without any network call.
 */
using System;
using System.IO;
using System.Net;

namespace ZalreVo
{
    public class UseHelper
    {
        public static string AssignLicenceToContactAndContactToOrms(string emailAddress, string orgName, string licenceNumber, string howHear, string howUse, string mailList)
        {
            //call licence first, because if the licence has a problem we don't add support.  We do note that the user is trying to access the support and licence system though.
            string ret = GetStringStuff("api/useapi?bd=" + StringHandler.EmailURLProtect(emailAddress) + "&jd=" + StringHandler.UseURLProtect(licenceNumber));
            // Any non-empty reply, including GetStuff's failure message, stops here and is passed
            // back, so the contact is added only when the licence call returns an empty string.
            if (!string.IsNullOrEmpty(ret))
            {
                return ret;
            }
            return AddContactToOrms(emailAddress, orgName, howHear, howUse, mailList);
        }
        public static string AddContactToOrms(string emailAddress, string orgName, string howHear, string howUse, string mailList)
        {
            // Email and organisation go through StringHandler's protect helpers, while the
            // free-text answers are URL-encoded with WebUtility.
            return GetStringStuff("api/useapi?qd=" + StringHandler.EmailURLProtect(emailAddress) + "&wd=" + StringHandler.UseURLProtect(orgName) + "&ld=" + System.Net.WebUtility.UrlEncode(howHear) + "&fd=" + System.Net.WebUtility.UrlEncode(howUse) + "&nd=" + System.Net.WebUtility.UrlEncode(mailList));
        }
        public static string GetVersionAndLogUse(Licence lic, string emailAddress, Version thisVer)
        {
            // A site licence number goes in the same ld parameter that otherwise carries the
            // email, and is protected the same way.
            if (HasSiteLicence(lic)) return GetStringStuff("api/useapi?ld=" + StringHandler.EmailURLProtect(lic.LicenceNumber) + "&xd=" + System.Net.WebUtility.UrlEncode(thisVer.ToString()) + "&ad=" + System.Net.WebUtility.UrlEncode("true"));
            return GetStringStuff("api/useapi?ld=" + StringHandler.EmailURLProtect(emailAddress) + "&xd=" + System.Net.WebUtility.UrlEncode(thisVer.ToString()) + "&ad=" + System.Net.WebUtility.UrlEncode("true"));
        }
        public static string GetOtdInfo(Licence lic, string emailAddress, Version thisVer)
        {
            if (HasSiteLicence(lic)) return GetJsonStuff("api/useapi?ld=" + StringHandler.EmailURLProtect(lic.LicenceNumber) + "&xd=" + System.Net.WebUtility.UrlEncode(thisVer.ToString()) + "&ad=" + System.Net.WebUtility.UrlEncode("OTD"));
            // The JSON variant strips the reply's escaping and outer quotes in GetStuff before
            // returning it.
            return GetJsonStuff("api/useapi?ld=" + StringHandler.EmailURLProtect(emailAddress) + "&xd=" + System.Net.WebUtility.UrlEncode(thisVer.ToString()) + "&ad=" + System.Net.WebUtility.UrlEncode("OTD"));
        }
        public static bool HasAnyLicence(Licence lic, Config config)
        {
            if (HasSiteLicence(lic)) return true;
            if (HasIndividualLicence(config)) return true;
            return false;
        }
        public static bool HasSiteLicence(Licence lic)
        {
            return (lic != null && !string.IsNullOrEmpty(lic.LicenceNumber));
        }
        public static bool HasIndividualLicence(Config config)
        {
            return (config.Domain == GetDomain());
        }
        public static string GetDomain()
        {
            // The result looks like "OFFICE\jsmith", with a single backslash between domain and
            // user.
            return Environment.UserDomainName + '\\' + Environment.UserName;
        }
        #region internet
        public static bool URLAvailable(string fullUrl)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fullUrl);
                request.Method = "GET";
                // Timeout is in milliseconds, so 5000 gives up after five seconds and lands in the
                // catch block.
                request.Timeout = 5000;  // 5 Seconds
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // GetResponse throws WebException for error status codes, which the catch turns
                // into false. This branch covers other non-200 replies.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    response.Close();
                    return false;
                }
                else
                {
                    var stream = new StreamReader(response.GetResponseStream());
                    string line = stream.ReadLine();
                    response.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string GetStringStuff(string path)
        {
            return GetStuff(path, false);
        }
        private static string GetJsonStuff(string path)
        {
            return GetStuff(path, true);
        }

        private static string GetStuff(string path, bool isJson)
        {
            try
            {
                Uri uri = new Uri("http://licensing.example/" + path);
                if (uri != null)
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                    // The header asks for compressed replies, and AutomaticDecompression unpacks
                    // them before they are read.
                    request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    WebResponse response = request.GetResponse();
                    Stream ReceiveStream = response.GetResponseStream();
                    string hlpTxt = string.Empty;
                    using (StreamReader sr = new StreamReader(ReceiveStream))
                    {
                        hlpTxt = sr.ReadToEnd();
                    }
                    if (isJson)
                    {
                        // The JSON reply arrives as a quoted, escaped string. For example,
                        // "{\"a\":1}" loses its backslashes to become "{"a":1}", and Substring
                        // drops the outer quotes to give {"a":1}. A reply shorter than two
                        // characters throws here and falls through to the failure message.
                        string tst = hlpTxt.Replace("\\", string.Empty);
                        return tst.Substring(1, tst.Length - 2);
                    }
                    else
                        return hlpTxt.Replace("\"", string.Empty);
                }
            }
            catch (Exception)
            {
            }
            // Every failure returns this same text, which callers receive as if it were a reply.
            return "Unable to contact the internet";
        }

        #endregion
    }
}

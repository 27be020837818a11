/*
 * Sends UTF-8 form-encoded POST requests and plain GET requests with HttpWebRequest and returns
 * the response bodies as strings. Login posts with a fresh cookie container and then stores it in
 * the static mCookies. Later PostData calls send that container, so they carry whatever cookies
 * the login response set. Gzip-encoded replies are unpacked before reading. None of the methods
 * throw: the POST methods return a fixed string whose first '#'-separated field is "0", and
 * urlGetData returns an empty string.
 */
using System.Net;
using System.IO;
using System.Text;
using System.IO.Compression;

namespace ProjectManager.PDriver
{
    class WebPostGet
    {
        /// <summary>
        /// Static, so one container is shared by every caller. It starts empty, so PostData before
        /// Login sends no session cookies.
        /// </summary>
        static CookieContainer mCookies = new CookieContainer();
        public static string Login(string pPostUrl, string pPostData)
        {
            try
            {
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(pPostUrl);
                // A new container keeps cookies from earlier sessions off the login request.
                // Set-Cookie headers in the reply fill it during GetResponse.
                myRequest.CookieContainer = new CookieContainer();
                myRequest.Referer = "www.homeserver.example";
                myRequest.Accept = "Accept:text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                myRequest.Headers["Accept-Language"] = "zh-CN,zh;q=0.";
                myRequest.Headers["Accept-Charset"] = "GBK,utf-8;q=0.7,*;q=0.3";
                myRequest.UserAgent = "User-Agent:Mozilla/5.0 (Windows NT 5.1) AppleWebKit/535.1 (KHTML, like Gecko) Chrome/14.0.835.202 Safari/535.1";
                myRequest.KeepAlive = true;
                myRequest.ContentType = "application/x-www-form-urlencoded";
                myRequest.Method = "POST";
                Encoding encoding = Encoding.UTF8;
                byte[] postData = encoding.GetBytes(pPostData);
                // Must be the byte count, not the character count. For example, two Chinese
                // characters encode to 6 UTF-8 bytes.
                myRequest.ContentLength = postData.Length;
                // The using block closes the request stream, which must happen before GetResponse
                // sends the request.
                using (Stream newStreamPOST = myRequest.GetRequestStream())
                    newStreamPOST.Write(postData, 0, postData.Length);
                using (HttpWebResponse response = (HttpWebResponse)myRequest.GetResponse())
                {
                    // Replaced only after a successful response. If the login throws, the previous
                    // mCookies stays in use.
                    mCookies = myRequest.CookieContainer;
                    Stream st = response.GetResponseStream();
                    // The header is lower-cased so any casing of "gzip" matches. Other content
                    // encodings are read unchanged.
                    if (response.Headers["Content-Encoding"] != null && response.Headers["Content-Encoding"].ToLower().Contains("gzip"))
                    {//对gzip的返回特殊处理 
                        st = new GZipStream(st, CompressionMode.Decompress);
                    }
                    // The body is always decoded as UTF-8, whatever charset the response declares.
                    StreamReader srSend = new StreamReader(st, encoding);
                    string strSend = srSend.ReadToEnd();
                    srSend.Close();
                    st.Close();
                    return strSend;
                }
            }
            catch
            {
                // Reached on network errors and also on 4xx and 5xx replies, because GetResponse
                // throws a WebException for those.
                return "0#服务器出错！";
            }
        }

        /// <summary>
        /// Same request as Login, but it sends the shared mCookies and leaves the container in
        /// place.
        /// </summary>
        public static string PostData(string pPostUrl, string pPostData)
        {
            try
            {
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(pPostUrl);
                myRequest.CookieContainer = mCookies;
                myRequest.Referer = "www.homeserver.example";
                myRequest.Accept = "Accept:text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                myRequest.Headers["Accept-Language"] = "zh-CN,zh;q=0.";
                myRequest.Headers["Accept-Charset"] = "GBK,utf-8;q=0.7,*;q=0.3";
                myRequest.UserAgent = "User-Agent:Mozilla/5.0 (Windows NT 5.1) AppleWebKit/535.1 (KHTML, like Gecko) Chrome/14.0.835.202 Safari/535.1";
                myRequest.KeepAlive = true;
                myRequest.ContentType = "application/x-www-form-urlencoded";
                myRequest.Method = "POST";
                Encoding encoding = Encoding.UTF8;
                byte[] postData = encoding.GetBytes(pPostData);
                myRequest.ContentLength = postData.Length;
                using (Stream newStreamPOST = myRequest.GetRequestStream())
                    newStreamPOST.Write(postData, 0, postData.Length);
                using (HttpWebResponse response = (HttpWebResponse)myRequest.GetResponse())
                {
                    Stream st = response.GetResponseStream();
                    if (response.Headers["Content-Encoding"] != null && response.Headers["Content-Encoding"].ToLower().Contains("gzip"))
                    {//对gzip的返回特殊处理 
                        st = new GZipStream(st, CompressionMode.Decompress);
                    }
                    StreamReader srSend = new StreamReader(st, encoding);
                    string strSend = srSend.ReadToEnd();
                    srSend.Close();
                    st.Close();
                    return strSend;
                }
            }
            catch
            {
                return "0#服务器出错！";
            }
        }

        /// <summary>
        /// Splits on every '#'. For example, "1#ok#42" gives ["1","ok","42"], a body without '#'
        /// gives one element, and the error fallback gives two elements with "0" first.
        /// </summary>
        public static string[] PostServerData(string pPostUrl, string pPostData)
        {
            return PostData(pPostUrl, pPostData).Split('#');
        }

        /// <summary>
        /// Sends a plain GET with no cookies or custom headers. The reader detects the encoding,
        /// defaulting to UTF-8, and any exception yields "".
        /// </summary>
        public static string urlGetData(string p_url)
        {
            try
            {
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(p_url);
                myHttpWebRequest.Method = "GET";

                using (HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse())
                {
                    StreamReader myStreamReader = new StreamReader(myHttpWebResponse.GetResponseStream());
                    return myStreamReader.ReadToEnd();
                }
            }
            catch (System.Exception)
            {
                return "";
            }
        }
    }
}

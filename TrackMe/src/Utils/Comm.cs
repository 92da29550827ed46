/*
 * HTTP calls to the tracking server: reading a page, posting a file with form fields, and asking a
 * URL-shortening service for a short link. After RetryErrors failed connections in a row every call
 * fails at once until RetryMillis have passed; Reset clears that. Each method returns false on success
 * and true on error, with the reason in LastError.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Utils
{
    /// <summary>
    /// All state here is static, so the error count, the lock time and LastError are shared by
    /// every caller. SetRetryConfig must give a positive error count before any call can be
    /// refused.
    /// </summary>
    public class Comm
    {
        private const string cShortURLService = "http://tinyurl.com/api-create.php?url=";
        private const int nShortURLTimeout = 15000;

        private static string m_cLastError = "";
        private static int m_nRetryErrors;
        private static int m_nRetryMillis;
        /// <summary>
        /// Failures in a row. It is set back to 0 by every successful ReadPage or UploadFile, and
        /// so also by a GenerateShortURL whose page read succeeds.
        /// </summary>
        private static int m_nErrors;
        /// <summary>
        /// Calls are refused until this time. It is moved forward only once the count reaches the
        /// limit, and Reset puts it back to MinValue.
        /// </summary>
        private static DateTime m_dtRetry = DateTime.MinValue;

        public static string LastError
        {
            get { return m_cLastError; }
        }

        public static void SetRetryConfig(int nErrors, int nMillis)
        {
            m_nRetryErrors = nErrors;
            m_nRetryMillis = nMillis;
        }

        public static void Reset()
        {
            m_nErrors = 0;
            m_dtRetry = DateTime.MinValue;
        }

        private static bool IsLocked()
        {
            // Example with 3 errors and 60000 ms: a third failure at time T locks calls until T
            // plus one minute. After that, the next call connects again. If it fails, the count
            // becomes 4, still at least 3, so the lock starts again at once.
            if (m_nRetryErrors > 0 && m_nErrors >= m_nRetryErrors && DateTime.Now < m_dtRetry)
            {
                m_cLastError = "Connection disabled after " + m_nErrors + " errors until " + m_dtRetry.ToLongTimeString();
                return true;
            }
            return false;
        }

        private static bool Failed(Exception ex)
        {
            m_cLastError = ex.Message;
            // Every failure adds to the count, also those after a lock has expired. That is why a
            // single further failure is enough to lock again.
            m_nErrors++;
            if (m_nRetryErrors > 0 && m_nErrors >= m_nRetryErrors)
                m_dtRetry = DateTime.Now.AddMilliseconds(m_nRetryMillis);
            return true;
        }

        private static string ReadResponse(HttpWebRequest request)
        {
            // The using blocks close the response and its stream even when reading throws. The
            // exception then reaches the caller's catch.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static bool ReadPage(string cURL, int nTimeout, ref string cData)
        {
            if (IsLocked())
                return true;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(cURL);
                request.Timeout = nTimeout;
                cData = ReadResponse(request);
                m_nErrors = 0;
                return false;
            }
            catch (Exception ex)
            {
                return Failed(ex);
            }
        }

        public static bool UploadJPEGFile(string cFile, string cURL, NameValueCollection nvc, int nTimeout, ref string cResponse)
        {
            return UploadFile(cFile, "image/jpeg", cURL, nvc, nTimeout, ref cResponse);
        }

        public static bool UploadBinaryFile(string cFile, string cURL, NameValueCollection nvc, int nTimeout, ref string cResponse)
        {
            return UploadFile(cFile, "application/octet-stream", cURL, nvc, nTimeout, ref cResponse);
        }

        // A multipart/form-data POST of the fields and then the file.
        private static bool UploadFile(string cFile, string cContentType, string cURL, NameValueCollection nvc, int nTimeout, ref string cResponse)
        {
            if (IsLocked())
                return true;

            try
            {
                // The boundary is built from the current tick count in hex, so each upload gets a
                // different one. Field values and file bytes are written as they are, so they must
                // not contain it.
                string cBoundary = "----------" + DateTime.Now.Ticks.ToString("x");
                MemoryStream body = new MemoryStream();
                StringBuilder sb = new StringBuilder();
                foreach (string cKey in nvc.Keys)
                {
                    // Each form field becomes its own part, placed before the file part. The key
                    // and the value are written unescaped.
                    sb.Append("--" + cBoundary + "\r\nContent-Disposition: form-data; name=\"" + cKey + "\"\r\n\r\n" + nvc[cKey] + "\r\n");
                }
                // Backslashes become slashes, so only the file name without its folders is sent,
                // e.g. "a.jpg".
                sb.Append("--" + cBoundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(cFile.Replace('\\', '/')) + "\"\r\n");
                sb.Append("Content-Type: " + cContentType + "\r\n\r\n");
                byte[] aHead = Encoding.UTF8.GetBytes(sb.ToString());
                body.Write(aHead, 0, aHead.Length);
                // The whole file is read into memory. If the file cannot be read, the error goes
                // through Failed and counts like a connection error.
                byte[] aFile = File.ReadAllBytes(cFile);
                body.Write(aFile, 0, aFile.Length);
                byte[] aTail = Encoding.UTF8.GetBytes("\r\n--" + cBoundary + "--\r\n");
                body.Write(aTail, 0, aTail.Length);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(cURL);
                request.Method = "POST";
                request.Timeout = nTimeout;
                request.ContentType = "multipart/form-data; boundary=" + cBoundary;
                // The body is fully built in memory, so its exact length is known before the
                // request stream is opened.
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    body.WriteTo(stream);
                }
                cResponse = ReadResponse(request);
                m_nErrors = 0;
                return false;
            }
            catch (Exception ex)
            {
                return Failed(ex);
            }
        }

        // Asks the shortening service for a short link; on failure the long URL is handed back.
        public static bool GenerateShortURL(string cURL, ref string cShortURL)
        {
            string cData = "";
            // The long URL is escaped so that its own '?', '&' and '=' travel as one query value.
            if (!ReadPage(cShortURLService + Uri.EscapeDataString(cURL), nShortURLTimeout, ref cData))
            {
                cData = cData.Trim();
                // Only an answer that starts with "http" counts as a link. The page read has
                // already reset the error count, but the call still returns true.
                if (cData.StartsWith("http"))
                {
                    cShortURL = cData;
                    return false;
                }
                m_cLastError = "Unexpected answer: " + cData;
            }
            // Every failure hands back the long URL, so the caller can always use cShortURL.
            cShortURL = cURL;
            return true;
        }
    }
}

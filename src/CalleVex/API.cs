/*
 * Wraps a JSON web service. login fetches an API key and user details into static fields shared by
 * every method, Save encrypts the key with Windows DPAPI for the current user and stores it with
 * the other values in application settings, and Load restores them on a later run. Each request
 * after login sends the key as a bearer token. recordStart stores a server recording id that
 * postRecordDataAsync, Pause and Resume then send, so it has to succeed before those calls refer
 * to a recording. The synchronous request methods turn any exception inside their try blocks into
 * a false result.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Codeplex.Data;
using System.Text;
using System.Web.Script.Serialization;
using System.Threading.Tasks;
using Properties = DraviZa_for_Video.Properties;

namespace CalleVex
{
    class API
    {
        /// <summary>
        /// The numeric values are what Pause sends as pausedType through an int cast, so Lunch goes
        /// out as 3.
        /// </summary>
        public enum PauseType { Manual = 1, Auto = 2, Lunch = 3 };

        /// <summary>
        /// Read from settings on every access and joined directly to paths such as "api/login", so
        /// the stored value must end with a slash for the two parts to form one URL.
        /// </summary>
        private static string apiurl { get { return Properties.Settings.Default.apiurl; } }
        /// <summary>
        /// Until Load or login runs, the strings are null and the ints are 0.
        /// </summary>
        private static string _apikey;
        private static string _username;
        private static int _userId;
        private static int _alertMinutes;
        /// <summary>
        /// Set by recordStart and read by postRecordDataAsync, Pause and Resume.
        /// </summary>
        private static int _recordingId;

        /// <summary>
        /// Gets the apikey.
        /// </summary>
        public string apikey
        {
            // An instance property over a static field, so every API instance sees the same key.
            get
            {
               return API._apikey;
            }
        }

        public static void Save()
        {
            // A userId of -1 together with empty strings is how the settings record "not logged
            // in", and Load checks for exactly that.
            if(_apikey != string.Empty && _username != string.Empty && _userId > 0)
            {
                byte[] plainText = Encoding.ASCII.GetBytes(_apikey);
                // CurrentUser scope means only the same Windows account can unprotect the bytes;
                // Base64 turns them into text for a string setting.
                string encryptedApiKeyStr = Convert.ToBase64String(ProtectedData.Protect(plainText, null, DataProtectionScope.CurrentUser));

                Properties.Settings.Default.encryptedApiKey = encryptedApiKeyStr;
                Properties.Settings.Default.username = _username;
                Properties.Settings.Default.userId = _userId;
                Properties.Settings.Default.alertMinutes = _alertMinutes;
            }
            else
            {
                Properties.Settings.Default.encryptedApiKey = "";
                Properties.Settings.Default.username = "";
                Properties.Settings.Default.userId = -1;
                Properties.Settings.Default.alertMinutes = -1;
            }
            // Runs in both branches, so clearing is persisted as well as saving.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// settings.xmlデータをロード
        /// </summary>
        public static void Load()
        {
            string encryptedApiKeyStr = Properties.Settings.Default.encryptedApiKey;
            // alertMinutes is not checked here and is restored as stored.
            if((encryptedApiKeyStr != string.Empty)
                && (Properties.Settings.Default.username != string.Empty)
                && (Properties.Settings.Default.userId != -1))
            {
                byte[] encryptedData = Convert.FromBase64String(encryptedApiKeyStr);
                // Data protected under another Windows account cannot be unprotected; this throws
                // to the caller because Load has no catch.
                byte[] plainText = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser);

                _apikey = Encoding.ASCII.GetString(plainText);
                _username = Properties.Settings.Default.username;
                _userId = Properties.Settings.Default.userId;
                _alertMinutes = Properties.Settings.Default.alertMinutes;
            }
            else
            {
                // The same empty values Save writes when clearing, so check returns false at once
                // after this.
                _apikey = "";
                _username = "";
                _userId = -1;
                _alertMinutes = -1;
            }


        }

        /// <summary>
        /// ログイン
        /// </summary>
        /// <param name="_email">ログインするユーザーのメールアドレス</param>
        /// <param name="_password">ログインするユーザーのパスワード</param>
        /// <returns>成功すればtrue</returns>
        public static bool login(string _email, string _password)
        {

            // login only fills the static fields; the caller has to call Save to keep them across
            // runs.
            string url = apiurl + "api/login";
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
            webrequest.ContentType = "application/json";
            webrequest.Method = "POST";

            try
            {
                // The body must be written and its stream closed before GetResponse is called, so the
                // using block ends first. Opening the stream connects, so it is inside the try.
                using (var streamWriter = new StreamWriter(webrequest.GetRequestStream()))
                {
                    var serializer = new JavaScriptSerializer();
                    string json = serializer.Serialize(new { email = _email, password = _password });
                    streamWriter.Write(json);
                }

                // HttpWebRequest throws WebException for error status codes, so a rejected login
                // ends in the catch and returns false.
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();
                var response = DynamicJson.Parse(new StreamReader(webresponse.GetResponseStream()).ReadToEnd());
                // The fields are assigned one at a time; if a later assignment throws, the earlier
                // ones keep their new values even though the method returns false.
                _apikey = response.apiKey;
                _username = response.name;
                _userId = response.userId;
                _alertMinutes = response.alertMinutes;
                return true;
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// API keyの存在・正当性チェック
        /// </summary>
        /// <returns></returns>
        public static bool check()
        {

            string url = apiurl + "api/_check";
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
            webrequest.Method = "GET";
            webrequest.Headers.Add("Authorization:Bearer " + _apikey);
            // An empty key returns false without contacting the server.
            if (_apikey == "") return false;
            try
            {
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();
                var response = DynamicJson.Parse(new StreamReader(webresponse.GetResponseStream()).ReadToEnd());
                // The response's status value becomes the method's result.
                return response.status;
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public static bool logout()
        {
            string url = apiurl + "api/logout";
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
            webrequest.Method = "GET";
            webrequest.Headers.Add("Authorization:Bearer " + _apikey);

            // The stored login is erased before the request is sent, so it is gone even when the
            // server call fails; the static fields are left as they are.
            Properties.Settings.Default.encryptedApiKey = "";
            Properties.Settings.Default.username = "";
            Properties.Settings.Default.userId = -1;
            Properties.Settings.Default.alertMinutes = -1;
            Properties.Settings.Default.Save();

            try
            {
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();
                var response = DynamicJson.Parse(new StreamReader(webresponse.GetResponseStream()).ReadToEnd());
                return response.status;
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public static bool recordStart(double _lat, double _lng)
        {
            string url = apiurl + "api/recognize/start";
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
            webrequest.ContentType = "application/json";
            webrequest.Method = "POST";
            webrequest.Headers.Add("Authorization:Bearer " + _apikey);

            try
            {
                using (var streamWriter = new StreamWriter(webrequest.GetRequestStream()))
                {
                    var serializer = new JavaScriptSerializer();
                    // dt is whole seconds since the Unix epoch, from unixNow.
                    string json = serializer.Serialize(new { dt = unixNow() });
                    streamWriter.Write(json);
                }

                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();
                var response = DynamicJson.Parse(new StreamReader(webresponse.GetResponseStream()).ReadToEnd());
                // The id is kept only in memory, so a restarted program has none until recordStart
                // succeeds again.
                _recordingId = response.recordingId;
                return true;
            }
            catch (System.Exception)
            {
            }
            
            return false;
        }

        /// <summary>
        /// Returns the pending request without awaiting it, and the caller awaits the task. The
        /// file is opened before the method returns, so a missing file throws straight to the
        /// caller rather than through the task.
        /// </summary>
        public static Task<HttpResponseMessage> postRecordDataAsync(string audioFile, double _lat, double _lng, bool hasNext)
        {
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + _apikey);

            MultipartFormDataContent form = new MultipartFormDataContent();
            // The form carries hasNext as the text "true" or "false" and dt as epoch seconds.
            form.Add(new StringContent(hasNext ? "true" : "false"), "hasNext");
            form.Add(new StringContent(unixNow().ToString()), "dt");

            var fileStream = System.IO.File.OpenRead(audioFile);
            var streamContent = new StreamContent(fileStream);
            streamContent.Headers.ContentType = new MediaTypeHeaderValue("audio/mp3");
            // The part is always named audio.mp3 with type audio/mp3, whatever the path of the
            // source file.
            form.Add(streamContent, "audio", "audio.mp3");

            // The recording id is appended to the path, so id 42 posts to api/recognize/async/42.
            return httpClient.PostAsync(apiurl + "api/recognize/async/" + _recordingId, form);
        }

        /// <summary>
        /// デバイスを一時停止
        /// </summary>
        /// <returns></returns>
        public static bool Pause(double _lat, double _lng, PauseType type = PauseType.Manual)
        {
            string url = apiurl + "api/recognize/pause";
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
            webrequest.Headers.Add("Authorization:Bearer " + _apikey);
            webrequest.ContentType = "application/json";
            webrequest.Method = "POST";

            try
            {
                using (var streamWriter = new StreamWriter(webrequest.GetRequestStream()))
                {

                    var serializer = new JavaScriptSerializer();
                    // For example a Lunch pause sends recordingId, pausedType 3 and the current
                    // epoch seconds.
                    string json = serializer.Serialize(new
                    {
                        recordingId = _recordingId,
                        pausedType = (int)type,
                        dt = unixNow(),
                    });

                    streamWriter.Write(json);
                }
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();
                // Closing the unread response frees its connection for the next call.
                webresponse.Close();
            }
            catch (System.Exception)
            {
                // Any failure, an error status included, gives false; a successful response body
                // is never read.
                return false;
            }
            return true;
        }

        /// <summary>
        /// デバイスの一時停止を解除
        /// </summary>
        /// <returns></returns>
        public static bool Resume(double _lat, double _lng)
        {
            // Same request shape as Pause but without pausedType.
            string url = apiurl + "api/recognize/resume";
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
            webrequest.Headers.Add("Authorization:Bearer " + _apikey);
            webrequest.ContentType = "application/json";
            webrequest.Method = "POST";

            try
            {
                using (var streamWriter = new StreamWriter(webrequest.GetRequestStream()))
                {

                    var serializer = new JavaScriptSerializer();
                    string json = serializer.Serialize(new
                    {
                        recordingId = _recordingId,
                        dt = unixNow(),
                    });

                    streamWriter.Write(json);
                }
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();
                // Closing the unread response frees its connection for the next call.
                webresponse.Close();
            }

            catch (System.Exception)
            {
                // As in Pause, only whether the request completed without an exception decides the
                // result.
                return false;
            }
            return true;
        }

        public static long unixNow()
        {
            DateTimeOffset EpochBase = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            // Subtracting DateTimeOffset values compares UTC instants, so the local offset does
            // not change the result; integer division drops the fraction, so 1.5 seconds after the
            // epoch (15,000,000 ticks) gives 1.
            return (DateTimeOffset.Now - EpochBase).Ticks / TimeSpan.TicksPerSecond;
        }

    }
}

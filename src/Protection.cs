/*
 * Handles licensing through one static Protection instance, which Init or InitGalrerenAuth
 * creates; Instance throws until one of them has run. InitGalrerenAuth and RefreshToken fetch a
 * bearer token from a local HTTP endpoint and store it for GetApiToken. Init instead posts the
 * application name, a device id and the entry assembly's version parts to the license service and
 * maps the reply onto ProtectionStatus. Failures surface as ProtectionException, which carries the
 * server's error body. Every HTTP call blocks the caller until it completes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;
using DeviceId;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;

namespace Galreren
{
    public class ProtectionException : System.Exception
    {
        public class ExceptionDetails
        {
            [JsonPropertyName("expiration")]
            public DateTime Expiration { get; set; }
            [JsonPropertyName("version")]
            public String Version { get; set; }
        }
        /// <summary>
        /// Mirrors the JSON error body of a failed verify reply. It has no parameterless
        /// constructor, so System.Text.Json passes the message value through the constructor and
        /// sets the other values through the setters.
        /// </summary>
        public class ExceptionData
        {
            public ExceptionData(String message)
            {
                this.Message = message;
            }
            [JsonPropertyName("statusCode")]
            public int StatusCode { get; set; }
            [JsonPropertyName("error")]
            public String Error { get; set; }
            [JsonPropertyName("message")]
            public String Message { get; set; }
            [JsonPropertyName("details")]
            public ExceptionDetails Details { get; set; }
        }
        protected ExceptionData _data;
        public ExceptionData Details
        {
            get { return _data; }
        }
        /// <summary>
        /// The base message comes from data.Message, so data must not be null.
        /// </summary>
        public ProtectionException(ExceptionData data) : base(data.Message)
        {
            this._data = data;
        }
    }
    public class Protection
    {
        public const string SERVICEURL = "https://licenses.vendor.example";
        public enum ProtectionStatus
        {
            Ok,
            Error,
            UnknownApplication,
            PendingActivation,
            NotEnabled,
            Suspended,
            Expired,
            InvalidVersion,
            Banned,
            InvalidLicensekey
        }
        /// <summary>
        /// Every Init or InitGalrerenAuth call replaces this, and the static token helpers act on
        /// whichever instance was created last.
        /// </summary>
        private static Protection? _instance = null;
        /// <summary>
        /// Throws NullReferenceException, rather than returning null, when neither init method has
        /// run.
        /// </summary>
        public static Protection Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new NullReferenceException("Null Instance. Ensure to call Init before.");
                }
                return _instance;
            }
        }
        private readonly string _app_name;
        private Protection(string app_name)
        {
            this._app_name = app_name;
        }
        /// <summary>
        /// _status keeps its default, Ok, until Check assigns it, so an instance made by
        /// InitGalrerenAuth reports CanRun as true.
        /// </summary>
        private ProtectionStatus _status;
        public bool CanRun
        {
            get
            {
                return _status == ProtectionStatus.Ok;
            }
        }
        public ProtectionStatus Status
        {
            get => _status;
        }
        /// <summary>
        /// Holds the error body from the last non-OK verify reply. Init throws with it, or with a
        /// "No info." message when it is null.
        /// </summary>
        private ProtectionException.ExceptionData _errorInfo;
        public class LicenseKey
        {
            [JsonPropertyName("id")]
            public int Id { get; set; }
            [JsonPropertyName("licensekey")]
            public String Key { get; set; }
            [JsonPropertyName("app")]
            public int App { get; set; }
            [JsonPropertyName("seats")]
            public int Seats { get; set; }
        }
        /// <summary>
        /// Body of a successful verify reply. The "licensekey" key fills the integer LicenseKeyId,
        /// while the nested LicenseKey object has no name attribute; because no serializer options
        /// are passed, it binds only to a key spelled exactly "LicenseKey".
        /// </summary>
        public class LicenseActivation
        {
            [JsonPropertyName("id")]
            public int Id { get; set; }
            [JsonPropertyName("licensekey")]
            public int LicenseKeyId { get; set; }
            [JsonPropertyName("deviceid")]
            public string DeviceId { get; set; }
            [JsonPropertyName("date")]
            public DateTime Date { get; set; }
            public LicenseKey LicenseKey { get; set; }
        }

        private LicenseActivation _activation;

        /// <summary>
        /// Null unless a verify reply was parsed and that reply included the nested license key
        /// object.
        /// </summary>
        public string Serial
        {
            get
            {
                if (_activation != null)
                {
                    if (_activation.LicenseKey != null)
                    {
                        return _activation.LicenseKey.Key;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// The instance is stored before the check, so Instance is set even when this throws. A
        /// failed check throws the server's error data, or a generic "No info." message when there
        /// is none.
        /// </summary>
        public static void Init(string app_name)
        {
            _instance = new Protection(app_name);
            if (!_instance.Check())
            {
                if (_instance._errorInfo == null)
                {
                    throw new ProtectionException(new ProtectionException.ExceptionData("No info."));
                }
                else
                {
                    throw new ProtectionException(_instance._errorInfo);
                }
            }
        }

        /// <summary>
        /// Replaces the instance without any license check and stores the token that the local
        /// endpoint serves. Any failure, including an empty reply or a refused connection, is
        /// rethrown as ProtectionException carrying the original message.
        /// </summary>
        public static void InitGalrerenAuth(string app_name)
        {
            _instance = new Protection(app_name);
            using (var client = new HttpClient())
            {
                try
                {
                    var url = "http://localhost:3888/api-token";
                    // Blocks on both the request and the body read. The body is taken as the token
                    // whatever the HTTP status code is.
                    var apiToken = client.GetAsync(url).Result.Content.ReadAsStringAsync().Result;

                    if (string.IsNullOrEmpty(apiToken))
                    {
                        throw new ProtectionException(new ProtectionException.ExceptionData("No info."));
                    }
                    else
                    {
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiToken);
                        _instance._oauthToken = apiToken;
                        return;
                    }
                }
                catch (Exception e)
                {
                    throw new ProtectionException(new ProtectionException.ExceptionData(e.Message));
                }
            }
        }

        /// <summary>
        /// Fetches a token the same way and overwrites the stored one on the last-created instance.
        /// Only a null reply is rejected, so an empty body is stored. If no instance exists, the
        /// store fails and surfaces as ProtectionException.
        /// </summary>
        public static void RefreshToken()
        {
            using (var client = new HttpClient())
            {
                try
                {
                    var url = "http://localhost:3888/api-token";
                    var apiToken = client.GetAsync(url).Result.Content.ReadAsStringAsync().Result;
                    if (apiToken == null)
                    {
                        throw new ProtectionException(new ProtectionException.ExceptionData("No info."));
                    }
                    else
                    {
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiToken);
                        _instance._oauthToken = apiToken;
                        return;
                    }
                }
                catch (Exception e)
                {
                    throw new ProtectionException(new ProtectionException.ExceptionData(e.Message));
                }
            }
        }

        /// <summary>
        /// Returns the token from the last init or refresh. This is an empty string for an instance
        /// made by Init, and it throws NullReferenceException when no instance exists.
        /// </summary>
        public static string GetApiToken()
        {
            return _instance._oauthToken;
        }

        public static string NotAllowedMessage
        {
            get
            {
                return "Sorry. You are not allowed to use this program.";
            }
        }

        private string _oauthToken = string.Empty;

        /// <summary>
        /// Combines the machine name and the MAC address through DeviceIdBuilder into the string
        /// that Check sends as deviceid.
        /// </summary>
        public static string GetDeviceId()
        {
            var builder = new DeviceIdBuilder();
            builder
   .AddMachineName()
   .AddMacAddress(true, true);
            return builder.ToString();
        }
        /// <summary>
        /// Returns true and sets Ok only for a 200 reply whose body is non-empty and parses as
        /// LicenseActivation. A 200 reply with an empty body, a body that cannot be parsed, or any
        /// exception gives false with Error.
        /// </summary>
        private bool Check()
        {
            try
            {
                var deviceid = GetDeviceId();
                var querystring = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("application", this._app_name),
                new KeyValuePair<string, string>("deviceid", deviceid)
                };

                //get version of the current assembly
                var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    var assemblyName = entryAssembly.GetName();
                    if (assemblyName != null)
                    {
                        var version = assemblyName.Version;
                        if (version != null)
                        {
                            var versionString = version.ToString();
                            var versionParts = versionString.Split('.');
                            for (var i = 0; i < versionParts.Length; i++)
                            {
                                querystring.Add(new KeyValuePair<string, string>("version", versionParts[i]));
                            }
                        }
                    }
                }

                using (var client = new HttpClient())
                {
                    var url = string.Format("{0}/api/license/verify", SERVICEURL);
                    var content = new FormUrlEncodedContent(querystring);
                    // The post runs on the thread pool before the wait, so the blocking wait does
                    // not depend on the calling thread's synchronization context.
                    var task = System.Threading.Tasks.Task.Run(() => client.PostAsync(url, content));
                    task.Wait();
                    var strContent = ContentToString(task.Result.Content);
                    if (task.Result.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        if (strContent != string.Empty)
                        {
                            try
                            {
                                _activation = JsonSerializer.Deserialize<LicenseActivation>(strContent);
                            }
                            catch (Exception e)
                            {
                                _status = ProtectionStatus.Error;
                                return false;
                            }
                            _status = ProtectionStatus.Ok;
                            return true;
                        }
                    }
                    else
                    {
                        // The error body is parsed before any status mapping. An empty or non-JSON
                        // body therefore gives Error whatever the status code is.
                        try
                        {
                            _errorInfo = JsonSerializer.Deserialize<ProtectionException.ExceptionData>(strContent);
                        }
                        catch (Exception e)
                        {
                            _status = ProtectionStatus.Error;
                            return false;
                        }
                        // A 404 gives NotEnabled. A 403 gives Expired, Suspended or InvalidVersion
                        // by its message, and a 400 gives InvalidLicensekey or Error. Other
                        // statuses, and a 403 with an unmatched message, leave _status unchanged
                        // (Ok on a fresh instance), while the method still returns false.
                        if (task.Result.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            _status = ProtectionStatus.NotEnabled;
                        }
                        else if (task.Result.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            if (_errorInfo != null)
                            {
                                // These comparisons are exact and case-sensitive, so the service's
                                // message must match character for character.
                                if (_errorInfo.Message == "License key expired")
                                {
                                    _status = ProtectionStatus.Expired;
                                }
                                else if (_errorInfo.Message == "Activation suspended")
                                {
                                    _status = ProtectionStatus.Suspended;
                                }
                                else if (_errorInfo.Message == "Invalid version")
                                {
                                    _status = ProtectionStatus.InvalidVersion;
                                }
                            }
                            else
                            {
                                _status = ProtectionStatus.Error;
                            }
                        }
                        else if (task.Result.StatusCode == HttpStatusCode.BadRequest)
                        {
                            if (_errorInfo != null)
                            {
                                if (_errorInfo.Message == "Invalid license key")
                                {
                                    _status = ProtectionStatus.InvalidLicensekey;
                                }
                                else
                                {
                                    _status = ProtectionStatus.Error;
                                }
                            }
                            else
                            {
                                _status = ProtectionStatus.Error;
                            }
                        }
                        return false;
                    }
                    _status = ProtectionStatus.Error;
                    return false;
                }
            }
            catch (WebException)
            {
                _status = ProtectionStatus.Error;
                return false;
            }
            catch (Exception)
            {
                _status = ProtectionStatus.Error;
                return false;
            }
        }
        /// <summary>
        /// Posts the serial to the validate endpoint and returns true only for a 200 reply. Any
        /// exception, including a network failure, returns false. It changes neither _status nor
        /// _activation.
        /// </summary>
        public bool ValidateSerial(string serial)
        {
            try
            {
                var querystring = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("licensekey", serial)
                };
                using (var client = new HttpClient())
                {
                    var url = string.Format("{0}/api/licensekey/validate", SERVICEURL);
                    var content = new FormUrlEncodedContent(querystring);
                    var task = System.Threading.Tasks.Task.Run(() => client.PostAsync(url, content));
                    task.Wait();
                    if (task.Result.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var content_str = ContentToString(task.Result.Content);
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Runs the read on the thread pool and waits for it. Failures arrive wrapped in
        /// AggregateException, which the callers' general catch blocks handle.
        /// </summary>
        private String ContentToString(HttpContent content)
        {
            var task = System.Threading.Tasks.Task.Run(() => content.ReadAsStringAsync());
            task.Wait();
            return task.Result;
        }
    }
}

/*
 * Keeps one sign-in session shared by every instance through static fields: the method used, the
 * access token, the active organizations, the selected organization and its plan limits. A solve
 * performs an explicit sign-in from the Email and Password inputs when the protected _run flag is
 * set. Otherwise it restores a session silently from the Galreren token or a stored access token.
 * Both routes run under one lock and end in LoadAccount, which loads the organizations and then
 * the plan limits; a failure clears the in-memory state. Registered callbacks run after each
 * successful sign-in and after each organization change.
 */
using Galreren;
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using GlassHopper.Definitions.Apps.Users;
using GlassHopper.Helpers;
using Grasshopper.Kernel;
using Newtonsoft.Json;

namespace GlassHopper.Components
{
    /// <summary>
    /// Signs in to the GlassHopper web services, with the desktop app's token (GALREREN) or an account (email and password),
    /// and keeps the session, the user's organisations and the plan limits for the other components.
    /// </summary>
    public abstract class AuthComponentBase : GH_Component
    {
        public delegate void OnAuthCallback();

        public enum AuthMethods
        {
            NONE,
            GALREREN,
            ACCOUNT
        }

        private const string AccessTokenKey = "AccessToken";
        private const string RefreshTokenKey = "RefreshToken";
        private const string OrganizationKey = "OrganizationId";

        /// <summary>
        /// A delegate can be added more than once and then runs once per registration.
        /// </summary>
        private static readonly List<OnAuthCallback> _callbacks = new List<OnAuthCallback>();
        /// <summary>
        /// Serializes explicit and silent sign-ins so two solves never write the session fields at
        /// the same time; a silent attempt waits for a running sign-in and then sees its result.
        /// </summary>
        private static readonly object _signInLock = new object();
        private static AuthMethods _authMethod = AuthMethods.NONE;
        /// <summary>
        /// Set by ClearGalrerenAuthData so the silent path skips the Galreren token; only an
        /// explicit Galreren sign-in resets it.
        /// </summary>
        private static bool _galrerenSignedOut;
        private static string _accessToken;
        private static List<OrganizationDto> _organizations = new List<OrganizationDto>();
        /// <summary>
        /// Guid.Empty when there is no session or the user has no active organization.
        /// </summary>
        private static Guid _organizationId;
        private static PlanLimitsDto _plansLimits;

        protected bool _run;

        protected AuthComponentBase() : base("Auth", "A", "Authenticate to the GlassHopper web services: with email and password, or with the desktop app when they are empty", "GlassHopper", GlassHopperLoader.CATEGORY_NAMES[(int)GlassHopperLoader.CATEGORY_KEYS.STARTUP])
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Email", "E", "Account email (empty: the desktop app's sign-in)", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager.AddTextParameter("Password", "P", "Account password", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Result", "R", "Authentication result", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string email = null;
            string password = null;
            DA.GetData(0, ref email);
            DA.GetData(1, ref password);

            if (_run)
            {
                // The flag is reset before signing in, so a failed sign-in is not repeated; the
                // next solve takes the silent path.
                _run = false;
                try
                {
                    SignIn(email, password);
                    InvokeCallbacks();
                }
                catch (Exception e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                }
            }
            else
            {
                TryAuthenticate();
            }

            // Written on every solve, even after an error: "Authenticated (ACCOUNT), organization:
            // " followed by the selected name (empty when none matches), or "Not authenticated".
            DA.SetData(0, IsAuthenticated() ? $"Authenticated ({_authMethod}), organization: {GetUserOrganizationName()}" : "Not authenticated");
        }

        protected override System.Drawing.Bitmap Icon => Resources.Resources.AuthIcon;

        private static void SignIn(string email, string password)
        {
            lock (_signInLock)
            {
                SignInLocked(email, password);
            }
        }

        private static void SignInLocked(string email, string password)
        {
            // An empty email chooses the Galreren route. Its token is read later through
            // GetAccessToken, so only the method is recorded here.
            if (string.IsNullOrEmpty(email))
            {
                Protection.InitGalrerenAuth("GlassHopper");
                _galrerenSignedOut = false;
                _authMethod = AuthMethods.GALREREN;
            }
            else
            {
                // A null password is sent as an empty string. The request and the response read
                // block on their async calls, so the solve waits for the server.
                var body = JsonConvert.SerializeObject(new LoginUserRequest { Email = email, Password = password ?? "" });
                var response = HttpClientFactory.PostAsync(GlassHopperLoader.AppsApiServerUri, $"{GlassHopperLoader.AppsApiPath}auth/login", body, false, true).GetAwaiter().GetResult();
                var login = JsonConvert.DeserializeObject<LoginResponseDto>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                if (login == null || !login.IsSuccess)
                {
                    ClearAuthAccount();
                    // The server's error message is preferred; when the body yields no object, the
                    // status code is shown, e.g. "Login failed, error 401."
                    throw new Exception(login?.ErrorMessage ?? $"Login failed, error {(int)response.StatusCode}.");
                }
                _accessToken = login.AccessToken;
                _authMethod = AuthMethods.ACCOUNT;
                // The access token is stored so a later TryAuthenticate can restore the session
                // without the password.
                SecureStorage.Set(AccessTokenKey, login.AccessToken);
                SecureStorage.Set(RefreshTokenKey, login.RefreshToken);
            }
            // Runs for both routes; a refused organization request rolls back to no session and is
            // reported as an error.
            if (!LoadAccount())
            {
                ClearAuthAccount();
                throw new Exception("Unable to read the user's organizations.");
            }
        }

        /// <summary>
        /// Reads the user's organisations and the plan limits of the selected one; false when the token is refused.
        /// </summary>
        private static bool LoadAccount()
        {
            var response = HttpClientFactory.GetAsync(GlassHopperLoader.AppsApiServerUri, $"{GlassHopperLoader.AppsApiPath}users/me/organizations", true, true).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
                return false;
            var userOrganizations = JsonConvert.DeserializeObject<List<UserOrganizationDto>>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            // Only active memberships count; e.g. three memberships with one inactive leave two
            // organizations.
            _organizations = userOrganizations.Where(o => o.IsActive).Select(o => o.Organization).ToList();
            Guid.TryParse(SecureStorage.Get(OrganizationKey), out var stored);
            // The stored choice is kept only while it is still among the active organizations;
            // otherwise the first one is taken, or Guid.Empty when there are none. An unparsable
            // stored value parses as Guid.Empty.
            _organizationId = _organizations.Any(o => o.Id == stored) ? stored : _organizations.FirstOrDefault()?.Id ?? Guid.Empty;
            LoadPlansLimits();
            return true;
        }

        private static void LoadPlansLimits()
        {
            // The Galreren route uses a default-constructed PlanLimitsDto without asking the
            // server.
            if (_authMethod == AuthMethods.GALREREN)
            {
                _plansLimits = new PlanLimitsDto();
                return;
            }
            var response = HttpClientFactory.GetAsync(GlassHopperLoader.AppsApiServerUri, $"{GlassHopperLoader.AppsApiPath}organization/{_organizationId}/plan-limits", true, true).GetAwaiter().GetResult();
            // A refused request leaves the limits null while the session stays signed in.
            _plansLimits = response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<PlanLimitsDto>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()) : null;
        }

        private static string GetGalrerenToken()
        {
            try
            {
                return Protection.GetApiToken();
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException here counts as having no Galreren token, so
                // IsAuthenticated returns false instead of throwing.
                return null;
            }
        }

        internal static string GetAccessToken()
        {
            // Galreren's token is read anew on each call; the account token is the one held in
            // memory.
            switch (_authMethod)
            {
                case AuthMethods.GALREREN: return GetGalrerenToken();
                case AuthMethods.ACCOUNT: return _accessToken;
                default: return null;
            }
        }

        public static void RegisterCallback(OnAuthCallback callback)
        {
            lock (_callbacks)
            {
                _callbacks.Add(callback);
            }
        }

        public static void UnregisterCallback(OnAuthCallback callback)
        {
            lock (_callbacks)
            {
                _callbacks.Remove(callback);
            }
        }

        /// <summary>
        /// Runs the registered callbacks when signed in.
        /// </summary>
        public static void InvokeCallbacks()
        {
            if (!IsAuthenticated())
                return;
            // The list is copied under the lock and the callbacks run outside it, so a callback
            // can register or unregister callbacks without changing the list being iterated.
            OnAuthCallback[] callbacks;
            lock (_callbacks)
            {
                callbacks = _callbacks.ToArray();
            }
            foreach (var callback in callbacks)
                callback();
        }

        /// <summary>
        /// A Galreren session counts only while its token can be read, so it can end without any
        /// call to this class.
        /// </summary>
        public static bool IsAuthenticated() => !string.IsNullOrEmpty(GetAccessToken());

        /// <summary>
        /// Signs in silently with the desktop app's token or the session kept from an earlier sign-in;
        /// waits for a sign-in that another thread is completing.
        /// </summary>
        public static bool TryAuthenticate()
        {
            lock (_signInLock)
            {
                if (IsAuthenticated())
                    return true;
                if (!TryAuthenticateLocked())
                    return false;
            }
            InvokeCallbacks(); // as after the button: the plan limits of this sign-in, not the ones saved in the file
            return true;
        }

        private static bool TryAuthenticateLocked()
        {
            try
            {
                // The Galreren token is preferred over a stored account token unless
                // ClearGalrerenAuthData was called.
                if (!_galrerenSignedOut && !string.IsNullOrEmpty(GetGalrerenToken()))
                    _authMethod = AuthMethods.GALREREN;
                else if (SecureStorage.Get(AccessTokenKey) is string token && token.Length > 0)
                {
                    _accessToken = token;
                    _authMethod = AuthMethods.ACCOUNT;
                }
                else
                    return false;
                if (LoadAccount())
                    return true;
            }
            catch (Exception)
            {
            }
            // Reached after a refused token or after any exception from the try, which is
            // swallowed so the silent path only returns false.
            ClearAuthAccount();
            return false;
        }

        public static AuthMethods GetAuthMethod() => _authMethod;

        public static List<OrganizationDto> GetOrganizations() => _organizations;

        public static Guid GetUserOrganizationId() => _organizationId;

        public static string GetUserOrganizationName() => _organizations.FirstOrDefault(o => o.Id == _organizationId)?.CompanyName ?? "";

        /// <summary>
        /// The id is not checked against the organization list. It is stored for later sessions,
        /// then the plan limits are reloaded for it and the callbacks run.
        /// </summary>
        public static void SetUserOrganizationId(Guid organizationId)
        {
            _organizationId = organizationId;
            SecureStorage.Set(OrganizationKey, organizationId.ToString());
            LoadPlansLimits();
            InvokeCallbacks();
        }

        public static PlanLimitsDto GetPlansLimits() => _plansLimits;

        /// <summary>
        /// Stops using the desktop app's token until the next sign-in.
        /// </summary>
        public static void ClearGalrerenAuthData()
        {
            _galrerenSignedOut = true;
        }

        /// <summary>
        /// Forgets the refresh token kept for the web sign-in.
        /// </summary>
        public static void ClearGoogleAuthData()
        {
            // Removes only the stored refresh token; the access token and the in-memory session
            // stay as they are.
            SecureStorage.Set(RefreshTokenKey, null);
        }

        /// <summary>
        /// Resets only the in-memory session; the tokens in SecureStorage stay, so TryAuthenticate
        /// can restore an account session later.
        /// </summary>
        public static void ClearAuthAccount()
        {
            _authMethod = AuthMethods.NONE;
            _accessToken = null;
            _organizations = new List<OrganizationDto>();
            _organizationId = Guid.Empty;
            _plansLimits = null;
        }
    }
}

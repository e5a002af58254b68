using System;
using System.Net.Http;
using System.Threading;
using IdentityModel.OidcClient.Browser;
using SimpleInjector;
using SYSAREN.Mobile.ApiContracts;
using SYSAREN.Mobile.Helpers;
using SYSAREN.Mobile.Persistence;
using SYSAREN.Mobile.Services;
using SYSAREN.Mobile.Views;
using SYSAREN.Mobile.ViewModels;
using SYSAREN.Mobile.ViewModels.Attachments;
using SYSAREN.Mobile.ViewModels.History;
using SYSAREN.Mobile.ViewModels.Profile;
using SYSAREN.Mobile.ViewModels.Shipments;
using Xamarin.Forms;

namespace SYSAREN.Mobile
{
    /// <summary>
    /// Process-wide holder of the SimpleInjector container. Pages and helpers resolve their view
    /// models and services through Instance.
    /// </summary>
    public class AppSingleton
    {
        public Container Container { get; private set; }

        // https://csharpindepth.com/Articles/Singleton#unity
        static AppSingleton()
        {
            // A static constructor runs once, on first access to the type, so Instance and its
            // container are built exactly once per process.
            Instance = new AppSingleton();
        }

        public static AppSingleton Instance { get; }

        private AppSingleton()
        {
            Container = new Container();

            // Registration runs inside the constructor, so any registration or verification error
            // is thrown when Instance is first touched.
            RegisterDependencies();
        }

        private void RegisterDependencies()
        {
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
                {
                    // By default, the request to a local API fails because the 'localhost' cert is rejected.
                    // Allow the localhost cert only when the API itself is called on 'localhost'.
                    var isLocsysaRenopmentApi = Configuration.UriBase.StartsWith("https://localhost")
                                                // "Certificate Issuer" matches documentation https://docs.microsoft.com/en-us/dotnet/api/system.net.http.httpclienthandler.servercertificatecustomvalidationcallback?view=netcore-3.1
                                                && cert?.Issuer.Equals("CN=localhost") == true;
                    // Both conditions must hold: the API base is localhost and the certificate
                    // issuer is exactly CN=localhost. Anything else falls through to the platform
                    // result.
                    if (isLocsysaRenopmentApi)
                    {
                        return true;
                    }

                    // Return the standard validation from native platform.
                    return errors == System.Net.Security.SslPolicyErrors.None;
                }                          
            };

            // One client is shared by every API client registered below, and the 120 second
            // timeout applies to each request. The API clients also receive UriBase explicitly.
            var httpClient = new HttpClient(handler) { BaseAddress = new Uri(Configuration.UriBase), Timeout = TimeSpan.FromSeconds(120) };
            // Every request sent through the shared client asks for JSON.
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");

            // The delegate always returns the one client built above, so every consumer gets the
            // same handler and headers.
            Container.Register<HttpClient>(() => httpClient, Lifestyle.Singleton);

            // Helpers
            Container.Register<IAppEnvironment, AppEnvironment>(Lifestyle.Singleton);

            // Services
            Container.Register<IAzureBlobStorage, AzureBlobStorage>(Lifestyle.Singleton);
            Container.Register<IAttachmentsService, AttachmentsService>(Lifestyle.Singleton);
            Container.Register<IPageHelpers, PageHelpers>(Lifestyle.Singleton);
            Container.Register<ISecureStorageAccountStore, SecureStorageAccountStore>(Lifestyle.Singleton);
            Container.Register<IAppLookupLists, AppLookupLists>(Lifestyle.Singleton);
            Container.Register<IAuthenticationServiceFacebook, OAuthServiceFacebook>(Lifestyle.Singleton);
            Container.Register<IOAuthServiceGoogle, OAuthServiceGoogle>(Lifestyle.Singleton);
            Container.Register<IAuthenticationServiceSysaren, OidcServiceSysaren>(Lifestyle.Singleton);
            Container.Register<ISysarenAccountManagementService, SysarenAccountManagementService>(Lifestyle.Singleton);

            // API Clients
            Container.Register<IAttachmentsApiClient>(() => new AttachmentsApiClient(Configuration.UriBase, httpClient), Lifestyle.Singleton);
            Container.Register<IAttachmentTypesApiClient>(() => new AttachmentTypesApiClient(Configuration.UriBase, httpClient), Lifestyle.Singleton);
            Container.Register<IDriverProfileApiClient>(() => new DriverProfileApiClient(Configuration.UriBase, httpClient), Lifestyle.Singleton);
            Container.Register<IGeocodingApiClient>(() => new GeocodingApiClient(Configuration.UriBase, httpClient), Lifestyle.Singleton);
            Container.Register<IIdentityApiClient>(() => new IdentityApiClient(Configuration.UriBase, httpClient), Lifestyle.Singleton);
            Container.Register<IShipmentsApiClient>(() => new ShipmentsApiClient(Configuration.UriBase, httpClient), Lifestyle.Singleton);
            Container.Register<IUsStateApiClient>(() => new UsStateApiClient(Configuration.UriBase, httpClient), Lifestyle.Singleton);
            Container.Register<IEquipmentTypesApiClient>(() => new EquipmentTypesApiClient(Configuration.UriBase, httpClient), Lifestyle.Singleton);
            Container.Register<IEndorsementsApiClient>(() => new EndorsementsApiClient(Configuration.UriBase, httpClient), Lifestyle.Singleton);
            Container.Register<IResidencyStatusApiClient>(() => new ResidencyStatusApiClient(Configuration.UriBase, httpClient), Lifestyle.Singleton);

            // Non-Transient Services
            Container.Register<IBrowser>(() => DependencyService.Get<IBrowser>(), Lifestyle.Singleton);

            // Transient view models

            // Shell Modal ViewModels
            Container.Register<LoginViewModel>(Lifestyle.Transient);
            // Modal view models are transient, so each PushModalAsync starts from a fresh instance
            // with no state from a previous modal.
            Container.Register<ShipmentDetailViewModel>(Lifestyle.Transient);
            Container.Register<HistoryViewModel>(Lifestyle.Transient);
            Container.Register<AttachmentDetailsViewModel>(Lifestyle.Transient);


            // Singleton Shell Main Page ViewModels
            Container.Register<MainPageViewModel>(Lifestyle.Singleton);
            // Tab view models are singletons, so their state survives tab switches and
            // NavigateToMainPage rebuilding the root page.
            Container.Register<ProfilePageModel>(Lifestyle.Singleton);
            Container.Register<AboutViewModel>(Lifestyle.Singleton);
            Container.Register<ShipmentsViewModel>(Lifestyle.Singleton);
            // Transient even though it is listed with the singletons, so each resolve yields a new
            // instance.
            Container.Register<AttachmentsComponentViewModel>(Lifestyle.Transient);

            // Verify resolves every registration once, including IBrowser through
            // DependencyService. Xamarin.Forms must therefore be initialized before Instance is
            // first used. A missing dependency fails here at startup rather than on first
            // navigation.
            Container.Verify();
        }

        /// <summary>
        /// Endpoints and OAuth settings. UriBase also drives the localhost certificate rule above.
        /// </summary>
        public static class Configuration
        {
            public static string AppName => "BelteVex";
            public static string AppWebUrl => "https://product.example/";
            // SYSAREN_URI_BASE, when set, points the app at another server (e.g. one on this machine).
            public static string UriBase => Environment.GetEnvironmentVariable("SYSAREN_URI_BASE") ?? "https://webapi.example/";
            public static string OAuthClientId => $"{UriBase}mobileauth";
            public static string GoogleOAuthRedirectUrlAndroid => "com.beltevex.mobile://";
            public static string GoogleOAuthRedirectUrlIOs => "com.beltevex.mobile:/";

            #region SYSAREN API - Resource Owner Password Grant, OpenId Connect Authorize, and Extension Grant

            /// <summary>
            /// Space-separated OpenID Connect scopes. offline_access requests a refresh token.
            /// </summary>
            public static string SysarenApiScope => "openid profile email offline_access IdentityServerApi";

            /// <summary>
            /// Redirect URL Used in the final step of the Authorization flow to return back to the app via Custom URL scheme. This must match the Callback URL set in registration.
            /// </summary>
            public static string SysarenApiRedirectUrl
            {
                // Had to handle these separately because:
                // Android:  com.beltevex.mobile:// couldn't redirect back
                // ios:      beltevex.auth:/oidccallback couldn't redirect back

                get
                {
                    // Android and iOS use different redirect schemes. Each must match a callback
                    // registered with the identity server.
                    if (Device.RuntimePlatform == Device.Android)
                        return "beltevex.auth:/oidccallback";
                    return "com.beltevex.mobile:/";
                }
            }

            /// <summary>
            /// URL for the Authorization endpoint - Where we should send the Authorization initial request.
            /// </summary>
            public static string SysarenApiAuthorizeUrl => UriBase.TrimEnd('/');

            /// <summary>
            /// URL for the Token endpoint - Where we'd exchange an Autherization code for an Access Token
            /// or exchange our External Account provider (Google) into an Access Token.
            /// </summary>
            public static string SysarenApiExtensionGrantUrl => $"{UriBase}connect/token";

            #endregion

        }
    }
}

/*
 * Creates one shared SimpleInjector container on first use and fills it with the app's
 * registrations: the SQLite store, repositories, services, API clients, endpoints and Android
 * platform services. DI.Instance and DI.Container both create the single DI object lazily, so
 * every caller of DI.Container works with the same container. BuildDI must run before anything is
 * resolved, because SimpleInjector locks a container after its first resolve and later
 * registrations then throw. BuildDI returns early when the container already has registrations, so
 * a second call adds nothing. Registrations without a lifestyle use the container's default
 * lifestyle.
 */
using RaltaBex.Api;
using RaltaBex.Api.Endpoints;
using RaltaBex.Droid;
using RaltaBex.Droid.Interfaces;
using RaltaBex.Droid.Services;
using RaltaBex.Interfaces;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;
using RaltaBex.Services;
using RaltaBex.Store.Models.Posts;
using RaltaBex.Store.Repositories;
using SimpleInjector;

namespace RaltaBex
{
    public class DI
    {
        private static DI _Instance;

        public static DI Instance
        {
            get
            {
                // The first read creates the shared instance; later reads return that same object.
                if (_Instance == null) { _Instance = new DI(); }
                return _Instance;
            }
        }
        public static Container Container
        {
            get
            {
                // This is the same lazy check as Instance, so whichever property is read first
                // creates the single DI.
                if (_Instance == null) { _Instance = new DI(); }
                return _Instance._Container;
            }
        }

        private Container _Container;
        /// <summary>
        /// A DI built directly with new gets its own container, separate from the one that
        /// DI.Container returns.
        /// </summary>
        public DI()
        {
            _Container = new Container();
        }
    }

    public static class DIInjector
    {
        public static void BuildDI()
        {
            var container = DI.Container;

            // Any existing registration means BuildDI already ran, and registering the same
            // service types again would throw.
            if (container.GetCurrentRegistrations() != null && container.GetCurrentRegistrations().Length > 0)
            {
                return;
            }

            #region Store
            // As a singleton, the factory delegate runs on the first resolve of IStore, and every
            // later consumer receives the same store.
            container.Register<IStore>(() =>
            {
                var storeFactory = new RaltaBex.Store.StoreFactory();
                return storeFactory.BuildStore();
            }, Lifestyle.Singleton);
            #endregion

            #region Repositories
            // Only the user repository is a singleton; the other repositories get a new instance
            // per resolve under the default lifestyle.
            container.Register<IUserRepository, UserRepository>(Lifestyle.Singleton);
            container.Register<IHistoryLabelRepository, HistoryLabelRepository>();
            container.Register<INotificationRepository, NotificationRepository>();
            container.Register<IPostRepository, PostRepository>();
            #endregion

            #region Services
            container.Register<IUserService, UserService>();
            container.Register<IPostService, PostService>();
            container.Register<IPostSummaryService, PostSummaryService>();
            #endregion

            #region API
            container.Register<IApiClient, ApiClient>(Lifestyle.Singleton);
            container.Register<IAuthenticatedApiClient, AuthenticatedApiClient>(Lifestyle.Singleton);
            #endregion

            #region Endpoints
            container.Register<IAuthenticatedUser, AuthenticatedUser>(Lifestyle.Singleton);
            container.Register<IProtectedEndpointCaller, ProtectedEndpointCaller>(Lifestyle.Singleton);
            container.Register<IProfileEndpoint, ProfileEndpoint>();
            // The Post endpoint is shared, but the PostSummary endpoint below is registered
            // without a lifestyle.
            container.Register<IModelEndpoint<Post>, GenericAuthenticatedAPIClient<Post>>(Lifestyle.Singleton);
            container.Register<IMediaEndpoint, MediaEndpoint>();
            container.Register<IModelEndpoint<PostSummary>, GenericAuthenticatedAPIClient<PostSummary>>();
            container.Register<IUserEndpoint, UserEndpoint>();
            #endregion

            #region Droid Platform
            container.Register<ISharedAndroidApplication, SharedAndroidApplication>(Lifestyle.Singleton);
            container.Register<INotificationService, NotificationService>(Lifestyle.Singleton);
            #endregion
        }
    }
}

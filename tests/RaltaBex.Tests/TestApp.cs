using System.Runtime.CompilerServices;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;
using RaltaBex.Device;
using RaltaBex.Server;
using RaltaBex.Store.Models.Posts;
using Microsoft.AspNetCore.Builder;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RaltaBex.Tests;

// Starts the backend in-process on a free loopback port and points the app at it; the app's local state lives in a
// temporary folder of this run.
public static class TestApp
{
    /// <summary>
    /// The process id keeps the state of separate runs in separate folders.
    /// </summary>
    public static readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "raltabex-tests-" + Environment.ProcessId);
    /// <summary>
    /// The server starts on the first Reset only and is shared by every test. Tests share static
    /// state, so they run one at a time.
    /// </summary>
    static readonly Lazy<string> apiUrl = new(() => StartServer());

    /// <summary>
    /// Runs before any test, so the app code reads these folders from its first call.
    /// </summary>
    [ModuleInitializer]
    internal static void UseOwnFolders()
    {
        Directory.CreateDirectory(DataDirectory);
        Environment.SetEnvironmentVariable("HOME", DataDirectory);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataDirectory);
        Environment.SetEnvironmentVariable("RALTABEX_DATA", DataDirectory);
        // The avatar path checked in the profile test lies under this "files" folder.
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Directory.CreateDirectory(Path.Combine(DataDirectory, "files")).FullName);
    }

    public static string StartServer(params string[] args)
    {
        // Port 0 lets the system choose a free port. Urls gives the bound address only after
        // StartAsync.
        var app = BackendServer.Build(["--urls", "http://127.0.0.1:0", .. args]);
        app.StartAsync().GetAwaiter().GetResult();
        return app.Urls.First() + "/api/";
    }

    // A fresh app state against the shared server: no stored user, no cached posts, no preferences.
    public static async Task Reset()
    {
        // Reading apiUrl.Value here starts the server the first time.
        ConfigSettings.ApiUrl = apiUrl.Value;
        DIInjector.BuildDI();
        Android.Standin.Host.ResetStorage();
        Plugin.XFInAppBilling.BillingStandIn.Purchases.Clear();
        // After the storage reset, the repositories drop the stored user and the cached posts.
        await DI.Container.GetInstance<IUserRepository>().Logout();
        await DI.Container.GetInstance<IPostRepository>().Truncate();
    }

    // The phone with the app started on it, as a user starts it.
    public static Phone StartPhone()
    {
        var phone = new Phone();
        phone.Start();
        return phone;
    }

    // The phone started for a stored user, past the subscription screen that the first open after a log-in shows.
    public static Phone StartPastSubscription()
    {
        var phone = StartPhone();
        // Fails the test if the plan screen never appears. "Free" then dismisses it.
        Assert.True(phone.Wait("Choose a plan"));
        phone.Tap("Free");
        phone.Tap("SubscriptionBtn");
        return phone;
    }

    public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    /// <summary>
    /// The "N" format gives 32 hex digits, so registrations never collide on the shared server.
    /// </summary>
    public static string NewEmail() => $"user{Guid.NewGuid():N}@devoted.test";

    // Registers a new account and logs it in through the app's own service.
    public static async Task<(string email, string password)> LoggedInUser()
    {
        await Reset();
        var email = NewEmail();
        var users = DI.Container.GetInstance<IUserService>();
        Assert.True(await users.Register(email, email, "Secret12", "Secret12", true));
        Assert.NotNull(await users.Login(email, "Secret12"));
        return (email, "Secret12");
    }

    /// <summary>
    /// The reminder test expects "Content of " plus the title in the notification text.
    /// </summary>
    public static Post NewPost(string category, string title) =>
        new Post { Id = 0, Category = category, Title = title, Content = "Content of " + title };

    // Until disposed, the app's calls go to a local port where nothing listens, as when the backend can't be reached.
    public static IDisposable Offline()
    {
        var api = ConfigSettings.ApiUrl;
        ConfigSettings.ApiUrl = "http://127.0.0.1:9/api/";
        // Dispose puts back the address read here, so nested uses unwind in reverse order.
        return new Online(api);
    }

    sealed class Online(string api) : IDisposable
    {
        public void Dispose() => ConfigSettings.ApiUrl = api;
    }
}

/*
 * Calls the app's IUserService straight from the DI container, with no phone UI, against the
 * backend. Each test starts from TestApp.Reset.
 */
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;

namespace RaltaBex.Tests;

// Accounts through the app's UserService and endpoints against the backend.
public class AccountServiceTests
{
    static IUserService Users => DI.Container.GetInstance<IUserService>();

    [Fact]
    public async Task Reset_password_is_refused_for_an_unknown_address()
    {
        await TestApp.Reset();

        Assert.False(await Users.ResetPassword(TestApp.NewEmail()));
    }

    [Fact]
    public async Task Registering_while_the_server_cannot_be_reached_fails()
    {
        await TestApp.Reset();
        var email = TestApp.NewEmail();
        using (TestApp.Offline())
        {
            // Inside the Offline block the server cannot be reached, and Register reports false
            // instead of throwing.
            Assert.False(await Users.Register(email, email, "Secret12", "Secret12", true));
        }
    }

    [Fact]
    public async Task An_expired_access_token_is_renewed_with_the_refresh_token()
    {
        await TestApp.Reset();
        // A second server with one-second tokens is started and the app pointed at it; the finally
        // block resets even when an assertion fails.
        ConfigSettings.ApiUrl = TestApp.StartServer("--TokenLifetimeSeconds=1");
        try
        {
            var email = TestApp.NewEmail();
            await Users.Register(email, email, "Secret12", "Secret12", true);
            var first = await Users.Login(email, "Secret12");
            // 1.5 s passes the 1 s lifetime, so the token from Login has expired by the next call.
            await Task.Delay(1500);

            var fromServer = await Users.GetUserFromServer();

            var stored = await DI.Container.GetInstance<IUserRepository>().CurrentUser();
            Assert.Equal(email, fromServer.Email);
            // GetUserFromServer had to renew both tokens and store them, so the stored pair
            // differs from the one Login returned.
            Assert.NotEqual(first.Token, stored.Token);
            Assert.NotEqual(first.RefreshToken, stored.RefreshToken);
        }
        finally
        {
            await TestApp.Reset();
        }
    }
}

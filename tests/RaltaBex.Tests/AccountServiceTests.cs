using RaltaBex.Exceptions;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;

namespace RaltaBex.Tests;

// Accounts through the app's UserService and endpoints against the backend.
public class AccountServiceTests
{
    static IUserService Users => DI.Container.GetInstance<IUserService>();

    [Fact]
    public async Task Register_then_log_in_stores_the_user_with_its_tokens()
    {
        await TestApp.Reset();
        var email = TestApp.NewEmail();

        Assert.True(await Users.Register(email, email, "Secret12", "Secret12", true));
        var user = await Users.Login(email, "Secret12");

        var stored = await Users.CurrentUser();
        Assert.Equal(email, stored.Email);
        Assert.Equal(user.Id, stored.Id);
        Assert.False(string.IsNullOrEmpty(stored.Token));
        Assert.False(string.IsNullOrEmpty(stored.RefreshToken));
    }

    [Fact]
    public async Task Log_in_with_a_wrong_password_is_refused()
    {
        var (email, _) = await TestApp.LoggedInUser();
        await Users.Logout();

        await Assert.ThrowsAsync<IncorrectLogin>(() => Users.Login(email, "wrong-password"));
        Assert.Null(await Users.CurrentUser());
    }

    [Fact]
    public async Task Registration_mistakes_map_to_their_exceptions()
    {
        var (email, _) = await TestApp.LoggedInUser();

        await Assert.ThrowsAsync<EmailIsTakenException>(() => Users.Register(email, email, "Secret12", "Secret12", true));
        await Assert.ThrowsAsync<PasswordsDontMatchException>(() => Users.Register("a@devoted.test", "a@devoted.test", "Secret12", "Secret13", true));
        await Assert.ThrowsAsync<InvalidEmailAddressException>(() => Users.Register("not-an-email", "not-an-email", "Secret12", "Secret12", true));
        await Assert.ThrowsAsync<PasswordNotOkException>(() => Users.Register("b@devoted.test", TestApp.NewEmail(), "abc", "abc", true));
        await Assert.ThrowsAsync<TermsException>(() => Users.Register("c@devoted.test", TestApp.NewEmail(), "Secret12", "Secret12", false));
    }

    [Fact]
    public async Task Reset_password_is_accepted_for_an_account_only()
    {
        var (email, _) = await TestApp.LoggedInUser();

        Assert.True(await Users.ResetPassword(email));
        Assert.False(await Users.ResetPassword(TestApp.NewEmail()));
    }

    [Fact]
    public async Task An_expired_access_token_is_renewed_with_the_refresh_token()
    {
        await TestApp.Reset();
        ConfigSettings.ApiUrl = TestApp.StartServer("--TokenLifetimeSeconds=1");
        try
        {
            var email = TestApp.NewEmail();
            await Users.Register(email, email, "Secret12", "Secret12", true);
            var first = await Users.Login(email, "Secret12");
            await Task.Delay(1500);

            var fromServer = await Users.GetUserFromServer();

            var stored = await DI.Container.GetInstance<IUserRepository>().CurrentUser();
            Assert.Equal(email, fromServer.Email);
            Assert.NotEqual(first.Token, stored.Token);
            Assert.NotEqual(first.RefreshToken, stored.RefreshToken);
        }
        finally
        {
            await TestApp.Reset();
        }
    }
}

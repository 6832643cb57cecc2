/*
 * Exercises the rows of the settings hub from a logged-in account. Each test drives the phone and
 * then checks the backend's record of the user through the user service, or the stored posts
 * through the raw post endpoint. Settings() starts the phone past the subscription screen and
 * opens the hub, and every test calls it after TestApp.LoggedInUser. Purchases are steered through
 * the billing plugin's NextPurchaseResult. Loss of the backend comes from TestApp.Offline, which
 * points the API address at an unused port until it is disposed.
 */
using Android.Standin;
using RaltaBex.Device;
using RaltaBex.Exceptions;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Tests;

// J28-J35: the settings hub and what its rows open: account, subscription, feedback, privacy, storage, log out.
public class SettingsTests
{
    static IUserService Users => DI.Container.GetInstance<IUserService>();

    /// <summary>
    /// The caller owns the returned phone and must dispose it.
    /// </summary>
    static Phone Settings()
    {
        var phone = TestApp.StartPastSubscription();
        phone.Tap("MenuLayout");
        phone.Tap("settingsLayout");
        return phone;
    }

    [Fact]
    public async Task The_hub_lists_its_rows_and_opens_the_system_screens()
    {
        var (email, _) = await TestApp.LoggedInUser();
        using var phone = Settings();

        var hub = phone.Screen();
        // Every configured settings item must appear with both its title and its icon drawable, so
        // the check grows with ConfigSettings.SettingsItems.
        foreach (var (_, title, icon) in ConfigSettings.SettingsItems)
        {
            Assert.Contains($"#LeftText \"{title}\"", hub);
            Assert.Contains($"[drawable/{icon}]", hub);
        }
        // The right-hand texts show the account's email and Remote, the storage choice that the
        // storage test later switches away from and back to.
        Assert.Contains($"#RightText \"{email}\"", hub);
        Assert.Contains("#RightText \"Remote\"", hub);

        phone.Tap("App settings");
        // These rows hand off to other apps, so the screen text starts with the intent action and
        // its data.
        Assert.StartsWith("[other app] android.settings.APPLICATION_DETAILS_SETTINGS package:nl.lorsaro.raltabex", phone.Screen());
        phone.Execute("back");
        phone.Tap("Help");
        Assert.StartsWith("[other app] android.intent.action.VIEW https://www.app-home.example", phone.Screen());
    }

    [Fact]
    public async Task Without_a_subscription_the_account_row_offers_the_plans_which_billing_refuses()
    {
        await TestApp.LoggedInUser();
        using var phone = Settings();
        phone.Tap("Account");

        Assert.Contains("\"Free\"", phone.Screen());
        phone.Tap("SubscriptionBtn");
        // Submitting with no plan chosen is refused with a prompt.
        Assert.Contains("Please select one option!", phone.Screen());
        phone.Tap("Ok");
        phone.Tap("€ 0,00 - onemonth");
        phone.Tap("SubscriptionBtn");
        // With no purchase result prepared, billing fails the purchase, the error dialog shows,
        // and the server keeps no subscription.
        Assert.True(phone.Wait("There was a problem with the purchase"));
        phone.Tap("Ok");
        Assert.Null((await Users.GetUserFromServer()).Subscription);

        // Choosing Free and submitting goes back to the settings page.
        phone.Tap("Free");
        phone.Tap("SubscriptionBtn");
        Assert.Contains("#PageTitle \"Settings\"", phone.Screen());
    }

    [Fact]
    public async Task After_a_purchase_the_backend_refuses_its_validation()
    {
        await TestApp.LoggedInUser();
        using var phone = Settings();
        phone.Tap("Account");
        // A purchased result is prepared so the app goes on to validation by the server, which
        // rejects it; no subscription is stored, yet the app still returns to settings.
        Plugin.XFInAppBilling.BillingStandIn.NextPurchaseResult = new Plugin.XFInAppBilling.PurchaseResult
        {
            Sku = "nl.lorsaro.devoted", PurchaseToken = "token-of-this-test", PurchaseState = Plugin.XFInAppBilling.PurchaseState.Purchased,
        };

        phone.Tap("€ 0,00 - devoted");
        phone.Tap("SubscriptionBtn");

        Assert.Contains("#PageTitle \"Settings\"", phone.Screen());
        Assert.Null((await Users.GetUserFromServer()).Subscription);
    }

    [Fact]
    public async Task Feedback_needs_a_message_and_is_thanked_for()
    {
        await TestApp.LoggedInUser();
        using var phone = Settings();
        phone.Tap("Feedback");

        // Sending with both fields empty raises the Whoops dialog, and filling both fields gets
        // the thanks dialog.
        phone.Tap("Send");
        Assert.True(phone.Wait("Whoops"));
        phone.Tap("Ok");
        phone.Type("TitleEditeText", "The app");
        phone.Type("TextEditText", "It helps me pray every day.");
        phone.Tap("Send");
        Assert.True(phone.Wait("Thanks for your feedback"));
        phone.Tap("Thanks!");
        Assert.Contains("#PageTitle \"Settings\"", phone.Screen());
    }

    [Fact]
    public async Task Disagreeing_with_the_terms_deletes_the_account()
    {
        var (email, password) = await TestApp.LoggedInUser();
        using var phone = Settings();

        phone.Tap("Terms & Conditions");
        var terms = phone.Screen();
        Assert.Contains("Use of the app", terms);
        // The rendered terms must contain no asterisk characters.
        Assert.DoesNotContain("*", terms);

        // Offline the account stays, and the failure is shown.
        using (TestApp.Offline())
        {
            // Both taps run while offline, so the delete request cannot reach the backend.
            phone.Tap("I DISAGREE, DELETE MY ACCOUNT");
            phone.Tap("Delete my account");
        }
        Assert.Contains("There is a problem with your connection", phone.Screen());
        phone.Tap("Ok");
        Assert.Contains("I DISAGREE, DELETE MY ACCOUNT", phone.Screen());
        // The stored user survives the failed delete.
        Assert.NotNull(await Users.CurrentUser());

        phone.Tap("I DISAGREE, DELETE MY ACCOUNT");
        phone.Tap("Delete my account");

        // Back online, the delete succeeds and leads to the welcome screen with no error dialog.
        // Back must not return to the menu, and the deleted credentials are refused with
        // IncorrectLogin.
        Assert.True(phone.Wait("#createAccountBtn"));
        Assert.DoesNotContain("Whoops", phone.Screen());
        phone.Execute("back");
        Assert.DoesNotContain("MenuLayout", phone.Screen());
        Assert.Null(await Users.CurrentUser());
        await Assert.ThrowsAsync<IncorrectLogin>(() => Users.Login(email, password));
    }

    [Fact]
    public async Task Local_storage_downloads_the_entries_and_empties_the_server_then_remote_is_saved()
    {
        await TestApp.LoggedInUser();
        var posts = DI.Container.GetInstance<IPostService>();
        var diary = await posts.AddItem(TestApp.NewPost("diary", "Kept at home"));
        await posts.AddMedia(diary.Id.Value, "picture", new MemoryStream(TestApp.Png));
        using var phone = Settings();
        phone.Tap("Storage");

        // Switching to Local must download the entries, empty them from the server as the raw
        // endpoint shows, and keep them listed through the post service on the phone.
        phone.Tap("Local");
        phone.Tap("Continue");
        Assert.True(phone.Wait("Download complete"));
        phone.Tap("Ok");
        Assert.Equal(AppUsage.Local, (await Users.GetUserFromServer()).AppUsage);
        Assert.Empty(await DI.Container.GetInstance<IModelEndpoint<Post>>().GetItems(null));
        Assert.Contains(await posts.GetListItems(null, false), p => p.Title == "Kept at home");
        // This post is added only while in Local mode, so only the switch back can upload it.
        await posts.AddItem(TestApp.NewPost("blessing", "Added at home"));

        phone.Tap("Storage");
        phone.Tap("Remote");
        phone.Tap("Ok");
        // Switching to Remote uploads both the downloaded post and the one added at home, and the
        // downloaded post keeps exactly one medium, its picture.
        Assert.Equal(AppUsage.Backend, (await Users.GetUserFromServer()).AppUsage);
        var uploaded = await DI.Container.GetInstance<IModelEndpoint<Post>>().GetItems(null);
        // Order() sorts the titles so the comparison ignores upload order.
        Assert.Equal(new[] { "Added at home", "Kept at home" }, uploaded.Select(p => p.Title).Order());
        Assert.Single(uploaded.Single(p => p.Title == "Kept at home").Media);
        // A restart must still list the post added at home.
        phone.Stop();
        phone.Start();
        Assert.Contains("\"Added at home\"", phone.Screen());
    }

    [Fact]
    public async Task Log_out_leads_to_the_login_screen_and_the_next_start_to_the_welcome_screen()
    {
        await TestApp.LoggedInUser();
        using var phone = Settings();

        phone.Tap("Log out");
        // left_btn confirms the log-out dialog, which leads to the login screen.
        phone.Tap("left_btn");
        Assert.True(phone.Wait("#LoginBtn"));
        Assert.Null(await Users.CurrentUser());
        // After a log-out, the next start shows the welcome screen rather than the login screen.
        phone.Stop();
        phone.Start();
        Assert.Contains("#createAccountBtn", phone.Screen());
    }
}

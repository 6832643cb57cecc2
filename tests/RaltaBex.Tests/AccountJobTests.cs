/*
 * UI tests for the welcome screen's account flows, run on a simulated phone driven by element ids
 * and checked against a text dump of the screen. Each test first calls TestApp.Reset and then
 * starts a phone on the welcome screen. Tests that need an existing account get its credentials
 * from TestApp.LoggedInUser before that reset. Register is shared by the two registration tests
 * and returns whatever dialog the form ends in.
 */
using RaltaBex.Device;

namespace RaltaBex.Tests;

// J2-J4: register, log in and reset the password from the welcome screen.
public class AccountJobTests
{
    // Fills in the register form and sends it; returns the alert's text.
    static string Register(Phone phone, string email, string password, string repeat, bool acceptTerms)
    {
        phone.Tap("createAccountBtn");
        phone.Type("EmailEditText", email);
        phone.Type("PasswordEditText", password);
        phone.Type("PasswordRepEditText", repeat);
        // Each switch opens its agreement, which must be confirmed with agreeBtn; the first check
        // makes sure it is the terms text. With acceptTerms false the switches stay off, which the
        // last mistake case relies on.
        if (acceptTerms)
        {
            phone.Tap("TermsSwitch");
            Assert.Contains("Terms & Conditions", phone.Screen());
            phone.Tap("agreeBtn");
            phone.Tap("PrivacySwitch");
            phone.Tap("agreeBtn");
        }
        phone.Tap("RegisterBtn");
        // Waiting for a dialog means the returned text is the alert, not the form still loading.
        Assert.True(phone.Wait("[dialog]"));
        return phone.Screen();
    }

    [Fact]
    public async Task Register_an_account_then_back_to_the_welcome_screen()
    {
        await TestApp.Reset();
        using var phone = TestApp.StartPhone();

        var alert = Register(phone, TestApp.NewEmail(), "Secret12", "Secret12", true);
        Assert.Contains("Your account has been created.", alert);
        phone.Tap("Ok");
        // After Ok the welcome screen is back, recognised by its createAccountBtn.
        Assert.Contains("#createAccountBtn", phone.Screen());
    }

    [Fact]
    public async Task Register_mistakes_show_their_alerts()
    {
        // An existing user's email serves the "already in use" case; the other cases use fresh
        // addresses so only the intended mistake can trigger.
        var (taken, _) = await TestApp.LoggedInUser();
        await TestApp.Reset();
        using var phone = TestApp.StartPhone();

        var cases = new (string email, string password, string repeat, bool terms, string alert)[]
        {
            (TestApp.NewEmail(), "Secret12", "Secret13", true, "Passwords do not match"),
            (taken, "Secret12", "Secret12", true, "Email address is already in use"),
            ("anna", "Secret12", "Secret12", true, "Email address is empty or invalid"),
            (TestApp.NewEmail(), "abc", "abc", true, "Password requires at least 8 characters"),
            (TestApp.NewEmail(), "Secret12", "Secret12", false, "Terms are not accepted"),
        };
        // All cases share one phone: Ok closes the alert and back leaves the form, so the next
        // Register starts again from createAccountBtn.
        foreach (var c in cases)
        {
            Assert.Contains(c.alert, Register(phone, c.email, c.password, c.repeat, c.terms));
            phone.Tap("Ok");
            phone.Execute("back");
        }
    }

    [Fact]
    public async Task Log_in_by_the_keyboard_and_a_wrong_password_is_refused()
    {
        var (email, password) = await TestApp.LoggedInUser();
        await TestApp.Reset();
        using var phone = TestApp.StartPhone();
        phone.Tap("loginBtn");
        phone.Type("EmailEditText", email);

        // A wrong password shows an alert but keeps the login form, so the right password can then
        // go into the same field.
        phone.Type("PasswordEditText", "wrong-one");
        phone.Tap("LoginBtn");
        Assert.True(phone.Wait("Invalid username and/or password"));
        phone.Tap("Ok");

        phone.Type("PasswordEditText", password);
        // The password is masked until eyeBtn switches it to plain text.
        Assert.Contains("#PasswordEditText \"••••••••\"", phone.Screen());
        phone.Tap("eyeBtn");
        Assert.Contains($"#PasswordEditText \"{password}\"", phone.Screen());
        // The keyboard's go action submits without LoginBtn; a successful login lands on the plan
        // chooser.
        phone.Key("PasswordEditText", "go");
        Assert.True(phone.Wait("Choose a plan"));
    }

    [Fact]
    public async Task Reset_the_password_from_the_login_screen()
    {
        var (email, _) = await TestApp.LoggedInUser();
        await TestApp.Reset();
        using var phone = TestApp.StartPhone();
        phone.Tap("loginBtn");
        phone.Tap("ForgetPasswordBtn");

        phone.Type("EmailEditText", email);
        phone.Tap("SendBtn");
        Assert.True(phone.Wait("Please check your inbox/spam to reset your password."));
        phone.Tap("Ok");
        // After Ok the login screen is shown again.
        Assert.Contains("#LoginBtn", phone.Screen());
    }
}

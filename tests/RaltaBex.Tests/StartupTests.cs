/*
 * Starts the phone with and without a stored user and checks that the app lands on the welcome
 * screen or on the timeline and its menu.
 */
namespace RaltaBex.Tests;

// J1: the app's start routes to the welcome screen or, for a stored user, to the timeline with its menu.
public class StartupTests
{
    [Fact]
    public async Task Without_a_stored_user_the_welcome_screen_shows()
    {
        await TestApp.Reset();
        using var phone = TestApp.StartPhone();

        var screen = phone.Screen();
        Assert.Contains("#loginBtn \"Login\"", screen);
        Assert.Contains("#createAccountBtn \"Create account\"", screen);
    }

    [Fact]
    public async Task With_a_stored_user_the_timeline_and_its_menu_show()
    {
        await TestApp.LoggedInUser();
        using var phone = TestApp.StartPastSubscription();

        Assert.Contains("#TabbarLayout", phone.Screen());
        phone.Tap("MenuLayout");
        var menu = phone.Screen();
        foreach (var item in ConfigSettings.MenuItems)
        {
            // The Dreams item is shown with the heading DREAMS/VISIONS, and every other menu item
            // with its configured name.
            Assert.Contains(item.ItemType == MenuItemType.Dreams ? "\"DREAMS/VISIONS\"" : $"\"{item.Name}\"", menu);
        }

        phone.Tap("Sermons");
        Assert.Contains("#headerTitle \"Sermons\"", phone.Screen());
    }
}

/*
 * Drives the app on a scripted phone through the profile menu and checks each result in two
 * places: the rendered screen text and the user record fetched back from the backend through the
 * user service. Each test first logs in a fresh account with TestApp.LoggedInUser, which resets
 * local state. It then starts the phone past the subscription screen, and OpenProfileOption walks
 * the menu to one profile row. Screen assertions match the phone's text form, in which a view
 * appears as "#id" followed by its quoted text or a bracketed image path.
 */
using RaltaBex.Device;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Tests;

// J24-J27: the profile, editing it with a photo, the vision and the goals.
public class ProfileTests
{
    /// <summary>
    /// Resolved from the container on each access, so it always uses the container that
    /// TestApp.Reset rebuilds during each test's login.
    /// </summary>
    static IUserService Users => DI.Container.GetInstance<IUserService>();

    /// <summary>
    /// Opens the side menu, goes into the profile, taps the control with id iBtnSave (which must
    /// come before a row such as Vision or Goals can be chosen) and then taps the named option; the
    /// phone must already be past the subscription screen.
    /// </summary>
    static void OpenProfileOption(Phone phone, string option)
    {
        phone.Tap("MenuLayout");
        phone.Tap("profileLayout");
        phone.Tap("iBtnSave");
        phone.Tap(option);
    }

    [Fact]
    public async Task Edit_the_profile_with_a_photo_and_see_only_the_filled_fields()
    {
        await TestApp.LoggedInUser();
        var photo = Path.Combine(TestApp.DataDirectory, "avatar.png");
        // The photo is written into the run's data folder so the picker can be handed a real file
        // path.
        File.WriteAllBytes(photo, TestApp.Png);
        using var phone = TestApp.StartPastSubscription();

        OpenProfileOption(phone, "Edit profile");
        phone.Type("name_et", "Anna");
        phone.Type("meaning_et", "Grace");
        phone.Tap("editBtn");
        phone.Tap("Choose photo");
        phone.Pick(photo);
        phone.Tap("saveBtn");

        var profile = phone.Screen();
        Assert.Contains("#nameText \"Anna\"", profile);
        Assert.Contains("#meaningText \"Grace\"", profile);
        // The birth date was left empty, so its view must be absent rather than shown blank.
        Assert.DoesNotContain("#birthText", profile);
        var user = await Users.GetUserFromServer();
        Assert.Equal(("Anna", "Grace"), (user.Name, user.NameMeaning));
        // A positive avatar id shows that the picked photo reached the server.
        Assert.True(user.AvatarId > 0);
        // The displayed image is a local copy under the files folder, named by the avatar URL
        // after RemoveSpecialCharacters, so the test derives the same path from the URL the server
        // returns.
        Assert.Contains($"#profileImage [{Path.Combine(TestApp.DataDirectory, "files", Droid.Helpers.ImageResizerHelper.RemoveSpecialCharacters(user.AvatarURL))}]", profile);
    }

    [Fact]
    public async Task The_vision_opens_in_its_editor_first_and_shows_once_written()
    {
        await TestApp.LoggedInUser();
        using var phone = TestApp.StartPastSubscription();

        OpenProfileOption(phone, "Vision");
        // With no vision written yet, the option opens straight into the editor, whose save button
        // is present.
        Assert.Contains("#save_btn_b", phone.Screen());
        phone.Type("Personal", "Grow in prayer");
        phone.Type("Israel", "Peace");
        phone.Tap("Save");
        var user = await Users.GetUserFromServer();
        // World was never typed, so it stays null on the server rather than becoming an empty
        // string.
        Assert.Equal(("Grow in prayer", "Peace", null), (user.Personal, user.Israel, user.World));

        // Reopening after saving shows the written vision, and the world heading is left out
        // because that field is empty.
        phone.Tap("iBtnSave");
        phone.Tap("Vision");
        var vision = phone.Screen();
        Assert.Contains("\"Grow in prayer\"", vision);
        Assert.DoesNotContain("For the world", vision);
    }

    [Fact]
    public async Task A_goal_is_written_then_its_points_are_made_blessings_or_removed()
    {
        await TestApp.LoggedInUser();
        using var phone = TestApp.StartPastSubscription();
        OpenProfileOption(phone, "Goals");
        // Leaving the goals screen with Back must land on the profile again, where nameText is
        // shown.
        phone.Tap("BackBtn");
        Assert.Contains("#nameText", phone.Screen());
        phone.Tap("iBtnSave");
        phone.Tap("Goals");
        phone.Type("ETTitle", "Grow");
        // Each ◯ starts a prayer point, so this content holds three points; the Single assertion
        // below relies on that count.
        phone.Type("ETContent", "◯ read the bible ◯ pray daily ◯ fast");
        phone.Tap("Post");
        phone.Tap("Ok");

        phone.Tap("iBtnSave");
        phone.Tap("Goals");
        Assert.Contains("#goalsInfoTextView \"Grow\"", phone.Screen());
        // Both the point sent to blessings and the point checked out leave the goal, so three
        // points become one.
        phone.Tap("CheckBox");
        phone.Tap("Add to Blessings");
        phone.Tap("Ok");
        phone.Tap("CheckBox 2");
        phone.Tap("Checkout and remove");

        var goal = (await Users.GetUserFromServer()).Goals;
        var left = Assert.Single(goal.PrayerPoints);
        Assert.DoesNotContain("read the bible", left.Point);
        var blessings = await DI.Container.GetInstance<IPostService>().GetListItems(new Dictionary<string, object> { { "category", "blessing" } }, true);
        // The moved point becomes a blessing post of its own, whose trimmed content is the point
        // text.
        Assert.Contains(blessings, p => p.Category == "blessing" && p.Content.Trim() == "read the bible");
    }

    [Fact]
    public async Task A_goal_with_a_long_title_a_repeat_without_a_time_and_two_recordings_shows_refreshes_and_shares()
    {
        await TestApp.LoggedInUser();
        var posts = DI.Container.GetInstance<IPostService>();
        // The phrase is 23 characters, so 15 repeats give 345 characters, and 344 after Trim,
        // which makes a long title.
        var goal = TestApp.NewPost("goals", string.Concat(Enumerable.Repeat("Grow in faith and love ", 15)).Trim());
        // -1 is the every-day repeat, as in the reminder tests; no NextReminder is set, so the
        // repeat has no time.
        goal.RemindEvery = -1;
        goal = await posts.AddItem(goal);
        // Two separate audio media are attached, so the editor must render two audio players.
        await posts.AddMedia(goal.Id.Value, "audio", new MemoryStream(new byte[] { 1, 2, 3 }));
        await posts.AddMedia(goal.Id.Value, "audio", new MemoryStream(new byte[] { 4, 5, 6 }));
        using var phone = TestApp.StartPastSubscription();

        OpenProfileOption(phone, "Goals");
        Assert.Contains("#goalsInfoTextView \"Grow in faith", phone.Screen());
        phone.Tap("options");
        phone.Tap("Edit");
        phone.Tap("Post");
        // Splitting on the view name yields one more piece than there are occurrences, hence the
        // minus one.
        Assert.Equal(2, phone.Screen().Split("AudioPlayerView").Length - 1);

        // The text file named after the title cannot be written: the share reports it instead of failing the app.
        phone.Tap("options");
        Assert.DoesNotContain("failed", phone.Execute("tap Share"));
        Assert.Contains("There is a problem with your connection", phone.Screen());
    }
}

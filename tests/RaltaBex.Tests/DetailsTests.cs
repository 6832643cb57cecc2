/*
 * Exercises the details screen of entries seeded through the post service: title, contents, tags
 * and photo count, photos shown full screen, audio playback, and prayer-point check boxes that
 * lead to the move to blessings. Other tests use the options sheet to share, edit and delete,
 * delete under both storage modes, and delete offline. Screen checks parse the rendered text,
 * while ServerPosts reads back through the service and keeps only items whose PostType is Post.
 */
using RaltaBex.Device;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Tests;

// J11-J14, J20 (view): the details of an entry, prayer points, the options sheet, and photos full screen.
public class DetailsTests
{
    /// <summary>
    /// Looked up from the container on every read rather than cached.
    /// </summary>
    static IPostService Posts => DI.Container.GetInstance<IPostService>();


    /// <summary>
    /// A diary with one tag and two pictures; the post returned by AddItem replaces the local one
    /// because its Id is needed to attach the media.
    /// </summary>
    static async Task<Post> DiaryWithTwoPhotos()
    {
        var diary = TestApp.NewPost("diary", "A day at sea");
        diary.Tags = new List<string> { "sea" };
        diary = await Posts.AddItem(diary);
        await Posts.AddMedia(diary.Id.Value, "picture", new MemoryStream(TestApp.Png));
        await Posts.AddMedia(diary.Id.Value, "picture", new MemoryStream(TestApp.Png));
        return diary;
    }

    static async Task<Post> PrayerWithPoints()
    {
        var prayer = TestApp.NewPost("prayer", "For the harvest");
        prayer.Content = "◯ rain\n◯ workers\n◯ tools";
        // Both the text and the list of points are set, so the details show three check boxes for
        // rain, workers and tools in that order.
        prayer.PrayerPoints = new List<PrayerPoint> { new PrayerPoint { Point = "rain" }, new PrayerPoint { Point = "workers" }, new PrayerPoint { Point = "tools" } };
        return await Posts.AddItem(prayer);
    }

    // Share from the open options sheet: the system chooser comes up with the entry's text file; back returns.
    static void ShareContains(Phone phone, string text)
    {
        phone.Tap("Share");
        // The first screen line reports the app handed to the system chooser; its last
        // space-separated token, without the closing parenthesis, is the path of the shared text
        // file.
        var shared = phone.Screen().Split('\n')[0];
        Assert.StartsWith("[other app] android.intent.action.CHOOSER", shared);
        Assert.Contains(text, File.ReadAllText(shared.Split(" ").Last().TrimEnd(')')));
        // Back leaves the chooser and returns to the app's screen.
        phone.Execute("back");
    }

    static async Task<List<Post>> ServerPosts() =>
        (await Posts.GetListItems(null, true)).Where(p => p.PostType == PostType.Post).ToList();

    [Fact]
    public async Task Details_show_the_entry_and_its_photos_full_screen()
    {
        await TestApp.LoggedInUser();
        await DiaryWithTwoPhotos();
        using var phone = TestApp.StartPastSubscription();

        phone.Tap("A day at sea");
        var details = phone.Screen();
        Assert.Contains("#fragment_type_details_title \"A day at sea\"", details);
        Assert.Contains("#fragment_type_details_contents \"Content of A day at sea\"", details);
        Assert.Contains("\"#sea\"", details);
        // Splitting on the view name yields one more piece than there are matches, so two photos
        // give three pieces.
        Assert.Equal(2, details.Split("DeletableImageView").Length - 1);

        // The third ImageButton on the details opens the photos full screen.
        phone.Tap("ImageButton 3");
        string Photo() => phone.Screen().Split('\n').Single(l => l.Contains("#image_touch"));
        var first = Photo();
        phone.Execute("swipe viewPager");
        // The swipe must change the image line the full-screen view shows.
        Assert.NotEqual(first, Photo());
        phone.Tap("closeButton");
        Assert.Contains("#fragment_type_details_title", phone.Screen());
    }

    [Fact]
    public async Task A_recording_plays_from_the_details_to_its_end()
    {
        await TestApp.LoggedInUser();
        var diary = await Posts.AddItem(TestApp.NewPost("diary", "Sung at sea"));
        // The stored audio is 16000 zero bytes, which the details are expected to show as one
        // second long.
        await Posts.AddMedia(diary.Id.Value, "audio", new MemoryStream(new byte[16000]));
        using var phone = TestApp.StartPastSubscription();
        phone.Tap("Sung at sea");
        Assert.Contains("TextView \"00:00:01\"", phone.Screen());

        phone.Tap("ImageButton 3");
        // Playback counts down to zero, and the button then returns to its play icon.
        Assert.True(phone.Wait("TextView \"00:00:00\""));
        Assert.True(phone.Wait("ImageButton [drawable/playlesson]"));
    }

    [Fact]
    public async Task Ticked_prayer_points_are_kept_and_the_prayer_moves_to_blessings()
    {
        await TestApp.LoggedInUser();
        await PrayerWithPoints();
        using var phone = TestApp.StartPastSubscription();
        phone.Tap("For the harvest");

        phone.Tap("CheckBox");
        phone.Tap("CheckBox 2");
        // Each tick is saved at once: after two taps the server holds the first two points as done
        // and the third as not done.
        Assert.Equal(new[] { true, true, false }, (await ServerPosts()).Single().PrayerPoints.Select(p => p.Done));
        phone.Tap("CheckBox 3");
        // Ticking the last point swaps the button to ADD TO BLESSINGS, and unticking it swaps it
        // back.
        Assert.Contains("#button \"ADD TO BLESSINGS\"", phone.Screen());
        phone.Tap("CheckBox 3");
        Assert.Contains("#button \"CHECK EVERYTHING OFF\"", phone.Screen());
        // CHECK EVERYTHING OFF ticks the remaining points, after which the move to blessings is
        // offered.
        phone.Tap("CHECK EVERYTHING OFF");
        phone.Tap("ADD TO BLESSINGS");

        Assert.Contains("#TypeBtn \"BLESSING\"", phone.Screen());
        var blessing = (await ServerPosts()).Single();
        Assert.Equal("blessing", blessing.Category);
        // The moved entry keeps its points, all of them done.
        Assert.All(blessing.PrayerPoints, p => Assert.True(p.Done));
    }

    [Fact]
    public async Task A_prayer_without_points_moves_to_blessings()
    {
        await TestApp.LoggedInUser();
        await Posts.AddItem(TestApp.NewPost("prayer", "Thanks for the rain"));
        using var phone = TestApp.StartPastSubscription();
        phone.Tap("Thanks for the rain");

        // Without points, the move to blessings is offered straight away.
        phone.Tap("ADD TO BLESSINGS");
        Assert.Equal("blessing", (await ServerPosts()).Single().Category);
    }

    [Fact]
    public async Task The_options_share_and_edit_an_entry()
    {
        await TestApp.LoggedInUser();
        await DiaryWithTwoPhotos();
        using var phone = TestApp.StartPastSubscription();
        phone.Tap("A day at sea");

        // A diary opens its options with RightBtnImage, while a prayer uses RightBtn, as the
        // delete test below relies on.
        phone.Tap("RightBtnImage");
        ShareContains(phone, "Content of A day at sea");

        phone.Tap("RightBtnImage");
        phone.Tap("Edit");
        phone.Type("ETTitle", "A week at sea");
        phone.Tap("Post");
        Assert.True(phone.Wait("Your item has been added!"));
        phone.Tap("Ok");
        Assert.Contains("#TitleTextView \"A week at sea\"", phone.Screen());
        // Editing updates the same entry, so the server still holds a single post.
        Assert.Equal("A week at sea", (await ServerPosts()).Single().Title);
    }

    [Fact]
    public async Task A_prayer_and_a_goal_are_shared_with_their_text()
    {
        await TestApp.LoggedInUser();
        await PrayerWithPoints();
        await Posts.AddItem(TestApp.NewPost("goals", "Grow"));
        using var phone = TestApp.StartPastSubscription();

        phone.Tap("For the harvest");
        phone.Tap("RightBtn");
        ShareContains(phone, "workers");
        phone.Tap("BackBtn");
        // The goal is reached through the menu, the profile and its save button before the Goals
        // list opens.
        phone.Tap("MenuLayout");
        phone.Tap("profileLayout");
        phone.Tap("iBtnSave");
        phone.Tap("Goals");
        phone.Tap("RightBtn");
        ShareContains(phone, "Content of Grow");
    }

    [Theory]
    [InlineData("Backend")]
    [InlineData("Local")]
    public async Task Delete_removes_an_entry_in_either_storage_mode(string mode)
    {
        await TestApp.LoggedInUser();
        var users = DI.Container.GetInstance<IUserService>();
        var user = await users.CurrentUser();
        // The InlineData text names an AppUsage member; the profile is updated before any entry is
        // added, so both entries are stored under that mode.
        user.AppUsage = Enum.Parse<RaltaBex.Store.Models.AppUsage>(mode);
        await users.UpdateProfile(user);
        await DiaryWithTwoPhotos();
        await PrayerWithPoints();
        using var phone = TestApp.StartPastSubscription();

        // The prayer and the diary open their options with different buttons.
        foreach (var (title, options) in new[] { ("For the harvest", "RightBtn"), ("A day at sea", "RightBtnImage") })
        {
            phone.Tap(title);
            phone.Tap(options);
            // The first tap picks the option in the sheet and the second confirms it in the dialog
            // that follows.
            phone.Tap("Delete this post");
            phone.Tap("Delete this post");
            Assert.DoesNotContain(title, phone.Screen());
        }
        // Afterwards, no item of type Post is left when read back with false as the second
        // argument.
        Assert.DoesNotContain(await Posts.GetListItems(null, false), p => p.PostType == PostType.Post);
    }

    [Fact]
    public async Task A_delete_that_does_not_reach_the_server_keeps_the_entry()
    {
        await TestApp.LoggedInUser();
        await PrayerWithPoints();
        using var phone = TestApp.StartPastSubscription();
        phone.Tap("For the harvest");
        phone.Tap("RightBtn");
        phone.Tap("Delete this post");

        using (TestApp.Offline())
        {
            // Only the confirming tap happens offline, so the delete fails and the connection
            // message appears.
            phone.Tap("Delete this post");
            Assert.Contains("There is a problem with your connection", phone.Screen());
        }
        phone.Tap("Ok");
        // After Ok the prayer's details are still shown.
        Assert.Contains("#title \"For the harvest\"", phone.Screen());
    }
}

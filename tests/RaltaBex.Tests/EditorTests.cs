/*
 * Opens each editor from the add menu and fills it by typing, tapping and sending picker commands
 * to the phone, then checks the stored post through the service. The tests cover content lines
 * turned into prayer points, tags and a reminder time, the required title and drafts, the prompt
 * after 31 entries, remembered labels, the Bible chapter picker, and attached photos and audio,
 * including a denied microphone permission.
 */
using RaltaBex.Device;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Tests;

// J8-J10, J20 (attach), J21: the editor of each type, its label pickers, the Bible chapter picker, photos and audio.
public class EditorTests
{

    /// <summary>
    /// Every editor is reached the same way: the add button, then Writing, then the category name.
    /// </summary>
    static void OpenEditor(Phone phone, string category)
    {
        phone.Tap("AddLayout");
        phone.Tap("Writing");
        phone.Tap(category);
    }

    static async Task<List<Post>> ServerPosts() =>
        (await DI.Container.GetInstance<IPostService>().GetListItems(null, true)).Where(p => p.PostType == PostType.Post).ToList();

    [Fact]
    public async Task Add_a_prayer_with_its_points_tags_and_reminder()
    {
        await TestApp.LoggedInUser();
        using var phone = TestApp.StartPastSubscription();
        OpenEditor(phone, "Prayer");
        // The reminder day lies three days ahead and stays a midnight date, so the expected
        // reminder time can be built from it below.
        var day = DateTime.Today.AddDays(3);

        phone.Type("ETTitle", "For the harvest");
        phone.Type("ETContent", "◯ rain in time\n◯ workers");
        // Tags are typed with '#' and stored without it.
        phone.Type("ETTags", "#harvest #rain");
        phone.Tap("Set reminder");
        // The date picker takes the day as yyyy-MM-dd.
        phone.Execute("date " + day.ToString("yyyy-MM-dd"));
        phone.Execute("time 07:30");
        phone.Tap("Post");
        Assert.True(phone.Wait("Your item has been added!"));
        phone.Tap("Ok");
        Assert.Contains("#PrayerTitleTv \"For the harvest\"", phone.Screen());

        var prayer = Assert.Single(await ServerPosts());
        Assert.Equal("prayer", prayer.Category);
        Assert.Equal(new[] { "harvest", "rain" }, prayer.Tags);
        // Each "◯" line becomes a point with the marker removed but the space after it kept: "◯
        // rain in time" gives " rain in time".
        Assert.Equal(new[] { " rain in time", " workers" }, prayer.PrayerPoints.Select(p => p.Point));
        // The reminder is the chosen midnight plus 7 hours 30 minutes.
        Assert.Equal(day.AddHours(7).AddMinutes(30), prayer.NextReminder);
    }

    [Fact]
    public async Task A_title_is_needed_and_back_or_home_keep_a_draft()
    {
        await TestApp.LoggedInUser();
        using var phone = TestApp.StartPastSubscription();

        OpenEditor(phone, "Diary");
        phone.Type("ETContent", "No title yet");
        phone.Tap("Post");
        Assert.True(phone.Wait("Title is empty"));
        phone.Tap("Ok");
        // Leaving after the failed post keeps the text as a draft on the server.
        phone.Tap("BackBtn");
        Assert.True((await ServerPosts()).Single().IsDraft);

        // An editor left with nothing typed stores nothing, so the count stays at one.
        OpenEditor(phone, "Diary");
        phone.Tap("BackBtn");
        Assert.Single(await ServerPosts());

        OpenEditor(phone, "Meditation");
        phone.Type("ETTitle", "Psalm 23");
        // Going home saves a draft, and the editor stays open with the typed title.
        phone.Execute("home");
        Assert.Contains(await ServerPosts(), p => p.Title == "Psalm 23" && p.IsDraft);
        Assert.Contains("#ETTitle \"Psalm 23\"", phone.Screen());
    }

    [Fact]
    public async Task Past_31_entries_the_editor_asks_for_a_plan()
    {
        await TestApp.LoggedInUser();
        // Thirty-one entries are stored directly so the editor's next post hits the limit.
        for (var i = 1; i <= 31; i++)
        {
            await DI.Container.GetInstance<IPostService>().AddItem(TestApp.NewPost("diary", "Day " + i));
        }
        using var phone = TestApp.StartPastSubscription();

        OpenEditor(phone, "Diary");
        phone.Type("ETTitle", "Day 32");
        phone.Tap("Post");
        Assert.True(phone.Wait("Get unlimited access!"));
        phone.Tap("Choose a plan");
        Assert.Contains("Choose a plan", phone.Screen());
        // The 32nd entry is not stored; choosing a plan opens the plans screen.
        Assert.Equal(31, (await ServerPosts()).Count);
    }

    [Fact]
    public async Task A_label_typed_once_is_offered_again_until_swiped_away()
    {
        await TestApp.LoggedInUser();
        using var phone = TestApp.StartPastSubscription();
        // "Family" is also one of the day-prayer categories stored at the first start.
        OpenEditor(phone, "Prayer");
        // Typing a new label and pressing done adds it and picks it for this entry.
        phone.Tap("Label");
        phone.Type("et_title", "Family");
        phone.Key("et_title", "done");
        phone.Type("ETTitle", "For home");
        phone.Tap("Post");
        phone.Tap("Ok");
        Assert.Equal("Family", (await ServerPosts()).Single().Label);

        // Returning to the timeline makes the next editor a fresh one, whose label list must still
        // offer Family.
        phone.Tap("MenuLayout");
        phone.Tap("Timeline");
        OpenEditor(phone, "Prayer");
        phone.Tap("Label");
        Assert.Contains("#title \"Family\"", phone.Screen());
        phone.Execute("swipe Family");
        // Swiping removes the label from the offered list.
        Assert.DoesNotContain("Family", phone.Screen());

        // A books label other than the book title, as the author, goes as well.
        phone.Execute("back");
        // The two backs leave the label picker before the Books editor is chosen.
        phone.Execute("back");
        phone.Tap("Books");
        phone.Tap("Author");
        phone.Type("et_title", "Lewis");
        phone.Key("et_title", "done");
        // The author typed once is offered in the list and can be tapped again.
        phone.Tap("Lewis");
        Assert.Contains("#title \"Lewis\"", phone.Screen());
        phone.Execute("swipe Lewis");
        Assert.DoesNotContain("#title \"Lewis\"", phone.Screen());
    }

    [Fact]
    public async Task The_Bible_picker_fills_book_and_chapter()
    {
        await TestApp.LoggedInUser();
        using var phone = TestApp.StartPastSubscription();
        OpenEditor(phone, "Books");
        // With the book title set to Bible, the chapter field opens the Bible picker.
        phone.Tap("Book Title");
        phone.Type("et_title", "Bible");
        phone.Key("et_title", "done");

        phone.Tap("Chapter/ page number");
        phone.Tap("NT");
        phone.Tap("Jude");
        phone.Tap("SAVE");
        // Saving a book with no chapter picked is refused with this message.
        Assert.Contains("Please select one chapter", phone.Screen());
        phone.Tap("Ok");
        phone.Tap("1");
        phone.Tap("SAVE");
        // The chapter field reads as book, dash, chapter.
        Assert.Contains("EditText \"Jude - 1\"", phone.Screen());

        phone.Tap("Post");
        phone.Tap("Ok");
        var book = (await ServerPosts()).Single();
        // The book title and chapter are stored as picked.
        Assert.Equal(("Bible", "Jude - 1"), (book.Title, book.Chapter));
    }

    [Fact]
    public async Task A_photo_and_a_recording_are_stored_with_the_entry()
    {
        await TestApp.LoggedInUser();
        var photo = Path.Combine(TestApp.DataDirectory, "photo.png");
        File.WriteAllBytes(photo, TestApp.Png);
        using var phone = TestApp.StartPastSubscription();
        OpenEditor(phone, "Diary");
        phone.Type("ETTitle", "A day at sea");

        // The camera and the gallery route are both fed the same file through Pick.
        foreach (var source in new[] { "Take a picture", "Choose photo" })
        {
            phone.Tap("Add photo");
            phone.Tap(source);
            Assert.Equal("ok", phone.Pick(photo));
        }
        Assert.Equal(2, phone.Screen().Split("DeletableImageView").Length - 1);
        phone.Tap("Add audio");
        phone.Tap("record_btn");
        // The recording runs for one second between the two taps on the record button.
        Thread.Sleep(1000);
        phone.Tap("record_btn");
        phone.Tap("Save");
        Assert.Contains("AudioPlayerView", phone.Screen());
        phone.Tap("Post");
        Assert.True(phone.Wait("Your item has been added!"));

        var entry = (await ServerPosts()).Single();
        // The media types as strings, sorted and reversed, give Image, Image, Audio whatever order
        // they were stored in.
        Assert.Equal(new[] { "Image", "Image", "Audio" }, entry.Media.Select(m => m.Type.ToString()).Order().Reverse());
    }

    [Fact]
    public async Task Without_the_microphone_the_recorder_says_it_has_no_permission()
    {
        await TestApp.LoggedInUser();
        using var phone = TestApp.StartPastSubscription();
        OpenEditor(phone, "Diary");
        // The record permission is denied for this test only; the finally block clears the denied
        // set so later tests get the microphone.
        Android.Standin.Host.DeniedPermissions.Add(Android.Manifest.Permission.RecordAudio);
        try
        {
            phone.Tap("Add audio");
            Assert.Contains("The app does not have permissions!", phone.Screen());
        }
        finally
        {
            Android.Standin.Host.DeniedPermissions.Clear();
        }
    }
}

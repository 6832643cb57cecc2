/*
 * Drives the day-prayer screens through a scripted phone and checks both the rendered screen and
 * what the post service reads back. Each test seeds prayers straight through the service, starts
 * the app past the subscription screen, then taps, types and parses the screen text, where a view
 * id follows '#' and its text sits in double quotes. The day goes into RemindEvery and the
 * category into Label: 1 puts a prayer under Monday, 5 under Friday and -1 in the trailing
 * "Others" row. WeekOverview gives most tests the same three prayers and an open week view.
 */
using RaltaBex.Device;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Tests;

// J15-J19: day prayers by weekday, a day's prayers, the day prayer editor and details, and day reminders.
public class DayPrayerTests
{
    /// <summary>
    /// Looked up from the container on every read rather than cached, so it follows whatever the
    /// container holds when a test runs.
    /// </summary>
    static IPostService Posts => DI.Container.GetInstance<IPostService>();

    /// <summary>
    /// Stores a day prayer without the UI, so the phone started later loads it with the rest.
    /// </summary>
    static async Task AddDayPrayer(string title, int day, string category)
    {
        var prayer = TestApp.NewPost("dayprayer", title);
        prayer.RemindEvery = day;
        prayer.Label = category;
        await Posts.AddItem(prayer);
    }

    /// <summary>
    /// Reads every stored day prayer as one flat list by filtering the per-category call to
    /// "dayprayer", so tests can check fields the screen does not show, such as FinishedOn or
    /// RemindEvery.
    /// </summary>
    static async Task<List<Post>> DayPrayers() =>
        await Posts.GetDayItemsPerCategoryAsList(new Dictionary<string, object> { { "category", "dayprayer" } }, true);

    // Monday: one for the family; every day: one for the church; any day: one for the world.
    static async Task<Phone> WeekOverview()
    {
        // The user is logged in before the adds, and the phone starts only afterwards, so its
        // first load of the week already holds all three prayers.
        await TestApp.LoggedInUser();
        await AddDayPrayer("Pray for my family", 1, "Family");
        await AddDayPrayer("Thanks for the church", 7, "Church");
        await AddDayPrayer("Peace on earth", -1, "World");
        var phone = TestApp.StartPastSubscription();
        // MenuLayout and then DayPrayer open the week overview that the tests start from.
        phone.Tap("MenuLayout");
        phone.Tap("DayPrayer");
        return phone;
    }

    // The week overview's rows, each a day followed by its categories.
    static List<string> WeekRows(Phone phone) =>
        phone.Screen().Split('\n').Where(l => l.Contains("#topTv") || l.Contains("#bottomTv")).Select(l => l.Split('"')[1]).ToList();

    [Fact]
    public async Task The_week_shows_each_day_from_today_then_any_day()
    {
        using var phone = await WeekOverview();

        var rows = WeekRows(phone);
        // Builds the expected day order from today: on a Wednesday this gives Wednesday, Thursday,
        // and so on through Tuesday, seven names in all.
        var week = Enumerable.Range(0, 7).Select(i => DateTime.Today.AddDays(i).DayOfWeek.ToString()).ToList();
        // Even rows are days and odd rows their categories, so keeping even indices must give the
        // seven days followed by Others as the last row.
        Assert.Equal(week.Append("Others"), rows.Where((r, i) => i % 2 == 0));
        // The row right after a day holds that day's categories.
        Assert.Equal("Family", rows[rows.IndexOf("Monday") + 1]);
        // The prayer stored with day 7 is expected under Tuesday.
        Assert.Equal("Church", rows[rows.IndexOf("Tuesday") + 1]);
        Assert.Equal("World", rows[rows.IndexOf("Others") + 1]);
        Assert.Contains("#goToBlessingText", phone.Screen());
    }

    [Fact]
    public async Task Pulling_the_week_once_the_any_day_prayers_are_gone_drops_their_row()
    {
        using var phone = await WeekOverview();
        // Deleted through the service, not the UI, so the screen stays stale until the pull below.
        var anyDay = (await DayPrayers()).Single(p => p.Title == "Peace on earth");
        Assert.True(await Posts.DeleteItems(new List<int> { anyDay.Id.Value }));

        // The phone answers "ok" once the pull command has run and the week has reloaded.
        Assert.Equal("ok", phone.Execute("pull"));
        // With no any-day prayer left, the Others row is dropped rather than shown empty.
        Assert.DoesNotContain("Others", WeekRows(phone));
    }

    [Fact]
    public async Task A_day_groups_its_prayers_by_category_and_ticking_finishes_one_today()
    {
        using var phone = await WeekOverview();
        phone.Tap("Monday");

        var day = phone.Screen();
        Assert.Contains("#PageTitle \"Monday\"", day);
        // Each category header must come before its prayers; the any-day prayer never appears in a
        // single day's view.
        Assert.True(day.IndexOf("\"Church\"") < day.IndexOf("\"Thanks for the church\""));
        Assert.True(day.IndexOf("\"Family\"") < day.IndexOf("\"Pray for my family\""));
        Assert.DoesNotContain("Peace on earth", day);

        // Takes the title of the first prayer under the first section header, i.e. the first
        // #textTextView line after it, with the text between its first pair of quotes; the
        // checkedBtn tap below hits that same first prayer.
        var first = day.Split('\n').SkipWhile(l => !l.Contains("#SectionTextView")).Skip(1).First(l => l.Contains("#textTextView")).Split('"')[1];
        phone.Tap("checkedBtn");
        Assert.Contains("checkbox_on", phone.Screen());
        // Ticking sets FinishedOn to today's date with no time part, as the comparison with
        // DateTime.Today requires.
        var ticked = (await DayPrayers()).Single(p => p.Title == first);
        Assert.Equal(DateTime.Today, ticked.FinishedOn);
    }

    [Fact]
    public async Task Add_a_day_prayer_with_its_category_and_day()
    {
        using var phone = await WeekOverview();
        phone.Tap("AddLayout");
        phone.Tap("Post");
        // Posting without a title shows this message and leaves the editor open for the retry
        // below.
        Assert.True(phone.Wait("Title is empty"));
        phone.Tap("Ok");

        phone.Type("et_title", "Strength for work");
        phone.Tap("tv_category");
        phone.Tap("Personal");
        phone.Tap("tv_select_day");
        phone.Tap("Friday");
        phone.Tap("Post");
        Assert.True(phone.Wait("Your item has been added!"));
        phone.Tap("Ok");

        Assert.Contains("#bottomTv \"Personal\"", phone.Screen());
        var added = (await DayPrayers()).Single(p => p.Title == "Strength for work");
        // Friday is stored as 5 and the picked category as the Label.
        Assert.Equal((5, "Personal"), (added.RemindEvery, added.Label));

        // No category, a day chosen then deleted, and a photo kept over a trip home: any day, "Others", one photo.
        var photo = Path.Combine(TestApp.DataDirectory, "photo.png");
        // The photo is written into the app's data directory so the picker can hand this file
        // back.
        File.WriteAllBytes(photo, TestApp.Png);
        phone.Tap("AddLayout");
        phone.Type("et_title", "Rest");
        phone.Tap("tv_select_day");
        phone.Tap("Friday");
        // Deleting the chosen day clears Friday, so the prayer falls back to any day.
        phone.Tap("tv_delete_day");
        phone.Tap("Add photo");
        phone.Tap("Choose photo");
        Assert.Equal("ok", phone.Pick(photo));
        // Sends the app home mid-edit; the next tap still finds the editor with its title and
        // photo.
        phone.Execute("home");
        phone.Tap("Post");
        Assert.True(phone.Wait("Your item has been added!"));
        phone.Tap("Ok");
        var rest = (await DayPrayers()).Single(p => p.Title == "Rest");
        // Any day is stored as -1 and a missing category as "Others", with the one photo kept.
        Assert.Equal((-1, "Others", 1), (rest.RemindEvery, rest.Label, rest.Media.Count));
    }

    [Fact]
    public async Task Edit_a_day_prayer_to_another_day()
    {
        using var phone = await WeekOverview();
        phone.Tap("Monday");
        phone.Tap("Pray for my family");
        phone.Tap("RightBtnImage");
        phone.Tap("Edit");

        phone.Type("et_title", "Pray for my parents");
        phone.Tap("tv_select_day");
        phone.Tap("Wednesday");
        phone.Tap("Save");
        // The editor shows the same "added" message after a save as after a new post.
        Assert.True(phone.Wait("Your item has been added!"));
        phone.Tap("Ok");

        var rows = WeekRows(phone);
        // The Family category moves to Wednesday's row and Monday's row no longer reads Family.
        Assert.Equal("Family", rows[rows.IndexOf("Wednesday") + 1]);
        Assert.NotEqual("Family", rows[rows.IndexOf("Monday") + 1]);
        phone.Tap("Wednesday");
        Assert.Contains("\"Pray for my parents\"", phone.Screen());
    }

    [Fact]
    public async Task A_day_prayer_shows_the_tapped_photo_and_moves_to_blessings_from_its_details()
    {
        using var phone = await WeekOverview();
        var family = (await DayPrayers()).Single(p => p.Title == "Pray for my family");
        // Two photos are attached through the service before the day view opens, so the details
        // load both.
        await Posts.AddMedia(family.Id.Value, "picture", new MemoryStream(TestApp.Png));
        await Posts.AddMedia(family.Id.Value, "picture", new MemoryStream(TestApp.Png));
        phone.Tap("Monday");
        phone.Tap("Pray for my family");
        Assert.Contains("#list_button_text \"Pray for my family\"", phone.Screen());

        phone.Execute("swipe viewPager");
        // After the swipe, the line following #viewPager is the shown page; the text after '['
        // identifies its image.
        var second = phone.Screen().Split('\n').SkipWhile(l => !l.Contains("#viewPager")).ElementAt(1).Split('[')[1];
        phone.Tap("ImageView");
        // The full-screen view must show the swiped-to image, not the first one.
        Assert.Equal(second, phone.Screen().Split('\n').Single(l => l.Contains("#image_touch")).Split('[')[1]);
        phone.Tap("closeButton");

        // Moving to blessings removes the prayer from the day prayers and stores it among list
        // items with category "blessing".
        phone.Tap("move_to_blessing");
        Assert.DoesNotContain(await DayPrayers(), p => p.Title == "Pray for my family");
        Assert.Contains((await Posts.GetListItems(null, true)), p => p.Title == "Pray for my family" && p.Category == "blessing");
    }

    [Fact]
    public async Task A_day_reminder_is_saved_for_its_day_and_deleted()
    {
        using var phone = await WeekOverview();
        var users = DI.Container.GetInstance<IUserService>();
        phone.Tap("Monday");
        phone.Tap("RightBtnImage");

        // Saving before any time is set stores no reminder on the server.
        phone.Tap("Save");
        Assert.Empty((await users.GetUserFromServer()).DayReminders);
        phone.Tap("etReminder");
        phone.Execute("time 06:45");
        phone.Tap("Save");
        var reminder = Assert.Single((await users.GetUserFromServer()).DayReminders);
        // Monday is day 1, and the picked time keeps its hour and minute.
        Assert.Equal((1, 6, 45), (reminder.Day, reminder.ReminderAt.Hour, reminder.ReminderAt.Minute));

        phone.Tap("RightBtnImage");
        // Reopening the reminders shows the saved time; ivReminderDelete then removes it on the
        // server.
        Assert.Contains("#etReminder \"06:45\"", phone.Screen());
        phone.Tap("ivReminderDelete");
        Assert.Empty((await users.GetUserFromServer()).DayReminders);
    }

    [Fact]
    public async Task Deleting_day_prayers_skips_those_not_loaded_here_and_fails_when_the_server_refuses()
    {
        await TestApp.LoggedInUser();
        var fromOtherPhone = TestApp.NewPost("dayprayer", "Added on the tablet");
        fromOtherPhone.RemindEvery = 1;
        // Added through the model endpoint directly, skipping the post service, so this phone's
        // service has not loaded the prayer.
        var id = (await DI.Container.GetInstance<RaltaBex.Interfaces.ApiEndpoints.IModelEndpoint<Post>>().AddItem(fromOtherPhone)).Id.Value;

        // An id that the service never loaded still makes the delete return true, and the day
        // prayer list is empty afterwards.
        Assert.True(await Posts.DeleteItems(new List<int> { id }));
        Assert.Empty(await DayPrayers());

        await AddDayPrayer("Kept when offline", 1, "Family");
        var kept = (await DayPrayers()).Single(p => p.Title == "Kept when offline").Id.Value;
        // While the Offline scope is open the server cannot be reached and the delete returns
        // false; disposing the scope restores the connection.
        using (TestApp.Offline())
        {
            Assert.False(await Posts.DeleteItems(new List<int> { kept }));
        }
    }
}

/*
 * Seeds posts with reminder settings through the post service, starts the phone, and inspects the
 * work queued on the host to see which reminders were scheduled and when. Running the queued work
 * with run-work posts notifications, which the tests read as text and open to reach a prayer's
 * alert screen. Host.QueuedWork is cleared before a start or a boot so that only the scheduling
 * done by that step is counted.
 */
using Android.Standin;
using RaltaBex.Device;
using RaltaBex.Interfaces.Services;

namespace RaltaBex.Tests;

// J36, J37: prayer reminders scheduled at start and at boot, their notifications and alert, and the push token.
public class ReminderTests
{
    // An every-day prayer, a Tuesday prayer, and two entries that get no reminder.
    static async Task<(int everyDay, int tuesday)> Prayers()
    {
        await TestApp.LoggedInUser();
        // Adds one post and returns its server id; a false reminder leaves NextReminder null, so
        // the entry has no reminder time.
        async Task<int> Add(string category, string title, int every, bool reminder)
        {
            var post = TestApp.NewPost(category, title);
            post.RemindEvery = every;
            post.NextReminder = reminder ? DateTime.Today.AddHours(7) : null;
            return (await DI.Container.GetInstance<IPostService>().AddItem(post)).Id.Value;
        }
        // Of these four, only the first two appear in the expected schedule: the entry with -2 and
        // no time and the goals entry get nothing.
        var everyDay = await Add("prayer", "Morning prayer", -1, true);
        var tuesday = await Add("proclamation", "Tuesday proclamation", 2, true);
        await Add("prayer", "Without a reminder", -2, false);
        await Add("goals", "A goal", -1, true);
        return (everyDay, tuesday);
    }

    /// <summary>
    /// Counts queued work items per PRAYERID read from their input data; items without that key are
    /// grouped under 0.
    /// </summary>
    static Dictionary<int, int> Scheduled() =>
        Host.QueuedWork.GroupBy(w => w.InputData.GetInt("PRAYERID", 0)).ToDictionary(g => g.Key, g => g.Count());

    [Fact]
    public async Task Reminders_are_scheduled_at_start_and_at_boot_and_post_their_notifications()
    {
        var (everyDay, tuesday) = await Prayers();
        Host.QueuedWork.Clear();
        using var phone = TestApp.StartPhone();

        // A start must queue 31 items for the daily prayer and 4 for the weekly one, and a boot
        // must rebuild exactly the same set after the queue is cleared.
        var expected = new Dictionary<int, int> { { everyDay, 31 }, { tuesday, 4 } };
        Assert.Equal(expected, Scheduled());
        Host.QueuedWork.Clear();
        phone.Execute("boot");
        Assert.Equal(expected, Scheduled());
        // RemindEvery 2 matches DayOfWeek.Tuesday, so now plus each item's InitialDelay must fall
        // on a Tuesday.
        Assert.All(Host.QueuedWork.Where(w => w.InputData.GetInt("PRAYERID", 0) == tuesday), w => Assert.Equal(DayOfWeek.Tuesday, (DateTime.Now + w.InitialDelay).DayOfWeek));

        phone.Execute("run-work");
        var notifications = phone.Notifications();
        // A notification reads the prefix and the title, then a newline and the content.
        Assert.Contains("Devoted: Morning prayer\nContent of Morning prayer", notifications);
        Assert.Contains("Devoted: Tuesday proclamation", notifications);
    }

    [Fact]
    public async Task A_weekly_reminder_for_a_later_day_comes_this_week()
    {
        await TestApp.LoggedInUser();
        var tomorrow = TestApp.NewPost("prayer", "Tomorrow's prayer");
        // RemindEvery holds tomorrow's DayOfWeek number, for example 3 for Wednesday when today is
        // Tuesday.
        tomorrow.RemindEvery = (int)DateTime.Today.AddDays(1).DayOfWeek;
        tomorrow.NextReminder = DateTime.Today.AddHours(7);
        await DI.Container.GetInstance<IPostService>().AddItem(tomorrow);
        Host.QueuedWork.Clear();
        using var phone = TestApp.StartPhone();

        // The earliest queued delay must land on tomorrow's date, not a week later.
        Assert.Equal(DateTime.Today.AddDays(1), (DateTime.Now + Host.QueuedWork.Min(w => w.InitialDelay)).Date);
    }

    [Fact]
    public async Task Each_notification_opens_the_alert_of_its_own_prayer()
    {
        await Prayers();
        using var phone = TestApp.StartPhone();
        phone.Execute("run-work");

        // Finds the first notification line that contains ": " plus the title and opens it by the
        // part of that line before its first period.
        void Open(string title) => phone.Execute("open-notification " + phone.Notifications().Split('\n').First(l => l.Contains(": " + title)).Split('.')[0]);

        Open("Morning prayer");
        var first = phone.Screen();
        Assert.Contains("#titleTV \"Morning prayer\"", first);
        Assert.Contains("#repeatText \"Every day\"", first);
        phone.Tap("Not now");

        Open("Tuesday proclamation");
        Assert.Contains("#titleTV \"Tuesday proclamation\"", phone.Screen());
        // Go to prayer leads from the alert to the prayer itself, whose page shows its title.
        phone.Tap("Go to prayer");
        Assert.Contains("#title \"Tuesday proclamation\"", phone.Screen());
    }

    [Fact]
    public async Task Without_a_user_the_reminders_post_nothing()
    {
        await Prayers();
        using var phone = TestApp.StartPhone();
        // The log-out comes after scheduling, so queued work exists but must find no user and post
        // nothing.
        await DI.Container.GetInstance<IUserService>().Logout();

        phone.Execute("run-work");
        Assert.Equal("no notifications", phone.Notifications());
    }

    [Fact]
    public async Task The_push_token_is_sent_at_start_and_emptied_at_log_out()
    {
        var (email, password) = await TestApp.LoggedInUser();
        var users = DI.Container.GetInstance<IUserService>();
        using var phone = TestApp.StartPhone();
        // Starting the phone sends a push token to the server for the logged-in user.
        Assert.False(string.IsNullOrEmpty((await users.GetUserFromServer()).NotificationsToken));

        await users.Logout();
        await users.Login(email, password);
        // The log-out empties the token on the server, and a login through the service alone does
        // not send it again, so it reads back as empty or null.
        Assert.Equal("", (await users.GetUserFromServer()).NotificationsToken ?? "");
    }
}

/*
 * Browsing tests for the timeline, the list per type, the category chooser, search and tags.
 * UserWithEntries creates entries through IPostService with chosen types, dates and tags, then
 * truncates the local post repository. The phone therefore starts with nothing stored and has to
 * load every entry. Checks read the screen dump for text, for its absence, and for the order of
 * text by IndexOf.
 */
using Android.Standin;
using AndroidX.SwipeRefreshLayout.Widget;
using RaltaBex.Device;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Tests;

// J5-J7, J22, J23: the timeline with its month archive, a list per type, the category chooser, search and tags.
public class BrowsingTests
{
    /// <summary>
    /// CreatedAt and Tags are set before saving, so each test controls an entry's month and tag
    /// matches.
    /// </summary>
    static async Task<Post> Add(string category, string title, DateTime createdAt, params string[] tags)
    {
        var post = TestApp.NewPost(category, title);
        post.CreatedAt = createdAt;
        post.Tags = tags.ToList();
        return await DI.Container.GetInstance<IPostService>().AddItem(post);
    }

    // A user with entries of several types and months, past the subscription screen on the timeline, with nothing
    // stored on the phone yet, as after a log-in on a fresh install.
    static async Task<Phone> UserWithEntries()
    {
        await TestApp.LoggedInUser();
        // Twenty days before the first of this month is always in an earlier month, e.g. 1 March
        // minus 20 days is 9 February, so "Old sermon" lands in a collapsed month.
        var monthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        await Add("prayer", "Pray for rain", DateTime.Now, "hope");
        await Add("sermons", "Old sermon", monthStart.AddDays(-20), "faith");
        await Add("books", "Mere Christianity", DateTime.Now, "faith");
        await Add("books", "Bible", DateTime.Now);
        // Dated far in the future, the draft still has to appear under Drafts rather than among
        // dated entries.
        var draft = TestApp.NewPost("diary", "Half a thought");
        draft.IsDraft = true;
        draft.CreatedAt = new DateTime(3000, 1, 1);
        await DI.Container.GetInstance<IPostService>().AddItem(draft);
        // Emptying local posts after the adds makes the phone fetch everything, as on a fresh
        // install.
        await DI.Container.GetInstance<IPostRepository>().Truncate();
        return TestApp.StartPastSubscription();
    }

    [Fact]
    public async Task Timeline_groups_this_month_expands_an_earlier_month_and_refreshes()
    {
        using var phone = await UserWithEntries();

        var screen = phone.Screen();
        // Order expected on screen: the Drafts header, the draft, the Today header, then today's
        // entry.
        Assert.True(screen.IndexOf("\"Drafts\"") < screen.IndexOf("\"Half a thought\""));
        Assert.True(screen.IndexOf("\"Half a thought\"") < screen.IndexOf("\"Today\""));
        Assert.True(screen.IndexOf("\"Today\"") < screen.IndexOf("\"Pray for rain\""));
        // The earlier month stays collapsed behind a button that counts its one hidden entry.
        Assert.DoesNotContain("Old sermon", screen);

        phone.Tap("Show 1 items");
        screen = phone.Screen();
        Assert.Contains("\"Old sermon\"", screen);
        Assert.DoesNotContain("Show 1 items", screen);

        // An entry added after the timeline loaded appears only after pull to refresh.
        await Add("diary", "Written elsewhere", DateTime.Now);
        phone.Execute("pull");
        Assert.Contains("\"Written elsewhere\"", phone.Screen());
    }

    [Fact]
    public async Task A_list_per_type_from_the_menu_and_from_a_category_chip()
    {
        using var phone = await UserWithEntries();

        phone.Tap("BOOKS");
        var books = phone.Screen();
        Assert.Contains("#headerTitle \"Books\"", books);
        Assert.Contains("Button \"Mere Christianity\"", books);
        Assert.DoesNotContain("Pray for rain", books);
        // Views are looked up and refreshed on the UI thread. Two pulls in a row, then Settle,
        // must still list Bible exactly once, so overlapping refreshes may not duplicate entries.
        var list = Host.RunOnUi(() => Host.CurrentActivity.FindViewById<SwipeRefreshLayout>(Host.IdOf("swipeContainer")));
        Host.RunOnUi(() => { Host.PullToRefresh(list); Host.PullToRefresh(list); });
        phone.Settle();
        Assert.Single(phone.Screen().Split('\n'), l => l.Contains("#TitleTextView \"Bible\""));
        // Opening a book replaces the list, so Bible's row is gone.
        phone.Tap("Mere Christianity");
        Assert.DoesNotContain("#TitleTextView \"Bible\"", phone.Screen());

        phone.Tap("MenuLayout");
        phone.Tap("Prayer");
        var prayers = phone.Screen();
        Assert.Contains("\"Pray for rain\"", prayers);
        // The prayer list ends with the configured closing text.
        Assert.Contains(ConfigSettings.PrayerEndText, prayers);
        Assert.DoesNotContain("Mere Christianity", prayers);

        // Added while the app is open, the blessing entry is reached again after visiting the
        // menu's Blessing page and going back; its BLESSING chip then opens the Blessing list.
        await Add("blessing", "Rain came", DateTime.Now);
        phone.Tap("MenuLayout");
        phone.Tap("Blessing");
        phone.Tap("goToBlessingText");
        phone.Execute("back");
        phone.Tap("BLESSING");
        Assert.Contains("#headerTitle \"Blessing\"", phone.Screen());
    }

    [Fact]
    public async Task The_add_button_opens_the_category_chooser_and_its_editor()
    {
        using var phone = await UserWithEntries();

        phone.Tap("AddLayout");
        phone.Tap("Writing");
        var categories = phone.Screen();
        // Every category except Dreams must be offered in the chooser.
        foreach (var category in ConfigSettings.Categories.Where(c => c.ItemType != MenuItemType.Dreams))
        {
            Assert.Contains($"#TitleTextView \"{category.Name}\"", categories);
        }
        phone.Tap("Diary");
        // Choosing Diary opens its editor with the type name in capitals as title.
        Assert.Contains("#PageTitle \"DIARY\"", phone.Screen());
    }

    [Fact]
    public async Task Search_finds_entries_by_title_and_tag_only()
    {
        using var phone = await UserWithEntries();
        phone.Tap("SearchLayout");

        // "RAIN" finding "Pray for rain" shows that title search ignores case.
        phone.Type("fragment_search_Query", "RAIN");
        phone.Key("fragment_search_Query", "done");
        var byTitle = phone.Screen();
        Assert.Contains("\"Pray for rain\"", byTitle);
        Assert.DoesNotContain("Mere Christianity", byTitle);

        // "faith" is only a tag, carried by "Mere Christianity" and "Old sermon"; "Pray for rain"
        // has the tag "hope".
        phone.Type("fragment_search_Query", "faith");
        phone.Key("fragment_search_Query", "done");
        var byTag = phone.Screen();
        Assert.Contains("\"Mere Christianity\"", byTag);
        Assert.DoesNotContain("Pray for rain", byTag);

        phone.Type("fragment_search_Query", "old");
        phone.Key("fragment_search_Query", "done");
        // Search finds "Old sermon" even though the timeline keeps its month collapsed.
        Assert.Contains("\"Old sermon\"", phone.Screen());

        phone.Type("fragment_search_Query", "nothing like it");
        phone.Key("fragment_search_Query", "done");
        // A query matching nothing shows the no-results element.
        Assert.Contains("#fragment_search_no_results_string", phone.Screen());
    }

    [Fact]
    public async Task A_tag_lists_the_entries_that_carry_it()
    {
        using var phone = await UserWithEntries();

        // Tapping a tag lists every entry carrying it, across months.
        phone.Tap("#faith");
        var tagged = phone.Screen();
        Assert.Contains("#PageTitle \"#faith\"", tagged);
        Assert.Contains("\"Mere Christianity\"", tagged);
        Assert.Contains("\"Old sermon\"", tagged);
        Assert.DoesNotContain("Pray for rain", tagged);

        // A type chip in the tag list opens that type's list.
        phone.Tap("SERMONS");
        Assert.Contains("#headerTitle \"Sermons\"", phone.Screen());
    }
}

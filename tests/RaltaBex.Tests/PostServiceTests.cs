using RaltaBex.Exceptions;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Tests;

// Entries through the app's PostService against the backend.
public class PostServiceTests
{
    static IPostService Posts => DI.Container.GetInstance<IPostService>();

    static async Task<List<Post>> ServerList(Dictionary<string, object> filters = null) =>
        (await Posts.GetListItems(filters, true)).Where(p => p.PostType == PostType.Post).ToList();

    [Fact]
    public async Task Add_list_with_filters_update_and_delete_entries()
    {
        await TestApp.LoggedInUser();
        var prayer = await Posts.AddItem(TestApp.NewPost("prayer", "Morning prayer"));
        var sermon = await Posts.AddItem(TestApp.NewPost("sermons", "Sunday sermon"));
        Assert.True(prayer.Id > 0);

        Assert.Equal(new[] { "Morning prayer" }, (await ServerList(new Dictionary<string, object> { { "category", "prayer" } })).Select(p => p.Title));

        prayer.Title = "Evening prayer";
        await Posts.UpdateItem(prayer);
        Assert.Equal("Evening prayer", (await Posts.GetItem(prayer.Id.Value, true)).Title);

        await Posts.DeleteItem(sermon.Id.Value);
        Assert.Equal(new[] { "Evening prayer" }, (await ServerList()).Select(p => p.Title));
    }

    [Fact]
    public async Task An_entry_without_a_title_is_refused_unless_it_is_a_draft()
    {
        await TestApp.LoggedInUser();

        await Assert.ThrowsAsync<EmptyTitleException>(() => Posts.AddItem(TestApp.NewPost("diary", "")));
        var draft = TestApp.NewPost("diary", "");
        draft.IsDraft = true;
        Assert.NotNull(await Posts.AddItem(draft));
        Assert.Single(await ServerList());
    }

    [Fact]
    public async Task Past_31_entries_a_subscription_is_needed()
    {
        await TestApp.LoggedInUser();
        for (var i = 1; i <= 31; i++)
        {
            await Posts.AddItem(TestApp.NewPost("diary", "Day " + i));
        }

        var refused = await Assert.ThrowsAsync<Exception>(() => Posts.AddItem(TestApp.NewPost("diary", "Day 32")));
        Assert.Equal("No Valid subscription!", refused.Message);
        Assert.Equal(31, (await ServerList()).Count);
    }
}

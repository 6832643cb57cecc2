/*
 * Creates, reads, updates and deletes posts and their media for the current user, and copies posts
 * between the server and local storage. Most operations build a new CachedRepository over the
 * authenticated API client, look up the user and other services through DI.Container, and pass the
 * repository a flag that is true only when the user's AppUsage is Backend. Every read goes through
 * GetItemsGeneral, which applies dictionary-based filters. The public read methods then group the
 * result by date, category or weekday, some adding synthetic Header and Add posts for list
 * display. Failures whose message contains "canceled" are retried by calling the same method
 * again.
 */
using RaltaBex.Api.Endpoints;
using RaltaBex.Exceptions;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Enums;
using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;
using RaltaBex.Store.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using SecureStorage = Xamarin.Essentials.SecureStorage;

namespace RaltaBex.Services
{
    public class PostService : IPostService
    {
        /// <summary>
        /// Endpoint used only for the bulk offline download and the bulk offline delete. Every
        /// other path goes through a CachedRepository or the media endpoint.
        /// </summary>
        IModelEndpoint<Post> PostEndpoint;
        /// <summary>
        /// Retry counter shared by all methods that check it. It is incremented but never reset in
        /// this class, so the limit of three retries applies to the instance as a whole, not to
        /// each call.
        /// </summary>
        private int NumberOfTries;

        public PostService(IModelEndpoint<Post> endpoint)
        {
            PostEndpoint = endpoint;
        }

        /// <summary>
        /// Turns an existing post into a new one: the old Id becomes ParentId, every prayer point
        /// is marked not done, and Id is cleared so AddItem inserts a new record. The passed object
        /// itself is changed. Id must have a value, because Id.Value throws on null.
        /// </summary>
        public async Task<Post> CloneItem(Post newModel)
        {
            newModel.ParentId = newModel.Id.Value;

            newModel.PrayerPoints?.ForEach(pp => pp.Done = false);

            newModel.Id = null;

            return await AddItem(newModel);
        }

        public async Task<Post> AddItem(Post newModel)
        {
            try {
                // A non-draft post must have a non-empty title. Drafts may be saved without one.
                if (!Validator.NotEmpty(newModel.Title) && !newModel.IsDraft)
                {
                    throw new EmptyTitleException();
                }

                // An Id of 0 is turned into null, the same as a cleared Id. UploadAllOnline relies
                // on this when it sets Id to 0 to force a re-insert.
                if (newModel.Id == 0)
                    newModel.Id = null;

                var repo = new CachedRepository<BaseRepository<Post>, GenericAuthenticatedAPIClient<Post>, Post>();
                User user = await DI.Container.GetInstance<IUserService>().CurrentUser();

                // Saving a post in the "books" category records its title in the user's Books
                // list, once per title, and saves the user before the post itself is inserted.
                if (newModel.Category == "books" && !user.Books.Contains(newModel.Title))
                {
                    user.Books.Add(newModel.Title);
                    await DI.Container.GetInstance<IUserRepository>().SaveUser(user);
                }

                // A device-local post count kept in secure storage. If the key is missing or its
                // value does not parse, TryParse leaves the count at 0.
                string postCount = await SecureStorage.GetAsync("POST_COUNT");
                int.TryParse(postCount, out int intPostCounts);

                // One account, compared case-insensitively by email, skips the post limit
                // entirely.
                if (user.Email.ToLower() != "admin@sample-app.example") { 

                    // The limit applies when either the device count or the user's PostCounts has
                    // reached 31. A user with 30 posts can still add, and that insert raises both
                    // counts to 31. The next add then throws unless the user has a subscription
                    // other than Free.
                    if (intPostCounts >= 31 || user.PostCounts >= 31)
                    {
                        if (user.Subscription == null || user.Subscription.SubscriptionType == SubscriptionType.Free)
                        {
                            throw new Exception("No Valid subscription!");
                        }
                    }
                }

                Post res = await repo.Insert(newModel, user.AppUsage == AppUsage.Backend);

                // Both counters go up by one only when the repository returns a post. A null
                // result leaves them, and the stored value, unchanged.
                if(res != null)
                {
                    user.PostCounts += 1;
                    intPostCounts += 1;

                    await SecureStorage.SetAsync("POST_COUNT", intPostCounts.ToString());
                    await DI.Container.GetInstance<IUserRepository>().SaveUser(user);
                } 
         
                return res;
            }
            catch (Exception e)
            {
                // A "canceled" failure, matched case-insensitively, re-runs the whole method. That
                // repeats the title check, the books update and the limit check. This works only
                // while the shared counter is below 3.
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await AddItem(newModel);
                } else
                {
                    throw e;
                }
            }
            
        }

        /// <summary>
        /// Uploads one media stream for a post. On success, the post is fetched again with force
        /// set, so the cached copy picks up the new media. The force only takes effect for Backend
        /// users, and the fetched post is not used.
        /// </summary>
        public async Task<bool> AddMedia(int modelId, string name, System.IO.MemoryStream media)
        {
            try {
                bool res = await DI.Container.GetInstance<IMediaEndpoint>().AddMedia(modelId, name, media);
                if (res)
                {
                    await GetItem(modelId, true);
                }
                return res;
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await AddMedia(modelId, name, media);
                }
                else
                {
                    throw e;
                }
            }
            
        }

        /// <summary>
        /// Deletes by building a stub post that carries only the Id. Errors are written to the
        /// console and rethrown unchanged, with no retry.
        /// </summary>
        public async Task<bool> DeleteItem(int id)
        {
            try {
                var repo = new CachedRepository<BaseRepository<Post>, GenericAuthenticatedAPIClient<Post>, Post>();
                User user = await DI.Container.GetInstance<IUserService>().CurrentUser();
                Post post = new Post() { Id = id };
                return await repo.Delete(post, user.AppUsage == AppUsage.Backend);
            } catch(Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Bulk variant of DeleteItem: the ids are handed to the repository in one call, and it has
        /// the same log-and-rethrow handling with no retry.
        /// </summary>
        public async Task<bool> DeleteItems(List<int> ids)
        {
            try
            {
                var repo = new CachedRepository<BaseRepository<Post>, GenericAuthenticatedAPIClient<Post>, Post>();
                User user = await DI.Container.GetInstance<IUserService>().CurrentUser();
                return await repo.DeleteItems(ids, user.AppUsage == AppUsage.Backend);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Deletes media straight through the media endpoint. Unlike AddMedia, it does not fetch
        /// the post again afterwards.
        /// </summary>
        public async Task<bool> DeleteMedia(int modelId, int mediaId)
        {
            try {
                return await DI.Container.GetInstance<IMediaEndpoint>().DeleteMedia(modelId, mediaId);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await DeleteMedia(modelId, mediaId);
                }
                else
                {
                    throw e;
                }
            }
        }

        public async Task<Post> GetItem(int id, bool force)
        {
            try {
                User user = await DI.Container.GetInstance<IUserService>().CurrentUser();
                var repo = new CachedRepository<BaseRepository<Post>, GenericAuthenticatedAPIClient<Post>, Post>();
                // A forced reload is requested only when the caller asks for it and the user's
                // AppUsage is Backend. Otherwise the repository is called with false.
                return await repo.Get(id, force && user.AppUsage == AppUsage.Backend);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await GetItem(id, force);
                }
                else
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// Keeps only ASCII digits, ASCII letters, '.' and '_'. For example, "a/b c-1.jpg" becomes
        /// "abc1.jpg". Null or empty input is returned as it is. GetAllOffline uses it to turn a
        /// media URL into the file name passed to DownloadFile.
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
        // To offline
        public async Task<bool> GetAllOffline(Action<(int count, int total)> downloadUpdated)
        {
            try
            {
                // Fetches the full post list from the endpoint. For each post it downloads every
                // media file, keyed by media id, lower-cased type and sanitized URL. It reports
                // progress as (posts handled, total posts) after each post's media are done. A
                // "canceled" retry starts the whole download again from the first post.
                var items = await PostEndpoint.GetItemsOffline();

                int count = 0;
                foreach (var item in items)
                {
                    count += 1;
                    if (item.Media != null && item.Media.Count > 0)
                    {
                        foreach (var m in item.Media)
                        {
                            await DI.Container.GetInstance<IMediaEndpoint>().DownloadFile(m.Id.GetValueOrDefault(), m.Type.ToString().ToLower(), RemoveSpecialCharacters(m.Url));
                        }
                    }
                    downloadUpdated?.Invoke((count, items.Count));
                }

                var repo = new CachedRepository<BaseRepository<Post>, GenericAuthenticatedAPIClient<Post>, Post>();

                // The downloaded posts are stored locally only after every media download has
                // finished. They are then read back with force false, and the returned list is not
                // used.
                await repo.InsertAll(items);
                await repo.All(null, false);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await GetAllOffline(downloadUpdated);
                }
                else
                {
                    throw e;
                }
            }
            // Reached only when no exception escaped. Failures are rethrown, never reported as
            // false.
            return true;
        }

        /// <summary>
        /// Clears the offline copy through the endpoint. It uses the same shared-counter retry on
        /// "canceled" errors.
        /// </summary>
        public async Task<bool> DeleteAllOffline()
        {
            try
            {
                return await PostEndpoint.DeleteAllOffline();
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await DeleteAllOffline();
                }
                else
                {
                    throw e;
                }
            }
        }

        // To Online
        public async Task<bool> UploadAllOnline(Action<(int count, int total)> downloadUpdated)
        {
            try
            {
                var repo = new CachedRepository<BaseRepository<Post>, GenericAuthenticatedAPIClient<Post>, Post>();

                // Reads every locally stored post without forcing a reload, then uploads them one
                // by one.
                var items = await repo.All(null, false);

                int count = 0;
                foreach (var item in items)
                {
                    count += 1;
                    // Because AddItem turns Id 0 into null, each post is inserted as a new record.
                    // Each one therefore goes through the title check and the post limit, and
                    // raises the post counts.
                    item.Id = 0; // So that its added again
                    var updated = await AddItem(item);
                    if (item.Media != null && item.Media.Count > 0)
                    {
                        foreach (var m in item.Media)
                        {
                            // Each media file is looked up under the media endpoint's Documents
                            // folder by its Url. Files that are not there are skipped without
                            // error. The bytes are uploaded against the Id of the newly inserted
                            // post, not the old one.
                            var docsDir = MediaEndpoint.Documents;
                            var file = Path.Combine(docsDir, m.Url);
                            if (File.Exists(file))
                            {
                                byte[] bytes = File.ReadAllBytes(file);
                                await DI.Container.GetInstance<IMediaEndpoint>().UploadMedia(updated.Id.Value, m.Type.ToString().ToLower(), bytes);
                            }
                        }
                    }
                    // Progress is reported once per post, after its media, as (posts handled,
                    // total local posts).
                    downloadUpdated?.Invoke((count, items.Count));
                }
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await UploadAllOnline(downloadUpdated);
                }
                else
                {
                    throw e;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the posts grouped by calendar day of CreatedAt. Posts in the menu category whose
        /// item type is DayPrayer are left out, compared case-insensitively by name. Drafts are
        /// ordered ahead of other posts, then newest first. An optional "selected_book" filter
        /// keeps only posts whose title contains it, ignoring case.
        /// </summary>
        public async Task<Dictionary<DateTime, List<Post>>> GetItems(Dictionary<string, dynamic> filters = null, bool force = false)
        {
            User user = await DI.Container.GetInstance<IUserService>().CurrentUser();
            List<Post> filteredList = await GetItemsGeneral(filters, force && user.AppUsage == AppUsage.Backend);
            filteredList = filteredList.Where(i => i.Category.ToLower() != ConfigSettings.MenuItems.Find(mi => mi.ItemType == MenuItemType.DayPrayer).Name.ToLower()).ToList();
            filteredList = filteredList.OrderByDescending(i => i.IsDraft).ThenByDescending(i => i.CreatedAt).ToList();

            if (filters != null && filters.ContainsKey("selected_book") && filters["selected_book"] != null)
            {
                dynamic book = filters["selected_book"];
                filteredList = filteredList.Where(i => i.Title.ToLower().Contains(book.ToString().ToLower())).ToList();
            }

            try
            {
                // Every post created on the same day falls under one key, whatever its time. For
                // example, posts at 09:00 and 18:30 on one date share a single entry.
                var groups = filteredList.GroupBy(m => m.CreatedAt.Date).ToDictionary(g => g.Key, g => g.ToList());

                return groups;
            }
            catch (Exception e)
            {
                // This retry neither checks nor increments NumberOfTries, unlike the
                // shared-counter retries elsewhere in the class.
                if (e.Message.ToLower().Contains("canceled"))
                {
                    return await GetItems(filters, force);
                }
                else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Loads all posts, passing the filters to the repository as well, and then filters them in
        /// memory. Without a "searching" key, the category, date range and tag filters apply. With
        /// it, only a title-or-tag text search runs. A null dictionary returns the list unfiltered.
        /// </summary>
        private async Task<List<Post>> GetItemsGeneral(Dictionary<string, dynamic> filters = null, bool force = false)
        {
            var repo = new CachedRepository<BaseRepository<Post>, GenericAuthenticatedAPIClient<Post>, Post>();
            User user = await DI.Container.GetInstance<IUserService>().CurrentUser();
            var rawList = await repo.All(filters, force && user.AppUsage == AppUsage.Backend);

            List<Post> filteredList = rawList;

            if (filters != null && !filters.ContainsKey("searching"))
            {
                if (filters.ContainsKey("category"))
                {
                    // The category "voice recordings" is not compared as a category. It selects
                    // posts that have at least one Audio media item. Any other value must equal
                    // the post's Category exactly, case included.
                    if (filters["category"] == "voice recordings")
                    {
                        filteredList = filteredList.Where(i => i.Media != null && i.Media.Where(m => m.Type == Store.Enums.MediaType.Audio).Count() > 0).ToList();
                    }
                    else
                    {
                        filteredList = filteredList.Where(i => i.Category == filters["category"]).ToList();
                    }
                }

                // "from" and "to" are both inclusive bounds on CreatedAt and can be used
                // separately or together.
                if (filters.ContainsKey("from"))
                {
                    filteredList = filteredList.Where(i => i.CreatedAt >= filters["from"]).ToList();
                }
                if (filters.ContainsKey("to"))
                {
                    filteredList = filteredList.Where(i => i.CreatedAt <= filters["to"]).ToList();
                }
                if (filters.ContainsKey("tags"))
                {
                    // "tags" must be a string array. A post is kept when any of its tags appears
                    // in it, compared exactly.
                    filteredList = filteredList.Where(i => i.Tags.Any(t => (filters["tags"] as string[]).ToList().Contains(t)) == true).ToList();
                }
            }
            else if (filters != null)
            {
                // Search mode needs a "title" entry; a missing key makes the dictionary indexer
                // throw. The query matches, ignoring case, any part of the title (a null title
                // counts as empty) or of any tag.
                string query = filters["title"].ToString().ToLower();
                filteredList = filteredList.Where(i => (i.Title ?? "").ToLower().Contains(query) || i.Tags.Any(t => t.ToLower().Contains(query))).ToList();
            }

            return filteredList;
        }

        /// <summary>
        /// Flattens the per-category groups into one list for display: a Header post titled with
        /// the category, then that category's posts, then an Add placeholder whose Label names the
        /// category. For example, {"family": [p1, p2]} becomes Header "family", p1, p2, Add.
        /// </summary>
        public async Task<List<Post>> GetDayItemsPerCategoryAsList(Dictionary<string, object> filters = null, bool force = false)
        {
            List<Post> ListItems = new List<Post>();

            Dictionary<string, List<Post>> dayObjectDictionary = await GetDayItemsPerCategory(filters, force);
            foreach (KeyValuePair<string, List<Post>> kvp in dayObjectDictionary)
            {
                ListItems.Add(new Post() { PostType = PostType.Header, Title = kvp.Key });
                foreach (Post p in kvp.Value)
                {
                    ListItems.Add(p);
                }
                ListItems.Add(new Post() { PostType = PostType.Add, Title = "Type your prayer", Label = kvp.Key }); // Label is used to indicate the category it belongs to
            }

            return ListItems;
        }

        /// <summary>
        /// Groups the posts by Label, with null labels collected under "others". Drafts come first,
        /// then newest first.
        /// </summary>
        public async Task<Dictionary<string, List<Post>>> GetDayItemsPerCategory(Dictionary<string, dynamic> filters = null, bool force = false)
        {
            User user = await DI.Container.GetInstance<IUserService>().CurrentUser();
            List<Post> filteredList = await GetItemsGeneral(filters, force && user.AppUsage == AppUsage.Backend);
            if (filters != null && filters.ContainsKey("day"))
            {
                filteredList = filteredList.Where(i =>
                {
                    // A "day" filter keeps posts whose RemindEvery equals it. Posts with
                    // RemindEvery 7 are also kept for any day other than -1. For day 3, posts with
                    // 3 and 7 stay and a post with 2 is dropped. For day -1, only posts with -1
                    // stay.
                    if (i.RemindEvery != (int)filters["day"])
                    {
                        if (i.RemindEvery == 7)
                        {
                            return (int)filters["day"] != -1;
                        }
                        return false;
                    }
                    return true;
                }).ToList();
            }

            filteredList = filteredList.OrderByDescending(i => i.IsDraft).ThenByDescending(i => i.CreatedAt).ToList();

            try
            {
                var groups = filteredList.GroupBy(m => m.Label ?? "others").ToDictionary(g => g.Key, g => g.ToList());

                return groups;
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled"))
                {
                    return await GetDayItemsPerCategory(filters, force);
                }
                else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Groups posts by RemindEvery into weekday keys 0 to 6 (DayOfWeek numbering, 0 being
        /// Sunday), 7 for every day and -1 for any day. The 7 group is spread over all weekdays.
        /// Days are then rotated to start from today, and the -1 group is split off. The result
        /// holds one dictionary, or two when -1 posts exist.
        /// </summary>
        public async Task<List<Dictionary<int, List<Post>>>> GetDayItems(Dictionary<string, object> filters = null, bool force = false)
        {
            User user = await DI.Container.GetInstance<IUserService>().CurrentUser();
            List<Post> filteredList = await GetItemsGeneral(filters, force && user.AppUsage == AppUsage.Backend);

            filteredList = filteredList.OrderByDescending(i => i.IsDraft).ThenBy(i => i.RemindEvery).ToList();

            try
            {
                List<Dictionary<int, List<Post>>> returnedItems = new List<Dictionary<int, List<Post>>>();
                Dictionary<int, List<Post>> groupedList = filteredList.GroupBy(m => m.RemindEvery).ToDictionary(g => g.Key, g => g.ToList());
                // "Any day" always come last

                int any_day_index = groupedList.Keys.ToList().IndexOf(-1);

                // If there are every day items, add them to each day of the week and remove the every day group
                int every_day_index = groupedList.Keys.ToList().IndexOf(7);
                // Weekdays that already have posts get the every-day posts appended. Missing
                // weekdays are given the very same list instance, so those days share one list
                // object.
                if (groupedList.Keys.Count > 0 && every_day_index != -1)
                {
                    var every_day_item = groupedList[7];
                    groupedList.Remove(7);

                    for (int i = 0; i < 7; i++)
                    {
                        if (groupedList.Keys.ToList().IndexOf(i) != -1)
                        {
                            groupedList[i].AddRange(every_day_item);
                        }
                        else
                        {
                            groupedList.Add(i, every_day_item);
                        }
                    }
                }
                // Sorting by key puts -1 first and then 0 to 6 before the rotation below.
                groupedList = groupedList.OrderBy(d => d.Key).ToDictionary(g => g.Key, g => g.Value);

                int current_day = (int)DateTime.Today.DayOfWeek;

                var orderedGroupedList = new Dictionary<int, List<Post>>();

                // Rotates the week to begin today. If today is Wednesday (3), the order becomes 3,
                // 4, 5, 6, then -1, 0, 1, 2 from the second loop. Days with no posts are left out.
                for (int i = current_day; i < 7; i++)
                {
                    if (groupedList.Keys.ToList().IndexOf(i) != -1)
                    {
                        orderedGroupedList[i] = groupedList[i];
                    }
                }
                for (int i = -1; i < current_day; i++)
                {
                    if (groupedList.Keys.ToList().IndexOf(i) != -1)
                    {
                        orderedGroupedList[i] = groupedList[i];
                    }
                }

                groupedList = orderedGroupedList;

                // Put the any day items in a separate group at the end
                if (groupedList.Keys.Count > 0 && any_day_index != -1)
                {
                    // Any-day posts, captured as present before the every-day merge, move to a
                    // second dictionary. The caller receives the weekdays first and the any-day
                    // group last.
                    var any_day_item = new Dictionary<int, List<Post>> { { -1, groupedList[-1] } };
                    groupedList.Remove(-1);

                    returnedItems.Add(groupedList);
                    returnedItems.Add(any_day_item);
                }
                else
                {
                    returnedItems.Add(groupedList);
                }
                return returnedItems;
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled"))
                {
                    return await GetDayItems(filters, force);
                }
                else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Applies the same filtering and ordering as GetItems, but returns a flat list. A Header
        /// post goes in front of the first post of each date. Its title is "Today", "Drafts" for
        /// the 3000-01-01 date, or the date in dd-MM-yyyy.
        /// </summary>
        public async Task<List<Post>> GetListItems(Dictionary<string, dynamic> filters = null, bool force = false)
        {
            try
            {
                List<Post> toReturnItems = new List<Post>();
                User user = await DI.Container.GetInstance<IUserService>().CurrentUser();
                List<Post> filteredList = await GetItemsGeneral(filters, force && user.AppUsage == AppUsage.Backend);
                filteredList = filteredList.Where(i => i.Category.ToLower() != ConfigSettings.MenuItems.Find(mi => mi.ItemType == MenuItemType.DayPrayer).Name.ToLower()).ToList();
                filteredList = filteredList.OrderByDescending(i => i.IsDraft).ThenByDescending(i => i.CreatedAt).ToList();

                if (filters != null && filters.ContainsKey("selected_book") && filters["selected_book"] != null)
                {
                    dynamic book = filters["selected_book"];
                    filteredList = filteredList.Where(i => i.Title.ToLower().Contains(book.ToString().ToLower())).ToList();
                }

                foreach (var item in filteredList)
                {
                    // Every entry already added is checked, headers included, since headers carry
                    // the date in CreatedAt. So each date gets exactly one header, even when
                    // drafts and non-drafts of that date sit apart in the ordering.
                    if (toReturnItems.Where(p => p.CreatedAt.Date == item.CreatedAt.Date).Count() == 0)
                        toReturnItems.Add(
                            new Post()
                            {
                                PostType = PostType.Header,
                                Title = item.CreatedAt.Date switch
                                {
                                    var d when d == DateTime.Today => "Today",
                                    var d when d == new DateTime(3000, 1, 1) => "Drafts",
                                    _ => item.CreatedAt.ToString("dd-MM-yyyy")
                                },
                                CreatedAt = item.CreatedAt
                            });
                    toReturnItems.Add(item);
                }

                return toReturnItems;
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await GetListItems(filters, force);
                }
                else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Runs the same title rule as AddItem before the try block, so an EmptyTitleException is
        /// never caught by the retry. The post limit and the post counts are not involved in an
        /// update.
        /// </summary>
        public async Task<Post> UpdateItem(Post newModel)
        {
            if (!Validator.NotEmpty(newModel.Title) && !newModel.IsDraft)
            {
                throw new EmptyTitleException();
            }
            try
            {
                var repo = new CachedRepository<BaseRepository<Post>, GenericAuthenticatedAPIClient<Post>, Post>();

                User user = await DI.Container.GetInstance<IUserService>().CurrentUser();

                // As in AddItem, saving a "books" post adds its title to the user's Books list
                // once and saves the user before the update is sent.
                if (newModel.Category == "books" && !user.Books.Contains(newModel.Title))
                {
                    user.Books.Add(newModel.Title);
                    await DI.Container.GetInstance<IUserRepository>().SaveUser(user);
                }

                return await repo.Update(newModel, user.AppUsage == AppUsage.Backend);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await UpdateItem(newModel);
                }
                else
                {
                    throw e;
                }
            }
        }
    }
}

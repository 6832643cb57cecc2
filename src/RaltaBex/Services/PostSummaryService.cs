/*
 * Produces monthly post-count summaries, newest first. With force set, it loads every summary
 * through a cached repository, passing whether the current user's AppUsage is Backend, and sorts
 * them by From descending. Otherwise it counts local posts month by month. Errors whose message
 * contains "canceled" are retried by recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Services {
    public class PostSummaryService : IPostSummaryService {
        private IModelEndpoint<PostSummary> PostSummaryEndpoint;
        /// <summary>
        /// Counts retries for the whole instance and is never reset, so after three cancellations
        /// every later cancellation is rethrown at once.
        /// </summary>
        private int NumberOfTries;

        public PostSummaryService(IModelEndpoint<PostSummary> endpoint) {
            PostSummaryEndpoint = endpoint;
        }

        public async Task<List<PostSummary>> GetItems(Dictionary<string, object> filters = null, bool force = false) {
            try {
                if (force) {
                    var repo = new Store.Repositories.CachedRepository<Store.Repositories.BaseRepository<PostSummary>, Api.Endpoints.GenericAuthenticatedAPIClient<PostSummary>, PostSummary>();
                    var user = await DI.Container.GetInstance<IUserService>().CurrentUser();
                    var summary = (await repo.All(null, user.AppUsage == Store.Models.AppUsage.Backend))
                        .OrderByDescending(i => i.From).ToList();

                    return summary;
                } else {
                    var summary = new List<PostSummary>();

                    var postRepository = DI.Container.GetInstance<Interfaces.Repositories.IPostRepository>();

                    var oldest = await postRepository.GetFirst();

                    if (oldest == null) {
                        return summary;
                    }

                    // The scan starts on the first day of the oldest post's month, so that whole
                    // month is counted.
                    var from = new DateTime(oldest.CreatedAt.Year, oldest.CreatedAt.Month, 1);

                    var now = DateTime.Today;

                    var to = new DateTime(now.Year, now.Month, 1);

                    // The loop stops before the current month. For example, if the oldest post is
                    // three months back, those three months are counted and the current month is
                    // not.
                    while (from < to) {
                        var end = from.AddMonths(1);
                        var count = await postRepository.CountFiltered((p) => p.CreatedAt >= from && p.CreatedAt < end);

                        if (count > 0) {
                            // Empty months are skipped, and inserting at index 0 puts the newest
                            // month first.
                            summary.Insert(0, new Store.Models.Posts.PostSummary() { Count = count, From = from, To = from.AddMonths(1) });
                        }

                        from = from.AddMonths(1);
                    }

                    return summary;
                }
            } catch (Exception ex) {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3) {
                    NumberOfTries++;
                    return await GetItems(filters, force);
                }
                else {
                    throw ex;
                }
            }
        }
    }
}

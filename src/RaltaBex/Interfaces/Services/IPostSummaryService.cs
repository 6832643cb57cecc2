/*
 * Lists post summaries, with an optional filter dictionary and a force flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Interfaces.Services
{
    public interface IPostSummaryService
    {
        Task<List<PostSummary>> GetItems(Dictionary<string, object> filters = null, bool force = false);
    }
}

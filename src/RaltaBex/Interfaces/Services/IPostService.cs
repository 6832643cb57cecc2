/*
 * Defines the Post service. Besides single-item operations it offers bulk delete, media changes
 * that report a bool, and listings flat, grouped by day, or flattened per day category. It also
 * moves all items between offline and online storage, reporting progress as (count, total) through
 * a callback. The reads take an optional filter dictionary and a force flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Interfaces.Services
{
    public interface IPostService
    {
        Task<Post> GetItem(int id, bool force = false);
        Task<Post> AddItem(Post newModel);
        Task<Post> UpdateItem(Post newModel);
        Task<bool> DeleteItem(int id);
        Task<bool> DeleteItems(List<int> ids);
        Task<bool> AddMedia(int modelId, string name, MemoryStream media);
        Task<bool> DeleteMedia(int modelId, int mediaId);
        Task<List<Post>> GetListItems(Dictionary<string, object> filters = null, bool force = false);
        /// <summary>
        /// Each list element maps an int key to the posts under that key.
        /// </summary>
        Task<List<Dictionary<int, List<Post>>>> GetDayItems(Dictionary<string, object> filters = null, bool force = false);
        Task<List<Post>> GetDayItemsPerCategoryAsList(Dictionary<string, object> filters = null, bool force = false);
        Task<bool> GetAllOffline(Action<(int count, int total)> downloadUpdated);
        Task<bool> DeleteAllOffline();
        Task<bool> UploadAllOnline(Action<(int count, int total)> downloadUpdated);
    }
}

/*
 * Queries Post rows through the connection inherited from BaseRepository: counting and listing by
 * a caller's predicate, finding the earliest non-draft post and deleting by ids.
 */
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Store.Models.Posts;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RaltaBex.Store.Repositories
{
    public class PostRepository : BaseRepository<Post>, IPostRepository
    {
        public PostRepository(Interfaces.IStore store) : base(store)
        {
        }

        public async Task<int> CountFiltered(System.Linq.Expressions.Expression<Func<Post, bool>> predicate)
        {
            return await connection.Table<Post>().Where(predicate).CountAsync();
        }

        public async Task<List<Post>> GetAllFiltered(System.Linq.Expressions.Expression<Func<Post, bool>> predicate)
        {
            return await connection.Table<Post>().Where(predicate).ToListAsync();
        }

        public async Task<Post> GetFirst()
        {
            // Sorted by ascending CreatedAt, so this is the oldest non-draft post, or null when
            // none exists.
            return await connection.Table<Post>().Where(p => p.IsDraft == false).OrderBy(p => p.CreatedAt).FirstOrDefaultAsync();
        }

        public async Task<bool> DeleteItems(List<int> ids)
        {
            // The id list becomes an IN list in the SQL; the method returns true whatever number
            // of rows was removed.
            await connection.Table<Post>().Where(p => ids.Contains(p.Id!.Value)).DeleteAsync();
            return true;
        }
    }
}

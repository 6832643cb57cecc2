/*
 * Extends the Post repository with counting and listing by an expression predicate, and with
 * fetching the first stored post. Because the predicate is an expression tree, an implementation
 * can translate it into a store query.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Interfaces.Repositories
{
    public interface IPostRepository : IRepository<Post>
    {
        Task<int> CountFiltered(Expression<Func<Post, bool>> predicate);
        Task<List<Post>> GetAllFiltered(Expression<Func<Post, bool>> predicate);
        Task<Post> GetFirst();
    }
}

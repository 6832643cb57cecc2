/*
 * Declares asynchronous storage operations for BaseModel types: counting, lookup, filtered or
 * predicate queries, inserts, updates, deletes and Truncate.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Interfaces {
    public interface IRepository<T> where T : BaseModel {
        Task<int> Count();
        Task<T> Get(int id);
        /// <summary>
        /// Filters default to null and force defaults to false.
        /// </summary>
        Task<List<T>> All(Dictionary<string, object> filters = null, bool force = false); 
        Task<List<T>> All(Expression<Func<T, bool>> predicate);
        Task<bool> Delete(T model);
        Task<bool> DeleteItems(List<int> ids);
        Task<int> Delete(Expression<Func<T, bool>> predicate);
        Task<bool> Insert(List<T> Items);
        Task<T> Insert(T item);
        Task<T> Update(T item);
        Task<bool> Truncate();
    }
}

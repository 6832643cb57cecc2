/*
 * Provides SQLite storage for one model type, with each method querying the shared Store's table
 * for T. Writes use insert-or-replace, so Insert and Update behave the same way, and lookups and
 * deletes are keyed on the model's Id.
 */
using RaltaBex.Interfaces;
using RaltaBex.Store.Models.Posts;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RaltaBex.Store.Repositories
{
    public class BaseRepository<T> : IRepository<T> where T : BaseModel, new()
    {
        protected readonly Store connection;

        public BaseRepository(IStore store)
        {
            connection = store as Store;
        }

        /// <summary>
        /// Runs every InsertOrReplace inside one transaction so the batch commits together. The
        /// lambda's connection parameter shadows the field and is the connection the transaction
        /// passes in.
        /// </summary>
        public async Task<bool> Insert(List<T> items)
        {
            await connection.RunInTransactionAsync(connection =>
            {
                items.ForEach((obj) => { connection.InsertOrReplace(obj); });
            });

            return true;
        }

        public async Task<T> Insert(T item)
        {
            await connection.InsertOrReplaceAsync(item);
            return item;
        }
        /// <summary>
        /// This is the same call as Insert: a row whose primary key already exists is overwritten,
        /// and otherwise a new row is added.
        /// </summary>
        public async Task<T> Update(T item)
        {
            await connection.InsertOrReplaceAsync(item);
            return item;
        }

        public async Task<List<T>> All(Dictionary<string, object> filters = null, bool force = false)
        {
            return await connection.Table<T>().ToListAsync();
        }

        public async Task<bool> Truncate()
        {
            // The always-true filter gives the delete a condition that matches every row, which
            // empties the table.
            await connection.Table<T>().Where(m => true).DeleteAsync();
            return true;
        }

        public async Task<T> Get(int id)
        {
            // Returns null when no row has this Id.
            return await connection.Table<T>().Where(obj => obj.Id == id).FirstOrDefaultAsync();
        }

        public async Task<bool> Delete(T model)
        {
            await connection.Table<T>().DeleteAsync(row => row.Id == model.Id);
            return true;
        }

        public Task<int> Delete(Expression<Func<T, bool>> predicate)
        {
            return connection.Table<T>().Where(predicate).DeleteAsync();
        }

        public Task<List<T>> All(Expression<Func<T, bool>> predicate)
        {
            return connection.Table<T>().Where(predicate).ToListAsync(); 
        }

        public Task<int> Count()
        {
            return connection.Table<T>().CountAsync();
        }

        public async Task<bool> DeleteItems(List<int> ids)
        {
            // Removes the rows whose Id appears in ids; ids with no matching row are ignored.
            await connection.Table<T>().Where(p => ids.Contains(p.Id.Value)).DeleteAsync();
            return true;
        }

  
    }
}

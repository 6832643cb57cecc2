/*
 * Combines a local repository T and an API client U for model V. Reads prefer the local cache and
 * fall back to the API; writes go to the API first and then store the returned object locally.
 * Overloads that take a bool can choose to stay local only. An HttpNotFoundException from the API
 * becomes a NotFoundException in Get, All and Update, but deletes ignore it.
 */
using RaltaBex.Api.Endpoints;
using RaltaBex.Exceptions.Http;
using RaltaBex.Exceptions.Repository;
using RaltaBex.Interfaces;
using RaltaBex.Store.Models.Posts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;

namespace RaltaBex.Store.Repositories
{
    public class CachedRepository<T, U, V> : IRepository<V>
                                           where T: IRepository<V>
                                           where U: GenericAuthenticatedAPIClient<V> 
                                           where V: BaseModel
    {
        private readonly T _repository;
        private readonly U _apiClient;
        /// <summary>
        /// When true, Count skips the local count and calls All.
        /// </summary>
        public bool DisableCache = false;

        public string BaseUrl {
            get
            {
                return _apiClient.BaseUrl;
            }
            set {
                _apiClient.BaseUrl = value;
            }
        }
        /// <summary>
        /// U must have a parameterless constructor, and T must have a constructor that accepts the
        /// IStore resolved from the DI container.
        /// </summary>
        public CachedRepository()
        {
            _apiClient = (U)Activator.CreateInstance( typeof(U));
            _repository = (T)Activator.CreateInstance( typeof(T), DI.Container.GetInstance<Interfaces.IStore>() );
        }

        /// <summary>
        /// Example: if the local table is empty, All fetches 5 items from the API and stores them,
        /// so the final local count is 5. If the API returns nothing, the count stays 0.
        /// </summary>
        public async Task<int> Count()
        {
            int cacheValue = 0;
            if (!DisableCache)
            {
                cacheValue = await _repository.Count();
            }

            // All is called without force, so even with the cache disabled it returns local rows
            // if any exist and only then falls back to the API.
            if (DisableCache || cacheValue == 0)
            {
                await this.All();
            }

            return await _repository.Count();
        }

        public async Task<V> Get(int id, bool fromOnline)
        {
            if (fromOnline)
            {
                return await this.Get(id);
            }
            return await _repository.Get(id);
        }

        /// <summary>
        /// Always fetches from the API and stores the result locally.
        /// </summary>
        public async Task<V> Get(int id)
        {
           
            try
            {
                V newObject = await this._apiClient.GetItem(id);
                await _repository.Insert(newObject);
                return newObject;
            }
            catch (HttpNotFoundException)
            {
                throw new NotFoundException();
            }
        }

        /// <summary>
        /// The force flag skips the local read. The filters are passed only to the API.
        /// </summary>
        public async Task<List<V>> All(Dictionary<string, object> filters = null, bool force = false)
        {
            if (!force)
            {
                List<V> cacheValues = await _repository.All();
                if(cacheValues.Count != 0)
                {
                    return cacheValues;
                }
            }

            try
            {
                List<V> fromApi = await _apiClient.GetItems(filters);
                // An empty API result is not written, so the cache stays empty and the next
                // unforced call asks the API again.
                if(fromApi.Count != 0)
                {
                    await _repository.Insert(fromApi);
                }

                return fromApi;
            }
            catch (HttpNotFoundException)
            {
                throw new NotFoundException();
            }
        }

        public async Task<bool> Delete(V model, bool deleteOnline)
        {
            if (deleteOnline)
            {
                return await Delete(model);
            }

            await _repository.Delete(row => row.Id == model.Id);
            return true;
        }

        /// <summary>
        /// A 404 from the API is treated as already deleted, so the local row is still removed. Any
        /// other API exception propagates before the local delete runs.
        /// </summary>
        public async Task<bool> Delete(V model)
        {
            try
            {
                // A null Id is sent as 0.
                await _apiClient.DeleteItem(model.Id.GetValueOrDefault());

            }
            catch (HttpNotFoundException)
            {

            }
            await _repository.Delete(row => row.Id == model.Id);

            return true;
        }

        public async Task<V> Update(V model, bool saveOnline)
        {

            if (saveOnline)
            {
                return await this.Update(model);
            }

            return await _repository.Update(model);
        }

        public async Task<V> Update(V model)
        {
            try
            {
                // The server's returned version replaces the caller's model, and that version is
                // what gets stored locally.
                model = await _apiClient.UpdateItem(model);

            }
            catch (HttpNotFoundException)
            {
                throw new NotFoundException();
            }

            return await _repository.Update(model);

        }

        public async Task<int> Delete(Expression<Func<V, bool>> predicate)
        {
            return await _repository.Delete(predicate);
        }

        /// <summary>
        /// Starts an online Insert for every item concurrently, so the items may finish in any
        /// order. WhenAll rethrows if any of them fails.
        /// </summary>
        public async Task<bool> Insert(List<V> items)
        {
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < items.Count; i++)
            {
                tasks.Add(Insert(items[i]));
            }

            await Task.WhenAll(tasks.ToArray());

            return true;

        }

        /// <summary>
        /// Stores each item locally, one after another, and never calls the API.
        /// </summary>
        public async Task<bool> InsertAll(List<V> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                await _repository.Insert(items.ElementAt(i));
            }
            return true;
        }

        public async Task<V> Insert(V item, bool saveOnline)
        {
            if (saveOnline)
            {
                return await Insert(item);
            }

            return await _repository.Insert(item);
        }

        public async Task<V> Insert(V item)
        {
            // The object the API returns is the one that gets cached and returned.
            item = await this._apiClient.AddItem(item);
            await _repository.Insert(item);
            return item;
        }

        public async Task<bool> Truncate()
        {
            return await this._repository.Truncate();
        }

        public Task<List<V>> All(Expression<Func<V, bool>> predicate)
        {
            return _repository.All(predicate);
        }

        public async Task<bool> DeleteItems(List<int> ids, bool deleteOnline)
        {
            if (deleteOnline)
            {
                try
                {
                    // If the API reports failure, the local rows are left untouched.
                    if (!await this._apiClient.DeleteItems(ids))
                    {
                        return false;
                    }
                }
                catch (HttpNotFoundException)
                {
                }
            }

         
            // Deletes the local rows one at a time, skipping any id with no stored row.
            foreach (int id in ids)
            {
                V model = await _repository.Get(id);
                if (model != null)
                {
                    await _repository.Delete(model);
                }
            }
          
            return true;
        }

        /// <summary>
        /// Deletes local rows only.
        /// </summary>
        public Task<bool> DeleteItems(List<int> ids)
        {
            return _repository.DeleteItems(ids);
        }
    }
}

/*
 * Wraps a generic model endpoint so that each create, read, update, delete and media call is
 * passed straight through and awaited. A failure whose message contains "canceled" is retried by
 * calling the same method again with the same arguments. Every method shares the single
 * NumberOfTries counter, which is only ever incremented, so one instance allows at most three such
 * retries in total, whichever methods they come from. Any other failure, or a cancellation once
 * the counter has reached three, is rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;

namespace RaltaBex.Services
{
    public class ModelService<T> : IModelService<T>
    {
        /// <summary>
        /// Endpoint supplied by the constructor; every method delegates to it with its arguments
        /// unchanged.
        /// </summary>
        IModelEndpoint<T> modelEndpoint;
        /// <summary>
        /// Retry count shared by all methods of this instance; nothing here sets it back to zero,
        /// so the limit of three applies per instance, not per call.
        /// </summary>
        private int NumberOfTries;
        public ModelService(IModelEndpoint<T> endpoint)
        {
            modelEndpoint = endpoint;
        }

        public async Task<T> AddItem(T newModel)
        {
            try
            {
                return await modelEndpoint.AddItem(newModel);
            }
            catch (Exception e)
            {
                // The match is case-insensitive on the message text. For example, a message "A
                // task was canceled." with NumberOfTries at 0 raises the counter to 1 and repeats
                // the call, while the fourth cancellation this instance sees is rethrown instead.
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await AddItem(newModel);
                }
                throw e;
            }
        }

        public async Task<T> AddMedia(int modelId, string name, MemoryStream media)
        {
            try
            {
                return await modelEndpoint.AddMedia(modelId, name, media);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await AddMedia(modelId, name, media);
                }
                throw e;
            }
        }

        public async Task<bool> DeleteItem(int id)
        {
            try
            {
                return await modelEndpoint.DeleteItem(id);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await DeleteItem(id);
                }
                throw e;
            }
        }

        public async Task<T> DeleteMedia(int modelId, int mediaId)
        {
            try
            {
                return await modelEndpoint.DeleteMedia(modelId, mediaId);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await DeleteMedia(modelId, mediaId);
                }
                throw e;
            }
        }

        public async Task<T> GetItem(int id)
        {
            try
            {
                return await modelEndpoint.GetItem(id);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await GetItem(id);
                }
                throw e;
            }
        }

        /// <summary>
        /// A null filters value is forwarded as is, and the same filters are sent again on retry.
        /// </summary>
        public async Task<List<T>> GetItems(Dictionary<string, object> filters = null)
        {
            try
            {
                return await modelEndpoint.GetItems(filters);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await GetItems(filters);
                }
                throw e;
            }
        }

        public async Task<T> UpdateItem(T newModel)
        {
            try
            {
                return await modelEndpoint.UpdateItem(newModel);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await UpdateItem(newModel);
                }
                throw e;
            }
        }
    }
}

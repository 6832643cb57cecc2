/*
 * Provides a generic REST client for one model type, mapping create, read, update, delete, bulk
 * delete, offline listing and media upload or removal onto URLs built from a resource name. Every
 * public operation resolves an IProtectedEndpointCaller from the container, hands it a CallerEvent
 * lambda that builds the URL and issues the HTTP verb, then turns the ApiResponse into models.
 * Models are built through a static generic FromJson method found on T by reflection; single
 * results are read under the Singular key of the payload and lists under the Plural key. A failed
 * call whose message mentions cancellation, or equals an unauthorized/unauthenticated message, is
 * retried recursively, counted in the NumberOfTries field shared by all operations of the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using RaltaBex.Exceptions.Http;
using RaltaBex.Interfaces;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Store.Models.Posts;
using Newtonsoft.Json.Linq;
using SimpleInjector;

namespace RaltaBex.Api.Endpoints
{
    /// <summary>
    /// T must derive from BaseModel, so UpdateItem can read Id and ParseSingleItemResponse can
    /// return null for a missing item.
    /// </summary>
    public class GenericAuthenticatedAPIClient<T> : IModelEndpoint<T> where T : BaseModel
    {
        /// <summary>
        /// An empty string means "not set"; BaseUrl then falls back to Plural.
        /// </summary>
        private string _baseUrl = string.Empty;
        /// <summary>
        /// The resource path that every URL starts with, for example "categories" giving
        /// "categories/5" in GetItem.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                if (_baseUrl != string.Empty)
                {
                    return _baseUrl; 
                }
                // Plural's getter only returns null if Plural was set to null; the ?? keeps
                // BaseUrl non-null in that case.
                return Plural ?? "";
            }
            set
            {
                _baseUrl = value;
            }
        }

        /// <summary>
        /// An empty string means "not set"; Singular then derives from the type name.
        /// </summary>
        private string _singular = string.Empty;

        /// <summary>
        /// The key under which a single model is read from the payload, and the stem from which
        /// Plural is derived.
        /// </summary>
        public string Singular
        {
            get
            {
                if (_singular != string.Empty)
                {
                    return _singular;
                }
                else
                {
                    // For a type named Category this yields "category".
                    return typeof(T).Name.ToLower();
                }
            }
            set => _singular = value;
        }

        /// <summary>
        /// An empty string means "not set"; Plural then derives from Singular.
        /// </summary>
        private string _plural = string.Empty;

        /// <summary>
        /// The key holding the array in list responses and, by default, the URL path segment.
        /// </summary>
        public string Plural
        {
            get
            {
                if (_plural != string.Empty) { return _plural; }
                else if (Singular.EndsWith("y"))
                {
                    // A trailing "y" is swapped for "ies": "category" becomes "categories".
                    return Singular.Remove(Singular.Length - 1) + "ies";
                }
                else
                {
                    // Any other ending just gains "s": "post" becomes "posts".
                    return Singular + "s";
                }
            }
            set => _plural = value;
        }

        /// <summary>
        /// Retry counter shared by every operation on this instance; each success or final failure
        /// resets it to 0. It starts at 0, so up to three retries follow the first attempt, four
        /// calls in all.
        /// </summary>
        private int NumberOfTries;

        /// <summary>
        /// Fetches one model with a GET to "{BaseUrl}/{id}" and parses it from the Singular key of
        /// the payload.
        /// </summary>
        public async Task<T> GetItem(int id)
        {
            try
            {
                // The caller is resolved from the container on each attempt, including recursive
                // retries.
                var caller = DI.Container.GetInstance<IProtectedEndpointCaller>();
                // The lambda runs when PerformCall invokes it with a client; BaseUrl is read at
                // that point, not when the lambda is built.
                var response = await caller.PerformCall(new CallerEvent(async client =>
                {
                    string url = $"{BaseUrl}/{id}";                    
                    return await client.Get(url);
                }));

                // This exception is thrown inside the try, so it passes through the catch below
                // and is rethrown unless its message matches a retry rule.
                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                // Resetting before parsing means an exception from ParseSingleItemResponse, such
                // as an unsuccessful response, starts its retry count from zero.
                NumberOfTries = 0;
                return ParseSingleItemResponse(response);
            }
            catch (Exception ex)
            {
                // The message is lowercased and searched for "canceled", so any exception whose
                // text mentions cancellation is retried, up to three times.
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await GetItem(id);
                }
                else if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    // Auth failures only match the exact messages "unauthorized" or
                    // "unauthenticated." (with the period), case-insensitively, and get the same
                    // three retries.
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await GetItem(id);
                    }
                }

                // Any other exception, or a fourth matching failure, clears the counter before
                // being rethrown so the next operation starts fresh.
                NumberOfTries = 0;
                throw ex;
            }
        }

        /// <summary>
        /// Lists models with a GET to BaseUrl plus a query string from filters; returns an empty
        /// list when the Plural key is absent and null when the payload itself is null.
        /// </summary>
        public async Task<List<T>> GetItems(Dictionary<string, object> filters = null)
        {
            try
            {
                var caller = DI.Container.GetInstance<IProtectedEndpointCaller>();
                var response = await caller.PerformCall(new CallerEvent(async client =>
                {
                    // CreateQueryString is called inside the lambda, so a retry rebuilds the URL
                    // from the same filters.
                    string url = CreateQueryString(filters);

                    Logger.Print(url);
                    
                    return await client.Get(url);
                }));

                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                // The failure text becomes the exception message, which the catch then checks
                // against the retry rules.
                if (!response.Success)
                {
                    throw new Exception(response.ErrorMessage);
                }

                if (response.Payload != null)
                {
                    var returnModels = new List<T>();

                    // A payload without the Plural key yields an empty list rather than null.
                    if (response.Payload[Plural] == null)
                    {
                        return returnModels;
                    }

                    // Looks up a public static generic FromJson on T or its base types and closes
                    // it over T; if none exists, the loop below adds nothing and the result is
                    // empty.
                    var fromJsonMethod = typeof(T).GetMethod("FromJson", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.MakeGenericMethod(typeof(T));

                    // Each element under the Plural key is passed as-is to FromJson; elements it
                    // turns into null are dropped, so the list can be shorter than the array.
                    foreach (var item in response.Payload[Plural])
                    {
                        if (fromJsonMethod != null)
                        {
                            T model = (T)fromJsonMethod.Invoke(null, new object[] { item });

                            if (model != null)
                            {
                                returnModels.Add(model);
                            }
                        }
                    }

                    NumberOfTries = 0;
                    return returnModels;
                }

                // A successful response with no payload is reported as null, unlike a missing key,
                // which gives an empty list.
                NumberOfTries = 0;
                return null;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await GetItems(filters);
                }
                else if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await GetItems(filters);
                    }
                }

                NumberOfTries = 0;
                throw ex;
            }
        }

        /// <summary>
        /// Same flow as GetItems, but always uses the fixed path "{BaseUrl}/offline" with no
        /// filters.
        /// </summary>
        public async Task<List<T>> GetItemsOffline()
        {
            try
            {
                var caller = DI.Container.GetInstance<IProtectedEndpointCaller>();
                var response = await caller.PerformCall(new CallerEvent(async client =>
                {
                    // For a BaseUrl of "posts" this requests "posts/offline".
                    string url = $"{BaseUrl}/offline";

                    Logger.Print(url);

                    return await client.Get(url);
                }));

                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                if (!response.Success)
                {
                    throw new Exception(response.ErrorMessage);
                }

                if (response.Payload != null)
                {
                    var returnModels = new List<T>();

                    // As in GetItems, a missing Plural key gives an empty list.
                    if (response.Payload[Plural] == null)
                    {
                        return returnModels;
                    }

                    var fromJsonMethod = typeof(T).GetMethod("FromJson", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.MakeGenericMethod(typeof(T));

                    foreach (var item in response.Payload[Plural])
                    {
                        if (fromJsonMethod != null)
                        {
                            T model = (T)fromJsonMethod.Invoke(null, new object[] { item });

                            if (model != null)
                            {
                                returnModels.Add(model);
                            }
                        }
                    }

                    NumberOfTries = 0;
                    return returnModels;
                }

                // A null payload gives null, so callers need to handle both null and empty.
                NumberOfTries = 0;
                return null;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await GetItemsOffline();
                }
                else if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await GetItemsOffline();
                    }
                }

                NumberOfTries = 0;
                throw ex;
            }
        }

        /// <summary>
        /// Issues a GET (not a DELETE) to "{BaseUrl}/deleteAll" and returns true on any successful
        /// response; failures surface as exceptions.
        /// </summary>
        public async Task<bool> DeleteAllOffline()
        {
            try
            {
                var caller = DI.Container.GetInstance<IProtectedEndpointCaller>();
                var response = await caller.PerformCall(new CallerEvent(async client =>
                {
                    // The URL is logged before the request, as in the list calls.
                    string url = $"{BaseUrl}/deleteAll";
                    Logger.Print(url);
                    return await client.Get(url);
                }));

                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                if (!response.Success)
                {
                    throw new Exception(response.ErrorMessage);
                }

                NumberOfTries = 0;
                return true;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await DeleteAllOffline();
                }
                else if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await DeleteAllOffline();
                    }
                }

                NumberOfTries = 0;
                throw ex;
            }
        }

        /// <summary>
        /// Creates a model by posting it to BaseUrl and returns the model parsed from the Singular
        /// key of the response.
        /// </summary>
        public async Task<T> AddItem(T newModel)
        {
            try
            {
                var caller = DI.Container.GetInstance<IProtectedEndpointCaller>();

                var response = await caller.PerformCall(new CallerEvent(
                    async (client) =>
                    {
                        // The POST goes to the collection path itself, with no id segment.
                        string url = $"{BaseUrl}";

                        // The model object itself is handed to client.Post, which builds the
                        // request body from it.
                        return await client.Post(url, newModel);
                    }
                    ));

                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                NumberOfTries = 0;
                return ParseSingleItemResponse(response);
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await AddItem(newModel);
                }
                else if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await AddItem(newModel);
                    }
                }

                NumberOfTries = 0;
                throw ex;
            }
        }

        /// <summary>
        /// Updates a model with a PATCH to "{BaseUrl}/{Id}" and returns the server's version of it.
        /// </summary>
        public async Task<T> UpdateItem(T newModel)
        {
            try
            {
                var caller = DI.Container.GetInstance<IProtectedEndpointCaller>();

                var response = await caller.PerformCall(new CallerEvent(
                    async (client) =>
                    {
                        // Id comes from the model, so an unsaved model with a default Id targets
                        // that id.
                        string url = $"{BaseUrl}/{newModel.Id}";

                        // The whole model is sent as the PATCH body.
                        return await client.Patch(url, newModel);
                    }));

                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                NumberOfTries = 0;
                return ParseSingleItemResponse(response);
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await UpdateItem(newModel);
                }
                else if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await UpdateItem(newModel);
                    }
                }

                NumberOfTries = 0;
                throw ex;
            }

        }

        /// <summary>
        /// Deletes one model with a DELETE to "{BaseUrl}/{id}" and returns true on success; a 404
        /// or failure throws instead of returning false.
        /// </summary>
        public async Task<bool> DeleteItem(int id)
        {
            try
            {
                var caller = DI.Container.GetInstance<IProtectedEndpointCaller>();

                var response = await caller.PerformCall(new CallerEvent(async (client) =>
                {
                    string url = $"{BaseUrl}/{id}";

                    return await client.Delete(url);
                }));

                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                // Unsuccessful responses are raised so their messages can drive the retry rules in
                // the catch.
                if (!response.Success)
                {
                    throw new Exception(response.ErrorMessage);
                }

                NumberOfTries = 0;
                return true;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await DeleteItem(id);
                }
                else if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await DeleteItem(id);
                    }
                }

                NumberOfTries = 0;
                throw ex;
            }

        }
        /// <summary>
        /// Uploads a file to "{BaseUrl}/{modelId}/media" as multipart form data and returns the
        /// updated model parsed from the response.
        /// </summary>
        public async Task<T> AddMedia(int modelId, string name, System.IO.MemoryStream media)
        {
            try
            {
                var caller = DI.Container.GetInstance<IProtectedEndpointCaller>();

                // The stream is copied to a byte array once, before the call, so every retry of
                // this invocation sends the same bytes whatever the stream's position.
                var byteData = new ByteArrayContent(media.ToArray());

                var response = await caller.PerformCall(new CallerEvent(
                    async (client) =>
                    {
                        string url = $"{BaseUrl}/{modelId}/media";

                        // A new form is built each time the lambda runs; the byte content created
                        // above is reused inside it.
                        MultipartFormDataContent formData = new MultipartFormDataContent();
                        // name is used both as the form field name and as the file name.
                        formData.Add(byteData, name, name);

                        return await client.PostWithMultiPart(url, formData);
                    }));

                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                NumberOfTries = 0;
                return ParseSingleItemResponse(response);
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await AddMedia(modelId, name, media);
                }
                else if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await AddMedia(modelId, name, media);
                    }
                }

                NumberOfTries = 0;
                throw ex;
            }

        }
        /// <summary>
        /// Removes one media entry with a DELETE to "{BaseUrl}/{modelId}/media/{mediaId}" and
        /// returns the owning model parsed from the response.
        /// </summary>
        public async Task<T> DeleteMedia(int modelId, int mediaId)
        {
            try
            {
                var caller = DI.Container.GetInstance<IProtectedEndpointCaller>();

                var response = await caller.PerformCall(new CallerEvent(async (client) =>
                {
                    string url = $"{BaseUrl}/{modelId}/media/{mediaId}";

                    return await client.Delete(url);
                }));

                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                NumberOfTries = 0;
                // The response is expected to carry the model under the Singular key; without it
                // this returns null.
                return ParseSingleItemResponse(response);
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await DeleteMedia(modelId, mediaId);
                }
                else if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await DeleteMedia(modelId, mediaId);
                    }
                }

                NumberOfTries = 0;
                throw ex;
            }

        }

        /// <summary>
        /// Turns a single-item response into a model, returning null when the response, payload,
        /// Singular entry or FromJson method is missing.
        /// </summary>
        protected T ParseSingleItemResponse(ApiResponse response)
        {
            // A null response yields null rather than an exception.
            if (response == null)
            {
                return null;
            }

            // An unsuccessful response throws with its ErrorMessage, which the calling operation's
            // catch then tests for retry.
            if (!response.Success)
            {
                throw new Exception(response.ErrorMessage);
            }

            // Same reflection lookup as the list calls: a public static generic FromJson found on
            // T or a base type, closed over T.
            var fromJsonMethod = typeof(T).GetMethod("FromJson", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.MakeGenericMethod(typeof(T)); 

            if (response.Payload != null)
            {
                // For T named Category with default names, this reads payload["category"].
                var item = response.Payload[Singular];

                if (item == null)
                {
                    return null;
                }

                // Without a FromJson method the payload is ignored and the method falls through to
                // null.
                if (fromJsonMethod != null)
                {
                    // call FromJson on model type
                    return (T)fromJsonMethod.Invoke(null, new object[] { item });
                }
 
            }
            // Reached when the payload is null or no FromJson method exists.
            return null;
        }

        /// <summary>
        /// Builds BaseUrl plus "?key=value&amp;..." from filters. For example {"page": 2, "tag": "a
        /// b"} with BaseUrl "posts" gives "posts?page=2&amp;tag=a+b".
        /// </summary>
        protected string CreateQueryString(Dictionary<string, object> filters = null )
        {
            string url = BaseUrl;

            List<string> filterStrings = new List<string>();

            // Null filters return BaseUrl unchanged; an empty dictionary ends the same way, since
            // no filter strings are produced.
            if (filters == null)
            {
                return url;
            }

            foreach ( var filter in filters)
            {
                // Keys are appended without URL encoding; only values are encoded.
                string query = filter.Key + "=";

                // Null values are skipped entirely, so the key is left out of the query.
                if (filter.Value != null )
                {
                    // DateTime values use the round-trip "O" format, then are URL-encoded.
                    if ( filter.Value is DateTime)
                    {
                        query += WebUtility.UrlEncode(((DateTime)filter.Value).ToString("O"));
                    }

                    // Only string and int are handled here; other types such as long or bool still
                    // add "key=" with an empty value.
                    if ( filter.Value is string || filter.Value is int )
                    {
                        query += WebUtility.UrlEncode(filter.Value.ToString());
                    }
                    // Arrays become comma-separated values, each element encoded separately and
                    // the commas left literal: new[] {1, 2} gives "ids=1,2".
                    if (filter.Value is Array)
                    {
                        Array arr = filter.Value as Array;

                        // An empty array produces "key=" with nothing after it.
                        for (int i = 0; i < arr.Length; i++)
                        {
                            if ( i != 0)
                            {
                                query += ",";
                            }
                            query += WebUtility.UrlEncode(arr.GetValue(i).ToString());
                        }

                    }

                    // Each non-null filter adds its piece, even when its type matched none of the
                    // branches above.
                    filterStrings.Add(query);
                }

            }

            // The "?" is only added when at least one filter survived.
            if ( filterStrings.Count > 0)
            {
                url += "?" + string.Join("&", filterStrings);
            }


            return url;
        }

        /// <summary>
        /// Deletes several models in one POST to "{BaseUrl}/delete" and returns response.Success
        /// instead of throwing on failure.
        /// </summary>
        public async Task<bool> DeleteItems(List<int> ids)
        {
            try
            {
                // The form is built once, outside the lambda, so retries send the same ids.
                var content = new List<KeyValuePair<string, string>>();

                foreach (var id in ids)
                {
                    // Each id becomes a repeated "id[]" field: ids 3 and 7 post
                    // "id%5B%5D=3&id%5B%5D=7"; an empty list posts an empty form.
                    content.Add(new KeyValuePair<string, string>("id[]", id.ToString()));
                }

                var caller = DI.Container.GetInstance<IProtectedEndpointCaller>();

                var response = await caller.PerformCall(new CallerEvent(
                    async (client) =>
                    {
                        string url = $"{BaseUrl}/delete";

                        // The form-encoded content is passed to client.Post in place of a model
                        // object.
                        return await client.Post(url, new FormUrlEncodedContent(content));
                    }
                ));

                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                NumberOfTries = 0;
                // Unlike DeleteItem, an unsuccessful response gives false here and skips the retry
                // rules, since no exception is raised.
                return response.Success;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await DeleteItems(ids);
                }
                else if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        
                        return await DeleteItems(ids);
                    }
                }

                NumberOfTries = 0;
                throw ex;
            }
        }
    }
}

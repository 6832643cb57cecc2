/*
 * Moves post media between the app and the server. For users whose AppUsage is not Backend, it
 * keeps the media instead as files in the personal documents folder, recorded on the locally
 * stored post. DownloadFile returns a cached file from that folder before it tries the network,
 * while AddMedia and DeleteMedia choose the server path or the local path from the current user's
 * AppUsage. Every server request goes through the injected protected caller. A failure whose
 * message mentions cancellation, or is unauthorized or unauthenticated, is retried by calling the
 * same method again, counted in the shared NumberOfTries field.
 */
using RaltaBex.Exceptions;
using RaltaBex.Exceptions.Http;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Enums;
using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RaltaBex.Api.Endpoints
{
    public class MediaEndpoint : BaseEndpoint, IMediaEndpoint
    {
        /// <summary>
        /// Runs each request. The lambda passed to PerformCall receives the client that sends it.
        /// </summary>
        private IProtectedEndpointCaller ProtectedCaller;
        /// <summary>
        /// Retry counter shared by UploadMedia, AddMedia and DeleteMedia on this instance. A retry
        /// happens only while it is below 3, so one call makes at most four attempts in a row. It
        /// is reset after a server response is handled and before the final rethrow.
        /// </summary>
        private int NumberOfTries = 0;

        /// <summary>
        /// Root folder for local media. DownloadFile's fileName and a MediaItem's Url are both
        /// combined with it to form a full path.
        /// </summary>
        public static string Documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public MediaEndpoint(IProtectedEndpointCaller caller)
        {
            ProtectedCaller = caller;
        }

        /// <summary>
        /// Returns a local path for the requested file, or null when it cannot be had.
        /// </summary>
        public async Task<string> DownloadFile(int itemId, string type, string fileName = "")
        {
            var network = Xamarin.Essentials.Connectivity.NetworkAccess;
            string destination = Path.Combine(Documents, fileName);


            // When offline, no request is made: an existing file at the destination is returned
            // whatever its size, otherwise null.
            if(network != Xamarin.Essentials.NetworkAccess.Internet)
            {
                if (File.Exists(destination))
                {
                    return destination;
                }
                return null;
            }


            // When online, an existing file is reused only if it has content. A zero-length file
            // falls through and is requested again.
            if (File.Exists(destination))
            {
                var fileInfo = new FileInfo(destination);
                var size = fileInfo.Length;
                if (size > 0)
                {
                    return destination;
                }
            }

            var user = await DI.Container.GetInstance<IUserRepository>().CurrentUser();

            // The server identifies the media by the form fields item_id and type. For example,
            // itemId 12 and type "image" send item_id=12&type=image.
            var data = new List<KeyValuePair<String, String>>() {
                new KeyValuePair<String, String>("item_id", itemId.ToString()),
                new KeyValuePair<String, String>("type", type),
            };
            var content = new System.Net.Http.FormUrlEncodedContent(data);

            // destination is handed to the client together with the form. This method writes no
            // file itself, and a successful response only yields the path.
            var response = await ProtectedCaller.PerformCall(
                async client => {
                    return await client.PostAsync("user/media", destination, content);
                }
            );

            if (response.Success)
            {
                return destination;
            } else
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the bytes as one multipart part under the form name given by name, with a fresh
        /// GUID as its file name, to posts/{modelId}/media. Returns the server's success flag.
        /// </summary>
        public async Task<bool> UploadMedia(int modelId, string name, byte[] media)
        {
            try
            {
                var byteData = new System.Net.Http.ByteArrayContent(media);

                var response = await ProtectedCaller.PerformCall(
                    async client =>
                    {
                        var uri = string.Format("posts/{0}/media", modelId);
                        var content = new System.Net.Http.MultipartFormDataContent();
                        content.Add(byteData, name, Guid.NewGuid().ToString());

                        return await client.PostWithMultiPart(uri, content);
                    }
                );

                // A 404 is raised as HttpNotFoundException, so it passes through the catch block
                // like any other failure and is rethrown unless its message matches a retry test.
                if (response.Status == System.Net.HttpStatusCode.NotFound)
                {
                    throw new HttpNotFoundException();
                }

                NumberOfTries = 0;
                return response.Success;
            }
            catch (Exception ex)
            {
                // Retry rule: a message containing "canceled" in any case, or equal to
                // "unauthorized" or "unauthenticated.", re-runs the call with the same arguments
                // while the counter is under 3. The nested call's success or rethrow then resets
                // the counter.
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await UploadMedia(modelId, name, media);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await UploadMedia(modelId, name, media);
                    }

                }

                // Reset before rethrowing, so the next operation on this instance starts with the
                // full retry budget.
                NumberOfTries = 0;
                throw ex;
            }

        }

        /// <summary>
        /// Adds a picture or audio clip to post modelId. Backend users upload it as UploadMedia
        /// does. Other users get the stream saved under Documents and a new MediaItem attached to
        /// the locally stored post.
        /// </summary>
        public async Task<bool> AddMedia(int modelId, string name, MemoryStream media)
        {
            try
            {
                var byteData = new System.Net.Http.ByteArrayContent(media.ToArray());
                var user = await DI.Container.GetInstance<IUserService>().CurrentUser();
                if (user.AppUsage == AppUsage.Backend)
                {
                    var response = await ProtectedCaller.PerformCall(
                        async client =>
                        {
                            var uri = string.Format("posts/{0}/media", modelId);
                            var content = new System.Net.Http.MultipartFormDataContent();
                            content.Add(byteData, name, Guid.NewGuid().ToString());

                            return await client.PostWithMultiPart(uri, content);
                        }
                    );

                    if (response.Status == System.Net.HttpStatusCode.NotFound)
                    {
                        throw new HttpNotFoundException();
                    }

                    NumberOfTries = 0;
                    return response.Success;
                } else
                {
                    // Only the name "picture" counts as an image and gets a bare GUID file name.
                    // Any other name, for example "voice", gets "<guid>.aac" and becomes
                    // MediaType.Audio below.
                    string fileName = name == "picture" ? Guid.NewGuid().ToString() : Guid.NewGuid().ToString() + ".aac";
                    string path = Path.Combine(Documents, fileName);

                    using (var fileStream = System.IO.File.Create(path))
                    {
                        // Rewinds first, because CopyToAsync copies only from the current
                        // position; a stream left at its end would copy nothing.
                        media.Seek(0, SeekOrigin.Begin);
                        await media.CopyToAsync(fileStream);

                        // A zero-length copy stops before the post is changed. The "Empty file"
                        // message matches no retry test, so it is rethrown.
                        if (fileStream.Length == 0)
                        {
                            throw new Exception("Empty file");
                        }
                    }

                    var post = await DI.Container.GetInstance<IPostService>().GetItem(modelId, false);
                    var random = new Random();
                    // Next's upper bound is exclusive, so the id falls in 1 to int.MaxValue minus
                    // 1. The Url and all three conversions hold only the bare file name, which
                    // DeleteMedia later combines with Documents.
                    post.Media.Add(new MediaItem()
                    {
                        Id = Math.Abs(random.Next(1, int.MaxValue)),
                        Type = name == "picture" ? MediaType.Image : MediaType.Audio,
                        Url = fileName,
                        Conversions = new MediaItem.MediaConversions()
                        {
                            Full = fileName,
                            Standard = fileName,
                            Thumb = fileName,
                        }
                    });

                    // Saving the post is what attaches the item. This branch returns true without
                    // contacting the server.
                    await DI.Container.GetInstance<IPostService>().UpdateItem(post);

                    return true;
                }

                
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await AddMedia(modelId, name, media);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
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
        /// Removes media mediaId from post modelId. Backend users send DELETE
        /// posts/{modelId}/media/{mediaId}; other users delete the local file and drop the item
        /// from the stored post.
        /// </summary>
        public async Task<bool> DeleteMedia(int modelId, int mediaId)
        {
            try
            {
                var user = await DI.Container.GetInstance<IUserService>().CurrentUser();
                if (user.AppUsage == AppUsage.Backend)
                {
                    // Resolves a caller from the container here, rather than using the injected
                    // ProtectedCaller field.
                    var protectedCaller = DI.Container.GetInstance<IProtectedEndpointCaller>();
                    var response = await protectedCaller.PerformCall(
                        async client =>
                        {
                            var uri = string.Format("posts/{0}/media/{1}", modelId, mediaId);
                            return await client.Delete(uri);
                        }
                    );

                    if (response.Status == System.Net.HttpStatusCode.NotFound)
                    {
                        throw new HttpNotFoundException();
                    }

                    NumberOfTries = 0;
                    return response.Success;
                } else
                {
                    var post = await DI.Container.GetInstance<IPostService>().GetItem(modelId, false);
                    var media = post.Media.FirstOrDefault(m => m.Id == mediaId);
                    // An unknown mediaId changes nothing and still returns true.
                    if (media != null)
                    {
                        string path = Path.Combine(Documents, media.Url);
                        // A missing file is tolerated, so the item is still removed from the post.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        // Find returns the same first item with this id that FirstOrDefault found,
                        // and Remove takes out only that one occurrence.
                        post.Media.Remove(post.Media.Find(m => m.Id == mediaId));

                        await DI.Container.GetInstance<IPostService>().UpdateItem(post);
                    }

                    return true;
                }
                
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await DeleteMedia(modelId, mediaId);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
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
    }
}

/*
 * Returns a local path for an item's audio file. If a previously saved file exists under the media
 * documents folder, that file is reused; otherwise the audio is downloaded through the media
 * endpoint.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using RaltaBex.Api.Endpoints;
using RaltaBex.Droid.Services;
using RaltaBex.Interfaces.ApiEndpoints;

namespace RaltaBex.Droid.Helpers
{
    public static class MediaService
    {
        public static async Task<string> DownloadAudio(string url, int ItemId)
        {

            var media = RemoveSpecialCharacters(url);
            if (!media.Contains(".aac"))
            {
                media += ".aac";
            }
            string targetFile = string.Format("{0}/{1}", MediaEndpoint.Documents, media);

            if (File.Exists(targetFile))
            {
                return targetFile;
            }

            // The download name is the stripped URL without the added ".aac" suffix.
            var downloadItem = RemoveSpecialCharacters(url);
            return await DI.Container.GetInstance<IMediaEndpoint>().DownloadFile(ItemId, "audio", downloadItem);
        }

        public static string RemoveSpecialCharacters(string str)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            var sb = new StringBuilder();
            foreach (char c in str)
            {

                if ((c >= '0' && c <= '9') || // numeric (48-57)
                    (c >= 'A' && c <= 'Z') || // uppercase (65-90)
                    (c >= 'a' && c <= 'z') || // lowercase (97-122)
                    (c == '.') || (c == '_')) // '.' (46) or '_' (95)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();

        }
    }
}

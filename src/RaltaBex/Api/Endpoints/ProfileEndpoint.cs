/*
 * Sends the signed-in user's data to the server and reads it back. This covers fetching the user,
 * editing profile fields and the avatar, feedback, the push notification token, subscription
 * receipts and day reminders. Every request runs through the injected protected caller. A response
 * without Success is turned into an exception that carries the server's error message, so each
 * method's single catch block handles both thrown and reported failures. That catch block re-runs
 * the method on cancellation or on unauthorized or unauthenticated messages, counted in the shared
 * NumberOfTries field. Methods that receive a user from the server copy the stored tokens onto it
 * before saving it through the user repository.
 */
using String = System.String;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using RaltaBex.Exceptions.Http;
using RaltaBex.Interfaces;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Store.Models;
using Xamarin.Essentials;
using Newtonsoft.Json;
using RaltaBex.Exceptions;
using FormUrlEncodedContent = System.Net.Http.FormUrlEncodedContent;
using MultipartFormDataContent = System.Net.Http.MultipartFormDataContent;

namespace RaltaBex.Api.Endpoints
{
    public class ProfileEndpoint : BaseEndpoint, IProfileEndpoint
    {

        private IProtectedEndpointCaller ProtectedCaller;
        /// <summary>
        /// Retry counter shared by every method of this instance. A retry happens while it is below
        /// 3, and the counter is reset on success or before the final rethrow, which gives a call
        /// at most four attempts. The exception is cancellation retries in ValidateSubsciption,
        /// which do not check it.
        /// </summary>
        private int NumberOfTries = 0;

        public ProfileEndpoint(IProtectedEndpointCaller caller)
        {
            ProtectedCaller = caller;
        }

        /// <summary>
        /// Registers the device's notification token for the current user. With no current user it
        /// returns true without sending a request.
        /// </summary>
        public async Task<bool> SaveNotificationToken(string notifToken)
        {
            try
            {
                var User = await DI.Container.GetInstance<RaltaBex.Interfaces.Services.IUserService>().CurrentUser();
                if (User == null) return true;

                var data = new List<KeyValuePair<String, String>>() {
                    new KeyValuePair<String, String>("notification_token", notifToken),
                };
                var content = new FormUrlEncodedContent(data);

                var response = await ProtectedCaller.PerformCall(
                    client => {
                        return client.Post("user/notification_token", content);
                    }
                );

                // Turning a failed response into an exception sends it through the same retry
                // tests as thrown errors. Those tests compare the message, so a server error text
                // of "Unauthorized", in any case, is retried.
                if (!response.Success)
                {
                    throw new System.Exception(response.ErrorMessage);
                }
                NumberOfTries = 0;
                return response.Success;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await SaveNotificationToken(notifToken);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await SaveNotificationToken(notifToken);
                    }

                }

                NumberOfTries = 0;
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the account for token through GET me and maps payload["user"] to a User. The
        /// token is set on the client inside the lambda, so each attempt uses the current value of
        /// the token parameter.
        /// </summary>
        public async Task<User> GetUser(string token)
        {
            try
            {
                var response = await ProtectedCaller.PerformCall(
                    client =>
                    {
                        client.SetToken(token);
                        return client.Get("me");
                    }
                );

                if (!response.Success)
                {
                    throw new System.Exception(response.ErrorMessage);
                }
                NumberOfTries = 0;
                var payload = response.Payload["user"];
                User user = payload.ToObject<User>();


                // A subscription of any type other than Free raises the AFTERLOGINIAP preference
                // to 1. This method only sets it and never lowers it.
                if (user.Subscription != null && user.Subscription.SubscriptionType != RaltaBex.Store.Enums.SubscriptionType.Free && Preferences.Get("AFTERLOGINIAP", 0) != 1)
                {
                    Preferences.Set("AFTERLOGINIAP", 1);
                }

                return user;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await GetUser(token);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        // On an auth failure, the token stored on the current user, if it has one,
                        // replaces the argument, so a token saved after the first attempt is the
                        // one retried. Otherwise the same token is sent again.
                        var user = await DI.Container.GetInstance<RaltaBex.Interfaces.Services.IUserService>().CurrentUser();
                        if (!string.IsNullOrEmpty(user?.Token))
                        {
                            token = user.Token;
                        }
                        return await GetUser(token);
                    }

                }

                NumberOfTries = 0;
                throw ex;
            }

        }

        /// <summary>
        /// Posts the editable profile fields plus app_usage as a URL-encoded form to user/update,
        /// then saves the server's version of the user locally.
        /// </summary>
        public async Task<bool> UpdateProfile(User user)
        {
            try
            {

                var content = new MultipartFormDataContent();

                var data = new List<KeyValuePair<String, String>>() {
                    new KeyValuePair<String, String>("email", user.Email),
                    new KeyValuePair<String, String>("name", user.Name),
                    new KeyValuePair<String, String>("baptism_long", user.BaptismLong),
                    new KeyValuePair<String, String>("name_meaning", user.NameMeaning),
                    new KeyValuePair<String, String>("birth_text", user.BirthText),
                    new KeyValuePair<String, String>("confession_text", user.ConfessionText),
                    new KeyValuePair<String, String>("wedding_text", user.WeddingText),
                    new KeyValuePair<String, String>("other_text", user.OtherText),
                    new KeyValuePair<String, String>("personal", user.Personal),
                    new KeyValuePair<String, String>("family", user.Family),
                    new KeyValuePair<String, String>("marriage", user.Marriage),
                    new KeyValuePair<String, String>("your_city", user.YourCity),
                    new KeyValuePair<String, String>("your_country", user.YourCountry),
                    new KeyValuePair<String, String>("israel", user.Israel),
                    new KeyValuePair<String, String>("world", user.World),
                    new KeyValuePair<String, String>("church", user.Church),
                    new KeyValuePair<String, String>("app_usage", user.AppUsage.ToString()),
                };

                // Each book is sent under the repeated key books[]. For example, two books give
                // books[]=A&books[]=B, and an empty list sends no books key at all.
                foreach (string book in user.Books)
                {
                    data.Add(new KeyValuePair<String, String>("books[]", book));
                };

                FormUrlEncodedContent formUrlEncodedContent = new FormUrlEncodedContent(data);

                var response = await ProtectedCaller.PerformCall(
                    client => {
                        return client.Post("user/update", formUrlEncodedContent);
                    }
                );

                if (!response.Success)
                {
                    throw new System.Exception(response.ErrorMessage);
                }

                var payload = response.Payload["user"];
                User updated = payload.ToObject<User>();

                // The server's payload becomes the stored user, but its tokens come from the
                // current user, so the saved record keeps the credentials the app is using.
                var oldUSer = await DI.Container.GetInstance<RaltaBex.Interfaces.Services.IUserService>().CurrentUser();
                updated.Token = oldUSer.Token;
                updated.RefreshToken = oldUSer.RefreshToken;

                await DI.Container.GetInstance<RaltaBex.Interfaces.Repositories.IUserRepository>().SaveUser(updated);

                NumberOfTries = 0;
                return response.Success;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await UpdateProfile(user);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await UpdateProfile(user);
                    }

                }

                NumberOfTries = 0;
                throw ex;
            }
        }

        /// <summary>
        /// Uploads imageData as the multipart part "avatar", with file name profilePicture.png, to
        /// the same user/update route. Null or empty data sends a body with no parts. The returned
        /// user is then saved as in UpdateProfile.
        /// </summary>
        public async Task<bool> UploadProfileImage(byte[] imageData)
        {
            try
            {
                var contentToPost = new MultipartFormDataContent();

                if (imageData != null && imageData.Length > 0)
                {
                    var byteData = new ByteArrayContent(imageData);
                    contentToPost.Add(byteData, "avatar", "profilePicture.png");
                }

                var response = await ProtectedCaller.PerformCall(
                    client => {
                        return client.PostWithMultiPart("user/update", contentToPost);
                    }
                );

                if (!response.Success)
                {
                    throw new System.Exception(response.ErrorMessage);
                }

                var payload = response.Payload["user"];
                User updated = payload.ToObject<User>();

                var oldUSer = await DI.Container.GetInstance<RaltaBex.Interfaces.Services.IUserService>().CurrentUser();
                updated.Token = oldUSer.Token;
                updated.RefreshToken = oldUSer.RefreshToken;

                await DI.Container.GetInstance<RaltaBex.Interfaces.Repositories.IUserRepository>().SaveUser(updated);

                NumberOfTries = 0;
                return true;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await UploadProfileImage(imageData);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await UploadProfileImage(imageData);
                    }
                }

                NumberOfTries = 0;
                throw ex;
            }

        }

        /// <summary>
        /// Posts the message as a single form field to feedback. A response without Success is
        /// raised as its error message.
        /// </summary>
        public async Task<bool> SendFeedback(string message)
        {
            try
            {
                var data = new List<KeyValuePair<String, String>>() {
                    new KeyValuePair<String, String>("message", message),
                };
                var content = new FormUrlEncodedContent(data);
                var response = await ProtectedCaller.PerformCall(
                    client => {
                        return client.Post("feedback", content);
                    }
                );

                if (!response.Success)
                {
                    throw new System.Exception(response.ErrorMessage);
                }
                NumberOfTries = 0;
                return response.Success;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await SendFeedback(message);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await SendFeedback(message);
                    }

                }

                NumberOfTries = 0;
                throw ex;
            }
        }

        /// <summary>
        /// Sends the receipt as a JSON string body rather than a form. store defaults to "apple",
        /// and a null productId is serialized as a JSON null product_id.
        /// </summary>
        public async Task<bool> ValidateSubsciption(string receiptData, string store = "apple", string productId = null)
        {
            try
            {
                var content = new Dictionary<String, String>() {
                    { "receipt-data", receiptData},
                    { "store_type", store},
                    { "product_id", productId},
                };

                var response = await ProtectedCaller.PerformCall(
                    client =>
                    {
                        return client.Post("user/subscriptions/validate", JsonConvert.SerializeObject(content));
                    }
                );

                if (!response.Success)
                {
                    throw new System.Exception(response.ErrorMessage);
                }
                NumberOfTries = 0;
                return response.Success;
            }
            catch (Exception ex)
            {
                // In this method a cancellation is retried without checking or raising
                // NumberOfTries. Only the auth branch counts attempts, and the counter is not
                // reset before the rethrow.
                if (ex.Message.ToLower().Contains("canceled"))
                {
                    return await ValidateSubsciption(receiptData, store, productId);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await ValidateSubsciption(receiptData, store, productId);
                    }

                }

                throw ex;
            }

        }

        /// <summary>
        /// Creates or updates a reminder. The id is sent as given, so with the default the body is,
        /// for example, day=2&amp;reminder_at=07:30&amp;id=0. With no current user it returns true
        /// without a request.
        /// </summary>
        public async Task<Boolean> MutateDayReminder(int day, DateTime reminderAt, int id = 0)
        {
            try
            {
                var User = await DI.Container.GetInstance<RaltaBex.Interfaces.Services.IUserService>().CurrentUser();
                if (User == null) return true;

                // reminder_at carries only the hours and minutes on a 24-hour clock; the date part
                // of reminderAt is not sent.
                var data = new List<KeyValuePair<String, String>>() {
                    new KeyValuePair<String, String>("day", day.ToString()),
                    new KeyValuePair<String, String>("reminder_at", reminderAt.ToString("HH:mm")),
                    new KeyValuePair<String, String>("id", id.ToString()),
                };
                var content = new FormUrlEncodedContent(data);

                var response = await ProtectedCaller.PerformCall(
                    client => {
                        return client.Post("user/dayreminders/mutate", content);
                    }
                );

                if (!response.Success)
                {
                    throw new System.Exception(response.ErrorMessage);
                }

                NumberOfTries = 0;
                return response.Success;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await MutateDayReminder(day, reminderAt, id);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await MutateDayReminder(day, reminderAt, id);
                    }

                }

                NumberOfTries = 0;
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the reminder with a GET to user/dayreminders/delete/{id}. With no current user
        /// it returns true without a request.
        /// </summary>
        public async Task<Boolean> DeleteDayReminder(int id)
        {
            try
            {
                var User = await DI.Container.GetInstance<RaltaBex.Interfaces.Services.IUserService>().CurrentUser();
                if (User == null) return true;

                var response = await ProtectedCaller.PerformCall(
                    client => {
                        return client.Get("user/dayreminders/delete/" + id.ToString());
                    }
                );

                if (!response.Success)
                {
                    throw new System.Exception(response.ErrorMessage);
                }

                NumberOfTries = 0;
                return response.Success;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await DeleteDayReminder(id);
                }
                if (ex.Message.ToLower() == "unauthorized" || ex.Message.ToLower() == "unauthenticated.")
                {
                    if (NumberOfTries < 3)
                    {
                        NumberOfTries++;
                        return await DeleteDayReminder(id);
                    }

                }

                NumberOfTries = 0;
                throw ex;
            }

        }
    }
}

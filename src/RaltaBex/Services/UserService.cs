/*
 * Manages the user's account and profile by combining remote endpoints, resolved from DI.Container
 * on each use, with a local user repository and the logged-in flag in ConfigSettings. Login,
 * registration and profile updates go to the server first and only then touch local state.
 * GetUserFromServer refreshes the stored user and runs after reminder changes succeed. Most remote
 * calls retry on a failure whose message contains "canceled", sharing one NumberOfTries counter
 * that is only incremented. Some methods rethrow other failures, while the notification, feedback
 * and reminder calls turn them into false.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using RaltaBex.Interfaces.ApiEndpoints;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Interfaces.Services;
using RaltaBex.Store.Models;
using Xamarin.Essentials;
using RaltaBex.Exceptions;
using Plugin.CurrentActivity;

namespace RaltaBex.Services
{
    public class UserService : IUserService
    {

        /// <summary>
        /// Path of the platform's personal folder, resolved once when the type is first used.
        /// </summary>
        public static readonly string extractPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        public UserService(IUserRepository repository)
        {
            Repository = repository;
        }

        private readonly IUserRepository Repository;
        /// <summary>
        /// Shared by every retrying method below; because it is never decremented, cancellations in
        /// one method use up retries for all the others.
        /// </summary>
        private int NumberOfTries;

        public async Task<User> Login(string email, string password)
        {
            // Empty credentials return null without any server call, which is the same result as a
            // failed login, so callers cannot tell the two apart.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                return null;
            }

            try
            {
                var user = await DI.Container.GetInstance<IUserEndpoint>().Login(email, password);

                if (user == null)
                {
                    return null;
                }

                // On this path the user is saved locally before the logged-in flag is set, so the
                // flag is not set to true without a stored user.
                await Repository.SaveUser(user);

                ConfigSettings.SetUserLoggedIn(true);

                return user;
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await Login(email, password);
                }
                else
                {
                    throw e;
                }
            }
        }

        public async Task Logout()
        {
            try
            {
                // Clearing the server-side notification token is best effort: any failure is
                // swallowed, so the local logout still runs.
                await DI.Container.GetInstance<IProfileEndpoint>().SaveNotificationToken("");
            }
            catch (Exception)
            {
                // ignore errors
            }
            await Repository.Logout();
        }

        public async Task<bool> Delete()
        {
            var current = await Repository.CurrentUser();
            // The server delete comes first; when it reports false, the local user and the
            // logged-in flag are left untouched.
            if (!await DI.Container.GetInstance<IUserEndpoint>().Delete((int)current.Id))
            {
                return false;
            }

            await Repository.Delete(current);
            ConfigSettings.SetUserLoggedIn(false);
            return true;
        }

        public async Task<bool> ResetPassword(string email)
        {
            return await DI.Container.GetInstance<IUserEndpoint>().ResetPassword(email);
        }

        public async Task<User> CurrentUser()
        {
            return await Repository.CurrentUser();
        }


        public async Task<bool> Register(string name, string email, string password, string passwordRep, bool termsAccepted)
        {
            // The confirmation is checked locally and throws before any server call; passwordRep
            // itself is never sent to the endpoint.
            if (password != passwordRep)
            {
                throw new PasswordsDontMatchException();
            }

            try
            {
                return await DI.Container.GetInstance<IUserEndpoint>().Register(name, email, password, termsAccepted);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await Register(name, email, password, passwordRep, termsAccepted);
                }
                else
                {
                    throw e;
                }
            }
        }

        public async Task<User> GetUserFromServer()
        {
            try
            {
                var user = await CurrentUser();
                var updated = await DI.Container.GetInstance<IProfileEndpoint>().GetUser(user.Token);

                // The stored user is read again, and its Token and RefreshToken are copied onto
                // the server copy, so saving it keeps the local session credentials.
                var current = await CurrentUser();
                updated.Token = current.Token;
                updated.RefreshToken = current.RefreshToken;

                await Repository.SaveUser(updated);
                return updated;
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await GetUserFromServer();
                }
                else
                    throw e;
            }
        }

        public async Task<bool> UpdateProfile(User user, byte[] imageData)
        {
            try
            {
                var res = await DI.Container.GetInstance<IProfileEndpoint>().UpdateProfile(user);

                // The image is uploaded only after the profile update returns, and the update's
                // result is returned whatever the upload returns. A cancellation in either step
                // repeats the whole method, including the profile update.
                if (imageData != null)
                {
                    await UploadProfileImage(imageData);
                }

                return res;
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await UpdateProfile(user, imageData);
                }
                else
                    throw e;
            }
        }

        public async Task<bool> UploadProfileImage(byte[] imageData)
        {
            try
            {
                return await DI.Container.GetInstance<IProfileEndpoint>().UploadProfileImage(imageData);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await UploadProfileImage(imageData);
                }
                else
                    throw e;
            }
        }

        public async Task<bool> SaveNotificationToken(string notifToken)
        {
            try
            {
                return await DI.Container.GetInstance<IProfileEndpoint>().SaveNotificationToken(notifToken);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await SaveNotificationToken(notifToken);
                }
                // Other failures, and cancellations once the counter has reached three, yield
                // false instead of an exception.
                return false;
            }
        }

        public async Task ContinueWithoutLogin()
        {
            // A placeholder user with the token "NOTOKEN" is stored, so the repository holds a
            // current user while the logged-in flag stays false.
            await Repository.Insert(new Store.Models.User { Token = "NOTOKEN" });
            ConfigSettings.SetUserLoggedIn(false);
        }

        public async Task<bool> SendFeedback(string message)
        {
            try
            {
                // The EmptyInputException is thrown inside the try block, so the handler below
                // catches it and the caller gets false, unless its message contains "canceled".
                if (string.IsNullOrEmpty(message) || string.IsNullOrWhiteSpace(message))
                {
                    throw new EmptyInputException();
                }

                return await DI.Container.GetInstance<IProfileEndpoint>().SendFeedback(message);
            }
            catch (Exception e)
            {
                if (e.Message.ToLower().Contains("canceled") && NumberOfTries < 3)
                {
                    NumberOfTries++;
                    return await SendFeedback(message);
                }
                return false;
            }
        }

        public async Task<bool> MutateDayReminder(int day, DateTime reminderAt, int id = 0)
        {
            try
            {
                var res = await DI.Container.GetInstance<IProfileEndpoint>().MutateDayReminder(day, reminderAt, id);

                // After a successful change the user is reloaded from the server, and that
                // reload's retries draw on the same counter.
                if (res)
                {
                    await GetUserFromServer();
                }

                return res;
            }
            catch (Exception e)
            {
                // This retry neither checks nor increments NumberOfTries. It calls the endpoint
                // once more directly, skips the user refresh on success, and lets any exception
                // from that second call escape.
                if (e.Message.ToLower().Contains("canceled"))
                {
                    return await DI.Container.GetInstance<IProfileEndpoint>().MutateDayReminder(day, reminderAt, id);
                }
                return false;
            }
        }

        public async Task<bool> DeleteDayReminder(int id)
        {
            try
            {
                var res = await DI.Container.GetInstance<IProfileEndpoint>().DeleteDayReminder(id);

                if (res)
                {
                    await GetUserFromServer();
                }

                return res;
            }
            catch (Exception e)
            {
                // This is the same single direct retry as in MutateDayReminder: no counter, no
                // user refresh, and a second failure propagates.
                if (e.Message.ToLower().Contains("canceled"))
                {
                    return await DI.Container.GetInstance<IProfileEndpoint>().DeleteDayReminder(id);
                }
                return false;
            }
        }
    }
}

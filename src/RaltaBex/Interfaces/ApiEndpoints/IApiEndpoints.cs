/*
 * Declares asynchronous contracts for API endpoints: token renewal, media files, generic model
 * operations with offline variants, the user profile, login and registration.
 * IProtectedEndpointCaller accepts CallerEvent and DataCallerEvent delegates, whose single
 * parameter is an IAuthenticatedApiClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RaltaBex.Api;
using RaltaBex.Store.Models;

namespace RaltaBex.Interfaces.ApiEndpoints {
    public interface IAuthenticatedUser {
        /// <summary>
        /// Returns an access token and refresh token pair for the given user.
        /// </summary>
        Task<(string token, string refreshToken)> RenewToken(User user);
    }

    public interface IMediaEndpoint {
        Task<bool> AddMedia (int modelId, string name, MemoryStream media);
        Task<bool> DeleteMedia (int modelId, int mediaId);
        Task<string> DownloadFile (int itemId, string type, string fileName = "");
        Task<bool> UploadMedia (int modelId, string name, byte[] media);
    }

    /// <summary>
    /// Generic per-model operations; GetItems takes optional filters, null by default.
    /// </summary>
    public interface IModelEndpoint<T> {
        Task<T> GetItem(int id);
        Task<List<T>> GetItems(Dictionary<string, object> filters = null);
        Task<List<T>> GetItemsOffline();
        Task<bool> DeleteAllOffline();
        Task<T> AddItem(T newModel);
        Task<T> UpdateItem(T newModel);
        Task<bool> DeleteItem(int id);
        Task<bool> DeleteItems(List<int> ids);
        Task<T> AddMedia(int modelId, string name, MemoryStream media);
        Task<T> DeleteMedia(int modelId, int mediaId);
    }

    public interface IProfileEndpoint {
        Task<User> GetUser(string token);
        Task<bool> SaveNotificationToken(string notifToken);
        Task<bool> UpdateProfile(User user);
        Task<bool> UploadProfileImage(byte[] imageData);
        Task<bool> SendFeedback(string message);
        Task<bool> ValidateSubsciption(string receiptData, string store = "apple", string productId = null);
        Task<bool> MutateDayReminder(int day, DateTime reminderAt, int id = 0);
        Task<bool> DeleteDayReminder(int id);
    }

    /// <summary>
    /// Takes a delegate that expects an IAuthenticatedApiClient, returning an ApiResponse or raw
    /// bytes.
    /// </summary>
    public interface IProtectedEndpointCaller {
        Task<ApiResponse> PerformCall(CallerEvent caller);
        Task<byte[]> PerformDataCall(DataCallerEvent caller);
    }

    public interface IUserEndpoint {
        Task<User> Login(string username, string password);
        Task<bool> Delete(int userId);
        Task<bool> Register(string name, string email, string password, bool termsAccepted);
        Task<bool> ResetPassword(string email);
    }
}

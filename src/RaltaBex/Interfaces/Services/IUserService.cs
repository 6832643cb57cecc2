/*
 * Defines the user account service: the current and server user, login, logout, deletion, password
 * reset, registration, profile and image updates, the notification token, feedback, and day
 * reminders. Most operations report their result as a bool. MutateDayReminder takes an id that
 * defaults to 0, and DeleteDayReminder removes a reminder by its id.
 */
using System;
using System.Threading.Tasks;
using RaltaBex.Store.Models;

namespace RaltaBex.Interfaces.Services
{
    public interface IUserService
    {
        Task<User> CurrentUser();
        Task<User> GetUserFromServer();
        Task<User> Login(string email, string password);
        Task Logout();
        Task<bool> Delete();
        Task<bool> ResetPassword(string email);
        Task<bool> Register(string name, string email, string password, string passwordRep, bool termsAccepted);
        Task<bool> UpdateProfile(User user, byte[] imageData = null);
        Task<bool> UploadProfileImage(byte[] imageData);
        Task<bool> SaveNotificationToken(string notifToken);
        Task<bool> SendFeedback(string message);
        Task<bool> MutateDayReminder(int day, DateTime reminderAt, int id = 0);
        Task<bool> DeleteDayReminder(int id);
    }
}

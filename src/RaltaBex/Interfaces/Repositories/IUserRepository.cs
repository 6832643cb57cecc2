/*
 * Extends the User repository with getting the current user, logging out and saving a user.
 */
using System.Threading.Tasks;
using RaltaBex.Store.Models;

namespace RaltaBex.Interfaces.Repositories
{
    public interface IUserRepository : IRepository<User>
    {
        Task<User> CurrentUser();
        Task Logout();
        Task SaveUser(User u);
    }
}

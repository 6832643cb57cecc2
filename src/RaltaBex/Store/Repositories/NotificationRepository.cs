/*
 * Provides local storage for LocalNotification rows, inheriting every operation from
 * BaseRepository and only passing the store through to it.
 */
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;
using SQLite;

namespace RaltaBex.Store.Repositories
{
    public class NotificationRepository : BaseRepository<LocalNotification>, INotificationRepository
    {
        public NotificationRepository(Interfaces.IStore store): base(store)
        {

        }
    }
}

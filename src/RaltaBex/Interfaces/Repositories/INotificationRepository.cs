/*
 * A repository of LocalNotification records that adds nothing to IRepository.
 */
using RaltaBex.Store.Models;

namespace RaltaBex.Interfaces.Repositories
{
    public interface INotificationRepository : IRepository<LocalNotification>
    {
    }
}

/*
 * Saves, lists and deletes values stored under a label and category pair; saving and deleting
 * report success as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RaltaBex.Store.Models.Posts;

namespace RaltaBex.Interfaces.Repositories
{
    public interface IHistoryLabelRepository
    {
        Task<bool> SaveForLabel(string label, string category, string value);
        Task<List<HistoryLabel>> GetForLabel(string label, string category);
        Task<bool> DeleteForLabel(string label, string category, string value);
    }
}

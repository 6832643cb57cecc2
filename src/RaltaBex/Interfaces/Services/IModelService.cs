/*
 * A generic model service: get one item by id or many by a filter dictionary, add, update, delete,
 * and add or remove a named media stream on a model.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace RaltaBex.Interfaces.Services
{
    public interface IModelService<T>
    {
        Task<T> GetItem(int id);
        Task<List<T>> GetItems(Dictionary<string, object> filters = null);
        Task<T> AddItem(T newModel);
        Task<T> UpdateItem(T newModel);
        Task<bool> DeleteItem(int id);
        Task<T> AddMedia(int modelId, string name, MemoryStream media);
        Task<T> DeleteMedia(int modelId, int mediaId);
    }
}

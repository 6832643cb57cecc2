/*
 * Keeps remembered input values per label and category in SQLite through the sqlite-net async API,
 * matching category and label case-insensitively. Saving adds a row only when no case-insensitive
 * match of the value exists, and lookups for a book title add a default entry.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using RaltaBex.Store.Models;
using System.Linq.Expressions;
using RaltaBex.Store.Models.Posts;
using RaltaBex.Interfaces;
using RaltaBex.Interfaces.Repositories;
          
namespace RaltaBex.Store.Repositories
{
	public class HistoryLabelRepository : IHistoryLabelRepository
	{
		protected readonly Store connection;
		public HistoryLabelRepository(IStore store)
		{
			// Needs a concrete Store, since any other IStore leaves connection null.
			connection = store as Store;
		}

		public async Task<bool> DeleteAll()
		{
			await connection.Table<HistoryLabel>().Where(m => true).DeleteAsync();
			return true;
		}

		public async Task<List<HistoryLabel>> GetForLabel(string label, string category)
		{
			List<HistoryLabel> ret = await connection.Table<HistoryLabel>().Where(hl => hl.Category.ToLower() == category.ToLower() && hl.Label.ToLower() == label.ToLower()).ToListAsync();
			// For category books with label title or book title, a Bible entry goes first unless a
			// value already equals it ignoring case; it is not stored and its Label stays unset.
			if (category.ToLower() == "books")
			{
				if (label.ToLower() == "title" || label.ToLower() == "book title")
				{
					if (ret.Find(hl => hl.Value.ToLower() == "bible") == null)
					{
						ret.Insert(0, new HistoryLabel() { Category = "books", Value = "Bible" });
					}
				}
			}
			return ret;
		}

		public async Task<bool> DeleteForLabel(string label, string category, string value)
		{
			// Value must match exactly here, unlike the case-insensitive check in SaveForLabel.
			await connection.Table<HistoryLabel>().DeleteAsync(hl => hl.Category.ToLower() == category.ToLower() && hl.Label.ToLower() == label.ToLower() && hl.Value == value);
			return true;
		}

		public async Task<bool> SaveForLabel(string label, string category, string value)
		{
			int existing = await connection.Table<HistoryLabel>().Where(a => a.Category.ToLower() == category.ToLower() && a.Label.ToLower() == label.ToLower() && a.Value.ToLower() == value.ToLower()).CountAsync();
			if (existing > 0)
			{
				return true;
			}

			await connection.InsertAsync(new HistoryLabel() { Label = label, Category = category, Value = value });
			return true;
		}
	}
}

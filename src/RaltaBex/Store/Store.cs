/*
 * Exposes an async SQLite connection as the app's IStore; each constructor passes its arguments
 * straight to SQLiteAsyncConnection.
 */
using RaltaBex.Interfaces;
using RaltaBex.Interfaces.Repositories;
using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;
using SQLite;

namespace RaltaBex.Store
{
	public class Store : SQLiteAsyncConnection, IStore
	{
		/// <summary>
		/// When storeDateTimeAsTicks is true, DateTime values are stored as tick counts.
		/// </summary>
		public Store(string databasePath, bool storeDateTimeAsTicks = true) : base(databasePath, storeDateTimeAsTicks)
		{
		}

		public Store(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = true) : base(databasePath, openFlags, storeDateTimeAsTicks)
		{
		}
	}
}

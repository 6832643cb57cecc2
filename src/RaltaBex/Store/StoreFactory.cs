/*
 * Opens or creates the app's SQLite file under the application data folder and ensures that tables
 * exist for the five model types before returning the store.
 */
using System;
using RaltaBex.Interfaces;
using RaltaBex.Store.Models;
using RaltaBex.Store.Models.Posts;
using SQLite;
using Environment = System.Environment;

namespace RaltaBex.Store
{
    public class StoreFactory
    {
		public Store BuildStore()
		{
			// The SQLite native provider must be initialised before any connection is opened.
			SQLitePCL.Batteries.Init();
            var path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RaltaBex");

			var store = new Store(path, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite);
			try
            {
				// Wait blocks until the tables are created or updated; a failure arrives wrapped
				// in an AggregateException, is logged, and the store is still returned.
				store.CreateTablesAsync<Post, User, PostSummary, HistoryLabel, LocalNotification>().Wait();
            }
            catch (Exception ex)
            {
                Logger.Print(ex.Message);
			}

			return store;
        }
    }
}

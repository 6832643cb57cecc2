/*
 * Keeps the signed-in user as a row of the User table: saving replaces any row with the same
 * email, logout empties the table, and the current user is its first row or null.
 */
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using RaltaBex.Store.Models;
using RaltaBex.Interfaces;
using RaltaBex.Interfaces.Repositories;

namespace RaltaBex.Store.Repositories;

public class UserRepository: BaseRepository<User>, IUserRepository
{		
	public UserRepository (IStore store) : base(store)
	{
	}

	public async Task <User> CurrentUser () => await this.connection.Table<User>().FirstOrDefaultAsync() ;

	public async Task Logout () => await this.connection.ExecuteAsync("DELETE FROM User");
		
	public async Task SaveUser (User u)
	{
		await connection.Table<User>().DeleteAsync(m => m.Email == u.Email);
		await connection.InsertOrReplaceAsync(u);
	}
}

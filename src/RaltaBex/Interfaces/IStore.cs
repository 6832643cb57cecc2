/*
 * A marker interface with no members to implement.
 */
namespace RaltaBex.Interfaces
{
    public interface IStore
    {
    }
}

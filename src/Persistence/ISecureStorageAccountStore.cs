/*
 * Saves, reads and removes the signed-in User; AppEnvironment reads its access token from here.
 */
using System.Threading.Tasks;
using SYSAREN.Mobile.Models;

namespace SYSAREN.Mobile.Persistence
{
    public interface ISecureStorageAccountStore
    {
        Task SaveAccountAsync(User user);
        Task<User> GetAccountAsync();
        void RemoveAccounts();
    }
}

/*
 * Stores one User as JSON in Xamarin.Essentials SecureStorage under a single fixed key, reads it
 * back, and clears the storage. Saving removes the old entry, serializes the user, then writes the
 * new text. Loading returns null when nothing is stored, when the text is "[null]", or when
 * parsing fails. It also URL-decodes the email. Save and remove report errors through CrashHelper
 * and rethrow them, while load reports them and returns null.
 */
using System;
using System.Threading.Tasks;
using SYSAREN.Mobile.Helpers;
using SYSAREN.Mobile.Models;

using Newtonsoft.Json;
using System.Web;
using Xamarin.Essentials;

namespace SYSAREN.Mobile.Persistence
{
    public class SecureStorageAccountStore : ISecureStorageAccountStore
    {
        const string ServiceKey = "SysarenAccount";

        public async Task SaveAccountAsync(User user)
        {
            try
            {
                SecureStorage.Remove(ServiceKey);

                // ReferenceLoopHandling.Ignore skips properties that point back to an object
                // already being serialized, so a cyclic User graph does not throw.
                var userStr = JsonConvert.SerializeObject(user, Formatting.None,
                        new JsonSerializerSettings
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        });

                await SecureStorage.SetAsync(ServiceKey, userStr);
            }
            catch (Exception ex)
            {
                CrashHelper.TrackError(ex, nameof(SaveAccountAsync), user);
                throw ex;
            }
        }

        public async Task<User> GetAccountAsync()
        {
            var userString = await SecureStorage.GetAsync(ServiceKey);
            if (string.IsNullOrEmpty(userString) || userString == "[null]")
            {
                return null;
            }
            try
            {
                // ClaimConverter is passed so the claim data inside the stored JSON can be rebuilt
                // on read.
                var user = JsonConvert.DeserializeObject<User>(userString,new ClaimConverter());
                user.Email = HttpUtility.UrlDecode(user.Email);
                return user;
            }
            catch (Exception ex)
            {
                CrashHelper.TrackError(ex, nameof(GetAccountAsync), $"GetAccountAsync failed for key={ServiceKey}, Reason: " + ex.Message);
            }
            return null;
        }

        public void RemoveAccounts()
        {
            try
            {
                // RemoveAll clears every SecureStorage entry for the app, not just ServiceKey.
                SecureStorage.RemoveAll();
            }
            catch (Exception ex)
            {
                CrashHelper.TrackError(ex, nameof(RemoveAccounts));
                throw ex;
            }

        }
    }
}

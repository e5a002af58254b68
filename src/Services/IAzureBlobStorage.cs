/*
 * Uploads bytes to a blob URL with a shared-access token, the pair that AddAttachmentResponse
 * carries.
 */
using System.Threading.Tasks;

namespace SYSAREN.Mobile.Services
{
    public interface IAzureBlobStorage
    {
        Task Save(string blobUrl, string token, byte[] data);
    }
}

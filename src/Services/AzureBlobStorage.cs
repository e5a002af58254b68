/*
 * Uploads a byte array to one block blob using the blob URL and a shared access signature token
 * that the attachments API hands out; no account key is held here.
 */
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace SYSAREN.Mobile.Services
{
    internal class AzureBlobStorage : IAzureBlobStorage
    {

        public AzureBlobStorage()
        {
        }

        public async Task Save(string blobUrl, string token, byte[] data) {

            var credentials = new StorageCredentials(token);

            var blob = new CloudBlockBlob(new Uri(blobUrl), credentials);

            await blob.UploadFromByteArrayAsync(data, 0, data.Length); 
        }
    }
}

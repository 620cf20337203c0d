/*
 * Uploads a photo for an entity in one of two ways, chosen by the server's cloud storage setting.
 * With cloud storage off, the bytes travel base64 encoded inside the UploadPhoto call. With it on,
 * UploadPhoto only registers the photo, the bytes go to cloud storage under the returned PhotoID,
 * and UnexpirePhoto then hands the stored object's key back for that photo. The caller gets the
 * UploadPhoto result either way.
 */
using System.IO;
using AldeTro.Api.Client;
using AldeTro.Composites;
using AldeTro.Services.CloudStorage;
using AldeTro.Util;

namespace AldeTro
{
    public static class AldeTroJsonApiClientExtensions
    {
        public static Photo UploadPhotoDirect(
            this AldeTroJsonApiClient api,
            AldeTroUserSettings config,
            int entityID,
            string entityType,
            System.DateTime photoDate,
            string extension,
            string fileType,
            string title,
            string originalFileName,
            int fromID,
            int? width,
            int? height,
            StreamOrBytes fileContents,
            string clientVersion,
            int? saleID = null)
        {
            var userID = config.UserID;
            var password = config.Password;
            var cloudStorageInfo = api.CloudStorageInfo(userID, password, clientVersion);
            var cloudStorageEnabled = cloudStorageInfo.Enabled;

            // Stays null when cloud storage is on, so the registration call carries no image data.
            string imageDataBase64 = null;
            if (!cloudStorageEnabled)
            {
                imageDataBase64 = System.Convert.ToBase64String(fileContents.ToBytes());
            }

            var uploadResult = api.UploadPhoto(
                userID,
                password,
                entityID,
                entityType,
                photoDate,
                extension,
                fileType,
                title,
                originalFileName,
                fromID,
                width,
                height,
                imageDataBase64,
                clientVersion,
                saleID);

            // A zero PhotoID stops the upload before any cloud transfer, because the cloud upload
            // is keyed by that ID.
            if (uploadResult.PhotoID == 0)
            {
                throw new System.InvalidOperationException("PhotoID is zero after upload.");
            }

            if (cloudStorageEnabled)
            {
                const string uploadApiUrl = "https://storage.example/PremierCloudStorage/v2/";

                Stream fileStream = fileContents.ToStream();

                var cloudStorageClient = new TalrotoPremierCloudStorageV2Client(uploadApiUrl);

                string remoteKey = cloudStorageClient.Upload(
                    config.ServiceProviderID,
                    uploadResult.PhotoID,
                    uploadResult.ImageExtn,
                    fileStream);

                // Runs only after the cloud upload returns its key, and passes that key back to
                // the server for the same PhotoID.
                api.UnexpirePhoto(
                    userID,
                    password,
                    uploadResult.PhotoID,
                    remoteKey,
                    clientVersion);
            }

            return uploadResult;
        }
    }
}

using System.Runtime.Serialization;

namespace AldeTro.Services.CloudStorage
{
	/// <summary>
	/// The reply message of ITalrotoPremierCloudStorageService.UploadPhoto.
	/// </summary>
	[DataContract]
	public class UploadPhotoResponse
	{
	}
}

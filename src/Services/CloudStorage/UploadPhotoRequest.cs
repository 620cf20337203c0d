using System.Runtime.Serialization;

namespace AldeTro.Services.CloudStorage
{
	/// <summary>
	/// The request message of ITalrotoPremierCloudStorageService.UploadPhoto.
	/// </summary>
	[DataContract]
	public class UploadPhotoRequest
	{
	}
}

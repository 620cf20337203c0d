/*
 * A WCF service contract for cloud photo storage: it fetches a photo stream by provider, photo ID
 * and token, uploads through a request object, and returns file names as a stream.
 */
using System.IO;
using System.ServiceModel;

namespace AldeTro.Services.CloudStorage
{

	[ServiceContract()]
	public interface ITalrotoPremierCloudStorageService
	{

	    [OperationContract]
	    Stream GetPhoto(int serviceProviderID, int photoID, string photoCloudToken);

	    [OperationContract]
	    UploadPhotoResponse UploadPhoto(UploadPhotoRequest payload);

	    [OperationContract]
		Stream GetFileNames(int serviceProviderID);

	}
}

/*
 * Describes an application variant: its name, per-platform version-check URL bases, and a Web API
 * URL that can be set or reset.
 */
using System;

namespace AldeTro.Customisation
{

	public interface IApplicationFlavour
	{

		String ApplicationName { get; }
		String WebApiURL { get; set; }
		String VersionCheckUrlBase_iOS { get; }
		String VersionCheckUrlBase_Android { get; }
		String WebApiUserFriendlyName { get; }

		void ResetWebApiURL();

	}
}

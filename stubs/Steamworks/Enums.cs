// Stand-in for Steamworks.NET enums (Steam service): the constants src names, and those only the stand-ins give back (a
// failed or unreachable workshop query, a refused licence or ticket, an empty server list), as value types.
using System;

namespace Steamworks
{
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2,
		k_EResultNoConnection = 3,
	}

	[Flags]
	public enum EItemState
	{
		k_EItemStateInstalled = 4,
		k_EItemStateNeedsUpdate = 8,
	}

	public enum EItemUpdateStatus
	{
	}

	public enum EAuthSessionResponse
	{
		k_EAuthSessionResponseOK = 0,
		k_EAuthSessionResponseNoLicenseOrExpired = 2,
	}

	public enum EBeginAuthSessionResult
	{
		k_EBeginAuthSessionResultOK = 0,
		k_EBeginAuthSessionResultInvalidTicket = 1,
		k_EBeginAuthSessionResultDuplicateRequest = 2,
	}

	public enum EServerMode
	{
		eServerModeAuthenticationAndSecure = 3,
	}

	public enum EMatchMakingServerResponse
	{
		eNoServersListedOnMasterServer = 2,
	}
}

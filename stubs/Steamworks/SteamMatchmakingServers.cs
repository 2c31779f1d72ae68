// Stand-in for Steamworks.NET SteamMatchmakingServers (Steam server listing service): list requests finish (on the
// next SteamAPI.RunCallbacks) with no servers; rule queries fail to respond.
using System;

namespace Steamworks
{
	public class ISteamMatchmakingServerListResponse
	{
		public delegate void ServerResponded(HServerListRequest hRequest, int iServer);
		public delegate void ServerFailedToRespond(HServerListRequest hRequest, int iServer);
		public delegate void RefreshComplete(HServerListRequest hRequest, EMatchMakingServerResponse response);

		// No server ever responds here, so only the refresh's end is called.
		internal readonly RefreshComplete OnRefreshComplete;

		/// <summary>
		/// Only the completion callback is kept, and null callbacks are accepted, whereas
		/// Steamworks.NET throws ArgumentNullException when any of the three is null.
		/// </summary>
		public ISteamMatchmakingServerListResponse(ServerResponded onServerResponded, ServerFailedToRespond onServerFailedToRespond, RefreshComplete onRefreshComplete)
		{
			OnRefreshComplete = onRefreshComplete;
		}
	}

	public class ISteamMatchmakingRulesResponse
	{
		public delegate void RulesResponded(string pchRule, string pchValue);
		public delegate void RulesFailedToRespond();
		public delegate void RulesRefreshComplete();

		// Rule queries never get an answer here, so only the failure is called.
		internal readonly RulesFailedToRespond OnRulesFailedToRespond;

		public ISteamMatchmakingRulesResponse(RulesResponded onRulesResponded, RulesFailedToRespond onRulesFailedToRespond, RulesRefreshComplete onRulesRefreshComplete)
		{
			OnRulesFailedToRespond = onRulesFailedToRespond;
		}
	}

	public static class SteamMatchmakingServers
	{
		private static int _next = 1;

		public static HServerListRequest RequestInternetServerList(AppId_t iApp, MatchMakingKeyValuePair_t[] ppchFilters, uint nFilters, ISteamMatchmakingServerListResponse pRequestServersResponse)
		{
			var request = new HServerListRequest(new IntPtr(_next++));
			if (pRequestServersResponse != null && pRequestServersResponse.OnRefreshComplete != null)
			{
				var done = pRequestServersResponse.OnRefreshComplete;
				CallbackDispatcher.Post((Action)(() => done(request, EMatchMakingServerResponse.eNoServersListedOnMasterServer)), false);
			}
			return request;
		}

		public static gameserveritem_t GetServerDetails(HServerListRequest hRequest, int iServer) { return null; }

		public static HServerQuery ServerRules(uint unIP, ushort usPort, ISteamMatchmakingRulesResponse pRequestServersResponse)
		{
			if (pRequestServersResponse != null && pRequestServersResponse.OnRulesFailedToRespond != null)
			{
				var failed = pRequestServersResponse.OnRulesFailedToRespond;
				CallbackDispatcher.Post((Action)(() => failed()), false);
			}
			return new HServerQuery(_next++);
		}

		/// <summary>
		/// These three do nothing here; in Steam they free the list request, stop its refresh, or
		/// stop the rules query.
		/// </summary>
		public static void ReleaseRequest(HServerListRequest hServerListRequest) { }
		public static void CancelQuery(HServerListRequest hRequest) { }
		public static void CancelServerQuery(HServerQuery hServerQuery) { }
	}
}

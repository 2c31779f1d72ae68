/*
 * Holds one clan's name, tag, colour, points, roster and pending applications as a networked
 * component, and only the server changes membership and ranks. Client-side Try methods check local
 * state and send an RPC to the server. The matching RPC handler looks up the sender's
 * PlayerIdentity, checks rank through GetClanRank, lets an Oxide hook cancel, changes the id sets
 * and stamps a server-time timestamp. Clients cache roster, application and focus data and compare
 * those timestamps to tell whether their copy is older. Name, tag, colour and points reach clients
 * through buffered RPCs, while SerializeForSave and DeSerializeForSave write and read save data in
 * the same field order.
 */
using System;
using UnityEngine;
using uLink;
using System.Linq;
using System.Collections.Generic;
using Oxide.Core;
using Steamworks;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPCMode = uLink.RPCMode;
using BitStream = uLink.BitStream;
using RPC = uLink.RPC;

[SDKScript]
public class Clan : HurtMonoBehavior, IComponentSerializable
{
	/// <summary>
	/// Set from Guid.NewGuid on the server in SetDataOnCreate, then carried to clients by
	/// RPCSyncOnCreation and into save data by SerializeForSave.
	/// </summary>
	public string ClanGuid;

	public string ClanName;
	/// <summary>
	/// Tags must be exactly three characters, and both TryUpdateTag and RPCUpdateTag reject any
	/// other length.
	/// </summary>
	public string ClanTag = "TAG";

	/// <summary>
	/// Whenever the owner changes the colour through RPCUpdateColor, the stored alpha is forced to
	/// 1.
	/// </summary>
	public Color ClanColor = Color.magenta;
	public string Description = "This clan was too lazy to edit the default clan description";

	/// <summary>
	/// Changed through AddPoints, which also rebroadcasts the name, tag, colour and points
	/// together.
	/// </summary>
	public int ClanPoints;

	/// <summary>
	/// Recruits and officers are disjoint subsets of _memberSet. The owner is in _memberSet but in
	/// neither subset, and that is how GetClanRank ends up returning Admin for them.
	/// </summary>
	private HashSet<ulong> _recruitSet = new HashSet<ulong>();
	private HashSet<ulong> _officerSet = new HashSet<ulong>();
	private HashSet<ulong> _memberSet = new HashSet<ulong>();
	/// <summary>
	/// Applicants are kept outside _memberSet. GetClanRank checks this set first, so any id here
	/// reads as Applicant.
	/// </summary>
	private HashSet<ulong> _pendingApplications = new HashSet<ulong>();

	/// <summary>
	/// Steam id of the single Admin. TeardownServer resets it to 0.
	/// </summary>
	private ulong _owner;

	/// <summary>
	/// Client-side flag only. RPCConfirmApplication sets it and RPCRemoveLocalApplication clears
	/// it. It blocks a second TrySubmitApplication and gates TryRemoveApplication.
	/// </summary>
	private bool _hasLocalApplication;

	/// <summary>
	/// On the server these three hold the server time of the last change to the description, roster
	/// and applications. On a client they hold the last server timestamp received, so a newer
	/// server value means the cached copy is older.
	/// </summary>
	private double _lastFocusInvalidate;
	private double _lastRosterInvalidate;
	private double _lastApplicationsInvalidate;

	/// <summary>
	/// Cached count used by PlayerCount on clients; the server counts _memberSet directly instead.
	/// </summary>
	private int _playerCount;

	#region Properties

	public bool HasLocalApplication { get { return _hasLocalApplication; } }

	public double FocusSyncTimestamp
	{
		get { return _lastFocusInvalidate; }
	}

	public double RosterSyncTimestamp
	{
		get { return _lastRosterInvalidate; }
	}

	public double ApplicationSyncTimestamp
	{
		get { return _lastApplicationsInvalidate; }
	}

	/// <summary>
	/// The server value counts the owner, every officer and every recruit. For example, an owner
	/// plus 2 officers plus 3 recruits gives 6.
	/// </summary>
	public int PlayerCount
	{
		get
		{
			if( Network.isServer )
			{
				return _memberSet.Count;
			}
			else
			{
				return _playerCount;
			}
		}
	}

	#endregion

	#region Server Only

	#region Manage Members
	/// <summary>
	/// Server-side join. It returns false off the server, for a null identity, or when the player
	/// already has any clan. New members always enter as recruits. identity.Clan is set before
	/// SyncLocalClan so the manager sees the new assignment. The roster timestamp is then bumped,
	/// and listeners are notified last.
	/// </summary>
	public bool AddMember( PlayerIdentity identity )
	{
		if( !Network.isServer ) { return false; }
		if( identity == null ) { return false; }
		if( identity.Clan != null ) { return false; }

		// A duplicate id here means _memberSet and identity.Clan disagree. That case is logged and
		// the join stops before either rank set is touched.
		if( !_memberSet.Add( identity.SteamId.m_SteamID ) )
		{
			Debug.LogErrorFormat( "Couldn't add {0}:{1} to {2} _memberSet although clan assignment was null", identity.Name, identity.SteamId.m_SteamID, ClanName );
			return false;
		}

		_recruitSet.Add( identity.SteamId.m_SteamID );

		identity.Clan = this;
		ClanManager.Instance.SyncLocalClan( identity );

		_lastRosterInvalidate = uLink.NetworkTime.serverTime;

		ClanManager.Instance.NotifyOnClanMemberAdded( this, identity );

		return true;
	}

	/// <summary>
	/// Server-side leave or kick. The owner is refused so the clan always keeps its Admin;
	/// ownership has to move through RPCTransferOwnership first, or the clan must be disbanded.
	/// Removing the id from both rank sets is harmless when it sits in only one of them.
	/// </summary>
	public void RemoveMember( PlayerIdentity identity )
	{
		if( !Network.isServer ) { return; }

		ulong steamId = identity.SteamId.m_SteamID;

		if( _owner == steamId )
		{
			Debug.LogError( "Owners cannot just leave, transfer ownership first or disband clan" );
			return;
		}

		if( !_memberSet.Remove( steamId ) )
		{
			Debug.LogErrorFormat( "{0}:{1} was not a member of {2}, aborting RemoveMember()", identity.Name, steamId, ClanName );
			return;
		}

		_recruitSet.Remove( steamId );
		_officerSet.Remove( steamId );

		// Cleared before SyncLocalClan so the manager pushes the clan-less state to the player.
		identity.Clan = null;
		ClanManager.Instance.SyncLocalClan( identity );

		_lastRosterInvalidate = uLink.NetworkTime.serverTime;
		ClanManager.Instance.NotifyOnClanMemberRemoved( this, identity );
	}

	/// <summary>
	/// Client pre-check only; RPCUpdateTag repeats the membership, owner and length checks on the
	/// server. A tag such as "AB" has length 2, fails here and never reaches the network.
	/// </summary>
	public void TryUpdateTag( string newTag )
	{
		if( Network.isServer ) { return; }

		if( ClanManager.Instance.LocalClan != this )
		{
			Debug.LogErrorFormat( "You were not a member of {0}, cancelling TryUpdateTag", ClanName );
			return;
		}

		if( newTag.Length != 3 ) { Debug.LogError( "Clan tags need to be 3 characters!" ); return; }

		RPC( "RPCUpdateTag", RPCMode.Server, newTag );
	}

	[RPC]
	public void RPCUpdateTag( string newTag, NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		PlayerIdentity sendersIdentity = GameManager.Instance.GetIdentity( info.sender );

		if( sendersIdentity == null )
		{
			Debug.LogErrorFormat( "Couldn't find identity for {0} during RPCUpdateTag", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "Server couldn't find your identity", info.sender );
			return;
		}

		// Membership here is judged by the sender's identity.Clan reference, not by _memberSet.
		if( sendersIdentity.Clan != this )
		{
			Debug.LogErrorFormat( "{0}:{1} called RPCUpdateTag on {2} but is assigned to {3}", sendersIdentity.Name, sendersIdentity.SteamId.m_SteamID, ClanName, sendersIdentity.Clan != null ? sendersIdentity.Clan.ClanName : "NULL" );
			AlertManager.Instance.GenericTextNotificationServer( "You weren't a part of this clan", info.sender );
			return;
		}

		if( sendersIdentity.SteamId.m_SteamID != _owner )
		{
			Debug.LogErrorFormat( "{0}:{1} wasn't the owner of {2}, cannot update clan color!", sendersIdentity.Name, sendersIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "You weren't the owner of this clan", info.sender );
			return;
		}

		if( newTag.Length != 3 ) { Debug.LogError( "Clan tags need to be 3 characters!" ); AlertManager.Instance.GenericTextNotificationServer( "Tag wasn't 3 characters", info.sender ); return; }

		ClanTag = newTag;
		SyncNonWindowData();
		AlertManager.Instance.GenericTextNotificationServer( "Tag update success", info.sender );
	}

	/// <summary>
	/// Unlike the tag path, the client does not check ownership or the value; only the server
	/// rejects non-owners.
	/// </summary>
	public void TryUpdateColor( Color newColor )
	{
		if( Network.isServer ) { return; }

		if( ClanManager.Instance.LocalClan != this )
		{
			Debug.LogErrorFormat( "You were not a member of {0}, cancelling TryUpdateColor", ClanName );
			return;
		}

		RPC( "RPCUpdateColor", RPCMode.Server, newColor );
	}

	[RPC]
	public void RPCUpdateColor( Color newColor, NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		PlayerIdentity sendersIdentity = GameManager.Instance.GetIdentity( info.sender );

		if( sendersIdentity == null )
		{
			Debug.LogErrorFormat( "Couldn't find identity for {0}", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "server couldn't find your identity", info.sender );
			return;
		}

		if( sendersIdentity.SteamId.m_SteamID != _owner )
		{
			Debug.LogErrorFormat( "{0}:{1} wasn't the owner of {2}, cannot update clan color!", sendersIdentity.Name, sendersIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "You weren't the clan owner", info.sender );
			return;
		}

		// Whatever alpha the client sent is replaced, so a colour of (1, 0, 0, 0.2) is stored as
		// (1, 0, 0, 1).
		newColor.a = 1f;
		ClanColor = newColor; //NOTE: manual override for alpha channel
		SyncNonWindowData();
		AlertManager.Instance.GenericTextNotificationServer( "Clan color update success", info.sender );
	}

	#endregion

	#region Clan Window Communications
	/// <summary>
	/// Sends without any local checks; the server enforces ownership.
	/// </summary>
	public void TryUpdateDescription( string newDescription )
	{
		RPC( "RPCUpdateDescription", RPCMode.Server, newDescription );
	}

	[RPC]
	public void RPCUpdateDescription( string newDescription, NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		PlayerIdentity sendersIdentity = GameManager.Instance.GetIdentity( info.sender );

		if( sendersIdentity == null )
		{
			Debug.LogErrorFormat( "Couldn't find identity for {0}", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "server couldn't resolve your identity", info.sender );
			return;
		}

		if( sendersIdentity.SteamId.m_SteamID != _owner )
		{
			Debug.LogErrorFormat( "{0}:{1} wasn't the owner of {2}, cannot update clan description!", sendersIdentity.Name, sendersIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "You were not the owner of this clan", info.sender );
			return;
		}

		Description = newDescription;
		
		_lastFocusInvalidate = uLink.NetworkTime.serverTime;
		AlertManager.Instance.GenericTextNotificationServer( "Clan Description Update Success", info.sender );
	}

	/// <summary>
	/// Sends one accept RPC per cached applicant. On a client, TryAcceptApplication only sends an
	/// RPC and leaves _pendingApplications alone, so iterating the set during the calls is fine. On
	/// the server, TryAcceptApplication returns at once, so nothing is sent.
	/// </summary>
	public void TryAcceptAllApplications()
	{
		foreach( var steamId in _pendingApplications )
		{
			TryAcceptApplication( steamId );
		}

		//NOTE: no need to clear here the server will clear it when this RPC is received
	}

	public void TryDenyAllApplications()
	{
		foreach( var steamId in _pendingApplications )
		{
			TryDenyApplication( steamId );
		}

		//NOTE: no need to clear here the server will clear it when this RPC is received
	}

	/// <summary>
	/// Client side only; the application and rank checks happen in RPCAcceptApplication.
	/// </summary>
	public void TryAcceptApplication( ulong steamId )
	{
		if( Network.isServer ) { return; }

		RPC( "RPCAcceptApplication", RPCMode.Server, steamId );
	}

	[RPC]
	public void RPCAcceptApplication( ulong steamId, NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		if( !_pendingApplications.Contains( steamId ) )
		{
			Debug.LogErrorFormat( "{0} had no pending application to {1}, cannot accept", steamId, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "Target did not have an application", info.sender );
			return;
		}

		PlayerIdentity senderIdentity = GameManager.Instance.GetIdentity( info.sender );
		if( senderIdentity == null )
		{
			Debug.LogErrorFormat( "Received RPCAcceptApplication from ip with no identity: {0}", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "server couldn't find your identity", info.sender );
			return;
		}

		EClanRank rank = GetClanRank( senderIdentity );

		// Ranks are compared by their enum order, so only a sender at or above Officer gets past
		// this point.
		if( rank < EClanRank.Officer )
		{
			Debug.LogErrorFormat( "{0}:{1} does not have permission to accept applications for {2}", senderIdentity.Name, senderIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "Insufficient rank to accept applications", info.sender );
			return;
		}

		PlayerIdentity targetIdentity = GameManager.Instance.GetIdentity( steamId );
		if( targetIdentity == null )
		{
			Debug.LogErrorFormat( "Failed to retrieve identity for {0}", steamId );
			AlertManager.Instance.GenericTextNotificationServer( "Couldn't find target identity", info.sender );
			return;
		}

		if( targetIdentity.Clan != null )
		{
			Debug.LogErrorFormat( "{0} couldn't accept application from {1}:{2} as they are already in {3}", ClanName, targetIdentity.Name, steamId, targetIdentity.Clan.ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "target was already in another clan", info.sender );
			return;
		}

		// Oxide hook: any non-null return cancels the accept before any state changes, and the
		// sender gets no notification.
		if( Interface.CallHook( "OnClanMemberAdd", this, targetIdentity.ConnectedSession, senderIdentity.ConnectedSession ) != null ) { return; }

		if( AddMember( targetIdentity ) )
		{
			ClanManager.Instance.RemoveAllApplicationsForPlayer( steamId );
		}
		else
		{
			Debug.LogErrorFormat( "Failed to add {0}:{1} to {2}", targetIdentity.Name, steamId, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "AddMember failed", info.sender );
			return;
		}

		// Both timestamps move, because the applicant list shrank and the roster grew.
		_lastApplicationsInvalidate = _lastRosterInvalidate = uLink.NetworkTime.serverTime;

		AlertManager.Instance.GenericTextNotificationServer( "Application accepted", info.sender );
	}

	/// <summary>
	/// Runs on both sides. Removing an id that is absent does nothing and leaves the timestamp
	/// unchanged.
	/// </summary>
	public void TryClearApplication( ulong steamId )
	{
		if( _pendingApplications.Remove( steamId ) )
		{
			//NOTE: only the server invalidates the applications timestamp, for clients this is just caching
			if( Network.isServer )
			{
				_lastApplicationsInvalidate = uLink.NetworkTime.serverTime;
			}
		}
	}

	/// <summary>
	/// Client-side guards against already having a clan or already holding a confirmed application
	/// here. The server repeats the clan check and rejects duplicates through the set.
	/// </summary>
	public void TrySubmitApplication()
	{
		if( Network.isServer ) { return; }

		if( ClanManager.Instance.LocalClan != null )
		{
			Debug.LogError( "You were already assigned to a clan! Aborting application" );
			return;
		}

		if( HasLocalApplication )
		{
			Debug.LogErrorFormat( "You already have an application to {0}", ClanName );
			return;
		}

		RPC( "RPCSubmitApplication", RPCMode.Server );
	}

	[RPC]
	public void RPCSubmitApplication( NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		PlayerIdentity senderIdentity = GameManager.Instance.GetIdentity( info.sender );

		if( senderIdentity == null ) {
			Debug.LogErrorFormat( "Couldn't find identity for ip {0}", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "server couldn't find your identity", info.sender );
			return;
		}

		if( senderIdentity.Clan != null )
		{
			Debug.LogErrorFormat( "{0}:{1} couldn't submit an application to {2} as they were already in {3}", senderIdentity.Name, senderIdentity.SteamId.m_SteamID, ClanName, senderIdentity.Clan.ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "you are already a member of a clan", info.sender );
			return;
		}

		if( Interface.CallHook( "OnClanMemberApply", this, senderIdentity.ConnectedSession ) != null ) { return; }

		// HashSet.Add returns false for an id already present, so a repeat submission is rejected
		// here instead of being stored twice.
		if( !_pendingApplications.Add( senderIdentity.SteamId.m_SteamID ) )
		{
			Debug.LogErrorFormat( "{0}:{1} already had a pending application to {2}", senderIdentity.Name, senderIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "you already had an application to this clan", info.sender );
			return;
		}

		//NOTE: in the case the submitter is not online the confirmation is sent on their next connect
		if( senderIdentity.ConnectedSession != null )
		{
			RPC( "RPCConfirmApplication", senderIdentity.ConnectedSession.Player );
		}

		_lastApplicationsInvalidate = _lastRosterInvalidate = uLink.NetworkTime.serverTime;
		AlertManager.Instance.GenericTextNotificationServer( "application submit success", info.sender );

		Interface.CallHook( "OnClanMemberApplied", this, senderIdentity.ConnectedSession );
	}

	/// <summary>
	/// Resends the confirmation to a player whose id is still pending in this clan, so their client
	/// flag is restored after connecting. Members and outsiders get nothing.
	/// </summary>
	public void SyncApplicationOnConnect( PlayerIdentity identity )
	{
		if( !Network.isServer ) { return; }

		EClanRank rank = GetClanRank( identity );

		if( rank == EClanRank.Applicant )
		{
			if( identity.ConnectedSession == null ) { Debug.LogError( "Calling SyncApplicationOnConnect for offline identity!" ); return; }

			RPC( "RPCConfirmApplication", identity.ConnectedSession.Player );
		}
	}

	[RPC]
	public void RPCConfirmApplication()
	{
		if( Network.isServer ) { return; }
		_hasLocalApplication = true;
	}

	/// <summary>
	/// Client side only; the rank and application checks happen in RPCDenyApplication.
	/// </summary>
	public void TryDenyApplication( ulong steamId )
	{
		if( Network.isServer ) { return; }

		RPC( "RPCDenyApplication", RPCMode.Server, steamId );
	}

	[RPC]
	public void RPCDenyApplication( ulong steamId, NetworkMessageInfo info )
	{
		PlayerIdentity senderIdentity = GameManager.Instance.GetIdentity( info.sender );
		if( senderIdentity == null )
		{
			Debug.LogErrorFormat( "Received RPCDenyApplication from {0}, couldn't find identity for player", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "Server could not resolve your identity", info.sender );
			return;
		}

		EClanRank senderRank = GetClanRank( senderIdentity );

		if( senderRank < EClanRank.Officer )
		{
			Debug.LogErrorFormat( "{0}:{1} does not have appropriate permissions to deny applications for {2}", senderIdentity.Name, senderIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "you did not have a high enough rank to deny applications", info.sender );
			return;
		}
	
		PlayerIdentity targetIdentity = GameManager.Instance.GetIdentity( steamId );
		if (targetIdentity == null)
		{
			Debug.LogErrorFormat( "Couldn't find identity for id {0}", steamId );
			AlertManager.Instance.GenericTextNotificationServer( "couldn't find target identity", info.sender );
			return;
		}

		if( Interface.CallHook( "OnClanMemberDeny", this, targetIdentity.ConnectedSession, senderIdentity.ConnectedSession ) != null ) { return; }

		if( !_pendingApplications.Remove( steamId ) )
		{
			Debug.LogErrorFormat( "{0}:{1} did not have a pending application to {2}", targetIdentity.Name, targetIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "target did not have a pending application", info.sender );
			return;
		}

		//NOTE: in this situation where the player is currently online, inform them that their application has been denied so they can update their local interface
		NetworkPlayer? targetNetPlayer = GameManager.Instance.GetNetworkPlayerBySteamId( new CSteamID( steamId ) );

		if( targetNetPlayer.HasValue )
		{
			RPC( "RPCRemoveLocalApplication", targetNetPlayer.Value );
		}

		_lastApplicationsInvalidate = _lastRosterInvalidate = uLink.NetworkTime.serverTime;

		Interface.CallHook( "OnClanMemberDenied", this, targetIdentity.ConnectedSession );

		AlertManager.Instance.GenericTextNotificationServer( "Denied application successfully", info.sender );
	}

	/// <summary>
	/// Client-only flag reset, reached from both the deny path and the withdraw path.
	/// </summary>
	[RPC]
	public void RPCRemoveLocalApplication()
	{
		if( Network.isServer ) { return; }

		_hasLocalApplication = false;
	}

	/// <summary>
	/// Withdraws the local player's own application. It is only sent when this client has been
	/// confirmed as an applicant.
	/// </summary>
	public void TryRemoveApplication()
	{
		if( Network.isServer ) { return; }

		if(!HasLocalApplication)
		{
			Debug.LogError( "TryRemoveApplication called but no application was found" );
			return;
		}

		RPC( "RPCRemoveApplication", RPCMode.Server );
	}

	[RPC]
	public void RPCRemoveApplication( NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		PlayerIdentity senderIdentity = GameManager.Instance.GetIdentity( info.sender );
		if( senderIdentity == null )
		{
			Debug.LogErrorFormat( "Identity not found for {0}", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "Server could not find your identity", info.sender );
			return;
		}

		EClanRank rank = GetClanRank( senderIdentity );
		if(rank != EClanRank.Applicant)
		{
			Debug.LogErrorFormat( "{0}:{1} had no application to {2}, could not remove", senderIdentity.Name, senderIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "No application found", info.sender );
			return;
		}

		if( !_pendingApplications.Remove( senderIdentity.SteamId.m_SteamID ) )
		{
			Debug.LogErrorFormat( "{0}:{1} remove application to {2} inexplicably failed", senderIdentity.Name, senderIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "Application removal failed", info.sender );
			return;
		}

		_lastApplicationsInvalidate = uLink.NetworkTime.serverTime;
		// The reply goes only to the sender so their client clears its flag.
		RPC( "RPCRemoveLocalApplication", info.sender );
	}

	/// <summary>
	/// Client side only; permission and target checks happen in RPCPromoteToOfficer.
	/// </summary>
	public void TryPromoteToOfficer( ulong steamId )
	{
		if( Network.isServer ) { return; }

		RPC( "RPCPromoteToOfficer", RPCMode.Server, steamId );
	}

	[RPC]
	public void RPCPromoteToOfficer( ulong steamId, NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		PlayerIdentity senderIdentity = GameManager.Instance.GetIdentity( info.sender );
		if( senderIdentity == null )
		{
			Debug.LogErrorFormat( "Received RPCPromoteToOfficer from {0}, couldn't find identity for player", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "Couldn't find your identity server side", info.sender );
			return;
		}

		EClanRank senderRank = GetClanRank( senderIdentity );

		if( senderRank < EClanRank.Admin )
		{
			Debug.LogErrorFormat( "{0}:{1} does not have appropriate permissions to promote officers in {2}", senderIdentity.Name, senderIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "You weren't an admin", info.sender );
			return;
		}

		PlayerIdentity targetIdentity = GameManager.Instance.GetIdentity( steamId );
		if( targetIdentity == null )
		{
			Debug.LogErrorFormat( "Couldn't find identity for id {0}", steamId );
			AlertManager.Instance.GenericTextNotificationServer( "Couldn't resolve target identity", info.sender );
			return;
		}

		if( !_recruitSet.Contains( steamId ) )
		{
			Debug.LogErrorFormat( "{0}:{1} couldn't be promoted to officer in {2} as they weren't a recruit", targetIdentity.Name, targetIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "Target was not a recruit", info.sender );
			return;
		}

		if( _officerSet.Contains( steamId ) )
		{
			Debug.LogErrorFormat( "THE CLAN SYSTEM IS ON FIRE\ncouldn't add {0}:{1} to officerSet", targetIdentity.Name, targetIdentity.SteamId.m_SteamID );
			AlertManager.Instance.GenericTextNotificationServer( "Target was already an officer!", info.sender );
			return;
		}

		if( Interface.CallHook( "OnClanMemberPromote", this, targetIdentity.ConnectedSession ) != null ) { return; }

		_recruitSet.Remove( steamId );
		_officerSet.Add( steamId );

		_lastRosterInvalidate = uLink.NetworkTime.serverTime;

		AlertManager.Instance.GenericTextNotificationServer( "Officer promotion success", info.sender );

		Interface.CallHook( "OnClanMemberPromoted", this, targetIdentity.ConnectedSession );
	}

	/// <summary>
	/// Client side only; permission and target checks happen in RPCDemoteToRecruit.
	/// </summary>
	public void TryDemoteToRecruit( ulong steamId )
	{
		if( Network.isServer ) { return; }

		RPC( "RPCDemoteToRecruit", RPCMode.Server, steamId );
	}

	[RPC]
	public void RPCDemoteToRecruit( ulong steamId, NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		PlayerIdentity senderIdentity = GameManager.Instance.GetIdentity( info.sender );
		if( senderIdentity == null )
		{
			Debug.LogErrorFormat( "Received RPCDemoteToRecruit from {0}, couldn't find identity for player", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "Server could not resolve your identity", info.sender );
			return;
		}

		EClanRank senderRank = GetClanRank( senderIdentity );

		if( senderRank < EClanRank.Admin )
		{
			Debug.LogErrorFormat( "{0}:{1} does not have appropriate permissions to demote to recruit in {2}", senderIdentity.Name, senderIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "You did not have appropriate permissions to demote", info.sender );
			return;
		}

		PlayerIdentity targetIdentity = GameManager.Instance.GetIdentity( steamId );
		if( targetIdentity == null )
		{
			Debug.LogErrorFormat( "Couldn't find identity for id {0}", steamId );
			AlertManager.Instance.GenericTextNotificationServer( "Couldn't resolve target identity", info.sender );
			return;
		}

		if( !_officerSet.Contains( steamId ) )
		{
			Debug.LogErrorFormat( "{0}:{1} couldn't be demoted to recruit in {2} as they weren't an officer", targetIdentity.Name, targetIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "target was not an officer", info.sender );
			return;
		}

		if( _recruitSet.Contains( steamId ) )
		{
			Debug.LogErrorFormat( "THE CLAN SYSTEM IS IN MELTDOWN\ncouldn't add {0}:{1} to recruitSet", targetIdentity.Name, targetIdentity.SteamId.m_SteamID );
			AlertManager.Instance.GenericTextNotificationServer( "target was already a recruit", info.sender );
			return;
		}

		if( Interface.CallHook( "OnClanMemberDemote", this, targetIdentity.ConnectedSession ) != null ) { return; }

		_officerSet.Remove( steamId );
		_recruitSet.Add( steamId );

		_lastRosterInvalidate = uLink.NetworkTime.serverTime;

		AlertManager.Instance.GenericTextNotificationServer( "Recruit demotion success", info.sender );

		Interface.CallHook( "OnClanMemberDemoted", this, targetIdentity.ConnectedSession );
	}

	/// <summary>
	/// Client side only; the server checks membership, rank and self-kick.
	/// </summary>
	public void TryKickMember( ulong steamId )
	{
		if( Network.isServer ) { return; }

		RPC( "RPCKickMember", RPCMode.Server, steamId );
	}

	[RPC]
	public void RPCKickMember( ulong steamId, NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		PlayerIdentity senderIdentity = GameManager.Instance.GetIdentity( info.sender );
		if( senderIdentity == null )
		{
			Debug.LogErrorFormat( "Received RPCDemoteToRecruit from {0}, couldn't find identity for player", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "server couldn't find your identity", info.sender );
			return;
		}

		if( !_memberSet.Contains( steamId ) )
		{
			Debug.LogErrorFormat( "{0} was not a member of {1}, cannot kick", steamId, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "target was not a member of clan", info.sender );
			return;
		}

		EClanRank senderRank = GetClanRank( senderIdentity );

		if( senderRank < EClanRank.Admin )
		{
			Debug.LogErrorFormat( "{0}:{1} did not have permission to kick {2} from {3}", senderIdentity.Name, senderIdentity.SteamId, steamId, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "you weren't an admin, you cant kick", info.sender );
			return;
		}

		if( steamId == senderIdentity.SteamId.m_SteamID )
		{
			Debug.LogErrorFormat( "{0}:{1} tried to kick themselves", senderIdentity.Name, senderIdentity.SteamId.m_SteamID );
			AlertManager.Instance.GenericTextNotificationServer( "Don't kick yourself!", info.sender );
			return;
		}

		PlayerIdentity targetIdentity = GameManager.Instance.GetIdentity( steamId );
		if( targetIdentity == null )
		{
			Debug.LogErrorFormat( "Couldn't resolve identity for target steamId {0}", steamId );
			AlertManager.Instance.GenericTextNotificationServer( "Couldn't find target identity", info.sender );
			return;
		}

		if( Interface.CallHook( "OnClanMemberRemove", this, targetIdentity.ConnectedSession ) != null ) { return; }

		RemoveMember( targetIdentity );
		AlertManager.Instance.GenericTextNotificationServer( "Kicked member success", info.sender );
	}

	/// <summary>
	/// These getters return the live sets themselves, not copies, so a caller that changes one
	/// changes the clan's ranks or applications directly.
	/// </summary>
	public HashSet<ulong> GetRecruits()
	{
		return _recruitSet;
	}

	public HashSet<ulong> GetOfficers()
	{
		return _officerSet;
	}

	public ulong GetOwner()
	{
		return _owner;
	}

	public HashSet<ulong> GetApplicants()
	{
		return _pendingApplications;
	}

	#endregion
	#region Network Loading And Syncing
	/// <summary>
	/// Field order: guid, name, tag, colour, description, then a recruit count byte and ids, an
	/// officer count byte and ids, the owner id, an application count byte and ids, and points.
	/// _memberSet is not written; DeSerializeForSave rebuilds it from recruits, officers and owner,
	/// so the two methods must change together. For example, 2 recruits, 1 officer and no
	/// applicants write the counts 2, 1 and 0 around three member ids plus the owner id.
	/// </summary>
	public void SerializeForSave( BitStream stream )
	{
		//NOTE: this will never be called on client, we dont serialize the entire clan
		stream.WriteString( ClanGuid );
		stream.WriteString( ClanName );
		stream.WriteString( ClanTag );
		stream.WriteColor( ClanColor );
		stream.WriteString( Description );

		stream.WriteByte( ( byte )_recruitSet.Count );
		foreach( var guid in _recruitSet )
		{
			stream.WriteUInt64( guid );
		}

		stream.WriteByte( ( byte )_officerSet.Count );
		foreach( var guid in _officerSet )
		{
			stream.WriteUInt64( guid );
		}

		stream.WriteUInt64( _owner );

		stream.WriteByte( ( byte )_pendingApplications.Count );
		foreach( var steamId in _pendingApplications )
		{
			stream.WriteUInt64( steamId );
		}

		stream.WriteInt32( ClanPoints );
	}

	/// <summary>
	/// Server-only load that reads fields in SerializeForSave's order. An id whose identity cannot
	/// be resolved is still read, so the stream stays aligned, but it is left out of every set.
	/// Loaded members get identity.Clan set without a SyncLocalClan call. Afterwards the clan
	/// registers with the manager, stamps all three timestamps with the current server time and
	/// sends the buffered creation RPC.
	/// </summary>
	public void DeSerializeForSave( BitStream stream )
	{
		//NOTE: this will never be called on client, we dont serialize the entire clan
		if( !Network.isServer ) { return; }

		ClanGuid = stream.ReadString();
		ClanName = stream.ReadString();
		ClanTag = stream.ReadString();
		ClanColor = stream.ReadColor();
		Description = stream.ReadString();

		// This first list is the saved recruit set; each entry joins both _memberSet and
		// _recruitSet.
		byte memberCount = stream.ReadByte();
		for( int i = 0; i < memberCount; i++ )
		{
			ulong memberSteamId = stream.ReadUInt64();
			PlayerIdentity identity = GameManager.Instance.GetIdentity( memberSteamId );
			if( identity == null )
			{
				Debug.LogErrorFormat( "Couldn't resolve SteamID {0} to PlayerIdentity", memberSteamId );
				continue;
			}

			if( !_memberSet.Add( memberSteamId ) )
			{
				Debug.LogErrorFormat( "SteamID {0} already added to clan!", memberSteamId );
				continue;
			}

			_recruitSet.Add( memberSteamId );
			identity.Clan = this;
		}

		byte officerCount = stream.ReadByte();
		for( int i = 0; i < officerCount; ++i )
		{
			ulong officerGuid = stream.ReadUInt64();
			PlayerIdentity identity = GameManager.Instance.GetIdentity( officerGuid );
			if( identity == null )
			{
				Debug.LogErrorFormat( "Couldn't resolve SteamID {0} to PlayerIdentity", officerGuid );
				continue;
			}

			if( !_memberSet.Add( officerGuid ) )
			{
				Debug.LogErrorFormat( "SteamID {0} already added to clan!", officerGuid );
				continue;
			}

			_officerSet.Add( officerGuid );
			identity.Clan = this;
		}

		// If the owner id cannot be resolved, the method returns here. Applications and points are
		// then left unread, and registration and the creation sync never run.
		ulong ownerGuid = stream.ReadUInt64();
		PlayerIdentity ownerIdentity = GameManager.Instance.GetIdentity( ownerGuid );
		if (ownerIdentity == null)
		{
			Debug.LogErrorFormat( "Couldn't resolve SteamID {0} to PlayerIdentity", ownerGuid );
			return;
		}

		// A duplicate owner id is only logged; the owner is still set, so an id that was also
		// saved as a recruit stays in _memberSet once.
		if (!_memberSet.Add(ownerGuid))
		{
			Debug.LogErrorFormat( "SteamID {0} already added to clan!", ownerGuid );
		}

		_owner = ownerGuid;

		ownerIdentity.Clan = this;

		// Applicants are checked the same way, but they never get identity.Clan set.
		byte applicationsCount = stream.ReadByte();
		for( int i = 0; i < applicationsCount; i++ )
		{
			ulong targetSteamId = stream.ReadUInt64();
			PlayerIdentity identity = GameManager.Instance.GetIdentity( targetSteamId );
			if( identity == null )
			{
				Debug.LogErrorFormat( "Couldn't resolve SteamID {0} to PlayerIdentity", targetSteamId );
				continue;
			}

			if( !_pendingApplications.Add( targetSteamId ) )
			{
				Debug.LogErrorFormat( "{0} already has pending application for {1}", ClanName, targetSteamId );
				continue;
			}
		}

		ClanPoints = stream.ReadInt32();

		if( !ClanManager.Instance.RegisterClan( this ) )
		{
			Debug.LogErrorFormat( "Failed to register clan {0} during loading from save", ClanName );
		}

		_lastFocusInvalidate = _lastRosterInvalidate = _lastApplicationsInvalidate = uLink.NetworkTime.serverTime;

		SyncOnCreate();
	}

	/// <summary>
	/// Builds a roster packet for one receiver: timestamp, the receiver's rank byte, the
	/// application count only when that rank is Officer or higher, then recruits, officers, owner
	/// id, owner name and owner online flag. A reader has to branch on the rank byte to know
	/// whether the count byte is present. The owner name falls back to UNKNOWN when the identity is
	/// missing.
	/// </summary>
	public void SerializeRoster( BitStream stream, PlayerIdentity receiver )
	{
		stream.WriteDouble( RosterSyncTimestamp );

		//NOTE: store so we can serialize the applications count only if we rank high enough
		var rank = GetClanRank( receiver.SteamId.m_SteamID );
		stream.WriteByte( ( byte )rank );

		if( rank >= EClanRank.Officer )
		{
			stream.WriteByte( ( byte )_pendingApplications.Count );
		}

		SerializeMemberSet( stream, _recruitSet );
		SerializeMemberSet( stream, _officerSet );

		PlayerIdentity ownerIdentity = GameManager.Instance.GetIdentity( _owner );
		string ownerName = ownerIdentity == null ? "UNKNOWN" : ownerIdentity.Name;
		bool isOwnerOnline = GameManager.Instance.GetNetworkPlayerBySteamId( new CSteamID( _owner ) ).HasValue;

		stream.WriteUInt64( _owner );
		stream.WriteString( ownerName );
		stream.WriteBoolean( isOwnerOnline );

	}

	/// <summary>
	/// Writes the applications timestamp and count, then the name before the id for each applicant.
	/// This is the reverse of the id-then-name order used by Serialize.
	/// </summary>
	public void SerializeApplications( BitStream stream )
	{
		stream.WriteDouble( ApplicationSyncTimestamp );

		stream.WriteByte( ( byte )_pendingApplications.Count );
		foreach( ulong application in _pendingApplications )
		{
			PlayerIdentity applicantIdentity = GameManager.Instance.GetIdentity( application );
			string applicantName = applicantIdentity == null ? "UNKNOWN" : applicantIdentity.Name;
			stream.WriteString( applicantName );
			stream.WriteUInt64( application );
		}
	}

	/// <summary>
	/// Server-side setup for a new clan. The owner goes into _memberSet only, not into a rank set,
	/// which is what makes GetClanRank report Admin. If the identity cannot be resolved, the method
	/// returns after the fields are set. That happens before SyncLocalClan, the timestamps, the
	/// buffered creation RPC and the member-added notification.
	/// </summary>
	public void SetDataOnCreate( string clanName, string clanTag, Color clanColor, string description, ulong ownerSteamId )
	{
		//NOTE: this should not be called on client
		if( !Network.isServer ) { Debug.LogErrorFormat( "Cannot run on clients!\n{0}", StackTraceUtility.ExtractStackTrace() ); return; }

		if( !_memberSet.Add( ownerSteamId ) )
		{
			Debug.LogErrorFormat( "SetDataOnCreate problems! owners SteamID {0} already registered to clan", ownerSteamId );
		}

		// A fresh Guid string for each new clan; later saves carry it through SerializeForSave.
		ClanGuid = Guid.NewGuid().ToString();
		ClanPoints = 0;
		ClanName = clanName;
		ClanTag = clanTag;
		ClanColor = clanColor;
		Description = description;
		_owner = ownerSteamId;

		PlayerIdentity identity = GameManager.Instance.GetIdentity( ownerSteamId );
		if( identity == null )
		{
			Debug.LogErrorFormat( "Got a null identity during SetDataOnCreate(), clan manager proceeding to enter cascading shit fire" );
			return;
		}
		identity.Clan = this;

		ClanManager.Instance.SyncLocalClan( identity );

		_lastRosterInvalidate = _lastFocusInvalidate = _lastApplicationsInvalidate = uLink.NetworkTime.serverTime;

		SyncOnCreate();

		ClanManager.Instance.NotifyOnClanMemberAdded( this, identity );
	}

	/// <summary>
	/// Sent buffered to others, so clients that connect later also receive the creation data. No
	/// earlier buffered copy is removed here, unlike in SyncNonWindowData.
	/// </summary>
	public void SyncOnCreate()
	{
		if( !Network.isServer ) { return; }

		RPC( "RPCSyncOnCreation", RPCMode.OthersBuffered, ClanGuid, ClanName, ClanTag, ClanColor, ClanPoints );
	}

	[RPC]
	public void RPCSyncOnCreation( string guid, string clanName, string clanTag, Color color, int points )
	{
		if( Network.isServer ) { return; }

		ClanGuid = guid;
		ClanName = clanName;
		ClanTag = clanTag;
		ClanColor = color;
		ClanPoints = points;

		if( !ClanManager.Instance.RegisterClan( this ) )
		{
			Debug.LogErrorFormat( "Failed to register clan {0}", clanName );
		}
	}

	//NOTE: roster membership changed, applications changed or owner changed
	public void InvalidateRoster()
	{
		if( !Network.isServer ) { return; }

		// A client comparing its cached RosterSyncTimestamp against this value sees that its copy
		// is older.
		_lastRosterInvalidate = uLink.NetworkTime.serverTime;
	}

	//NOTE: client only
	public void SetRosterTimestamp( double timestamp )
	{
		if( Network.isServer ) 
		{
			Debug.LogError( "Clan.SetRosterTimestamp should only be called on client" );
			return;
		}

		// Timestamps only move forward. An older value, such as 120.5 after 130.0 was stored, is
		// logged and ignored, while an equal value is accepted.
		if( timestamp < _lastRosterInvalidate )
		{
			Debug.LogErrorFormat( "SetRosterTimestamp called with outdated timestamp, current:{0} new:{1}", _lastRosterInvalidate, timestamp );
			return;
		}

		_lastRosterInvalidate = timestamp;
	}

	//NOTE: client only
	public void SetApplicationsTimestamp( double timestamp )
	{
		if( Network.isServer )
		{
			Debug.LogError( "Clan.SetApplicationsTimestamp should only be called on client" );
			return;
		}

		// Same forward-only rule as SetRosterTimestamp, applied to the applications timestamp.
		if( timestamp < _lastApplicationsInvalidate )
		{
			Debug.LogErrorFormat( "SetApplicationsTimestamp called with outdated timestamp, current:{0} new:{1}", _lastApplicationsInvalidate, timestamp );
			return;
		}

		_lastApplicationsInvalidate = timestamp;
	}
	#endregion

	#region Utility and Debugging

	/// <summary>
	/// A null identity gives None after logging, so callers treat a missing identity like an
	/// outsider.
	/// </summary>
	public EClanRank GetClanRank( PlayerIdentity identity )
	{
		if( identity == null ) { Debug.LogError( "null identity passed to GetClanState" ); return EClanRank.None; }

		return GetClanRank( identity.SteamId.m_SteamID );
	}

	/// <summary>
	/// Rank comes from set membership in a fixed order: a pending application wins, anyone outside
	/// _memberSet is None, then recruit, then officer, and finally owner. For example, with owner
	/// 7, officer 8 and recruit 9, id 8 returns Officer and id 7 falls through both rank sets to
	/// Admin. A member in no rank set who is not the owner is logged and treated as None.
	/// </summary>
	public EClanRank GetClanRank( ulong steamId )
	{
		if( _pendingApplications.Contains( steamId ) )
		{
			return EClanRank.Applicant;
		}

		//NOTE: if you are not in the member set, return none
		if( !_memberSet.Contains( steamId ) )
		{
			return EClanRank.None;
		}

		if( _recruitSet.Contains( steamId ) ) { return EClanRank.Recruit; }
		if( _officerSet.Contains( steamId ) ) { return EClanRank.Officer; }
		if( _owner == steamId ) { return EClanRank.Admin; }

		Debug.LogErrorFormat( "{0} was in _memberSet for {1} but had no role", steamId, ClanName );
		return EClanRank.None;

	}

	/// <summary>
	/// ContextMenu exposes this in the Unity inspector. It logs every set and the owner as one
	/// multi-line message, with this component as the log context.
	/// </summary>
	[ContextMenu( "Full dump" )]
	public void DumpFullState()
	{
		string summary = string.Format( "Dumping full state of clan {0}, PlayerCount:{1}", ClanName, PlayerCount );

		summary += string.Format( "\n{0} entries in member set:", _memberSet.Count );
		foreach( var entry in _memberSet )
		{
			summary += string.Format( "\n\t{0}", entry );
		}

		summary += string.Format( "\n{0} pending applications:" , _pendingApplications.Count );
		foreach( var entry in _pendingApplications )
		{
			summary += string.Format( "\n\t{0}", entry );
		}

		summary += string.Format( "\n{0} entries in recruitSet:", _recruitSet.Count );
		foreach(var entry in _recruitSet)
		{
			summary += string.Format( "\n\t{0}", entry );
		}

		summary += string.Format( "\n{0} entries in officerSet:", _officerSet.Count );
		foreach( var entry in _officerSet )
		{
			summary += string.Format( "\n\t{0}", entry );
		}

		summary += string.Format( "\nOwner: {0}", _owner );

		Debug.Log( summary, this );
	}

	/// <summary>
	/// Chooses the server or client teardown when the network object is destroyed.
	/// </summary>
	public void OnNetDestroy()
	{
		//NOTE: this is generic clean up on the component level, which calls into manager to clear references
		if( Network.isServer )
		{
			TeardownServer();
		}
		else
		{
			TeardownClient();
		}
	}

	/// <summary>
	/// The member ids are copied before the sets are cleared, so each former member can still be
	/// looked up, have identity.Clan cleared and be reported to the manager. Members whose identity
	/// cannot be found are logged and skipped.
	/// </summary>
	private void TeardownServer()
	{
		var tmpList = _memberSet.ToList();
		_memberSet.Clear();
		_recruitSet.Clear();
		_officerSet.Clear();
		_pendingApplications.Clear();
		_owner = 0;
		ClanPoints = 0;

		foreach( var member in tmpList )
		{
			PlayerIdentity newChap = GameManager.Instance.GetIdentity( member );
			if( newChap == null )
			{
				Debug.LogErrorFormat( "Couldn't retrieve identity for {0}", member );
				continue;
			}

			newChap.Clan = null;

			ClanManager.Instance.NotifyOnClanMemberRemoved( this, newChap );
		}
		
	}

	/// <summary>
	/// First clears the manager's local-clan reference if it points here, then has the manager drop
	/// this clan.
	/// </summary>
	private void TeardownClient()
	{
		if( ClanManager.Instance.LocalClan == this )
		{
			ClanManager.Instance.LocalClan = null;
		}

		ClanManager.Instance.DisbandClan( this );
	}

	#endregion

	#region Clan Window Integration
	/// <summary>
	/// Writes nothing at all for a rank below Recruit, so the caller's reader must not expect data
	/// in that case. Otherwise it writes the rank byte and the window body. Applications are
	/// included only for ranks above Recruit.
	/// </summary>
	public void SerializeForClanWindow( BitStream stream, ulong memberId )
	{
		var rank = GetClanRank( memberId );

		if( rank < EClanRank.Recruit )
		{
			Debug.LogErrorFormat( "{0} did not have permissions to sync {1} for clan window", memberId, ClanName );
			return;
		}

		stream.WriteByte( ( byte )rank );

		bool serializeApplications = rank > EClanRank.Recruit;

		Serialize( stream, serializeApplications );
	}

	/// <summary>
	/// Layout: description, recruits, officers, owner id, then a bool saying whether applications
	/// follow, then a count and id-name pairs. The bool lets the reader stop without knowing the
	/// receiver's rank.
	/// </summary>
	private void Serialize( BitStream stream, bool serializeApplications )
	{
		stream.WriteString( Description );

		SerializeMemberSet( stream, _recruitSet );
		SerializeMemberSet( stream, _officerSet );


		stream.WriteUInt64( _owner );

		stream.WriteBoolean( serializeApplications );
		if( !serializeApplications ) { return; }

		stream.WriteByte( ( byte )_pendingApplications.Count );
		foreach( var steamId in _pendingApplications )
		{
			PlayerIdentity targetIdentity = GameManager.Instance.GetIdentity( steamId );
			string steamName = targetIdentity == null ? "UNKNOWN" : targetIdentity.Name;

			stream.WriteUInt64( steamId );
			stream.WriteString( steamName );
		}
	}

	/// <summary>
	/// Writes the count as one byte, then for each entry the id, a display name (UNKNOWN when the
	/// identity is missing) and whether the player currently has a network connection.
	/// </summary>
	private void SerializeMemberSet( BitStream stream, HashSet<ulong> memberSet )
	{
		stream.WriteByte( ( byte )memberSet.Count );
		foreach( var memberId in memberSet )
		{
			PlayerIdentity identity = GameManager.Instance.GetIdentity( memberId );
			string steamName = identity == null ? "UNKNOWN" : identity.Name;
			bool isOnline = GameManager.Instance.GetNetworkPlayerBySteamId( new CSteamID( memberId ) ).HasValue;

			stream.WriteUInt64( memberId );
			stream.WriteString( steamName );
			stream.WriteBoolean( isOnline );
		}
	}

	/// <summary>
	/// The earlier buffered call is removed before the new one is buffered. A client joining later
	/// therefore replays only the latest name, tag, colour and points rather than every past
	/// change.
	/// </summary>
	public void SyncNonWindowData()
	{
		RemoveRPCsByName( "RPCSyncNonWindowData" );
		RPC( "RPCSyncNonWindowData", RPCMode.OthersBuffered, ClanName, ClanTag, ClanColor, ClanPoints );
	}

	[RPC]
	public void RPCSyncNonWindowData( string clanName, string clanTag, Color color, int points )
	{
		if( Network.isServer ) { return; }

		ClanTag = clanTag;
		ClanColor = color;
		ClanName = clanName;
		ClanPoints = points;
	}

	/// <summary>
	/// Live set that includes the owner; it is not a copy.
	/// </summary>
	public HashSet<ulong> GetMemebers()
	{
		return _memberSet;
	}

	/// <summary>
	/// Client-side store of the description together with the server timestamp that came with it;
	/// the server ignores the call.
	/// </summary>
	public void ReceiveFocusUpdate( double timestamp, string description )
	{
		if( Network.isServer ) { return; }

		_lastFocusInvalidate = timestamp;
		Description = description;
	}

	/// <summary>
	/// The client only checks membership; the server requires the Admin rank.
	/// </summary>
	public void TryDisband()
	{
		if( Network.isServer ) { return; }

		if(ClanManager.Instance.LocalClan != this)
		{
			Debug.LogErrorFormat( "You were not a member of {0}, cancelling TryDisband", ClanName );
			return;
		}

		RPC( "RPCDisbandClan", RPCMode.Server );
	}

	[RPC]
	public void RPCDisbandClan( NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		PlayerIdentity senderIdentity = GameManager.Instance.GetIdentity( info.sender );
		if( senderIdentity == null )
		{
			Debug.LogErrorFormat( "Couldn't find identity for {0}", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "server couldn't find your identity", info.sender );
			return;
		}

		EClanRank senderRank = GetClanRank( senderIdentity );
		if( senderRank < EClanRank.Admin )
		{
			Debug.LogErrorFormat( "{0}:{1} tried to disband clan but rank was {2}", senderIdentity.Name, senderIdentity.SteamId.m_SteamID, senderRank );
			AlertManager.Instance.GenericTextNotificationServer( "You werent the clan admin, cannot disband", info.sender );
			return;
		}

		if( Interface.CallHook( "OnClanDisband", this ) != null ) { return; }

		ClanManager.Instance.DisbandClan( this );
		HNetworkManager.Instance.NetDestroy( networkView );

		AlertManager.Instance.GenericTextNotificationServer( "clan disband success", info.sender );

		Interface.CallHook( "OnClanDisbanded", this );
	}

	/// <summary>
	/// The client only checks membership; the server enforces rank and target rules.
	/// </summary>
	public void TryTransferOwnership( ulong newOwnerID )
	{
		if( Network.isServer ) { return; }

		if( ClanManager.Instance.LocalClan != this )
		{
			Debug.LogError( "Cannot transfer ownership of clan you do not belong to!" );
			return;
		}

		RPC( "RPCTransferOwnership", RPCMode.Server, newOwnerID );
	}

	[RPC]
	public void RPCTransferOwnership( ulong newOwnerID, NetworkMessageInfo info )
	{
		if( !Network.isServer ) { return; }

		PlayerIdentity senderIdentity = GameManager.Instance.GetIdentity( info.sender );
		if( senderIdentity == null )
		{
			Debug.LogErrorFormat( "Couldn't find identity for {0}, cancelling ownership transfer", info.sender.ipAddress );
			AlertManager.Instance.GenericTextNotificationServer( "server could not find your identity", info.sender );
			return;
		}

		EClanRank senderRank = GetClanRank( senderIdentity );
		if( senderRank < EClanRank.Admin )
		{
			Debug.LogErrorFormat( "{0}:{1} was rank {2} and couldn't transfer ownership", senderIdentity.Name, senderIdentity.SteamId.m_SteamID, senderRank );
			AlertManager.Instance.GenericTextNotificationServer( "You weren't the owner, cannot transfer ownership", info.sender );
			return;
		}

		PlayerIdentity targetIdentity = GameManager.Instance.GetIdentity( newOwnerID );
		if( targetIdentity == null )
		{
			Debug.LogErrorFormat( "Couldn't find identity for steamID {0}, aborting ownership transfer", newOwnerID );
			AlertManager.Instance.GenericTextNotificationServer( "couldn't resolve target identity for transfer", info.sender );
			return;
		}

		if( !_memberSet.Contains( newOwnerID ) )
		{
			Debug.LogErrorFormat( "Couldn't transfer ownership to {0}:{1} as they weren't a member of {2}", targetIdentity.Name, targetIdentity.SteamId.m_SteamID, ClanName );
			AlertManager.Instance.GenericTextNotificationServer( "target was not a clan member", info.sender );
			return;
		}

		if( newOwnerID == senderIdentity.SteamId.m_SteamID ) { AlertManager.Instance.GenericTextNotificationServer( "you already own this clan", info.sender ); return; }

		if( Interface.CallHook( "OnClanTransfer", this, senderIdentity.ConnectedSession, targetIdentity.ConnectedSession ) != null ) { return; }

		_officerSet.Remove( newOwnerID );
		_recruitSet.Remove( newOwnerID );

		_owner = newOwnerID;

		_officerSet.Add( senderIdentity.SteamId.m_SteamID );

		_lastRosterInvalidate = uLink.NetworkTime.serverTime;
		AlertManager.Instance.GenericTextNotificationServer( "ownership transfer success", info.sender );

		Interface.CallHook( "OnClanTransferred", this, senderIdentity.ConnectedSession, targetIdentity.ConnectedSession );
	}
	#endregion

	/// <summary>
	/// Adds the given amount, so a negative value lowers the total, then rebroadcasts through
	/// SyncNonWindowData.
	/// </summary>
	public void AddPoints(int points)
	{
		ClanPoints += points;
		SyncNonWindowData();
	}

	#endregion
}

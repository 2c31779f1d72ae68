/*
 * Tests clans and ownership stakes on the headless server. ClanWorld hosts a storage for charters
 * and binds ClanManager. It builds a ConstructionManager and registers the clan, map-marker and
 * stake prefabs with the object pool, then joins four players. Tests act as a player by sending
 * RPCs from From(identity). They read the outcome from identities, clan ranks, stake state and the
 * stake's map-marker data. Clan tests cover creation, the application and rank flow, save and
 * reload, and disbanding. Stake tests cover fuel burn, decay and clan-totem authorisation.
 */
using System;
using System.Linq;
using Steamworks;
using uLink;
using UnityEngine;
using Xunit;
using static ClanWorld;

/// <summary>Clans and stakes on the headless server: players 5..8 connected with session, identity and body;
/// the level's clan, stake and map-marker prefabs registered with the object pool.</summary>
public sealed class ClanWorld : IDisposable
{
    /// <summary>
    /// The clan world owns this item world and disposes it along with itself.
    /// </summary>
    public readonly ItemWorld World = new ItemWorld();
    public readonly PlayerIdentity Bob, Ann, Cid, Dee;
    /// <summary>
    /// The storage that Charter fills; its owner is switched to whichever player the next charter
    /// is for.
    /// </summary>
    readonly Inventory _storage;
    /// <summary>
    /// The stake prefab's config; Stake edits its components before each spawn.
    /// </summary>
    readonly NetworkInstantiateConfig _stake;
    public ClanWorld()
    {
        World.Host(_storage = World.Storage(10));
        Peer.Bind(ClanManager.Instance, 30);
        // The object starts inactive, so ConstructionManager's Awake is held back until
        // SetActive(true), by which time its collider reference is already set.
        var construction = new GameObject("Construction", typeof(BoxCollider));
        construction.SetActive(false);
        construction.AddComponent<ConstructionManager>().MagicalAnchorRaycastCollider = construction.GetComponent<BoxCollider>();
        construction.SetActive(true);
        RuntimeAssetManager.Instance.RefList.ClanPrefab = Prefab("Clan", typeof(Clan));
        RuntimeAssetManager.Instance.RefList.NetworkedMapMarker = Prefab("MapMarker", typeof(NetworkedMapMarkerServer)).gameObject;
        // Pools are built from the prefab list as it is now, and built again below once the stake
        // prefab has been added.
        NetworkObjectPool.Instance.InitializePools(true);
        _stake = Prefab("Stake", typeof(Inventory), typeof(MapMarkerObject), typeof(OwnershipStakeServer));
        // The stake's Inventory gets its own fresh StorageConfig instance.
        _stake.GetComponent<Inventory>().StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
        NetworkObjectPool.Instance.InitializePools(true);
        (Bob, Ann, Cid, Dee) = (Join(5), Join(6), Join(7), Join(8));
    }
    /// <summary>
    /// Each prefab carries an HNetworkView and a NetworkInstantiateConfig plus the given
    /// components. It is added to the pool's prefab list, and its config is returned for spawning.
    /// </summary>
    NetworkInstantiateConfig Prefab(string name, params Type[] components)
    {
        var prefab = new GameObject(name, typeof(HNetworkView), typeof(NetworkInstantiateConfig));
        foreach (var type in components) prefab.AddComponent(type);
        NetworkObjectPool.Instance.NetworkPrefabObjects.Add(prefab.GetComponent<NetworkInstantiateConfig>());
        return prefab.GetComponent<NetworkInstantiateConfig>();
    }
    PlayerIdentity Join(int id)
    {
        // Each player's Steam id is a fixed base plus its network id, so players 5 to 8 get ids
        // that differ only in their last digit.
        var (player, steamId, body) = (new NetworkPlayer(id), new CSteamID(76561198000000000UL + (ulong)id), new GameObject("Player" + id));
        body.AddComponent<PlayerStatManager>();
        var identity = new PlayerIdentity { SteamId = steamId, Name = "P" + id };
        // The session links the network player, Steam id, identity and a body entity, and the
        // identity points back to its session; From relies on this link.
        identity.ConnectedSession = new PlayerSession { Player = player, SteamId = steamId, Identity = identity, WorldPlayerEntity = body.AddComponent<EntityReferenceCache>() };
        World.Server.Game._playerSessions[player] = identity.ConnectedSession;
        World.Server.Game.GetIdentifierMap()[steamId] = identity;
        // The body is attached as the network player's local data.
        player.localData = body;
        return identity;
    }
    public static NetworkPlayer From(PlayerIdentity identity) => identity.ConnectedSession.Player;
    /// <summary>
    /// Each call replaces slot 0 with a fresh stack of count clan-creator items. The storage is
    /// handed to the owner first, so that player is the one who can spend them.
    /// </summary>
    public ItemObject Charter(PlayerIdentity owner, int count = 1)
    {
        var generator = ScriptableObject.CreateInstance<ItemGeneratorStaticAsset>();
        generator.Components.Add(new ItemComponentClanCreator());
        _storage.networkView.Owner = owner.ConnectedSession.Player;
        _storage.SetSlot(0, GlobalItemManager.Instance.CreateItem(generator, count));
        return _storage.GetSlot(0);
    }
    public Clan Create(PlayerIdentity owner, string name, string tag, ItemObject charter = null)
    {
        // The colour and "desc" are fixed for every clan. Without a charter argument, a fresh
        // one-item charter is made for the owner.
        Peer.Send(From(owner), ClanManager.Instance, "RPCCreateClan", name, (charter ?? Charter(owner)).ItemId, tag, Color.red, "desc");
        // owner.Clan stays null when the server refuses the request, which tests use to detect a
        // refusal.
        return owner.Clan;
    }
    /// <summary>
    /// The member applies first and the admin then accepts; acceptance without a pending
    /// application is not exercised here.
    /// </summary>
    public static void Enlist(Clan clan, PlayerIdentity admin, PlayerIdentity member)
    {
        Peer.Send(From(member), clan, "RPCSubmitApplication");
        Peer.Send(From(admin), clan, "RPCAcceptApplication", member.SteamId.m_SteamID);
    }
    public OwnershipStakeServer Stake(PlayerIdentity owner, bool clanTotem = false)
    {
        // IsClanTotem is set on the prefab before spawning, so the new stake is spawned with this
        // value.
        _stake.GetComponent<OwnershipStakeServer>().IsClanTotem = clanTotem;
        // Every stake spawns at (50, 0, 50), so all stakes in one world fall in the same ownership
        // cell.
        var stake = HNetworkManager.Instance.NetInstantiate(owner.ConnectedSession.Player, _stake, new Vector3(50, 0, 50), Quaternion.identity, 0);
        stake.GetComponent<Inventory>().SetCapacity(10);
        return stake.GetComponent<OwnershipStakeServer>();
    }
    public void Dispose() => World.Dispose();
}

public class ClanTests
{
    [Fact]
    public void CreateClanUsesUpACharterAndRefusesTakenNamesAndShortTags()
    {
        using (var w = new ClanWorld())
        {
            var charter = w.Charter(w.Bob, 3);
            // The name is trimmed ("  Wolves " becomes "Wolves"). One of the three charters is
            // used up, and the creator becomes Admin.
            var clan = w.Create(w.Bob, "  Wolves ", "WLF", charter);
            Assert.Equal(("Wolves", 2, EClanRank.Admin), (clan.ClanName, charter.StackSize, clan.GetClanRank(w.Bob)));
            charter = w.Charter(w.Ann, 3);
            // A name that matches an existing clan regardless of case is refused, and the server
            // log records the reason.
            Assert.Null(w.Create(w.Ann, "wolves", "ABC", charter));
            Assert.Contains("wolves already exists as a clan or is an illegal name", w.World.Server.Log);
            // A one-letter tag is refused, and the charter count stays at 3, so a refused request
            // consumes nothing.
            Assert.Null(w.Create(w.Ann, "Bears", "w", charter));
            Assert.Equal(3, charter.StackSize);
            Assert.NotNull(w.Create(w.Ann, "Bears", "BRS", charter));
            Assert.Equal(2, charter.StackSize);
        }
    }

    [Fact]
    public void MembersApplyAreAcceptedPromotedSavedTransferredKickedAndDisbanded()
    {
        using (var w = new ClanWorld())
        {
            var clan = w.Create(w.Bob, "Wolves", "WLF");
            ulong ann = w.Ann.SteamId.m_SteamID, cid = w.Cid.SteamId.m_SteamID;
            Peer.Send(From(w.Ann), clan, "RPCSubmitApplication");
            Peer.Send(From(w.Cid), clan, "RPCSubmitApplication");
            // An applicant cannot accept their own application; only a rank allowed to accept,
            // here the admin Bob, can.
            Peer.Send(From(w.Ann), clan, "RPCAcceptApplication", ann);
            Assert.Null(w.Ann.Clan);
            Peer.Send(From(w.Bob), clan, "RPCAcceptApplication", ann);
            Assert.Same(clan, w.Ann.Clan);
            Peer.Send(From(w.Bob), clan, "RPCDenyApplication", cid);
            Assert.Equal(EClanRank.None, clan.GetClanRank(w.Cid));
            Enlist(clan, w.Bob, w.Dee);
            Peer.Send(From(w.Bob), clan, "RPCPromoteToOfficer", ann);
            // Cid applies again after being denied, so the saved state includes a pending
            // application.
            Peer.Send(From(w.Cid), clan, "RPCSubmitApplication");
            clan.AddPoints(7);
            // Saved as a world object and loaded back after a restart.
            var stream = HNetworkManager.Instance.BitStreamPool.GetFrameLease().Stream;
            // The stream is written, and the clan is then disbanded and its members' Clan links
            // cleared, to stand in for a restart before loading back.
            clan.SerializeForSave(stream);
            ClanManager.Instance.DisbandClan(clan);
            foreach (var member in new[] { w.Bob, w.Ann, w.Dee }) member.Clan = null;
            // A new Clan spawned from the registered prefab and filled from the stream registers
            // under the saved guid, with each rank, the pending application, the points and the
            // tag restored.
            clan = HNetworkManager.Instance.NetInstantiate(RuntimeAssetManager.Instance.RefList.ClanPrefab, Vector3.zero, Quaternion.identity).GetComponent<Clan>();
            clan.DeSerializeForSave(stream);
            Assert.Same(clan, ClanManager.Instance.GetClan(clan.ClanGuid));
            Assert.Equal(new[] { EClanRank.Admin, EClanRank.Officer, EClanRank.Applicant, EClanRank.Recruit },
                new[] { w.Bob, w.Ann, w.Cid, w.Dee }.Select(clan.GetClanRank));
            Assert.Equal((7, "WLF"), (clan.ClanPoints, clan.ClanTag));
            Peer.Send(From(w.Bob), clan, "RPCDemoteToRecruit", ann);
            Assert.Equal(EClanRank.Recruit, clan.GetClanRank(w.Ann));
            // Transferring ownership to the current admin leaves Bob as Admin.
            Peer.Send(From(w.Bob), clan, "RPCTransferOwnership", w.Bob.SteamId.m_SteamID);
            Assert.Equal(EClanRank.Admin, clan.GetClanRank(w.Bob));
            // A real transfer swaps roles: Ann becomes Admin and Bob drops to Officer.
            Peer.Send(From(w.Bob), clan, "RPCTransferOwnership", ann);
            Assert.Equal((EClanRank.Admin, EClanRank.Officer), (clan.GetClanRank(w.Ann), clan.GetClanRank(w.Bob)));
            Peer.Send(From(w.Ann), clan, "RPCKickMember", w.Bob.SteamId.m_SteamID);
            Assert.Null(w.Bob.Clan);
            // Disbanding clears the admin's clan link and removes the clan from ClanManager's
            // lookup.
            Peer.Send(From(w.Ann), clan, "RPCDisbandClan");
            Assert.Null(w.Ann.Clan);
            Assert.Null(ClanManager.Instance.GetClan(clan.ClanGuid));
        }
    }

    [Fact]
    public void StakeAuthorisesBurnsOneFuelPerPeriodThenDecaysAndIsDestroyed()
    {
        using (var w = new ClanWorld())
        {
            var stake = w.Stake(w.Bob);
            var (storage, marker) = (stake.GetComponent<Inventory>(), stake.GetComponent<MapMarkerObject>().Data);
            var cell = ConstructionUtilities.GetOwnershipCell(stake.transform.position);
            // Two fuel items in slot 0 each buy one period of authorisation.
            w.World.Stack(storage, 0, 2);
            Peer.Send(From(w.Bob), stake, "AuthorizeServer");
            // Tags are stripped from territory names before they reach the map marker.
            Peer.Send(From(w.Bob), stake, "ChangeTerritoryNameServer", "<b>Home</b>");
            Assert.Equal("Home", marker.Label);
            Assert.Contains(w.Bob, marker.AuthorisedPlayers);
            Peer.Send(From(w.Bob), stake, "DeauthorizeServer");
            Assert.False(stake.IsBuildAuthorized(w.Bob));
            Peer.Send(From(w.Bob), stake, "AuthorizeServer");
            float period = OwnershipStakeServer.TimePerResource;
            w.World.Server.Frames(1);
            // After one frame the remaining time is two periods, one per stacked item.
            Assert.Equal(period * 2, stake.TimeTilDeauth, 0);
            stake.SlowUpdate(period / 2);
            stake.SlowUpdate(period / 2);
            // Two half-period updates together burn one item, leaving one item and one period.
            Assert.Equal((1, period), (storage.GetSlot(0).StackSize, stake.TimeTilDeauth));
            stake.SlowUpdate(period);
            // One more period uses the last fuel, and a tick past zero starts destruction.
            // Destruction clears authorised players, and later authorise requests are ignored.
            stake.SlowUpdate(0.1f);
            Assert.True(stake.IsDestroying);
            Assert.Empty(stake.AuthorizedPlayers);
            Peer.Send(From(w.Bob), stake, "AuthorizeServer");
            Assert.Empty(stake.AuthorizedPlayers);
            // The map marker counts down the decay left, as the stake window does (DestroyTime + timer).
            stake.SlowUpdate(1000f);
            Peer.Send(From(w.Bob), stake, "ChangeTerritoryNameServer", "Ruin");
            Assert.Equal((float)NetworkTime.serverTime + OwnershipStakeServer.DestroyTime + stake.DestroyTimer, marker.ExpireTime, 0);
            // The decaying stake still holds its ownership cell until DestroyTime has passed and a
            // frame has run.
            Assert.Same(stake, ConstructionManager.Instance.OwnershipCells[cell]);
            stake.SlowUpdate(OwnershipStakeServer.DestroyTime);
            w.World.Server.Frames(1);
            Assert.False(ConstructionManager.Instance.OwnershipCells.ContainsKey(cell));
        }
    }

    [Fact]
    public void ClanTotemAuthorisesTheWholeClanHonoursBuildRankAndDropsDisbandedClans()
    {
        using (var w = new ClanWorld())
        {
            var clan = w.Create(w.Bob, "Wolves", "WLF");
            Enlist(clan, w.Bob, w.Ann);
            // A clan totem authorises the owner's whole clan rather than single players.
            var stake = w.Stake(w.Bob, clanTotem: true);
            var marker = stake.GetComponent<MapMarkerObject>().Data;
            Peer.Send(From(w.Bob), stake, "AuthorizeServer");
            Assert.True(stake.IsBuildAuthorized(w.Ann));
            Assert.Contains(w.Ann, marker.AuthorisedPlayers);
            // Members who join after authorisation are added to the marker's authorised list as
            // well.
            Enlist(clan, w.Bob, w.Cid);
            Assert.Contains(w.Cid, marker.AuthorisedPlayers);
            // The rank travels as a byte. Raising the minimum build rank to Officer removes build
            // rights from Ann, who is still a Recruit.
            Peer.Send(From(w.Bob), stake, "RPCSetBuildPermissionRank", (byte)EClanRank.Officer);
            Assert.False(stake.IsBuildAuthorized(w.Ann));
            Peer.Send(From(w.Bob), clan, "RPCDisbandClan");
            // Disbanding the clan removes it from the totem's authorised clans.
            Assert.Empty(stake.AuthorizedClans);
        }
    }
}

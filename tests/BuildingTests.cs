/*
 * Builds a hosting server with one admitted player and checks the server side of construction and
 * usable devices against it. Site makes the lobby and gives the player an entity object as
 * localData, whose WorldItemInteractServer acts as the hand. It also offers helpers that build
 * objects inactive, register construction pieces, place devices at fixed view ids, claim ownership
 * cells with stakes and deliver RPCs as if from the player. The tests cover cell and
 * ownership-cell arithmetic, sign text, doors, armable explosives, the starter base kit's build
 * authority and limits, and collider chunk cleanup when pieces are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using uLink;
using UnityEngine;
using Xunit;

/// <summary>A hosting server, one admitted player with the entity usable devices read, devices bound to fixed view ids.</summary>
public sealed class Site : IDisposable
{
    /// <summary>
    /// The field initialiser runs before the constructor body, so the lobby exists first; each Site
    /// owns its lobby and Dispose releases it.
    /// </summary>
    public readonly Lobby Lobby = new Lobby();
    public readonly NetworkPlayer Player;
    public readonly WorldItemInteractServer Hand;
    public Site()
    {
        // The ConstructionManager is put in place before hosting starts, and the later helpers
        // reach it through ConstructionManager.Instance.
        Inactive("Construction", go => go.AddComponent<ConstructionManager>().MagicalAnchorRaycastCollider = go.AddComponent<BoxCollider>());
        Lobby.MarkHosting();
        Player = Lobby.Admitted();
        // Setting localData ties this entity object to the player in Network's peer table; its
        // HNetworkView is owned by the player.
        Player.localData = Inactive("PlayerEntity", go =>
        {
            go.AddComponent<HNetworkView>().Owner = Player;
            go.AddComponent<EntityReferenceCache>();
            go.AddComponent<WorldItemInteractServer>();
            go.AddComponent<PlayerStatManager>();
        });
        // The hand carries the player and the game's identity for that player. Stake authorises
        // this identity, and the starter base test sets its StarterBaseCount.
        Hand = ((GameObject)Player.localData).GetComponent<WorldItemInteractServer>();
        Hand.Owner = Player;
        Hand.OwnerIdentity = Lobby.Game.GetIdentity(Player);
    }

    /// <summary>An object built inactive, as a prefab's components are all there before any wakes.</summary>
    public static GameObject Inactive(string name, Action<GameObject> build)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        build(go);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// A piece as the attachment registry holds it, added to the registry: it deploys the given prefab (itself when
    /// none is given) onto an adjacent foundation point.
    /// </summary>
    public static StaticConstructionAttachment RegisteredPiece(string name, GameObject prefab, params AttachmentPoint[] attachmentPoints)
    {
        var piece = Inactive(name, g =>
        {
            var a = g.AddComponent<StaticConstructionAttachment>();
            a.Identifier = new ConstructionAttachmentIdentifier(name);
            // With no prefab given, the piece deploys itself; the starter base test passes the kit
            // object instead.
            a.ConstructionConfiguration.ConstructionPrefab = prefab ?? g;
            a.LocalAttachmentPointTypeKey = "AdjacentFoundation";
            a.LocalAttachmentPoints = new List<AttachmentPoint> { new AttachmentPoint { Rotation = Quaternion.identity } };
            a.AttachmentPoints = new List<AttachmentPoint>(attachmentPoints);
        }).GetComponent<StaticConstructionAttachment>();
        ConstructionAttachmentManager.Instance.AddConstructionAttachment(piece);
        return piece;
    }

    public GameObject Device(int viewId, Vector3 position, Action<GameObject> build)
    {
        // Every device gets an AssignManualView with the given id, whose server and client prefab
        // are the object itself, plus EntityStats and BaseUsableDevice. build then adds the part
        // under test before the object wakes.
        var manual = Inactive("Device" + viewId, go =>
        {
            go.transform.position = position;
            var view = go.AddComponent<AssignManualView>();
            view.ID = viewId;
            view.ServerPrefab = view.ClientPrefab = go;
            go.AddComponent<EntityStats>();
            go.AddComponent<BaseUsableDevice>();
            build(go);
        }).GetComponent<AssignManualView>();
        // Setup runs only once the object is active and complete.
        manual.Setup();
        return manual.gameObject;
    }

    /// <summary>An ownership stake claiming the 40 m cell at the position, as its prefab has it; the player authorised or not.</summary>
    public void Stake(int viewId, Vector3 position, bool authorised)
    {
        var stake = Device(viewId, position, go =>
        {
            go.AddComponent<Inventory>().StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
            go.AddComponent<MapMarkerObject>();
            go.AddComponent<OwnershipStakeServer>();
        }).GetComponent<OwnershipStakeServer>();
        // Every position in the same 40 m ownership cell maps to this stake. For example, the door
        // test's stake at (30, 0, 30) and its door at (10, 0, 10) both lie in the cell from (0, 0)
        // to (40, 40).
        ConstructionManager.Instance.OwnershipCells[ConstructionUtilities.GetOwnershipCell(position)] = stake;
        // An unauthorised stake still claims the cell, and that claim is what makes the door
        // refuse the player.
        if (authorised) stake.AuthorizedPlayers.Add(Hand.OwnerIdentity);
    }

    /// <summary>A server RPC as it arrives from the player.</summary>
    public void Send(Component target, string rpc, params object[] args) => Peer.Send(Player, target, rpc, args);

    /// <summary>The player walks up to the device and presses use.</summary>
    public void Use(GameObject device) { device.GetComponent<BaseUsableDevice>().StartTouch(Hand); Send(device.GetComponent<BaseUsableDevice>(), "StartUse", false); }

    public void Dispose() => Lobby.Dispose();
}

public class BuildingTests
{
    /// <summary>
    /// -0.25, 12.5 and 39.75 are all multiples of 0.25, so GetVectorFromCell gives back the exact
    /// position, and a rise of 0.25 m lands in another cell. Ownership cells are 40 m squares
    /// counted from 0: x -0.25 falls in the square from -40 and z 39.75 in the one from 0. The cell
    /// therefore runs from (-40, 0) to (0, 40), with its centre at (-20, 20).
    /// </summary>
    [Theory]
    [InlineData(-0.25f, 12.5f, 39.75f, -40f, 0f)]
    public void CellKeysRoundTripOnTheQuarterMetreGridAndOwnershipCellsAreFortyMetreSquares(float x, float y, float z, float minX, float minZ)
    {
        var position = new Vector3(x, y, z);
        long cell = ConstructionUtilities.GetCell(position);
        Assert.Equal(position, ConstructionUtilities.GetVectorFromCell(cell));
        // GetStructureCell of the position maps back to the same cell key.
        Assert.Equal(cell, ConstructionUtilities.GetCell(ConstructionUtilities.GetStructureCell(position)));
        Assert.NotEqual(cell, ConstructionUtilities.GetCell(position + new Vector3(0, 0.25f, 0)));
        int owner = ConstructionUtilities.GetOwnershipCell(position);
        Assert.Equal(new Vector2(minX, minZ), ConstructionUtilities.GetOwnershipCellMin(owner));
        Assert.Equal(new Vector2(minX + 40, minZ + 40), ConstructionUtilities.GetOwnershipCellMax(owner));
        Assert.Equal(new Vector2(minX + 20, minZ + 20), ConstructionUtilities.GetOwnershipCellCenter(owner));
    }

    /// <summary>
    /// Text is taken only while the player touches the sign and only up to 100 characters, so the
    /// untouched send and the 101-character send both leave the label empty.
    /// </summary>
    [Theory]
    [InlineData(true, 5, "Hello")]
    [InlineData(false, 5, "")]
    [InlineData(true, 101, "")]
    public void SignTakesCleanTextUpToAHundredCharactersFromAPlayerTouchingIt(bool touching, int length, string expected)
    {
        using (var site = new Site())
        {
            var sign = site.Device(40, new Vector3(10, 0, 10), go => go.AddComponent<SignServer>()).GetComponent<SignServer>();
            sign.OnNetInstantiate();
            if (touching) sign.GetComponent<BaseUsableDevice>().StartTouch(site.Hand);
            // The 5-character case sends Hello; any other length sends that many x characters.
            site.Send(sign, "UpdateSignServer", length == 5 ? "Hello" : new string('x', length));
            Assert.Equal(expected, sign.Label);
            // Each case leaves exactly one buffered UpdateSignProxy, whether the text was taken or
            // not.
            Assert.Single(sign.networkView.BufferedRPCs.Where(r => r.RPCName == "UpdateSignProxy"));
        }
    }

    /// <summary>
    /// null places no stake; true places a stake in the door's ownership cell with the player
    /// authorised; false places the same stake without authorisation.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData(true)]
    [InlineData(false)]
    public void DoorOpensOnUseClosesOnTheNextAndBuffersOnlyTheLatestStateUnlessAStakeRefuses(bool? authorisedOnStake)
    {
        using (var site = new Site())
        {
            if (authorisedOnStake.HasValue) site.Stake(43, new Vector3(30, 0, 30), authorisedOnStake.Value);
            var door = site.Device(41, new Vector3(10, 0, 10), go =>
            {
                var d = go.AddComponent<DoorSingleServer>();
                d.DoorCollider = go.AddComponent<BoxCollider>();
                d.DoorObject = new DoorObjectConfiguration { Transform = go.transform, OpenRotation = Quaternion.Euler(0, 90, 0), ClosedRotation = Quaternion.identity };
            }).GetComponent<DoorSingleServer>();
            site.Use(door.gameObject);
            site.Lobby.Server.Frames(5);
            // When the stake refuses the player, the door stays shut and buffers no DOP call.
            if (authorisedOnStake == false)
            {
                Assert.False(door.IsOpen);
                Assert.Empty(door.networkView.BufferedRPCs.Where(r => r.RPCName == "DOP"));
                return;
            }
            Assert.True(door.IsOpen);
            // An open door has its collider off, and closing the door turns the collider back on.
            Assert.False(door.DoorCollider.enabled);
            // EndUse releases the first use, so the next StartUse counts as a new use and closes
            // the door.
            site.Send(door.GetComponent<BaseUsableDevice>(), "EndUse");
            site.Send(door.GetComponent<BaseUsableDevice>(), "StartUse", false);
            site.Lobby.Server.Frames(5);
            Assert.False(door.IsOpen);
            Assert.True(door.DoorCollider.enabled);
            // After an open and a close, only one DOP stays buffered rather than one per change.
            Assert.Single(door.networkView.BufferedRPCs.Where(r => r.RPCName == "DOP"));
        }
    }

    [Fact]
    public void HoldingUseOnAnExplosiveArmsItAndLettingGoEarlyDoesNot()
    {
        using (var site = new Site())
        {
            // ArmDiffuseTime is one second of held use.
            var bomb = site.Device(42, new Vector3(10, 0, 10), go => go.AddComponent<ExplosiveDynamicArmableServer>().ArmDiffuseTime = 1f)
                .GetComponent<ExplosiveDynamicArmableServer>();
            var usable = bomb.GetComponent<BaseUsableDevice>();
            site.Use(bomb.gameObject);
            site.Lobby.Server.Frames(10);
            // Letting go after 10 frames leaves the bomb unarmed even 30 frames later, while a
            // press held through 30 frames arms it.
            site.Send(usable, "EndUse");
            site.Lobby.Server.Frames(30);
            Assert.False(bomb.IsArmed);
            site.Send(usable, "StartUse", false);
            site.Lobby.Server.Frames(30);
            Assert.True(bomb.IsArmed);
            // Arming buffers exactly one SyncArmed.
            Assert.Single(bomb.networkView.BufferedRPCs.Where(r => r.RPCName == "SyncArmed"));
        }
    }

    /// <summary>
    /// With the limit at 1, a player who has placed no starter base may build, and one who has
    /// placed one may not.
    /// </summary>
    [Theory]
    [InlineData(0, true)]
    [InlineData(1, false)]
    public void StarterBaseNeedsUnclaimedLandAndStopsAtTheLimit(int placedBefore, bool allowed)
    {
        using (var site = new Site())
        {
            site.Lobby.Server.Run("startbaselimit 1");
            site.Hand.OwnerIdentity.StarterBaseCount = placedBefore;
            var go = Site.Inactive("StarterBaseKit", g =>
            {
                g.AddComponent<HNetworkView>().Owner = site.Player;
                g.AddComponent<ConstructionPrefabMover>();
                g.AddComponent<ConstructionPrefabStructureDeployer>();
            });
            // The mover is bound to view id 45 so that Peer can address it. OnNetInstantiate is
            // then sent to every component on the kit that has it.
            Peer.Bind(go.GetComponent<ConstructionPrefabMover>(), 45);
            go.SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
            var kit = go.GetComponent<ConstructionPrefabStructureDeployer>();
            // The starter base the kit places, as the attachment registry holds it.
            var starterBase = Site.RegisteredPiece("StarterBase", go);
            // The identifier tells the kit which registered piece it places, and that piece's
            // prefab is the kit itself.
            kit.SetAttachmentIdentifier(starterBase.Identifier);
            // The placement the player's client sends as it aims the kit.
            site.Send(go.GetComponent<ConstructionPrefabMover>(), "UpdatePositionServer",
                ConstructionUtilities.GetCell(new Vector3(100, 5, 100)), ConstructionUtilities.GetRotationKey(Quaternion.identity), starterBase.LocalAttachmentPointType, 0);
            // (100, 5, 100) lies in the ownership cell from (80, 80) to (120, 120), which no stake
            // claims yet, so authority turns only on the starter base count.
            Assert.Equal(allowed, kit.HasBuildAuthority());
            if (allowed)
            {
                // A cell whose machines already cost the whole machine limit takes no deploy.
                starterBase.BuildLimitCostConfiguration.Type = EStructureCostType.Machine;
                // The structure manager registered for that cell holds one dynamic object costing
                // the whole Machine limit. The piece is made to cost Machine too, so deploying it
                // would go over the limit.
                var cell = Site.Inactive("Cell", g => g.AddComponent<StructureManagerServer>()).GetComponent<StructureManagerServer>();
                ConstructionManager.Instance.RegisterStructureManager(ConstructionUtilities.GetOwnershipCell(new Vector3(100, 5, 100)), cell);
                cell.RegisterDynamicObject(Site.Inactive("Machines", g => g.AddComponent<DynamicStructure>().BuildLimitCostConfiguration =
                    new BuildLimitCost { Type = EStructureCostType.Machine, Cost = ConstructionManager.StructureCostLimits[EStructureCostType.Machine] }).GetComponent<DynamicStructure>());
                Assert.False(kit.Deploy(out _));
                // A stake at (110, 0, 110) claims the same cell from (80, 80). With it in place
                // the kit loses authority, even though the player is authorised on the stake.
                site.Stake(44, new Vector3(110, 0, 110), true);
                Assert.False(kit.HasBuildAuthority());
            }
        }
    }

    [Fact]
    public void RemovingPiecesAfterAnEarlierChunkOfTheirCellEmptiedLeavesNoColliderBehind()
    {
        // This test needs no lobby or Site: the StructureManagerCollider and the pieces are built
        // directly.
        var structure = Site.Inactive("Structure", g => g.AddComponent<StructureManagerCollider>()).GetComponent<StructureManagerCollider>();
        // Wall pieces whose collider mesh fills a whole chunk, so each one in the cell opens the next chunk.
        var mesh = new Mesh { vertices = new Vector3[5000], triangles = new[] { 0, 1, 2 } };
        var wall = Site.Inactive("Wall", g => g.AddComponent<MeshCollider>().sharedMesh = mesh);
        var prefab = Site.Inactive("WallPrefab", g => g.AddComponent<StaticConstructionAttachment>()).GetComponent<StaticConstructionAttachment>();
        prefab.MeshColliders = new[] { wall.GetComponent<MeshCollider>() };
        // All three pieces sit at one position and so share a cell; each starts with an empty list
        // of collider mesh attachments.
        var pieces = Enumerable.Range(0, 3).Select(i => new AttachmentData { ObjectPosition = new Vector3(5, 0, 5), MeshColliderAttachments = new List<OriginalColliderMeshData>() }).ToList();
        foreach (var piece in pieces) structure.AttachAttachment(piece, prefab);
        // A render cost of 3 matches the three chunks the pieces opened. The cost falls back to 0
        // only if removing the pieces, including those from chunks emptied earlier, leaves no
        // collider behind.
        Assert.Equal(3u, structure.GetRenderCost());
        foreach (var piece in pieces) structure.RemoveAttachment(piece);
        Assert.Equal(0u, structure.GetRenderCost());
    }
}

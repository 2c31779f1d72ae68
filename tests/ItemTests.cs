/*
 * Tests item handling on an ItemWorld: given items filling stacks of at most 50, moving and
 * merging stacks through the move RPC, a saved item record read back under its id, dropping a
 * storage's contents with and without the equipped item, and console commands refused outside
 * their role or dumping item subscriptions. The last tests cover an item icon's subscription, a
 * mesh bake shared through the bake cache by two wearers, and the recolour window's skeleton. Each
 * test hosts its storages with world.Host before filling them.
 */
using System.Linq;
using uLink;
using UnityEngine;
using Xunit;

public class ItemTests
{
    /// <summary>
    /// Part stacks fill first: 120 becomes 50, 50 and 20; 30 and then 30 become 50 and 10 as the
    /// second gift tops up the first stack; 50 and then 1 become 50 and 1 because the full stack
    /// takes no more.
    /// </summary>
    [Theory]
    [InlineData(new[] { 120 }, new[] { 50, 50, 20 })]
    [InlineData(new[] { 30, 30 }, new[] { 50, 10 })]
    [InlineData(new[] { 50, 1 }, new[] { 50, 1 })]
    public void GivenItemsFillPartStacksFirstThenNewStacksOfMaxSize(int[] gives, int[] stacks)
    {
        using (var world = new ItemWorld())
        {
            var storage = world.Storage(10);
            world.Host(storage);
            foreach (int count in gives)
                GlobalItemManager.Instance.GiveItem(world.Rope, count, storage);

            Assert.Equal(stacks, ItemWorld.Stacks(storage));
        }
    }

    [Fact]
    public void MoveItemRpcMovesAStackIntoAnotherStorageAndMergesOnAMatchingStack()
    {
        using (var world = new ItemWorld())
        {
            var target = world.Storage(10);
            var source = world.Storage(11);
            world.Host(target, source);
            var moved = world.Stack(source, 0, 7);
            world.Stack(source, 1, 48);
            world.Stack(target, 4, 45);
            // The player owns both storages, so the server takes the move from it.
            var player = world.Owner(target, source);

            // The 7-stack goes into empty slot 2 as the same item object, now held by the target,
            // leaving its source slot empty.
            NetworkTests.Move(player, target, source, 0, 2);
            Assert.Same(moved, target.GetSlot(2));
            Assert.Same(target, moved.GetContainer());
            Assert.Null(source.GetSlot(0));

            // Onto a matching stack the move merges only what fits: 45 + 5 = 50 in the target, 48
            // - 5 = 43 left in the source.
            NetworkTests.Move(player, target, source, 1, 4);
            Assert.Equal(50, target.GetSlot(4).StackSize);
            Assert.Equal(43, source.GetSlot(1).StackSize);
        }
    }

    [Fact]
    public void SavedItemLoadsBackUnderItsIdAndNewItemsGetHigherIds()
    {
        using (var world = new ItemWorld())
        {
            var storage = world.Storage(10);
            world.Host(storage);
            // A first item in slot 0 keeps the saved item from being the only one in the manager.
            world.Stack(storage, 0, 1);
            var saved = world.Stack(storage, 1, 17);

            // As GameSerializer writes an item record into the save's item block and reads it back after a restart.
            var pool = HNetworkManager.Instance.BitStreamPool;
            var record = pool.GetFrameLease();
            var block = pool.GetFrameLease();
            ItemSerializer.WriteFullItemWithAssetGuid(record.Stream, saved);
            block.WriteBitStream(record.Stream);
            // The manager is reset between writing and reading, so the loaded item can only come
            // from the record; the block's bytes, cut to its byte length, go into a fresh stream,
            // and the nested frame is read out of it.
            GlobalItemManager.Instance.Reset();
            var read = new BitStream(block.Stream._data.Take(block.Stream.ByteLength).ToArray(), false).ReadBitStreamFrameLease();
            var loaded = ItemSerializer.ReadFullItemWithAssetGuid(read.Stream);
            // SetMaxItemId after loading makes items created later take ids above the loaded one.
            GlobalItemManager.Instance.SetMaxItemId(loaded.ItemId);

            Assert.Equal(saved.ItemId, loaded.ItemId);
            Assert.Same(world.Rope, loaded.Generator);
            Assert.Equal(17, loaded.StackSize);
            Assert.Same(loaded, GlobalItemManager.Instance.GetItem(saved.ItemId, false));
            Assert.True(GlobalItemManager.Instance.CreateItem(world.Rope).ItemId > loaded.ItemId);
        }
    }

    [Fact]
    public void DropAllExcludingEquippedKeepsTheEquippedItemAndTheOwnersDropRpcDropsEverything()
    {
        using (var world = new ItemWorld())
        {
            var storage = world.Storage(10);
            var corpse = world.Storage(11);
            world.Host(storage, corpse);
            var equipped = world.Stack(storage, 0, 1);
            equipped.IsEquipped = true;
            world.Stack(storage, 1, 7);

            // As VehicleStatManager.KillVehicle empties a vehicle's storage into its corpse, here without its chance of loss.
            storage.DropAll(corpse, true);
            Assert.Same(equipped, storage.GetSlot(0));
            Assert.Equal(new[] { 7 }, ItemWorld.Stacks(corpse));

            // The level's loot cache, which a client's drop fills.
            var cache = WorldTests.NetworkPrefab<Rigidbody>("Cache");
            cache.AddComponent<Inventory>().StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
            RuntimeAssetManager.Instance.RefList.LootCachePrefab = cache.GetComponent<NetworkInstantiateConfig>();
            NetworkObjectPool.Instance.InitializePools(true);
            // What Inventory.DropAll sends from a client.
            Peer.Send(world.Owner(storage), storage, "RPCDropAll");
            // Sent by the owner, the RPC clears the equipped slot too, and the equipped item ends
            // up in a storage holding 1 rope.
            Assert.Null(storage.GetSlot(0));
            Assert.Equal(1, equipped.GetContainer().CountItem(world.Rope));
        }
    }

    /// <summary>
    /// A headless server is neither an admin's server session nor a connected client, so each
    /// command logs its refusal; Run returns only the lines the command logged.
    /// </summary>
    [Theory]
    [InlineData("dumpitemsubs", "dumpitemsubs must be run on server by an admin")]
    [InlineData("dumpemptyitemsubs", "dumpemptyitemsubs must be run on server by an admin")]
    [InlineData("dumpambersubs", "dumpambersubs must be run on server by an admin")]
    [InlineData("checkitemsubpooling", "checkitemsubpooling must be run on server by an admin")]
    [InlineData("g rope 5", "Must be client connected to a server.")]
    public void ItemCommandsAreRefusedOutsideTheirNetworkRole(string command, string refusal)
    {
        using (var server = new HeadlessServer())
        {
            server.Frames(1);
            Assert.Contains(refusal, server.Run(command));
        }
    }

    [Fact]
    public void ItemSubscriptionDumpsListStakeFuelAndUnwatchedItems()
    {
        using (var world = new ItemWorld())
        {
            var storage = world.Stake(10);
            world.Host(storage);
            var fuel = world.Stack(storage, 0, 5);
            var loose = world.Stack(storage, 1, 2);
            // Two frames are run before the dumps.
            world.Server.Frames(2);

            // The fuel item in slot 0 of the stake shows one subscription; the loose item in slot
            // 1 shows none and appears only in the empty-subscription dump.
            string subs = string.Join("\n", world.Server.Run("dumpitemsubs"));
            Assert.Contains(fuel + ": 1", subs);
            Assert.DoesNotContain(loose.ToString(), subs);
            string empty = string.Join("\n", world.Server.Run("dumpemptyitemsubs"));
            Assert.Contains(loose.ToString(), empty);
            Assert.DoesNotContain(fuel + "\n", empty);
            Assert.Contains("Checked 1 subscription sets, 0 errors", world.Server.Run("checkitemsubpooling"));
        }
    }

    [Fact]
    public void ItemIconSetToItsRecolouredItemAgainStaysSubscribedToIt()
    {
        using (var world = new ItemWorld())
        {
            var storage = world.Storage(10);
            world.Host(storage);
            var item = world.Stack(storage, 0, 1);
            // Custom colours give the item its own look, so the icon follows the item, not its generator.
            item.GetOrAddUniqueComponent<ItemComponentCustomColors>();
            RuntimeAssetManager.Instance.RefList.UIBuilder = ScriptableObject.CreateInstance<HurtUIBuilder>();
            var icon = new GameObject("Icon", typeof(RectTransform)).AddComponent<ExplicitItemSprite>();

            // As a tooltip refreshes with the item it already shows.
            icon.SetItem(item);
            // After the second SetItem with the same item the dump still shows one subscription
            // for it.
            icon.SetItem(item);
            Assert.Contains(item + ": 1", string.Join("\n", world.Server.Run("dumpitemsubs")));
        }
    }

    [Fact]
    public void WornMeshBakedForASecondWearerFromTheCacheIsFreedOnceBothLetGo()
    {
        // A worn item's attachment config, its high-detail mesh set as the asset loads it.
        var config = ScriptableObject.CreateInstance<SkinnedMeshAttachmentConfiguration>();
        // The private high-detail mesh field is set by reflection, as the asset would hold it when
        // loaded.
        typeof(SkinnedMeshAttachmentConfiguration).GetField("_meshAttachmentHigh", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(config, ScriptableObject.CreateInstance<StaticMeshAttachment>());
        config.OverrideMaterial = new Material((Shader)null);
        BakeJob Job(MeshRenderReference wearer)
        {
            var job = MeshCombiner.CreateJob(wearer, ELODState.High, new Mesh());
            job.AddToJob(config);
            return job;
        }
        var first = new MeshRenderReference(new GameObject("First"));
        var second = new MeshRenderReference(new GameObject("Second"));

        // As MeshCombiner.DispatchJob caches the first bake and hands its mesh to the first wearer.
        var baked = Job(first);
        // One submesh and the materials are set on the first bake before it is cached and its mesh
        // handed to the first wearer.
        baked.TargetMesh.subMeshCount = 1;
        var materials = baked.GetMaterials();
        BakeJobCache.AddCache(baked);
        first.Set(baked.TargetMesh, materials);
        // The key is kept so its reference count can be read after both meshes are released.
        var key = baked.Key;
        // The second wearer's bake is a cache hit.
        MeshCombiner.SubmitJob(Job(second));
        Assert.Same(baked.TargetMesh, second.Filter.sharedMesh);

        // As MeshAttachmentBaker releases each wearer's mesh before baking a new one.
        BakeJobCache.DeregisterMeshReference(first.Filter.sharedMesh);
        BakeJobCache.DeregisterMeshReference(second.Filter.sharedMesh);
        // Both wearers hold the same mesh, so the two releases take the key's count to 0.
        Assert.Equal(0, key.ReferenceCount);
    }

    [Fact]
    public void RecolourPreviewOfAnItemShownByItsNestedItemsSetsUpOnTheirCharactersSkeleton()
    {
        using (var world = new ItemWorld())
        {
            var character = ScriptableObject.CreateInstance<Character>();
            character.Skeleton = ScriptableObject.CreateInstance<Skeleton>();
            character.Skeleton.Bones = new[] { new Bone { Name = "Root" } };
            var config = ScriptableObject.CreateInstance<SkinnedMeshAttachmentConfiguration>();
            config.CompatibleCharacters = new[] { character };
            var group = ScriptableObject.CreateInstance<MeshAttachmentConfigGroup>();
            group.Configs = new[] { config };
            // A holder with no look of its own, showing the part nested in it.
            var part = GlobalItemManager.Instance.CreateItem(world.Rope);
            part.GetOrAddUniqueComponent<ItemComponentEquipMeshAttachments>().MeshAttachmentGroups.Add(group);
            var holder = GlobalItemManager.Instance.CreateItem(CraftingTests.Gen("Holder", 1, new ItemComponentHasStorage()));
            holder.GetComponent<ItemComponentItemStorage>().NestedItems[0] = part;
            var window = Site.Inactive("Recolour", go =>
            {
                var w = go.AddComponent<ItemCustomisationWindow>();
                // Three colour buttons, a baker and a preview camera are set before the window's
                // object is activated.
                w.ColorButtons = new ColorButtonBordered[3];
                w.Baker = new GameObject("Baker").AddComponent<MeshAttachmentBaker>();
                w.PreviewCamera = new GameObject("Camera").AddComponent<Camera>();
            }).GetComponent<ItemCustomisationWindow>();

            window.SetTarget(holder);
            Assert.Same(character.Skeleton, window.Baker.Skeleton);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using uLink;

[AOTSerializer]
[SDKScript]
public class ItemObject:IItemComponentObject,IComponentizedObject<ItemComponentBase>
{
	[HideInInspector]
	public ItemGeneratorAsset Generator;
	private Inventory _container;
	private ItemGenerationHistory _generationHistory;
	[HideInInspector]
	public List<ItemComponentBase> UniqueComponents;

	public int ItemId;
	[SFreq]
	public int StackSize;
	public bool IsEquipped;
	

	public ItemObject()
	{

	}


	/// <summary>
	/// Clone is shallow: Generator, container, history and every unique component are shared with
	/// the original.
	/// </summary>
	public virtual ItemObject Clone()
	{
		ItemObject item=new ItemObject();
		item.Generator=Generator;
		// The empty constructor does not assign UniqueComponents, so the list is created here
		// before it is filled.
		item.UniqueComponents=new List<ItemComponentBase>();
		for(int i=0;i<UniqueComponents.Count;i++)
			item.UniqueComponents.Add(UniqueComponents[i]);
		item.ItemId=ItemId;
		item._container=_container;
		item._generationHistory=_generationHistory;
		item.StackSize=StackSize;
		item.IsEquipped=IsEquipped;
		return item;
	}


	public void CopyTo(ItemObject target)
	{
		var item=target;
		if(item==null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemObject");
			return;
		}
		// CopyTo clones the generator, container, history and each unique component into the
		// target instead of sharing them.
		item.Generator=Generator.TryClone();
		item.UniqueComponents.Clear();
		for(int i=0;i<UniqueComponents.Count;i++)
			item.UniqueComponents.Add(UniqueComponents[i].TryClone());
		item.ItemId=ItemId;
		item._container=_container.TryClone();
		item._generationHistory=_generationHistory.TryClone();
		item.StackSize=StackSize;
		item.IsEquipped=IsEquipped;
	}

	/// <summary>
	/// Only StackSize changes often enough to go in the frequent stream, written as a 32-bit int.
	/// </summary>
	public void WriteFrequent(uLink.BitStream stream)
	{
		stream.WriteInt32(StackSize);
	}

	public void ReadFrequent(uLink.BitStream stream)
	{
		StackSize=stream.ReadInt32();
	}

	public void WriteFull(uLink.BitStream stream)
	{
		
	}

	public void ReadFull(uLink.BitStream stream)
	{
		
	}
	
	public ItemGenerationHistory GenerationHistory
	{
		get
		{
			// The history is created lazily from the shared instance pool, so HasGenerationHistory
			// can be false until this getter runs.
			return _generationHistory ?? (_generationHistory = Singleton<ClassInstancePool>.Instance.GetNewInstance<ItemGenerationHistory>());
		}
		set
		{
			_generationHistory = value;
		}
	}

	public override string ToString ()
	{
		string itemName = ItemExtensions.GetNameKey(this);
		if (!String.IsNullOrEmpty(itemName))
			return itemName+ ":"+ItemId;

		if (WarnGenerator())
		{
			return "No data:"+ItemId;
		}
		return Generator + ":" + ItemId;
	}

	/// <summary>
	/// Pooled objects go back to ClassInstancePool, and the history is told of destruction with the
	/// generator before Generator is cleared below.
	/// </summary>
	public void Reset()
	{
		if (_generationHistory != null)
		{
			_generationHistory.OnDestroy(Generator);
			Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(_generationHistory);
			_generationHistory = null;
		}
		if (UniqueComponents != null)
		{
			UniqueComponents.Clear();
			Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(UniqueComponents);
			UniqueComponents = null;
		}
		Generator = null;
		IsEquipped = false;

		_container = null;
		StackSize = 0;
		ItemId = 0;
	}

	/// <summary>
	/// Calls Awake on all components in the stack
	/// </summary>
	public virtual void Awake(bool firstCreation)
	{
		// Shared components run ConstructRequiredComponents before Awake, which may add unique
		// components that the second loop then wakes.
		if(WarnGenerator())
			return;
		for(int i=0;i<Generator.SharedComponents.Count;i++)
		{
			var component=Generator.SharedComponents[i];
			// A failure in one component is logged so the remaining components still wake.
			try
			{
        component.ConstructRequiredComponents(this);
        component.Awake(this, firstCreation);
    	}
			catch(Exception e)
			{
				Debug.LogError("Exception in component awake "+e.Message+" "+e.StackTrace);
			}
		}

		if(UniqueComponents==null)
			return;
		for(int i=0;i<UniqueComponents.Count;i++)
		{
			var component=UniqueComponents[i];
			try
			{
        component.Awake(this, firstCreation);
      }
			catch(Exception e)
			{
				Debug.LogError("Exception in component awake "+e.Message+" "+e.StackTrace);
			}
		}
	}


	/// <summary>
	/// Called when an item is equipped
	/// </summary>
	public virtual void InitEquip (EquipSession session)
	{
		// Without a state machine nothing is equipped at all, and IsEquipped stays false.
		if (session.StateMachine == null || WarnGenerator()) return;
		session.EffectiveItem = this;
		IsEquipped = true;
		for (int i = 0; i < Generator.SharedComponents.Count; i++)
		{
			var component = Generator.SharedComponents[i];
			// A null shared component is only logged; calling InitEquip on it then throws and is
			// caught below.
			if (component == null)
				Debug.LogWarning("Missing componnent on ItemObject "+this);
			try
			{
				component.InitEquip(session);
			}
			catch (Exception e)
			{
				Debug.LogError("Exception in equip " + e.Message+" "+e.StackTrace, session.Handler);
			}
		}

		if (UniqueComponents == null)
			return;
		for (int i = 0; i < UniqueComponents.Count; i++)
		{
			var component = UniqueComponents[i];
			try
			{
				component.InitEquip(session);
			}
			catch (Exception e)
			{
				Debug.LogError("Exception in equip " + e.Message + " " + e.StackTrace, session.Handler);
			}
		}

  // Stat-bound variables are refreshed after all components have initialised: the server reads
  // live stats, the client prefers its cached blackboard and falls back to live stats.
  if (session.StateMachine != null)
		{
			if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
				session.StateMachine.UpdateStatBoundVars(session.Handler.RefCache.Stats);
			else if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
			{
				var blackboard = session.Handler.GetBlackboardCache(ItemId, true);
				if (blackboard == null)
					session.StateMachine.UpdateStatBoundVars(session.Handler.RefCache.Stats);
				else
					session.StateMachine.UpdateStatBoundVarsFromCache(blackboard);
			}
		}

	}

	/// <summary>
	/// Called when an item is unequipped
	/// </summary>
	public void TeardownEquip(EquipSession session)
	{
		if(WarnGenerator())
			return;
		session.EffectiveItem=this;
		IsEquipped=false;
		// Null shared components are skipped during teardown, unlike InitEquip, which still calls
		// them.
		for(int i=0;i<Generator.SharedComponents.Count;i++)
		{
			var component=Generator.SharedComponents[i];
			if(component==null)
				continue;
			try
			{
				component.TeardownEquip(session);
			}
			catch(Exception e)
			{
				Debug.LogError("Exception in equip teardown "+e.Message+" "+e.StackTrace,session.Handler);
			}
		}

		if(UniqueComponents==null)
			return;
		for(int i=0;i<UniqueComponents.Count;i++)
		{
			var component=UniqueComponents[i];
			try
			{
				component.TeardownEquip(session);
			}
			catch(Exception e)
			{
				Debug.LogError("Exception in equip teardown "+e.Message+" "+e.StackTrace,session.Handler);
			}
		}
	}


	/// <summary>
	/// Called when an item is equipped
	/// </summary>
	public void InitGear (GearSession session)
	{
		if (WarnGenerator())
			return;
		session.EffectiveItem = this;
		IsEquipped = true;
		// Unlike equip, gear hooks have no exception handling, so one failing component stops the
		// rest.
		for (int i = 0; i < Generator.SharedComponents.Count; i++)
		{
			var component = Generator.SharedComponents[i];
			component.InitGear(session);
		}

		if (UniqueComponents == null)
			return;
		for (int i = 0; i < UniqueComponents.Count; i++)
		{
			var component = UniqueComponents[i];
			component.InitGear(session);
		}

	}

	/// <summary>
	/// Called when an item is unequipped
	/// </summary>
	public void TeardownGear(GearSession session)
	{
		if (WarnGenerator()) return;
		session.EffectiveItem = this;
		IsEquipped = false;
		for (int i = 0; i < Generator.SharedComponents.Count; i++)
		{
			var component = Generator.SharedComponents[i];
			component.TeardownGear(session);
		}

		if (UniqueComponents == null)
			return;
		for (int i = 0; i < UniqueComponents.Count; i++)
		{
			var component = UniqueComponents[i];
			component.TeardownGear(session);
		}
	}

	/// <summary>
	/// Returns ItemId
	/// </summary>
	public int GetItemId()
	{
		return ItemId;
	}

	/// <summary>
	/// XOR-folds the bytes of ItemId into one byte, but the shift accumulates (0, 8, 24, then 48
	/// bits, which C# masks to 16), so not every byte is folded in once.
	/// </summary>
	public Byte GetParityByte()
	{
		byte hash= 0;
		int key=ItemId;
		for(int i=0;i<4;i++)
		{
			key >>=8*i;
			hash=(byte)(hash^key);
		}
		return hash;
	}

	public ItemObject SplitStack(int secondStackSize=-1)
	{
		if(WarnGenerator())
			return null;
		// By default half the stack is split off, rounded down; for example 7 keeps 4 and splits
		// 3. A nonnegative argument sets the amount exactly.
		int size=StackSize/2;
		if(secondStackSize>=0)
			size=secondStackSize;
		
		// If the reduction empties this stack, the item is destroyed before the new split item is
		// created.
		int subtractedStackSize=ReduceStackSize(size);
		ItemObject split=GlobalItemManager.Instance.CreateItem(Generator,subtractedStackSize);
		return split;
	}

	/// <summary>
	/// Change container, used by GlobalItemManager, don't call manually
	/// </summary>
	public void ChangeContainer(Inventory storable)
	{
		// Only a real change of container takes effect; setting the same container again does
		// nothing.
		if(storable!=_container)
		{
			_container=storable;

			if(Generator==null)
				return;

			// The server is notified only when the item moves into a container, not when it is
			// removed to null.
			if(storable!=null && uLink.Network.isServer)
				GlobalItemManager.Instance.OnItemMovedStorage(this);
			
			var storage=ItemExtensions.GetUniqueComponent<ItemComponentItemStorage>(this);
			if(storage!=null)
				storage.ChangeContainer(storable);
		}
	}

	/// <summary>
	/// Invalidate the baseline gamestate data on the server, will force it to be syncronized
	/// </summary>
	public void InvalidateBaseline()
	{
		if(uLink.Network.isServer)
		{
			PlayerIdentity.SetAllPlayersBaselineDirty(this);
			GlobalItemManager.Instance.OnItemMovedStorage(this);

		}
	}

	/// <summary>
	/// Get container
	/// </summary>
	public Inventory GetContainer()
	{
		return _container;
	}

	/// <summary>
	/// Add the item to this stack, if it doesn't fit, the rest remains in otherItem. If you're provide stackSizeOverride, it has to be lowercase of ItemItemMax determined by components by the item. 
	/// </summary>
	public void AddToStack(ref ItemObject otherItem,int stackSizeOverride=Int32.MaxValue)
	{
		if(ReferenceEquals(this,otherItem))
		{
			Debug.LogWarning("Can't add stack of item to iteself "+this.GetNameKey());
			return;
		}
		// The space left is taken against the smaller of the item maximum and the override; for
		// example max 20, stack 15 and override 18 gives a change of 3.
		int change = Math.Min(this.GetMaxStackSize(), stackSizeOverride) - StackSize;
		if (change <= 0)
			return;
		StackSize+=otherItem.ReduceStackSize(change);
		// otherItem is passed by ref so the caller's reference is nulled once it is used up,
		// because by then ReduceStackSize has destroyed it.
		if(otherItem.StackSize<=0)
		{
			otherItem=null;
		}
		InvalidateStack();
	}

	/// <summary>
	/// If stack size is above restriction, the rest will be splitted off to new item and that item will be returned, otherwise returns null
	/// </summary>
	public ItemObject EnforceStackSizeRestriction(int stackSizeOverride=Int32.MaxValue)
	{
		// Anything over the override goes to a new item; for example a stack of 12 with override
		// 10 splits off 2.
		if(stackSizeOverride<StackSize)
		{
			return GlobalItemManager.Instance.CreateItem(Generator,ReduceStackSize(StackSize-stackSizeOverride));
		}
		return null;
	}

	/// <summary>
	/// Attempts to add amount, returns amount of what was actually added
	/// </summary>
	public int AddStackSize(int amount)
	{
		// The result is limited by the free space; a negative amount or a full stack adds nothing.
		int change = Math.Min(amount, this.GetMaxStackSize() - StackSize);
		if (change <= 0)
			return 0;
		StackSize+=change;
		InvalidateStack();
		return change;
	}

	/// <summary>
	/// Attempts to reduce stack size by amount, returns amount of which was actually reduced
	/// </summary>
	public int ReduceStackSize(int amount)
	{
		// A request larger than the stack removes only what is there, and reaching zero destroys
		// the item through the manager.
		int change = Math.Min(amount, StackSize);
		if (change <= 0)
			return 0;
		StackSize-=change;
		InvalidateStack();
		if(StackSize==0)
			GlobalItemManager.Instance.DestroyItem(this);
		return change;
	}

	/// <summary>
	/// Called by the global item manager on destruction of item
	/// </summary>
	public void OnDestroy()
	{
		StackSize=0;
	}

	/// <summary>
	/// Updates baseline for that item
	/// </summary>
	public void InvalidateStack()
	{
		GlobalItemManager.Instance.RegisterComponentUpdate(this);
	}

	/// <summary>
	/// Unequip item, should be called when removing from inventory that's contained in equipment slot
	/// </summary>
	public void ForceUnEquip()
	{
		// Only equipped items inside a container that has an equipment handler are unequipped.
		if(!IsEquipped || _container==null)
			return;
		var equipment=_container.GetComponent<EquippedHandlerBase>();
		if(equipment!=null)
			equipment.ForceUnEquip(this);
	}

	/// <summary>
	/// Invalidates storage containing this item
	/// </summary>
	public void InvalidateStorage()
	{
		if(_container!=null)
			_container.Invalidate();
	}


	/// <summary>
	/// Only unique components can veto equipping; shared components are not consulted.
	/// </summary>
	public bool CanEquip()
	{
		if(UniqueComponents==null)
			return true;
		for(int i=0;i<UniqueComponents.Count;i++)
		{
			var comp=UniqueComponents[i];
			if(!comp.CanEquip())
				return false;
		}
		return true;
	}


	/// <summary>
	/// Returns all typed components, reusing buffer, doesn't reallocate lists
	/// </summary>
	public IList<T> GetComponents<T>(IList<T> buffer) where T:ItemComponentBase
	{
		if(WarnGenerator())
			return buffer;
		
		// Shared matches come first and unique ones are appended, while the interface lookup below
		// uses the opposite order.
		Generator.GetComponents<T>(buffer);
		if (this.UniqueComponents == null)
			return buffer;
		for(int i=0;i<UniqueComponents.Count;i++)
		{
			var comp=UniqueComponents[i] as T;
			if(comp!=null)
			{
				if(buffer==null)
					buffer=new List<T>();
				buffer.Add(comp);
			}
		}
		return buffer;
	}

	/// <summary>
	/// Gets first component of a type in Unique or Shared, null if not found
	/// </summary>
	public T GetComponent<T>(bool throwErrorIfMissing=false) where T: ItemComponentBase
	{
		if(WarnGenerator())
			return null;
		if(this.UniqueComponents!=null)
		{
			// Unique components are searched from last to first, so the most recently added one
			// wins over the others and over shared ones.
			for (int i=this.UniqueComponents.Count-1;i>=0;i--)
			{
				T comp=this.UniqueComponents[i] as T;
				if(comp!=null)
					return comp;
			}
		}

		var shared=Generator.GetComponent<T>(false);
		if(shared!=null)
			return shared;

		if(throwErrorIfMissing)
			Debug.LogError("Failed to find ItemComponent "+typeof(T)+" on ItemObject "+this.GetNameKey());
		return null;
	}

	/// <summary>
	/// Returns true and warns if generator is missing
	/// </summary>
	private bool WarnGenerator()
	{
		// A missing generator is reported to the manager by ItemId so it can be tracked, and
		// callers treat true as "abort".
		if(Generator==null)
		{
			Debug.LogWarning("Missing generator on Item Access "+ItemId+" \n"+Environment.StackTrace);
			GlobalItemManager.Instance.RegisterMissingItem(ItemId);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Gets first component implementing interface T in Unique or Shared
	/// </summary>
	public T GetComponentByInterface<T>() where T : class
	{
		if (WarnGenerator())
			return null;
		if (this.UniqueComponents != null)
		{
			for (int i = this.UniqueComponents.Count - 1; i >= 0; i--)
			{
				T comp = this.UniqueComponents[i] as T;
				if (comp != null)
					return comp;
			}
		}

		return Generator.GetComponentByInterface<T>();
	}

	/// <summary>
	/// Returns components implementing interface T in Unique and Shared in buffer, reusing buffer, doesn't reallocate lists
	/// </summary>
	public IList<T> GetComponentsByInterface<T>(IList<T> buffer=null) where T : class
	{
		if (WarnGenerator())
			return buffer;
		if (this.UniqueComponents != null)
		{
			for (int i = this.UniqueComponents.Count - 1; i >= 0; i--)
			{
				T comp = this.UniqueComponents[i] as T;
				if (comp != null)
				{
					if (buffer == null)
						buffer = new List<T>();
					buffer.Add(comp);
				}
			}
		}


		Generator.GetComponentsByInterface<T>(buffer);
		return buffer;
	}

	public void AddMutator(ItemObjectMutatorStack mutator, ItemGeneratorConfigurationBlock configurationBlock)
	{
		var metaData = configurationBlock as ItemGeneratorConfigurationBlockSpawnSource;
		// A spawn-source block gives deterministic mutation from its seed and source data; any
		// other block uses defaults and the global random.
		if (metaData != null)
			mutator.Apply(this, metaData.SourceData, new HurtRandom(metaData.Seed));
		else
			mutator.Apply(this, SpawnEventSourceData.Default, HurtRandom.Global);
		GenerationHistory.AddModifier(mutator, configurationBlock);
		
		// While loading, the baseline is not invalidated, so sync is not forced for each mutator
		// being restored.
		if(!Singleton<GameSerializer>.Instance.IsLoading)
			InvalidateBaseline();
	}

	public bool HasGenerationHistory()
	{
		return _generationHistory != null;
	}
}

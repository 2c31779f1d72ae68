/*
 * Abstract base for item components. It defines the virtual hooks for creation, equip and gear
 * sessions, context menus, tooltips and equip checks. By default these do nothing, return null, or
 * allow equipping. Reset and the six stream methods throw unless a subclass overrides them. Clone
 * returns the same instance unless overridden, and Invalidate queues this component's change with
 * the global item manager.
 */
using System;
using System.Collections.Generic;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[AOTSerializer]
[AOTResetAttribute]
[AOTClone(RecursiveClone = true)]
[SDKScript(FullSerializer = true)]
[ResolveProxyReferences]
public abstract class ItemComponentBase
{
	/// <summary>
	/// Signature of a context-menu action; it receives the item that owns the component.
	/// </summary>
	public delegate void ContextMenuClick(ItemObject parent);

	public struct ContextMenuData
	{
		public ContextMenuClick Action;
		public string Text;
		public string AdditionalData;
		public bool Disabled;
		public bool AllowOnReadonly;
		public bool ExecuteOnServer;
		/// <summary>
		/// Read together with Disabled, this gives the text explaining why an entry cannot be used.
		/// </summary>
		public string DisabledReason;
	}

	public virtual void Awake(ItemObject item, bool firstCreation)
	{
	}

	public virtual void InitEquip(EquipSession session)
	{
	}

	public virtual void TeardownEquip(EquipSession session)
	{
	}

	public virtual void InitGear(GearSession session)
	{
	}

	public virtual void TeardownGear(GearSession session)
	{
	}

	public virtual ItemComponentBase Clone()
	{
		// Returns this instance rather than a copy, so the caller shares its state unless a
		// subclass overrides Clone.
		return this;
	}

	public virtual void Reset()
	{
		// The exception message names AOT generation as the step that is expected to supply this
		// override.
		throw new Exception("No serialization defined, make sure AOT generation has run");
	}

	public void Invalidate(ItemObject item, bool forceReEquip = false)
	{
		// forceReEquip is passed through to the global item manager together with the item and
		// this component.
		Singleton<GlobalItemManager>.Instance.RegisterComponentUpdate(item, this, forceReEquip);
	}

	public virtual void WriteFrequent(BitStream stream)
	{
		throw new Exception("No serialization defined, make sure AOT generation has run");
	}

	public virtual void ReadFrequent(BitStream stream)
	{
		throw new Exception("No serialization defined, make sure AOT generation has run");
	}

	public virtual void WriteFull(BitStream stream)
	{
		throw new Exception("No serialization defined, make sure AOT generation has run");
	}

	public virtual void ReadFull(BitStream stream)
	{
		throw new Exception("No serialization defined, make sure AOT generation has run");
	}

	public virtual void WriteGearDependant(BitStream stream)
	{
		throw new Exception("No serialization defined, make sure AOT generation has run");
	}

	public virtual void ReadGearDependant(BitStream stream)
	{
		throw new Exception("No serialization defined, make sure AOT generation has run");
	}

	public virtual void ConstructRequiredComponents(ItemObject item)
	{
	}

	/// <summary>
	/// A null variable is skipped, so nothing is written.
	/// </summary>
	protected void SetIfNotNull<T>(Variable<T> variable, T value)
	{
		if (variable != null)
		{
			variable.value = value;
		}
	}

	/// <summary>
	/// When the variable is null, target keeps its previous value.
	/// </summary>
	protected void SetIfNotNull<T>(ref T target, Variable<T> variable)
	{
		if (variable != null)
		{
			target = variable.value;
		}
	}

	public virtual List<ContextMenuData> GetContextMenuItems(ItemObject parent)
	{
		// The default returns null, not an empty list, so callers must check for null.
		return null;
	}

	public virtual EToolTipPanel? GetTooltipPanel()
	{
		// Null means the component contributes no tooltip panel.
		return null;
	}

	public virtual bool CanEquip() => true;
}

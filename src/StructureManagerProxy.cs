/*
 * Client-side StructureManager that turns server RPCs into StructureCommandBufferRow entries on
 * BufferRows and flushes them with FlushQueue. RPCInitClient instead applies the initial
 * attachment list directly in batch mode. Authority is cached in _isAuth and refreshed by asking
 * the server at most once per AuthCheckFrequency seconds, with the answer arriving through
 * SendAuthCheck. Server-only removal and modification overrides throw NotSupportedException.
 */
using UnityEngine;
using System;

public class StructureManagerProxy : StructureManager
{
	/// <summary>
	/// Starts true and stays so until the server reports otherwise.
	/// </summary>
	private bool _isAuth;
    private float _lastAuthCheck;

    private const float AuthCheckFrequency = 60f;
	
	protected override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
		_isAuth = true;
		// float.MinValue plus 60 is still float.MinValue, so the first IsAuthorised call always
		// sends a request.
		_lastAuthCheck = float.MinValue;
	}
	
	[uLink.RPC]
	public void RemoveAttachmentRPC(long cell)
	{
		if (uLink.Network.isServer) return;
		BufferRows.AddLast(new StructureCommandBufferRow
		{
			CommandType = StructureCommandBufferRow.ECommandType.Removal,
			Cell = cell
		});
		FlushQueue(5);
	}
	
	[uLink.RPC]
	public void RPCUpdateDynamicCosts(uLink.BitStream stream)
	{
        // Stream layout: an int32 count, then count pairs of int32 cost type and uint32 value,
        // each overwriting the stored cost.
        var stockpileSize = stream.ReadInt32();
        for (int i = 0; i < stockpileSize; ++i)
        {
            var type = (EStructureCostType)stream.ReadInt32();
            var newVal = stream.ReadUInt32();
            StructureCosts[type] = newVal;
        }
    }

	[uLink.RPC]
	private void AP(ConstructionAttachmentIdentifier prefabId, long cell, sbyte rotationKey, byte localAttachmentIndex, ushort focusedType)
	{
        StaticConstructionAttachment constructionAttachment = 
            Singleton<ConstructionAttachmentManager>.Instance.GetConstructionAttachmentWorkingInstance(prefabId, focusedType) as StaticConstructionAttachment;
		BufferRows.AddLast(new StructureCommandBufferRow
        {
            Cell = cell,
            CommandType = StructureCommandBufferRow.ECommandType.Attachment,
            LocalAttachmentIndex = localAttachmentIndex,
			Prefab = constructionAttachment,
			RotationKey = rotationKey,
            Type = focusedType
		});
		FlushQueue(5);
	}
	
	[uLink.RPC]
	public void UpdateAttachmentRPC(uLink.BitStream stream)
	{
		if (uLink.Network.isServer)
		{
			UnityEngine.Debug.LogError("This should never be called on the server!");
			return;
		}
		// Stream layout: an int32 count, then per entry an int64 cell followed by the
		// AttachmentProperties data, read in that order.
		var count = stream.ReadInt32();
		for (var i = 0; i < count; i++)
		{
			var cell = stream.ReadInt64();
			var row = new StructureCommandBufferRow
			{
				CommandType = StructureCommandBufferRow.ECommandType.Update,
				Cell = cell,
				Properties = new AttachmentProperties(stream)
			};
			BufferRows.AddLast(row);
		}
		FlushQueue(count);
	}
	
	[uLink.RPC]
	public void RPCInitClient(uLink.BitStream stream)
	{
		if (uLink.Network.isServer) return;
        Singleton<ConstructionManager>.Instance.SyncReceived = true;
		LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Downloading Structure Data");
		LevelLoadingText.LoadingProgress += 0.05f;
		// Progress wraps instead of capping: 0.98 plus 0.05 gives 1.03, which becomes 0.03.
		while (LevelLoadingText.LoadingProgress > 1f)
		{
			LevelLoadingText.LoadingProgress--;
		}
		try
		{
            _lastAuthCheck = Time.time;
			_isAuth = stream.ReadBoolean();
			byte attachmentCount = stream.ReadByte();
			// With no attachments, commands already buffered are processed right away.
			if (attachmentCount == 0)
			{
				ProcessCommandBuffer();
				return;
			}
			Singleton<ConsoleManager>.Instance.AppendLine(".");
			// Initial attachments go straight to AttachInternal instead of through BufferRows.
			BeginBatchMode(false);
			for (byte i = 0; i < attachmentCount; i++)
			{
				byte index = stream.ReadByte();
                ConstructionAttachmentIdentifier prefabId = Singleton<ConstructionAttachmentManager>.Instance.GetIdentifierFromIndex(index);
                byte focusedType = stream.ReadByte();
				StaticConstructionAttachment constructionAttachment = 
				    Singleton<ConstructionAttachmentManager>.Instance.GetConstructionAttachmentWorkingInstance(prefabId, focusedType) as StaticConstructionAttachment;
				// Initializer members are evaluated in written order, so this order is the wire
				// order: cell, rotation key, local attachment index, then properties.
				var row = new StructureCommandBufferRow
				{
					Cell = stream.ReadInt64(),
					CommandType = StructureCommandBufferRow.ECommandType.Attachment,
					Prefab = constructionAttachment,
					RotationKey = stream.ReadSByte(),
					LocalAttachmentIndex = stream.ReadByte(),
                    Type = focusedType,
					Properties = new AttachmentProperties(stream)
				};
                AttachInternal(row);
			}
		}
		catch (Exception exception)
		{
			// The failure is logged and not rethrown, so attachments after the failing one are not
			// applied.
			Debug.Log(string.Format(string.Concat(new object[] { "Exception thrown initializing structure at {0}\nAttachment count was {1}\n{2}\n{3}" }), new object[] 
            {
                transform.position, 
                GetAttachmentCount(), 
                exception.Message, 
                exception.StackTrace
            }), this);
		}
	}
	
	[uLink.RPC]
	public void BeginBatchModeRPC()
	{
		BeginBatchMode(false);
	}
	
	[uLink.RPC]
	public void EndBatchModeRPC()
	{
		EndBatchMode(false);
	}

	//Check if this proxy is the authority
	public bool IsAuthorised(int ownershipCell)
    {
		// The cached value is returned at once; a request sent here only changes _isAuth when
		// SendAuthCheck arrives.
		var time = Time.time;
		if (time > _lastAuthCheck + AuthCheckFrequency) 
		{
			RPC("RequestAuthCheck", uLink.RPCMode.Server);
            _lastAuthCheck = time;
		}
		return _isAuth;
	}

    [uLink.RPC]
    public void SendAuthCheck(bool isAuth)
    {
        _isAuth = isAuth;
    }

    // Removals and the modified time belong to the server's copy.
    public override ItemObject RemoveAttachmentServer(Vector3 anchorPosition, bool createRefundItem)
    {
        throw new NotSupportedException();
    }

    public override ItemObject RemoveAttachmentServer(long cell, bool createRefundItem)
    {
        throw new NotSupportedException();
    }

    protected override void SetModified()
    {
        throw new NotSupportedException();
    }
}

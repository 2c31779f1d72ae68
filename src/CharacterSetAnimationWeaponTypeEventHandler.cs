/*
 * Equip-event handler that passes its configured Type to the character's animation inputs on
 * standard server and client ticks, skipping client replays.
 */
using UnityEngine;

[SDKScript]
public class CharacterSetAnimationWeaponTypeEventHandler : EquipEventHandlerBase
{
	public int Type;

	public override void HandleEvent(EquipEventData data)
	{
		if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickServer ||
			data.Session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			data.Session.Handler.RefCache.RenderManager.AnimationInputs.SetWeaponType(Type);
		}
	}
}

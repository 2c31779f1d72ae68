/*
 * Pairs a fluid entity time with a list of equip event handlers.
 */
using System.Collections.Generic;

public struct EventOutputRecord
{
    public float EntityTimeFluid;
    public List<IEquipEventHandler> EventHandlers;
}

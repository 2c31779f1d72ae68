/*
 * Plain data record for a resource connection: dangling cell, direction byte, endpoint, distance,
 * and fluid type blacklist and whitelist.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;

public class LogicalResourceConnection
{
    public long DanglingCell;
    public byte Direction;
    public MachineNetworkEndPoint EndPoint;
    public float Distance;
    public List<EntityFluidEffectKey> TypeBlacklist;
    public List<EntityFluidEffectKey> TypeWhiteList;
}

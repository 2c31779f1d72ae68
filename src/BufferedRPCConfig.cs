/*
 * Holds an RPC name, a reliability flag and a pooled payload stream.
 */
using UnityEngine;
using uLink;

public class BufferedRPCConfig
{
    public string RPCName;
    public bool IsReliable;
    public BitStreamPooled Stream;
}

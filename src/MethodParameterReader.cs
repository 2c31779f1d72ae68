/*
 * Builds, from an RPC method's parameter list, the codecs that deserialize each argument. It then
 * reuses one object array to turn an incoming BitStream into call arguments. A trailing
 * uLink.NetworkMessageInfo is filled from the message info rather than read from the stream. A
 * method whose only stream parameter is a BitStream receives the stream itself.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using uLink;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

public class MethodParameterReader
{
	private readonly List<BitStreamCodec> _codecs = new List<BitStreamCodec>();

	private readonly bool _isBitStreamPassthrough;

	private readonly bool _usesNetworkMessageInfo;

	/// <summary>
	/// Allocated once. CreateParamsArray returns this same array on every call, so each result must
	/// be used before the next call overwrites it.
	/// </summary>
	private readonly object[] _resultBuffer;

	public MethodParameterReader(MethodInfo method)
	{
		ParameterInfo[] parameters = method.GetParameters();
		_usesNetworkMessageInfo = false;
		for (int i = 0; i < parameters.Length; i++)
		{
			ParameterInfo parameterInfo = parameters[i];
			if (i == parameters.Length - 1)
			{
				if (parameterInfo.ParameterType == typeof(NetworkMessageInfo))
				{
					// The break stops the loop, so the info parameter gets no codec and the buffer
					// reserves one extra slot for it.
					_usesNetworkMessageInfo = true;
					break;
				}
				if (parameterInfo.ParameterType == typeof(UnityEngine.NetworkMessageInfo))
				{
					Debug.LogError("UnityEngine.NetworkMessageInfo detected on RPC, you must use uLink.NetworkMessageInfo yo");
					_usesNetworkMessageInfo = true;
				}
			}
			BitStreamCodec bitStreamCodec = BitStreamCodec.Find(parameterInfo.ParameterType.TypeHandle);
			// On a missing deserializer the constructor stops here. _codecs keeps only the earlier
			// entries and _resultBuffer is left unassigned.
			if (bitStreamCodec == null || bitStreamCodec.deserializer == null)
			{
				Debug.LogError("Missing deserializer for parameter " + parameterInfo.Name + " in method " + method.Name);
				return;
			}
			_codecs.Add(bitStreamCodec);
		}
		// For example, (BitStream) or (BitStream, uLink.NetworkMessageInfo) becomes a passthrough,
		// while (BitStream, int) does not.
		if (parameters.Length == (_usesNetworkMessageInfo ? 2 : 1) && parameters[0].ParameterType == typeof(BitStream))
		{
			_isBitStreamPassthrough = true;
		}
		_resultBuffer = new object[_usesNetworkMessageInfo ? (_codecs.Count + 1) : _codecs.Count];
	}

	public object[] CreateParamsArray(BitStream stream, NetworkMessageInfo info)
	{
		for (int i = 0; i < _codecs.Count; i++)
		{
			// In passthrough mode the stream is handed over unread and the loop ends.
			if (i == 0 && _isBitStreamPassthrough)
			{
				_resultBuffer[i] = stream;
				break;
			}
			BitStreamCodec bitStreamCodec = _codecs[i];
			// The starting bit index is captured so a failure can be logged with its read position
			// before the exception is rethrown.
			int startBit = stream._bitIndex;
			try
			{
				_resultBuffer[i] = bitStreamCodec.deserializer(stream);
			}
			catch (Exception ex)
			{
				Debug.LogError("Error in params reader: " + ex.Message + " \n" + ex.StackTrace + "\nRead position bits was " + startBit + " length was " + stream._bitCount + " codec index was " + i);
				throw;
			}
		}
		if (_usesNetworkMessageInfo)
		{
			// The info goes in the slot after the decoded arguments. With two codecs, it lands at
			// index 2.
			_resultBuffer[_codecs.Count] = info;
		}
		return _resultBuffer;
	}
}

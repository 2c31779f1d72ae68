/*
 * A chat line built from a localization key and string parameters, in one color. The server side
 * keeps the raw keys in ParamsArray. On the client, Deserialize translates the format and each
 * parameter into ParamsClient, and GetMessageString fills them into the format.
 */
using Candlelight;
using JetBrains.Annotations;
using UnityEngine;

public class LocalizedChatMessage : IChatMessage
{
	public Color MessageColor;

	public string Format;

	public readonly string[] ParamsArray;

	public object[] ParamsClient;

	public LocalizedChatMessage()
	{
	}

	[StringFormatMethod("line")]
	public LocalizedChatMessage(string format, params string[] formatParams)
	{
		MessageColor = Color.white;
		Format = format;
		ParamsArray = formatParams;
		ParamsClient = null;
	}

	[StringFormatMethod("line")]
	public LocalizedChatMessage(Color color, string format, params string[] formatParams)
	{
		MessageColor = color;
		Format = format;
		ParamsArray = formatParams;
		ParamsClient = null;
	}

	public void Serialize(uLink.BitStream stream)
	{
		stream.WriteByte((byte)6);
		stream.WriteString(Format);
		stream.WriteColor(MessageColor);
		// The parameter count is written as a single byte, and Deserialize reads that byte to size
		// ParamsClient.
		stream.WriteByte((byte)ParamsArray.Length);
		for (int i = 0; i < ParamsArray.Length; i++)
		{
			stream.WriteString(ParamsArray[i]);
		}
	}

	public void Deserialize(uLink.BitStream stream)
	{
		Format = LocalizationUtilities.TryTranslation(stream.ReadString());
		MessageColor = stream.ReadColor();
		byte b = stream.ReadByte();
		ParamsClient = new object[b];
		for (int i = 0; i < b; i++)
		{
			ParamsClient[i] = LocalizationUtilities.TryTranslation(stream.ReadString());
		}
	}

	public string GetMessageString(out bool isComplete)
	{
		isComplete = true;
		// The translated format may only use placeholders below the parameter count; a higher one
		// makes string.Format throw.
		return string.Format("<color={0}>{1}</color>", MessageColor.ToHexString(), string.Format(Format, ParamsClient));
	}
}

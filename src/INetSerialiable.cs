/*
 * Writes and reads state to a uLink BitStream, filtered by a TFilterEnum value.
 */
using uLink;

public interface INetSerialiable<TFilterEnum>
{
	void WriteToStream(BitStream stream, TFilterEnum type);

	void ReadFromStream(BitStream stream, TFilterEnum type);
}

/*
 * Saves and loads component state through a uLink BitStream, so the load must read fields in the
 * order the save wrote them.
 */
using uLink;


public interface IComponentSerializable
{
	void			SerializeForSave( BitStream stream );
	void			DeSerializeForSave( BitStream stream );
}

/*
 * Chat message serialized through a uLink BitStream that builds its message string and reports
 * whether it is complete.
 */
using uLink;

public interface IChatMessage
{
    void Serialize( BitStream stream );
    void Deserialize( BitStream stream );
    string GetMessageString( out bool isComplete );
}

/*
 * Callback that receives the uLink NetworkPlayer when a client is spawning an object.
 */
using uLink;

public interface IClientSpawnCallback
{
    void ClientSpawningObject( NetworkPlayer player );
}

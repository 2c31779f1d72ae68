/*
 * Abstract game mode data asset whose subclasses name their logic type.
 */
using System;
using UnityEngine;

[SDKScript, HurtDBPublish]
public abstract class GameModeConfiguration : HurtDataBaseScriptableObject
{
    public bool PersistPlayerData = true;

    public abstract Type GetLogicType();
}

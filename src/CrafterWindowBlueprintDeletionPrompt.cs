/*
 * Declares an empty MonoBehaviour component that holds no fields and defines no methods.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods=false)]
public class CrafterWindowBlueprintDeletionPrompt : MonoBehaviour
{
}

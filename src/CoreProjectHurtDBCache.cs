/*
 * Runtime singleton that holds two asset manifests: externally loaded records and records embedded
 * in the project.
 */
using ParadoxNotion.Serialization;
using Steamworks;
using UnityEngine;

public class CoreProjectHurtDBCache : RuntimeScriptableSingleton<CoreProjectHurtDBCache>
{
    public HurtAssetManifestFile ExternallyLoaded = new HurtAssetManifestFile();
    public HurtAssetManifestFile ProjectEmbedded = new HurtAssetManifestFile();
}

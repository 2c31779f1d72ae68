/*
 * Server-side item that unpacks into a set of structures once it gets an owner. The first SetOwner
 * triggers Deploy, which places each DeploymentLocations entry at an offset and rotation relative
 * to the deployer. Prefabs whose ConstructionAttachmentBase is a DynamicStructure are
 * network-instantiated and given ownership, authorisation and bed ownership where those components
 * exist. Other prefabs are attached as passive objects through the structure cell manager. The
 * deployer then net-destroys itself.
 */
using System;
using System.Collections.Generic;
using ParadoxNotion.Design;
using uLink;
using UnityEngine;

[Serializable, SDKScript]
public class ObjectDeployment
{
    /// <summary>
    /// Position and Rotation are local to the deployer, and Rotation is in Euler degrees.
    /// </summary>
    public Vector3 Position;
    public Vector3 Rotation;

    public GameObject Prefab;
}

[ScriptDoc("Defines an item which can contain structures.")]
public class StructureDeployer : HurtMonoBehavior
{
    private PlayerIdentity _owner;

    /// <summary>
    /// Set by Deploy, so a later SetOwner only updates the owner.
    /// </summary>
    private bool _hasUnpacked;

    [ScriptDoc("Defines the structure to deploy.", ObjectType.Prefab)]
	[AllowDerived]
    public List<ObjectDeployment> DeploymentLocations = new List<ObjectDeployment>();

    public void OnNetInstantiate()
    {
        _hasUnpacked = false;
    }

    private void Deploy()
    {
        var structureManager = Singleton<ConstructionManager>.Instance.GetOrCreateStructureCellManager(transform.position) as StructureManagerServer;

        for (int i = 0; i < DeploymentLocations.Count; i++)
        {
            var deploymentLocation = DeploymentLocations[i];
            var prefab = deploymentLocation.Prefab;
            var attachment = prefab.GetComponent<ConstructionAttachmentBase>();

            if (attachment is DynamicStructure)
            {
                var netConfig = attachment.GetGameObject().GetComponent<NetworkInstantiateConfig>();
                AttachDynamicObject(netConfig, deploymentLocation);
            }
            else
            {
                // Example: a deployer rotated 90 degrees about Y at (10,0,0) places an entry with
                // Position (0,0,2) at (12,0,0).
                structureManager.AttachPassiveObjectServer(attachment.GetIdentifier(),
                    transform.position + transform.rotation * deploymentLocation.Position, transform.rotation * Quaternion.Euler(deploymentLocation.Rotation), attachment.GetLocalAttachmentType(),
                    0);
            }
        }

        _hasUnpacked = true;
        DelayDestroy();
    }

    private void AttachDynamicObject(NetworkInstantiateConfig config, ObjectDeployment deployment)
    {
        var structure = Singleton<HNetworkManager>.Instance.NetInstantiate(config, 
            transform.position + transform.rotation * deployment.Position, 
            transform.rotation * Quaternion.Euler(deployment.Rotation), 
            GameManager.GetSceneTime(), 
            ushort.MaxValue);

        // OwnerIdentity is copied only when the deployer's network owner is not the server.
        if(networkView.owner != uLink.NetworkPlayer.server)
        {
            var dynStructure = structure.GetComponent<DynamicStructure>();
            if (dynStructure != null)
            {
                dynStructure.OwnerIdentity = _owner;
            }
        }        

        var ownershipStakeServer = structure.GetComponent<OwnershipStakeServer>();
        if (ownershipStakeServer != null)
        {
            // Needs the owner to be connected with a world player entity, whose object is passed
            // to Authorize.
            ownershipStakeServer.Authorize(_owner, _owner.ConnectedSession.WorldPlayerEntity.gameObject);
        }

        if (structure != null)
        {
            var bed = structure.GetComponent<BedMachineServer>();
            if (bed != null)
            {
                // The bed receives the deployer's owner through both SetOwner and SetStpawn.
                var ident = _owner;
                bed.SetOwner(ident);
                bed.SetStpawn(ident);
            }
        }
    }

    public void SetOwner(PlayerIdentity ident)
    {
        _owner = ident;
        // Deploy runs only on the first SetOwner after network instantiation.
        if(!_hasUnpacked)
        {
            Deploy();
        }
    }

    public void DelayDestroy()
    {
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }
}

/*
 * Gathers references to an entity's components once in Awake so other code can reach them from one
 * object. It derives from RefTrackedBehavior, whose GetByTransform is how other code, such as the
 * friendly fire check in EntityEffectBase, finds the cache for a given transform. Any component
 * missing from the object leaves its field null, so callers must check before use.
 */
using UnityEngine;

public class EntityReferenceCache : RefTrackedBehavior<EntityReferenceCache>
{
    [HideInInspector]
    public AIPerception Perception;

    [HideInInspector]
    public CharacterMotorSimple Motor;

    [HideInInspector]
    public NetworkEntityManagerBase EntityManager;

    [HideInInspector]
    public EntityStats Stats;

    [HideInInspector]
    public Inventory Storage;

    [HideInInspector]
    public PlayerAudioManager AudioManager;

    [HideInInspector]
    public Transform Transform;

    [HideInInspector]
    public WorldItemInteractServer InteractServer;

    [HideInInspector]
    public PlayerAudioManagerServer AudioManagerServer;

    [HideInInspector]
    public EquippedHandlerSimulated EquipHandlerSim;

    [HideInInspector]
    public EquippedHandlerServer EquipHandlerServer;

    [HideInInspector]
    public EquippedHandlerOwner EquipHandlerOwner;

    [HideInInspector]
    public EquippedHandlerProxy EquipHandlerProxy;

    [HideInInspector]
    public FPSInputController InputController;

    [HideInInspector]
    public WorldItemInteractClient InteractClient;

    [HideInInspector]
    public CharacterAttackConfiguration AttackConfiguration;

    [HideInInspector]
    public PlayerCamera PlayerCamera;

    /// <summary>
    /// EntityEffectBase reads TeamId from this field in its friendly fire check.
    /// </summary>
    [HideInInspector]
    public PlayerStatManager PlayerStatManager;

    [HideInInspector]
    public PlayerRenderManager RenderManager;

    [HideInInspector]
    public VehicleAttachmentManager VehicleAttachmentManager;

    [HideInInspector]
    public PlayerVehicleManager PlayerVehicleManager;

    [HideInInspector]
    public PlayerConstructionManager PlayerConstructionManager;

    [HideInInspector]
    public PlayerCustomisationManager PlayerCustomisationManager;

    [HideInInspector]
    public PrefabAttachmentManager PrefabAttachmentManager;

    [HideInInspector]
    public IUsableClient UsableClient;

    [HideInInspector]
    public IUsable UsableServer;

    [HideInInspector]
    public EmoteManagerCommon EmoteManagerCommon;

    [HideInInspector]
    public IPerceivableObject PerceivableObject;
    
    [HideInInspector]
    public PlayerOptions PlayerOptions;

    [HideInInspector]
    public ITrackedObject TrackedObject;

    /// <summary>
    /// Awake runs before any Start, so other components can safely read these fields from their own
    /// Start. Reading them from another component's Awake may find them unset, because Awake order
    /// between components is not fixed.
    /// </summary>
    public void Awake()
    {
        // Fields typed by an interface are filled with GetComponentByInterface rather than
        // GetComponent.
        PerceivableObject = gameObject.GetComponentByInterface<IPerceivableObject>();
        Perception = GetComponent<AIPerception>();
        Motor = GetComponent<CharacterMotorSimple>();
        Stats = GetComponent<EntityStats>();
        EntityManager = GetComponent<NetworkEntityManagerBase>();
        Storage = GetComponent<Inventory>();
        AudioManager = GetComponent<PlayerAudioManager>();
        AudioManagerServer = GetComponent<PlayerAudioManagerServer>();
        InteractServer = GetComponent<WorldItemInteractServer>();
        AttackConfiguration = GetComponent<CharacterAttackConfiguration>();
        EquipHandlerSim = GetComponent<EquippedHandlerSimulated>();
        TrackedObject = this.GetComponentByInterface<ITrackedObject>();
        UsableServer = this.GetComponentByInterface<IUsable>();
        UsableClient = this.GetComponentByInterface<IUsableClient>();
        EquipHandlerServer = GetComponent<EquippedHandlerServer>();
        InputController = GetComponent<FPSInputController>();
        EquipHandlerOwner = GetComponent<EquippedHandlerOwner>();
        InteractClient = GetComponent<WorldItemInteractClient>();
        PlayerCamera = GetComponent<PlayerCamera>();
        PlayerStatManager = GetComponent<PlayerStatManager>();
        RenderManager = GetComponent<PlayerRenderManager>();
        VehicleAttachmentManager = GetComponent<VehicleAttachmentManager>();
        EquipHandlerProxy = GetComponent<EquippedHandlerProxy>();
        PlayerVehicleManager = GetComponent<PlayerVehicleManager>();
        PlayerConstructionManager = GetComponent<PlayerConstructionManager>();
        PlayerCustomisationManager = GetComponent<PlayerCustomisationManager>();
        EmoteManagerCommon = GetComponent<EmoteManagerCommon>();
        PlayerOptions = GetComponent<PlayerOptions>();
        // The ?? keeps a reference that was already assigned, in the inspector or by other code.
        // It is the only field Awake does not overwrite.
        PrefabAttachmentManager = PrefabAttachmentManager ?? GetComponent<PrefabAttachmentManager>();
        // Stores the transform so callers can take it from this component directly.
        Transform = transform;
    }
}

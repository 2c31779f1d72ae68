/// <summary>
/// Twenty-eight tooltip panel kinds, numbered 0 to 27 with no gaps, including title, description,
/// damage, ammunition, fuel, coolant, durability, blueprint, upgrade, mask, insurance and generic
/// text panels.
/// </summary>
public enum EToolTipPanel
{
    Title = 0,
    GenericMain = 1,
    TransitionsPanel = 2,
    Modifiers = 3,
    Damage = 4,
    Ammunition = 5,
    ChemicalFormula = 6,
    FuelMain = 7,
    DescriptionPanel = 8,
    Coolant = 9,
    VehicleAttachment = 10,
    Range = 11,
    Icon = 12,
    Shotpower = 13,
    EffectsOnConsumptionLabel = 14,
    Color = 15,
    NestedItems = 16,
    ItemDurability = 17,
    Blueprint = 18,
    BlueprintTitle = 19,
    AttackEffects = 20,
    UpgradePoints = 21,
    ApplyUpgrade = 22,
    ApplyMask = 23,
    VehicleInsurance = 24,
    MaskStorage = 25,
    AmberProtection = 26,
    GenericText = 27,
}

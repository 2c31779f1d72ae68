/*
 * Builds description text for entity effects and can colour the amount by comparing it with
 * another effect. The IEntityEffect overload tests the effect against each concrete type in turn
 * and forwards it to the matching typed overload, casting the comparer to the same type. The fluid
 * overloads format the amount and tint it when a comparer's amount differs. They then join it with
 * a localized effect name, using either a localized format chosen by modifier type or the form
 * 'amount name'. The binary and raise-event overloads return fixed English text.
 */
using UnityEngine;

using Candlelight;
using Candlelight.UI;
using Lansatia;

namespace Lansatia.Game.Stats
{
    public static class IEntityEffectUtilities
    {
        /// <summary>
        /// The first matching type wins, and a comparer of a different type becomes null through
        /// the as cast, so the amount is shown without colour.
        /// </summary>
        public static string GetDescriptionString(this IEntityEffect effect, IEntityEffect comparer = null, bool includePlus = false)
        {
            EntityEffectFluid effectFluid = effect as EntityEffectFluid;
            if (effectFluid != null)
                return effectFluid.GetDescriptionString(comparer as EntityEffectFluid, includePlus);

            EntityEffectFluidAddContinuous fluidAddCont = effect as EntityEffectFluidAddContinuous;
            if (fluidAddCont != null)
                return fluidAddCont.GetDescriptionString(comparer as EntityEffectFluidAddContinuous, includePlus);

            EntityEffectFluidBasic fluidBasic = effect as EntityEffectFluidBasic;
            if (fluidBasic != null)
                return fluidBasic.GetDescriptionString(comparer as EntityEffectFluidBasic, includePlus);

            EntityEffectFluidAddValue effectFluidAdd = effect as EntityEffectFluidAddValue;
            if (effectFluidAdd != null)
                return effectFluidAdd.GetDescriptionString(comparer as EntityEffectFluidAddValue, includePlus);

            EntityEffectFluidAddContinuousByReferenceCurve fluidRef = effect as EntityEffectFluidAddContinuousByReferenceCurve;
            if (fluidRef != null)
                return fluidRef.GetDescriptionString(comparer as EntityEffectFluidAddContinuousByReferenceCurve, includePlus);

            EntityEffectAddBinaryEffect addBinary = effect as EntityEffectAddBinaryEffect;
            if (addBinary != null)
                return addBinary.GetDescriptionString(comparer as EntityEffectAddBinaryEffect, includePlus);

            EntityEffectRemoveBinaryEffect removeBinary = effect as EntityEffectRemoveBinaryEffect;
            if (removeBinary != null)
                return removeBinary.GetDescriptionString(comparer as EntityEffectRemoveBinaryEffect, includePlus);
             
            EntityEffectRaiseEvent raiseEvent = effect as EntityEffectRaiseEvent;
            if (raiseEvent != null)
                return raiseEvent.GetDescriptionString(comparer as EntityEffectRaiseEvent, includePlus);

            // Reached for a null effect and for effect types that match none of the casts above.
            return string.Empty;
        }

        public static Color32 DefaultColor = new Color32(187, 187, 255, 255);
        /// <summary>
        /// An amount is tinted WorseColor when the comparer's amount is higher and BetterColor when
        /// it is lower; the colours are turned into rich-text colour tags with StringX.ToHexString.
        /// </summary>
        public static Color32 WorseColor = new Color32(219, 73, 61, 255);
        public static Color32 BetterColor = new Color32(82, 219, 61, 255);

        public static string GetDescriptionString(this EntityEffectFluidBasic effect, EntityEffectFluidBasic comparer, bool includePlus)
        {
            // Falls back to the effect type's name when it has no NameKey.
            string keyName = string.IsNullOrEmpty(effect.EffectType.NameKey) ? effect.EffectType.name : effect.EffectType.NameKey;
            // The translated name becomes argument {1} in every format below.
            string translated = LocalizationUtilities.TryTranslation(keyName);
            float Amount = effect.Amount;
            // Format sections are positive;negative;zero: with includePlus, 1.5 gives "+1.5" and 3
            // gives "+3"; without it, 0.5 gives ".5" because # does not force a leading zero, and
            // 0 gives "0".
            string amountString = Amount.ToString(includePlus ? "+#.##;-#.##;0" : "#.##;-#.##;0");
            // Example: an effect of 5 shows in WorseColor against a comparer of 8, in BetterColor
            // against 2, and untinted against 5.
            if (comparer != null)
            {
                // Only the comparer's Amount is compared; its modifier type plays no part.
                float compAmount = comparer.Amount;
                if (compAmount > Amount)
                {
                    amountString = string.Format("<color={0}>{1}</color>", StringX.ToHexString(WorseColor), amountString);
                }
                else if (compAmount < Amount)
                {
                    amountString = string.Format("<color={0}>{1}</color>", StringX.ToHexString(BetterColor), amountString);
                }
            }
            string localizedValue;
            // Each localized format receives the amount as {0} and the translated name as {1};
            // AddValueWithMods and Continuous share the Default format.
            switch (effect.ModifierType)
            {
                case EEntityEffectFluidModifierType.AddValuePure:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Add Value Pure");
                    return string.Format(localizedValue, amountString, translated);

                case EEntityEffectFluidModifierType.AddValueWithMods:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Default");
                    return string.Format(localizedValue, amountString, translated);

                case EEntityEffectFluidModifierType.Continuous:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Default");
                    return string.Format(localizedValue, amountString, translated);

                case EEntityEffectFluidModifierType.Equalibrium:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Equalibrium");
                    return string.Format(localizedValue, amountString, translated);

                case EEntityEffectFluidModifierType.ImpactMultiplier:
                    // Uses the absolute percentage instead of amountString, so the comparer tint
                    // does not apply here: -0.25 gives "25" and 0.05 gives "05", because "00" pads
                    // to two digits.
                    string biDirectionalImpactAmount = Mathf.Abs(effect.Amount * 100f).ToString("00");
                    if (effect.Amount < 0f)
                        localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Impact Multiplier Debuff");
                    else
                        localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Impact Multiplier Buff");
                    // Buff or Debuff is chosen from the sign of Amount, because the printed number
                    // carries no sign.
                    return string.Format(localizedValue, biDirectionalImpactAmount, translated);

                case EEntityEffectFluidModifierType.ImpactOffset:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Impact Offset");
                    return string.Format(localizedValue, amountString, translated);

                case EEntityEffectFluidModifierType.SetValuePure:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Set Value Pure");
                    return string.Format(localizedValue, amountString, translated);
            }
            // Reached when ModifierType matches none of the listed cases.
            return string.Empty;
        }

        public static string GetDescriptionString(this EntityEffectFluidAddValue effect, EntityEffectFluidAddValue comparer, bool includePlus)
        {
            // Amount formatting and comparer tint follow the same rules as the fluid-basic
            // overload.
            var Amount = effect.Amount;
            string amountString = Amount.ToString(includePlus ? "+#.##;-#.##;0" : "#.##;-#.##;0");
            if (comparer != null)
            {
                // Raw amounts are compared before formatting, so 1.001 against a comparer of 1.004
                // is tinted even though both print as "1".
                float compAmount = comparer.Amount;
                if (compAmount > Amount)
                {
                    amountString = string.Format("<color={0}>{1}</color>", StringX.ToHexString(WorseColor), amountString);
                }
                else if (compAmount < Amount)
                {
                    amountString = string.Format("<color={0}>{1}</color>", StringX.ToHexString(BetterColor), amountString);
                }
            }

            // With ShowAsPercentage and includePlus, an amount of 0.5 reads "+.5%" followed by the
            // translated name; otherwise the amount and name are separated by a single space.
            string keyName = string.IsNullOrEmpty(effect.Effect.NameKey) ? effect.Effect.name : effect.Effect.NameKey;
            if (effect.Effect.ShowAsPercentage)
                return string.Format("{0}% {1}", amountString, LocalizationUtilities.TryTranslation(keyName));

            return string.Format("{0} {1}", amountString, LocalizationUtilities.TryTranslation(keyName));
        }

        public static string GetDescriptionString(this EntityEffectFluidAddContinuous effect, EntityEffectFluidAddContinuous comparer, bool includePlus)
        {
            // Output matches the add-value overload; only the effect type differs.
            var Amount = effect.Amount;
            string amountString = Amount.ToString(includePlus ? "+#.##;-#.##;0" : "#.##;-#.##;0");
            if (comparer != null)
            {
                float compAmount = comparer.Amount;
                if (compAmount > Amount)
                {
                    amountString = string.Format("<color={0}>{1}</color>", StringX.ToHexString(WorseColor), amountString);
                }
                else if (compAmount < Amount)
                {
                    amountString = string.Format("<color={0}>{1}</color>", StringX.ToHexString(BetterColor), amountString);
                }
            }

            // The name key falls back to the effect's name when NameKey is empty.
            string keyName = string.IsNullOrEmpty(effect.Effect.NameKey) ? effect.Effect.name : effect.Effect.NameKey;
            if (effect.Effect.ShowAsPercentage)
                return string.Format("{0}% {1}", amountString, LocalizationUtilities.TryTranslation(keyName));

            return string.Format("{0} {1}", amountString, LocalizationUtilities.TryTranslation(keyName));
        }

        public static string GetDescriptionString(this EntityEffectRemoveBinaryEffect effect, EntityEffectRemoveBinaryEffect comparer, bool includePlus)
        {
            // Fixed English text that is not translated; comparer and includePlus are ignored, as
            // in the other binary and raise-event overloads.
            return "Removes " + effect.Effect.LocalizedName;
        }

        public static string GetDescriptionString(this EntityEffectRaiseEvent effect, EntityEffectRaiseEvent comparer, bool includePlus)
        {
            // Returns the same text for every raise-event effect.
            return "Triggers an event";
        }

        public static string GetDescriptionString(this EntityEffectAddBinaryEffect effect, EntityEffectAddBinaryEffect comparer, bool includePlus)
        {
            // The effect's LocalizedName is inserted as it is, without going through
            // TryTranslation.
            return string.Format("Adds {0} Effect", effect.Effect.LocalizedName);
        }

        public static string GetDescriptionString(this EntityEffectFluid effect, EntityEffectFluid comparer, bool includePlus)
        {
            // Unlike the fluid-basic overload, NameKey is translated with no fallback to the
            // effect type's name.
            string keyName = effect.EffectType.NameKey;
            string translated = LocalizationUtilities.TryTranslation(keyName);
            float Amount = effect.Amount;
            // Without includePlus, -2 prints as "-2" and 2 as "2"; the negative section always
            // supplies the minus sign.
            string amountString = Amount.ToString(includePlus ? "+#.##;-#.##;0" : "#.##;-#.##;0");
            if (comparer != null)
            {
                float compAmount = comparer.Amount;
                if (compAmount > Amount)
                {
                    amountString = string.Format("<color={0}>{1}</color>", StringX.ToHexString(WorseColor), amountString);
                }
                else if (compAmount < Amount)
                {
                    amountString = string.Format("<color={0}>{1}</color>", StringX.ToHexString(BetterColor), amountString);
                }
            }
            string localizedValue;
            // Same modifier-type mapping as the fluid-basic overload, including the untinted
            // percentage for ImpactMultiplier.
            switch (effect.ModifierType)
            {
                case EEntityEffectFluidModifierType.AddValuePure:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Add Value Pure");
                    return string.Format(localizedValue, amountString, translated);

                case EEntityEffectFluidModifierType.AddValueWithMods:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Default");
                    return string.Format(localizedValue, amountString, translated);

                case EEntityEffectFluidModifierType.Continuous:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Default");
                    return string.Format(localizedValue, amountString, translated);

                case EEntityEffectFluidModifierType.Equalibrium:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Equalibrium");
                    return string.Format(localizedValue, amountString, translated);

                case EEntityEffectFluidModifierType.ImpactMultiplier:
                    // An amount of 1.5 gives "150"; percentages of 100 or more are not cut to two
                    // digits.
                    string biDirectionalImpactAmount = Mathf.Abs(effect.Amount * 100f).ToString("00");
                    if (effect.Amount < 0f)
                        localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Impact Multiplier Debuff");
                    else
                        localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Impact Multiplier Buff");
                    return string.Format(localizedValue, biDirectionalImpactAmount, translated);

                case EEntityEffectFluidModifierType.ImpactOffset:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Impact Offset");
                    return string.Format(localizedValue, amountString, translated);

                case EEntityEffectFluidModifierType.SetValuePure:
                    localizedValue = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Set Value Pure");
                    return string.Format(localizedValue, amountString, translated);
            }
            // Reached when ModifierType matches none of the listed cases.
            return string.Empty;
        }

        public static string GetDescriptionString(this EntityEffectFluidAddContinuousByReferenceCurve effect, EntityEffectFluidAddContinuousByReferenceCurve comparer, bool includePlus)
        {
            string keyName = string.IsNullOrEmpty(effect.Effect.NameKey) ? effect.Effect.name : effect.Effect.NameKey;
            // The amount comes from GetAmount() on both this effect and the comparer rather than
            // from a stored Amount field.
            var Amount = effect.GetAmount();
            string amountString = Amount.ToString(includePlus ? "+#.##;-#.##;0" : "#.##;-#.##;0");
            if (comparer != null)
            {
                // Both amounts are fetched on each call, so the tint reflects the current
                // GetAmount results.
                float compAmount = comparer.GetAmount();
                if (compAmount > Amount)
                {
                    amountString = string.Format("<color={0}>{1}</color>", StringX.ToHexString(WorseColor), amountString);
                }
                else if (compAmount < Amount)
                {
                    amountString = string.Format("<color={0}>{1}</color>", StringX.ToHexString(BetterColor), amountString);
                }
            }
            // The percentage and plain outputs match the add-value overload.
            if (effect.Effect.ShowAsPercentage)
                return string.Format("{0}% {1}", amountString, LocalizationUtilities.TryTranslation(keyName));

            return string.Format("{0} {1}", amountString, LocalizationUtilities.TryTranslation(keyName));
        }
        
    }
}

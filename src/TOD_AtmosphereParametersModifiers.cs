/*
 * Six float skybox modifiers, one per atmosphere parameter; each Apply adds its weight to this
 * modifier's entry in the matching dictionary of a TOD_AtmosphereParametersStack, where that
 * parameter's getter later turns the summed weight into an Add or Multiply adjustment. The six
 * Apply methods are otherwise identical; only the target dictionary differs.
 */
using ParadoxNotion.Design;

[SDKScriptAttribute(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
[Name("Skybox Modifiers/TOD_AtmosphereParameters/RayleighMultiplierModifier")]
public class TOD_AtmosphereParametersRayleighMultiplierModifier : SkyboxModifier<float>
{
    public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
    {
        // Any other stack type is ignored, so these modifiers only affect a
        // TOD_AtmosphereParametersStack.
        if (!(stackBase is TOD_AtmosphereParametersStack stack)) return;
        // Repeated calls accumulate until the stack is cleared: weights 0.3 then 0.5 leave 0.8 for
        // this modifier.
        if (stack.RayleighMultiplierModifiers.ContainsKey(this))
        {
            stack.RayleighMultiplierModifiers[this] += weight;
        }
        else
        {
            // The first call for this modifier creates its entry.
            stack.RayleighMultiplierModifiers[this] = weight;
        }
    }
}

/// <summary>
/// Feeds MieMultiplierModifiers, read by the stack's MieMultiplier getter.
/// </summary>
[Name("Skybox Modifiers/TOD_AtmosphereParameters/MieMultiplierModifier")]
[SDKScriptAttribute(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_AtmosphereParametersMieMultiplierModifier : SkyboxModifier<float>
{
    public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
    {
        // Same type check and accumulation as the Rayleigh modifier.
        if (!(stackBase is TOD_AtmosphereParametersStack stack)) return;
        if (stack.MieMultiplierModifiers.ContainsKey(this))
        {
            stack.MieMultiplierModifiers[this] += weight;
        }
        else
        {
            stack.MieMultiplierModifiers[this] = weight;
        }
    }
}

/// <summary>
/// Feeds BrightnessModifiers; the Brightness getter clamps only below 0.
/// </summary>
[SDKScriptAttribute(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
[Name("Skybox Modifiers/TOD_AtmosphereParameters/BrightnessModifier")]
public class TOD_AtmosphereParametersBrightnessModifier : SkyboxModifier<float>
{
    public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
    {
        if (!(stackBase is TOD_AtmosphereParametersStack stack)) return;
        if (stack.BrightnessModifiers.ContainsKey(this))
        {
            stack.BrightnessModifiers[this] += weight;
        }
        else
        {
            stack.BrightnessModifiers[this] = weight;
        }
    }
}

/// <summary>
/// Feeds ContrastModifiers, read by the Contrast getter.
/// </summary>
[Name("Skybox Modifiers/TOD_AtmosphereParameters/ContrastModifier")]
[SDKScriptAttribute(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_AtmosphereParametersContrastModifier : SkyboxModifier<float>
{
    public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
    {
        if (!(stackBase is TOD_AtmosphereParametersStack stack)) return;
        if (stack.ContrastModifiers.ContainsKey(this))
        {
            stack.ContrastModifiers[this] += weight;
        }
        else
        {
            stack.ContrastModifiers[this] = weight;
        }
    }
}

/// <summary>
/// Feeds DirectionalityModifiers; the Directionality getter clamps its result to [0, 1].
/// </summary>
[SDKScriptAttribute(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
[Name("Skybox Modifiers/TOD_AtmosphereParameters/DirectionalityModifier")]
public class TOD_AtmosphereParametersDirectionalityModifier : SkyboxModifier<float>
{
    public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
    {
        if (!(stackBase is TOD_AtmosphereParametersStack stack)) return;
        if (stack.DirectionalityModifiers.ContainsKey(this))
        {
            stack.DirectionalityModifiers[this] += weight;
        }
        else
        {
            stack.DirectionalityModifiers[this] = weight;
        }
    }
}

/// <summary>
/// Feeds FogginessModifiers; like Directionality, the Fogginess getter clamps to [0, 1].
/// </summary>
[Name("Skybox Modifiers/TOD_AtmosphereParameters/FogginessModifier")]
[SDKScriptAttribute(Full = false, InheritOveride = "SkyboxModifier<System.Single>")]
public class TOD_AtmosphereParametersFogginessModifier : SkyboxModifier<float>
{
    public override void Apply<T>(SkyboxStackBase<T> stackBase, float weight)
    {
        if (!(stackBase is TOD_AtmosphereParametersStack stack)) return;
        // Weights are summed here without a bound; the stack's Mathf.Lerp caps their effect for
        // Multiply modifiers but not for Add ones.
        if (stack.FogginessModifiers.ContainsKey(this))
        {
            stack.FogginessModifiers[this] += weight;
        }
        else
        {
            stack.FogginessModifiers[this] = weight;
        }
    }
}

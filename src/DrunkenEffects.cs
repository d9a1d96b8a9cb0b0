/*
 * Registers the DrunkenEffects post-process effect, drawn after the stack by
 * DrunkenEffectsRenderer; it has no settings of its own.
 */
using System;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(DrunkenEffectsRenderer), PostProcessEvent.AfterStack, "Postal/DrunkenEffects", true)]
public sealed class DrunkenEffects : PostProcessEffectSettings
{
}

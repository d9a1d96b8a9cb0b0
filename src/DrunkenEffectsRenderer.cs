/*
 * Draws the Postal/DrunkenEffects shader over the whole frame, passing TTDrunk.HowDrunk() in as
 * uDrunkenness each time the effect renders.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

public sealed class DrunkenEffectsRenderer : PostProcessEffectRenderer<DrunkenEffects>
{
	public override void Render(PostProcessRenderContext context)
	{
		var sheet = context.propertySheets.Get(Shader.Find("Postal/DrunkenEffects"));
    	sheet.properties.SetFloat("uDrunkenness", TTDrunk.HowDrunk()); 
    	RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
	}
}

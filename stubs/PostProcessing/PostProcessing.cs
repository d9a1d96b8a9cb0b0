// Stand-in for Unity's post-processing stack v2 (UnityEngine.Rendering.PostProcessing): volumes with
// profiles of effect settings, and a layer on the camera that runs each active effect's renderer
// every frame. Nothing is drawn: the property sheets keep what the renderers set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
    }
}

namespace UnityEngine.Rendering
{
    public class CommandBuffer { }

    public struct RenderTargetIdentifier { }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent { BeforeTransparent, BeforeStack, AfterStack }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        /// <summary>
        /// Only the renderer type is kept, while the stack also keeps the event, menu item and
        /// scene-view flag and uses the event to order effects.
        /// </summary>
        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
        }
    }

    public class ParameterOverride<T>
    {
        public T value;
    }
    public sealed class FloatParameter : ParameterOverride<float> { }
    public sealed class Vector4Parameter : ParameterOverride<Vector4> { }

    public class PostProcessEffectSettings : ScriptableObject { }

    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter threshold = new FloatParameter { value = 1f };
    }

    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public Vector4Parameter gamma = new Vector4Parameter { value = new Vector4(1f, 1f, 1f, 0f) };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            var s = CreateInstance<T>();
            settings.Add(s);
            return s;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        /// <summary>
        /// Reading profile gives the shared profile itself in this stub, while in the stack the
        /// first read makes an instance copy, so that changes stay off the shared asset.
        /// </summary>
        public PostProcessProfile profile { get => sharedProfile; set => sharedProfile = value; }
    }

    public sealed class PropertySheet
    {
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
        public Shader shader { get; internal set; }
    }

    public sealed class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();
        public PropertySheet Get(Shader shader)
        {
            if (shader == null) throw new ArgumentException("Invalid shader (null)");
            if (!sheets.TryGetValue(shader, out var sheet)) sheets[shader] = sheet = new PropertySheet { shader = shader };
            return sheet;
        }
        // Host-readable: every sheet handed out so far.
        public IEnumerable<PropertySheet> All => sheets.Values;
    }

    public sealed class PostProcessRenderContext
    {
        public PropertySheetFactory propertySheets { get; } = new PropertySheetFactory();
        public CommandBuffer command { get; } = new CommandBuffer();
        public RenderTargetIdentifier source { get; }
        public RenderTargetIdentifier destination { get; }
    }

    public abstract class PostProcessEffectRenderer
    {
        internal abstract void SetSettings(PostProcessEffectSettings s);
        public abstract void Render(PostProcessRenderContext context);
    }

    public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }
        internal override void SetSettings(PostProcessEffectSettings s) => settings = (T)s;
    }

    public static class RuntimeUtilities
    {
        /// <summary>
        /// Does nothing in this stub, while in the stack it records a fullscreen draw with the
        /// sheet's shader and pass into the command buffer.
        /// </summary>
        public static void BlitFullscreenTriangle(CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass)
        {
        }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
        public Antialiasing antialiasingMode = Antialiasing.None;
        readonly Dictionary<PostProcessEffectSettings, PostProcessEffectRenderer> renderers = new Dictionary<PostProcessEffectSettings, PostProcessEffectRenderer>();
        // The context the effects render with; its property sheets show what they set.
        public PostProcessRenderContext context { get; } = new PostProcessRenderContext();

        // Each frame's render step: every enabled layer on an enabled camera runs the effects of the
        // active volumes' profiles.
        internal static void RenderAll()
        {
            var volumes = Engine.Components<PostProcessVolume>();
            foreach (var layer in Engine.Components<PostProcessLayer>())
            {
                var cam = layer.GetComponent<Camera>();
                if (!layer.isActiveAndEnabled || cam == null || !cam.enabled) continue;
                // Every active volume runs on every layer here, with no volume layer mask, no
                // global or trigger-bounds test, no weight or blending and no per-effect enabled
                // flag, all of which the stack applies.
                foreach (var volume in volumes)
                {
                    if (!volume.isActiveAndEnabled || volume.profile == null) continue;
                    foreach (var s in volume.profile.settings.ToArray())
                    {
                        var attr = s.GetType().GetCustomAttribute<PostProcessAttribute>();
                        if (attr == null) continue;
                        if (!layer.renderers.TryGetValue(s, out var r))
                        {
                            layer.renderers[s] = r = (PostProcessEffectRenderer)Activator.CreateInstance(attr.renderer);
                            r.SetSettings(s);
                        }
                        try { r.Render(layer.context); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
                }
            }
        }
    }
}

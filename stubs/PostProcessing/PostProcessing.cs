// Stand-in for the post-processing package (the package is not in the repository): a profile
// asset holding effect settings, found by type with TryGetSettings. Nothing is rendered; the
// settings only hold their values.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing {

    [Serializable]
    public class ParameterOverride<T> {
        public T value;

        public static implicit operator T(ParameterOverride<T> prop) { return prop.value; }
    }

    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool> { }

    /// <summary>One effect's settings in a profile; active switches the effect on or off.</summary>
    public class PostProcessEffectSettings : ScriptableObject {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = true };
    }

    public sealed class Bloom : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : ScriptableObject {

        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings {
            if(HasSettings<T>()) throw new InvalidOperationException("Effect already exists in the stack");
            T effect = ScriptableObject.CreateInstance<T>();
            effect.name = typeof(T).Name;
            settings.Add(effect);
            return effect;
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings {
            T found;
            return TryGetSettings(out found);
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings {
            foreach(PostProcessEffectSettings effect in settings) {
                var match = effect as T;
                if(match != null) {
                    outSetting = match;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }
    }
}

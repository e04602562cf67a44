// Stand-in for the Unity engine: Animator (keeps the parameters it is given, plays nothing) and ParticleSystem (play state only).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Parameters live outside the component so a clone starts with none, as in Unity.
        static ConditionalWeakTable<Animator, Dictionary<string, float>> s_Params = new ConditionalWeakTable<Animator, Dictionary<string, float>>();

        Dictionary<string, float> Params { get { return s_Params.GetValue(this, a => new Dictionary<string, float>()); } }

        float Get(string name) { float v; Params.TryGetValue(name, out v); return v; }

        public void SetBool(string name, bool value) { Params[name] = value ? 1f : 0f; }
        public bool GetBool(string name) { return Get(name) != 0f; }
        public void SetFloat(string name, float value) { Params[name] = value; }

        public void Play(string stateName, int layer, float normalizedTime) { }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public bool IsAlive() { return isPlaying; }
    }
}

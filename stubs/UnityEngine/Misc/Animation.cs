// Stand-in for the Unity engine (UnityEngine): Animator and ParticleSystem (hold their parameters; nothing animates or draws).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool isInitialized => true;
        public void SetBool(string name, bool value) => m_Params[name] = value;
        public bool GetBool(string name) => m_Params.TryGetValue(name, out object v) && v is bool b && b;
        public void SetFloat(string name, float value) => m_Params[name] = value;
        public float GetFloat(string name) => m_Params.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => m_Params[name] = value;
        public int GetInteger(string name) => m_Params.TryGetValue(name, out object v) && v is int i ? i : 0;
        public void SetTrigger(string name) => m_Params[name] = true;
        public void ResetTrigger(string name) => m_Params.Remove(name);
        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => m_Params["state:" + layer] = stateName;
        public void Rebind() => m_Params.Clear();
        public void Update(float deltaTime) { }
        public static int StringToHash(string name) => name?.GetHashCode() ?? 0;
    }

    public sealed class ParticleSystem : Component
    {
        internal float m_Duration = 5f;
        internal MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartDelay = 0f, m_StartSize = 1f;
        internal bool m_Loop = true;
        internal Color m_StartColor = Color.white;
        bool m_Playing;
        float m_PlayStart;

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constant; constantMax = constant; mode = ParticleSystemCurveMode.Constant; }
            public MinMaxCurve(float min, float max) : this() { constant = max; constantMin = min; constantMax = max; mode = ParticleSystemCurveMode.TwoConstants; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // Changes through the module change the particle system, as in Unity.
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
            public MinMaxCurve startDelay { get => m_System.m_StartDelay; set => m_System.m_StartDelay = value; }
            public MinMaxCurve startSize { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
            public Color startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
        }

        public MainModule main => new MainModule(this);
        public bool isPlaying => m_Playing && (m_Loop || Time.time - m_PlayStart < m_StartDelay.constant + m_Duration + m_StartLifetime.constant);
        public bool isStopped => !isPlaying;
        public bool isPaused => false;
        public int particleCount => 0;
        public float time => m_Playing ? Time.time - m_PlayStart : 0f;
        public void Play() => Play(true);
        public void Play(bool withChildren) { m_Playing = true; m_PlayStart = Time.time; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => m_Playing = false;
        public void Pause() => m_Playing = false;
        public void Clear() { }
        public void Emit(int count) { }
        public bool IsAlive() => isPlaying;
    }

    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
}

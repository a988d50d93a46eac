// Stand-in for the Unity engine (UnityEngine): Animator and ParticleSystem (hold their parameters; nothing animates or draws).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        /// <summary>
        /// Always true here; in Unity it stays false until the Animator has been initialized with a
        /// controller.
        /// </summary>
        public bool isInitialized => true;
        public void SetFloat(string name, float value) => m_Params[name] = value;
    }

    public sealed class ParticleSystem : Component
    {
        internal float m_Duration = 5f;
        internal MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartDelay = 0f;
        bool m_Playing;
        float m_PlayStart;

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constant; constantMax = constant; mode = ParticleSystemCurveMode.Constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // Changes through the module change the particle system, as in Unity.
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
            public MinMaxCurve startDelay { get => m_System.m_StartDelay; set => m_System.m_StartDelay = value; }
        }

        public MainModule main => new MainModule(this);
        public void Play() => Play(true);
        /// <summary>
        /// withChildren is ignored, so only this system is marked as playing; Unity also plays the
        /// child particle systems.
        /// </summary>
        public void Play(bool withChildren) { m_Playing = true; m_PlayStart = Time.time; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => m_Playing = false;
    }

    public enum ParticleSystemCurveMode { Constant = 0 }
}

// Stand-in for UnityEngine.ParticleSystem: the modules are views, as in Unity, whose setters keep
// their values on the system; Play/Stop/Clear keep the play state. No particles are simulated.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, whose curves and gradients also have random-between and curve modes, this stub
    /// keeps only one constant value for a curve and one colour for a gradient.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        [Serializable]
        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public Burst(float time, float count) { this.time = time; this.count = count; }
        }

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public float startLifetimeMultiplier { get => s.startLifetime.constant; set => s.startLifetime.constant = value; }
            public float startSizeMultiplier { get => s.startSize.constant; set => s.startSize.constant = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => s.rateOverTime.constant; set => s.rateOverTime.constant = value; }

            public void SetBurst(int index, Burst burst)
            {
                if (index >= s.bursts.Length) Array.Resize(ref s.bursts, index + 1);
                s.bursts[index] = burst;
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public Vector3 position { get => s.shapePosition; set => s.shapePosition = value; }
            public Vector3 scale { get => s.shapeScale; set => s.shapeScale = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal VelocityOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public ParticleSystemSimulationSpace space { get => s.velocitySpace; set => s.velocitySpace = value; }
            public MinMaxCurve x { get => s.velocityX; set => s.velocityX = value; }
            public MinMaxCurve y { get => s.velocityY; set => s.velocityY = value; }
            public MinMaxCurve z { get => s.velocityZ; set => s.velocityZ = value; }
        }

        MinMaxGradient startColor = new MinMaxGradient(Color.white);
        MinMaxCurve startLifetime = 5f, startSize = 1f, rateOverTime = 10f, velocityX, velocityY, velocityZ;
        int maxParticles = 1000;
        Burst[] bursts = new Burst[0];
        Vector3 shapePosition, shapeScale = Vector3.one;
        ParticleSystemSimulationSpace velocitySpace;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var s in Systems(withChildren)) s.isPlaying = true;
        }

        /// <summary>
        /// The stopBehavior argument is ignored, so both behaviours only clear isPlaying; in Unity,
        /// StopEmittingAndClear also removes the particles that are still alive.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var s in Systems(withChildren)) s.isPlaying = false;
        }

        /// <summary>
        /// This does nothing here, while Unity's Clear removes every live particle.
        /// </summary>
        public void Clear(bool withChildren = true) { }

        /// <summary>
        /// This does nothing here, while Unity fires the sub-emitter at that index.
        /// </summary>
        public void TriggerSubEmitter(int subEmitterIndex) { }
    }
}

/*
 * Stand-in for the Unity engine (UnityEngine.dll), written for this project's host: particle
 * systems that count the particles they emit while playing, on scaled or unscaled time.
 */
using System;

namespace UnityEngine
{
    /// <summary>
    /// Particle systems here track only a count that grows at a fixed twenty a second while playing
    /// with emission on, capped at a thousand; unlike Unity, no particle ever ages out, so the
    /// count never falls without Stop or Clear.
    /// </summary>
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting,
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Every system emits this many particles a second while playing, up to the maximum.
        /// </summary>
        private const float Rate = 20f;
        private const float MaximumParticles = 1000f;
        private bool unscaled;
        private bool emitting = true;
        private bool playing = true;
        private bool paused;
        private float count;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public int particleCount => (int)count;
        public bool isPlaying => playing && !paused;
        public bool isPaused => paused;

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Family(withChildren))
            {
                system.playing = true;
                system.paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem system in Family(withChildren)) system.paused = true;
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Family(withChildren))
            {
                system.playing = false;
                system.paused = false;
                // StopEmitting freezes the count here, while in Unity the remaining particles live
                // out their lifetimes.
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) system.count = 0f;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem system in Family(withChildren)) system.count = 0f;
        }

        /// <summary>
        /// Runs the system forward by t seconds at once and leaves it paused, as Unity does.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem system in Family(withChildren))
            {
                if (restart) system.count = 0f;
                system.Emit(t);
                system.playing = true;
                system.paused = true;
            }
        }

        internal void Tick()
        {
            if (isPlaying) Emit(unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        private void Emit(float seconds)
        {
            if (emitting) count = Math.Min(MaximumParticles, count + Rate * seconds);
        }

        private ParticleSystem[] Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool useUnscaledTime
            {
                get { return system.unscaled; }
                set { system.unscaled = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emitting; }
                set { system.emitting = value; }
            }
        }
    }
}

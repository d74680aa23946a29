// Stand-in for the Unity engine's particle types: ParticleSystem (a particle buffer, nothing is simulated), legacy ParticleEmitter and ParticleAnimator.
using System;

namespace UnityEngine {
    public class ParticleSystem : Component {
        public struct Particle {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }

        Particle[] m_Particles = new Particle[0];

        /// Copies the live particles into the array; returns how many were copied.
        public int GetParticles(Particle[] particles) {
            int count = Math.Min(particles.Length, m_Particles.Length);
            Array.Copy(m_Particles, particles, count);
            return count;
        }

        /// Replaces the live particles with the first size entries of the array.
        public void SetParticles(Particle[] particles, int size) {
            size = Math.Max(0, Math.Min(size, particles.Length));
            m_Particles = new Particle[size];
            Array.Copy(particles, m_Particles, size);
        }
    }

    public class ParticleEmitter : Component {
    }

    public class ParticleAnimator : Component {
        Color[] m_ColorAnimation = { Color.white, Color.white, Color.white, Color.white, Color.white };

        /// The five colours a particle passes through over its life.
        public Color[] colorAnimation {
            get { return (Color[])m_ColorAnimation.Clone(); }
            set { m_ColorAnimation = (Color[])value.Clone(); }
        }
    }
}

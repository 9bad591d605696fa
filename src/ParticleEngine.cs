/*
 * Spawns bursts of particles at a point and steps, prunes and draws them each frame. Create stores
 * the emitter location, speed, lifetime and color in shared fields and then builds count particles
 * through GenerateNewParticle, which reads those fields. A later burst therefore changes the
 * settings for new particles only, while existing particles keep their own values. Update advances
 * each particle against the block list and drops those whose TTL has run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Build_N_Bump
{
    public class ParticleEngine
    {
        private Random random;
        public Vector2 EmitterLocation { get; set; }
        public List<Particle> particles;
        private List<Texture2D> textures;
        private Color Color;
        private float speed;
        private int life;

        public ParticleEngine(List<Texture2D> textures)
        {
            this.textures = textures;
            this.particles = new List<Particle>();
            this.random = new Random();
        }

        public void Create(Vector2 location, int count, float velocity, int lifetime, Color color)
        {
            this.EmitterLocation = location;
            this.speed = velocity;
            this.life = lifetime;
            this.Color = color;
            for (int i = 0; i < count; i++)
                particles.Add(GenerateNewParticle());
        }

        public void Update(List<Block> blocks)
        {
            // The index is decremented after RemoveAt so that the particle shifted into the freed
            // slot is not skipped.
            for (int particle = 0; particle < particles.Count; particle++)
            {
                particles[particle].Update(blocks);
                if (particles[particle].TTL <= 0)
                {
                    particles.RemoveAt(particle);
                    particle--;
                }

            }
        }

        private Particle GenerateNewParticle()
        {
            // Picks one texture at random, so the texture list must not be empty.
            Texture2D texture = textures[random.Next(textures.Count)];
            Vector2 position = EmitterLocation;
            // Each component is uniform in [-speed, speed). For example, speed 4 gives x and y
            // each in [-4, 4).
            Vector2 velocity = new Vector2(speed * (float)(random.NextDouble() * 2 - 1), speed * (float)(random.NextDouble() * 2 - 1));
            float angle = 0;
            float angularVelocity = 0.1f * (float)(random.NextDouble() * 2 - 1);
            // The scale is uniform in [0, 1).
            float size = (float)random.NextDouble();
            // Next(40) adds 0 to 39 frames, so with life 30 the TTL falls in 30..69.
            int ttl = life + random.Next(40);

            return new Particle(texture, position, velocity, angle, angularVelocity, size, ttl, Color);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            for (int index = 0; index < particles.Count; index++)
            {
                particles[index].Draw(spriteBatch);
            }
        }

    }
}

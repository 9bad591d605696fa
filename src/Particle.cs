/*
 * Particle is a falling sprite that bounces off blocks, spins, shrinks and fades. Update applies
 * gravity and tests collisions against every block, then moves it and ages it. Update also fills
 * in the source rectangle and rotation origin that Draw reads, so Update must run before the first
 * Draw. Size does two jobs: it is a pixel extent in collision tests and the scale factor when
 * drawing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Build_N_Bump
{
    public class Particle
    {
        public int opacity;

        public Rectangle sourceRectangle;

        public Vector2 origin;

        public Rectangle hitBox;

        public Texture2D Texture { get; set; }

        public Vector2 Position { get; set; }

        public Vector2 Velocity { get; set; }

        public float Angle { get; set; }

        public float AngularVelocity { get; set; }

        public Color Color { get; set; }

        public float Size { get; set; }

        public int TTL { get; set; }

        public Particle(Texture2D texture, Vector2 position,
          Vector2 velocity, float angle, float angularVelocity,
          float size, int ttl, Color color)
        {
            Texture = texture;
            Position = position;
            Velocity = velocity;
            Angle = angle;
            AngularVelocity = angularVelocity;
            Size = size;
            TTL = ttl;
            Color = color;

            // Starts fully opaque and drops by 2 each Update.
            opacity = 255;
        }

        public void Update(List<Block> blocks)
        {
            // Adds 0.08 of downward speed per Update; screen Y grows downward.
            Velocity = new Vector2(Velocity.X, Velocity.Y + 0.08f);

            for (int b = 0; b < blocks.Count; b++)
            {
                // Pads the particle by 5 pixels on every side as a coarse test. For example, Size
                // 4 at (100,50) gives the rectangle (95,45,14,14).
                hitBox = new Rectangle((int)(Position.X - 5), (int)(Position.Y - 5),
                    (int)(Size + 10), (int)(Size + 10));

                if (hitBox.Intersects(blocks[b].HitBox))
                {
                    // Checks whether the next step would put the particle's bottom edge inside the
                    // block's height while it overlaps the block horizontally.
                    if (Position.Y + Size + Velocity.Y > blocks[b].Position.Y

                        && Position.Y + Size + Velocity.Y < blocks[b].Position.Y + blocks[b].Height
                        
                        && Position.X + Size > blocks[b].Position.X
                        
                        && Position.X < blocks[b].Position.X + blocks[b].Width)
                    {
                        // On a platform, a particle more than 10 pixels below the top keeps its
                        // velocity and passes through. A spring launches it up at twice Size (Size
                        // 4 gives Y velocity -8). Any other case bounces it up at Size.
                        if (blocks[b].Type == "platform" && Position.Y + Size + Velocity.Y - blocks[b].Position.Y > 10) 
                            Velocity = Velocity;
                        else if (blocks[b].Type == "spring") 
                            Velocity = new Vector2(Velocity.X, -Size * 2);
                        else
                            Velocity = new Vector2(Velocity.X, -Size);
                    }

                    

                    // Only non-platform blocks push sideways: the next X step overlaps the block
                    // while the current vertical span overlaps it.
                    if (blocks[b].Type != "platform" && Position.X + Size + Velocity.X > blocks[b].Position.X 

                        && Position.X + Velocity.X < blocks[b].Position.X + blocks[b].Width
                       
                        && Position.Y + Size > blocks[b].Position.Y 
                        
                        && Position.Y < blocks[b].Position.Y + blocks[b].Height)
                    {
                        Velocity = new Vector2(-Size, Velocity.Y);
                    }

                    

                    if (blocks[b].Type != "platform" && Position.X + Velocity.X < blocks[b].Position.X + blocks[b].Width 

                        && Position.X + Size + Velocity.X > blocks[b].Position.X
                        
                        && Position.Y + Size > blocks[b].Position.Y 
                        
                        && Position.Y < blocks[b].Position.Y + blocks[b].Height)
                    {
                        // Tested with the X velocity that may have just been set to -Size above.
                        // If it still overlaps, the velocity flips to point right at the same
                        // speed.
                        Velocity = new Vector2(Math.Abs(Velocity.X), Velocity.Y);
                    }
                }
            }

            TTL -= 1;

            Position += Velocity;

            Angle += AngularVelocity;

            // Shrinks by about 0.8% per Update; for example, 10 becomes about 9.92.
            Size /= 1.008f;

            opacity -= 2;

            sourceRectangle = new Rectangle(0,0,
                Texture.Width, Texture.Height);

            // Integer halves of the texture size, so rotation pivots near the centre; a 15-pixel
            // width gives 7.
            origin = new Vector2(Texture.Width / 2, Texture.Height / 2);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Texture, Position, sourceRectangle,
                Color, Angle, origin, Size,
                SpriteEffects.None, 0f);
        }
    }
}

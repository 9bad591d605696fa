/*
 * Block is a static, textured rectangle with a type string. Initialize takes its size from the
 * texture and builds a fixed hit box at the given position. Spring swaps in a second texture for a
 * short burst. Draw counts that burst down once per call, so it lasts a set number of draws rather
 * than a set time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Build_N_Bump
{
    public class Block
    {
        public Texture2D Texture;

        public int Width;
        public int Height;

        public Vector2 Position;

        public Rectangle HitBox;

        public string Type;

        public Texture2D SpringTexture;
        public int Delay;

        public void Initialize(string type, Texture2D texture, Vector2 position)
        {
            Texture = texture;
            Width = texture.Width;
            Height = texture.Height;
            Type = type;
            
            Position = position;

            // Built once here, so changing Position later does not move the hit box.
            HitBox = new Rectangle((int)Position.X, (int)Position.Y, Width, Height);

            Delay = 0;
        }

        public void Spring(Texture2D texture)
        {
            SpringTexture = texture;

            // Lasts 8 Draw calls, because Draw lowers Delay each time it runs.
            Delay = 8;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (Delay > 0)
            {
                // Drawn 10 pixels higher than the resting position, so the block appears to pop up
                // while sprung.
                spriteBatch.Draw(SpringTexture, new Vector2(Position.X, Position.Y - 10), Color.White);
                Delay--;
            }
            else
                spriteBatch.Draw(Texture, Position, Color.White);
        }
    }
}

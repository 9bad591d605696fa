/*
 * Holds one robot's input, facing, motion and drawing state, driven either by a gamepad or by AI
 * logic. Preset or PresetAI configures the player, then Initialize loads the textures and resets
 * the physics. Update runs once per frame: it bumps Delay, lets the human or AI branch choose the
 * left or right sprite set and ramp Velocity, then derives AirTime and the bounce offsets that
 * Draw uses. Position, Jumping and the vertical velocities are read here but moved elsewhere, and
 * Die returns the player to GridPosition.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Build_N_Bump
{
    class Player
    {
        public GamePadState CurrentGamePadState;
        public GamePadState PreviousGamePadState;
        public PlayerIndex Index;
        public int RoboIndex;
        public bool Ready;
        public Texture2D Cursor;
        public Color Color;

        //Movement
        public Vector2 GridPosition;
        /// <summary>
        /// Frame counter raised on every Update. Die sets it to 0 and Initialize to 50, and Draw
        /// shows the cursor only once it passes 50.
        /// </summary>
        public int Delay;
        public Texture2D Sprite, SpriteLeft, SpriteRight, SpritePreview;
        public Texture2D FrontWheel, BackWheel, WheelLeft, WheelRight;
        public Texture2D Antenna, AntennaLeft, AntennaRight;
        public int Height, Width;
        public Vector2 Position;
        public Vector2 PreviousPosition;
        public bool Jumping;
        public int AirTime;
        /// <summary>
        /// Pixel offsets of 0 or 2 that make the body bob up and the wheels drop.
        /// </summary>
        public int Bounce1, Bounce2;
        /// <summary>
        /// Horizontal speed factor, ramped by 0.05 per frame and capped at 1.
        /// </summary>
        public float Velocity, VelocityUp, VelocityDown;

        //Robotic?
        public bool Robot;

        //AI
        public string Direction;
        public Player Following;

        public void Preset(PlayerIndex index, int robo, Color color)
        {
            Robot = false;
            Index = index;
            Color = color;
            RoboIndex = robo;
            Delay = 0;
            Ready = false;
        }

        public void PresetAI(Color color)
        {
            Robot = true;
            Color = color;
        }

        public void Initialize(Texture2D sprite1, Texture2D sprite2, Texture2D wheel1, Texture2D wheel2, Texture2D ant1, Texture2D ant2, Texture2D preview, Texture2D cursor)
        {
            Sprite = SpriteLeft = sprite1;
            SpriteRight = sprite2;
            FrontWheel = WheelLeft = wheel1;
            BackWheel = WheelRight = wheel2;
            Antenna = AntennaLeft = ant1;
            AntennaRight = ant2;
            SpritePreview = preview;
            Cursor = cursor;
            Height = sprite1.Height;
            Width = sprite1.Width;
            Position = Vector2.Zero;
            this.Velocity = 0.05f;
            this.VelocityUp = this.VelocityDown = 0;
            this.AirTime = this.Bounce2 = this.Bounce1 = 0;
            this.Delay = 50;
            // Starts airborne, so AirTime counts up and Bounce2 is 2 until landing code clears
            // Jumping.
            this.Jumping = true;
        }

        public void Update()
        {
            this.Delay++;

            if (Robot)
                UpdateAI();
            else
                UpdateHuman();
            //Physics

            if (Jumping)
                AirTime++;
            else
                AirTime = 0;

            // A human needs two consecutive held reads to reach 0.10, so the body bobs only after
            // that and only with no vertical velocity.
            if ((Velocity > .05f) && (VelocityUp <= 0) && (VelocityDown <= 0))
                Bounce1 = 2;
            else
                Bounce1 = 0;

            if (Jumping && VelocityDown <= 0)
                Bounce2 = 2;
            else
                Bounce2 = 0;

            // Saved last, so UpdateAI on the next frame compares the position moved elsewhere
            // against this one.
            PreviousPosition = Position;
        }

        public void UpdateHuman()
        {
            // The previous state is rotated before the new read, so the held checks below compare
            // consecutive frames.
            PreviousGamePadState = CurrentGamePadState;
            CurrentGamePadState = GamePad.GetState(Index);

            // Left is tested first, so it wins when both directions are pressed.
            if (Delay >= 0 && (CurrentGamePadState.ThumbSticks.Left.X < 0 || CurrentGamePadState.DPad.Left == ButtonState.Pressed))
            {
                Sprite = SpriteLeft;
                FrontWheel = WheelLeft;
                BackWheel = WheelRight;
                Antenna = AntennaLeft;
            }
            else if (Delay >= 0 && (CurrentGamePadState.ThumbSticks.Left.X > 0 || CurrentGamePadState.DPad.Right == ButtonState.Pressed))
            {
                Sprite = SpriteRight;
                FrontWheel = WheelRight;
                BackWheel = WheelLeft;
                Antenna = AntennaRight;
            }

            // Speed builds only while the same direction is held across two reads; a release or a
            // stick reversal resets it to 0.
            if ((PreviousGamePadState.ThumbSticks.Left.X > 0) && (CurrentGamePadState.ThumbSticks.Left.X > 0)
                || (PreviousGamePadState.ThumbSticks.Left.X < 0) && (CurrentGamePadState.ThumbSticks.Left.X < 0)
                || (PreviousGamePadState.DPad.Left == ButtonState.Pressed) && (CurrentGamePadState.DPad.Left == ButtonState.Pressed)
                || (PreviousGamePadState.DPad.Right == ButtonState.Pressed) && (CurrentGamePadState.DPad.Right == ButtonState.Pressed))
            {
                Velocity += .05f;
            }
            else
            {
                Velocity = 0;
            }

            // Roughly 20 held frames at 0.05 each reach the cap.
            if (Velocity > 1)
                Velocity = 1;
        }

        public void UpdateAI()
        {
            // The AI's facing follows its actual movement. Moving left since the last Update faces
            // left; otherwise, including standing still, it faces right.
            if (Position.X < PreviousPosition.X)
            {
                Sprite = SpriteLeft;
                FrontWheel = WheelLeft;
                BackWheel = WheelRight;
                Antenna = AntennaLeft;
            }
            else
            {
                Sprite = SpriteRight;
                FrontWheel = WheelRight;
                BackWheel = WheelLeft;
                Antenna = AntennaRight;
            }
            // The cap is checked before the increment, so Velocity can sit one step above 1 until
            // the next call sets it back.
            if (Velocity > 1)
                Velocity = 1;
            else
                Velocity += .05f;

        }

        public void Die()
        {
            this.Ready = false;
            this.Jumping = true;
            this.VelocityDown = this.VelocityUp = 0;
            // Resetting Delay hides the cursor again until 51 more updates have passed.
            this.Delay = 0;
            this.Position = GridPosition;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if ((!Ready && !Robot) && Delay > 50)
            {
                spriteBatch.Draw(Cursor, Position, Color);
            }
            else if (Ready)
            {
                // Drawn back to front so the front wheel overlaps the body. The wheels stay
                // untinted while the antenna and body take the player color, and the antenna sits
                // its own height above the body.
                spriteBatch.Draw(BackWheel, new Vector2(Position.X, Position.Y + Bounce2), Color.White);
                spriteBatch.Draw(Antenna, new Vector2(Position.X, Position.Y - Antenna.Height - Bounce1), Color);
                spriteBatch.Draw(Sprite, new Vector2(Position.X, Position.Y - Bounce1), Color);
                spriteBatch.Draw(FrontWheel, new Vector2(Position.X, Position.Y + Bounce2), Color.White);
            }
        }
    }
}

// Plays the real Game1 from a test. Every game runs on one thread for the whole test run (SDL is
// started once and never quit); the test's script drives it frame by frame, through SDL's
// virtual game controllers, while the game waits at the top of its Update.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Build_N_Bump.Tests
{
    public class PlayedGame : Game1
    {
        public const int A = 0, B = 1, Y = 3, Back = 4, Start = 6, LeftShoulder = 9, RightShoulder = 10,
            Up = 11, Down = 12, Left = 13, Right = 14;

        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);

        static readonly BlockingCollection<Action> gameThreadWork = new BlockingCollection<Action>();

        static PlayedGame()
        {
            new Thread(() => { foreach (var work in gameThreadWork.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();
        }

        readonly SemaphoreSlim toScript = new SemaphoreSlim(0), toGame = new SemaphoreSlim(0);
        readonly List<IntPtr> pads = new List<IntPtr>();
        int framesLeft;
        bool scriptDone;
        Exception error;

        public bool Ended { get; private set; }

        PlayedGame()
        {
            IsFixedTimeStep = false;
        }

        // Runs a new game with the given number of controllers plugged in, and the script on it.
        public static void Play(int controllers, Action<PlayedGame> script)
        {
            PlayedGame game = null;
            var created = new ManualResetEventSlim();
            gameThreadWork.Add(() =>
            {
                game = new PlayedGame();
                created.Set();
                try { game.Run(); }
                catch (Exception e) { game.error = e; }
                game.Ended = true;
                game.toScript.Release();
            });
            created.Wait();
            game.toScript.Wait();
            try
            {
                for (int i = 0; i < controllers; i++)
                    game.pads.Add(SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0)));
                game.Frames(3);
                script(game);
            }
            finally
            {
                for (int i = game.pads.Count - 1; i >= 0; i--) game.Unplug(i);
                if (!game.Ended)
                {
                    game.scriptDone = true;
                    game.toGame.Release();
                    game.toScript.Wait();
                }
            }
            if (game.error != null) throw new Exception("The game failed", game.error);
        }

        protected override void Update(GameTime gameTime)
        {
            if (framesLeft == 0)
            {
                toScript.Release();
                toGame.Wait();
            }
            if (scriptDone)
            {
                Exit();
                return;
            }
            framesLeft--;
            base.Update(gameTime);
        }

        // Lets the game run n frames, or until it ends by itself.
        public void Frames(int n)
        {
            if (Ended)
            {
                if (error != null) throw new Exception("The game failed", error);
                return;
            }
            framesLeft = n;
            toGame.Release();
            toScript.Wait();
        }

        public void Press(int pad, int button) { SDL_JoystickSetVirtualButton(pads[pad], button, 1); }
        public void Release(int pad, int button) { SDL_JoystickSetVirtualButton(pads[pad], button, 0); }
        public void Axis(int pad, int axis, short value) { SDL_JoystickSetVirtualAxis(pads[pad], axis, value); }

        public void Tap(int pad, int button)
        {
            Press(pad, button);
            Frames(3);
            Release(pad, button);
            Frames(3);
        }

        public void Unplug(int pad)
        {
            SDL_JoystickClose(pads[pad]);
            SDL_JoystickDetachVirtual(pad);
            pads.RemoveAt(pad);
        }

        // Game1's own fields, read and set by name.
        public T Get<T>(string field) { return (T)Field(field).GetValue(this); }
        public void Set(string field, object value) { Field(field).SetValue(this, value); }
        static FieldInfo Field(string name) { return typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance); }

        internal List<Player> Players { get { return Get<List<Player>>("players"); } }
        internal Player Builder { get { return Players[Get<int>("turnToBuild")]; } }
    }
}

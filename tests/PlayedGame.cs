// Plays the real Game1 from a test. Every game runs on one thread for the whole test run (SDL is
// started once and never quit); the test's script drives it frame by frame, through SDL's
// virtual game controllers, while the game waits at the top of its Update.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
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
        /// <summary>
        /// SDL's game controller button numbers. Plug gives each controller 15 buttons, enough for
        /// Right at 14.
        /// </summary>
        public const int A = 0, B = 1, Y = 3, Back = 4, Start = 6, LeftShoulder = 9, RightShoulder = 10,
            Up = 11, Down = 12, Left = 13, Right = 14;

        /// <summary>
        /// The file name SDL2 has on Linux.
        /// </summary>
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);

        /// <summary>
        /// Everything game-related runs on the one thread that drains this queue.
        /// </summary>
        static readonly BlockingCollection<Action> gameThreadWork = new BlockingCollection<Action>();
        // Games are never disposed nor finalized: that would quit SDL, or destroy a window from another thread.
        static readonly List<PlayedGame> played = new List<PlayedGame>();

        /// <summary>
        /// The only consumer. It is a background thread, so it never keeps the test process open.
        /// </summary>
        static PlayedGame()
        {
            new Thread(() => { foreach (var work in gameThreadWork.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Hand-over between script and game: the game releases toScript and waits on toGame, and
        /// the script does the reverse. Only one of them runs at a time.
        /// </summary>
        readonly SemaphoreSlim toScript = new SemaphoreSlim(0), toGame = new SemaphoreSlim(0);
        readonly List<IntPtr> pads = new List<IntPtr>();
        /// <summary>
        /// Updates the game may still run before handing back to the script.
        /// </summary>
        int framesLeft;
        bool scriptDone;
        Exception error;

        public bool Ended { get; private set; }

        PlayedGame()
        {
            // Without a fixed step, Run calls Update once per tick with no waiting, so the frames
            // a script asks for come as fast as they can.
            IsFixedTimeStep = false;
        }

        // Runs a new game with the given number of controllers plugged in, and the script on it.
        public static void Play(int controllers, Action<PlayedGame> script)
        {
            PlayedGame game = null;
            var created = new ManualResetEventSlim();
            // The game is created and run on the game thread. created lets the script reach the
            // game, and the game's first Update releases toScript.
            gameThreadWork.Add(() =>
            {
                game = new PlayedGame();
                played.Add(game);
                created.Set();
                try { game.Run(); }
                catch (Exception e) { game.error = e; }
                // This also runs after Run throws, so a waiting script is always woken.
                game.Ended = true;
                game.toScript.Release();
            });
            created.Wait();
            game.toScript.Wait();
            try
            {
                for (int i = 0; i < controllers; i++) game.Plug();
                script(game);
            }
            finally
            {
                // Detached from the last one down, so SDL device indexes and the pads list stay
                // matched and the next game starts with none.
                for (int i = game.pads.Count - 1; i >= 0; i--) game.Unplug(i);
                if (!game.Ended)
                {
                    game.scriptDone = true;
                    game.toGame.Release();
                    game.toScript.Wait();
                }
            }
            // The game's own failure fails the test, after the cleanup.
            if (game.error != null) throw new Exception("The game failed", game.error);
        }

        protected override void Update(GameTime gameTime)
        {
            // Out of frames: give control to the script, then wait for more frames or for the end.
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
            // Counted here, so n frames are exactly n base Updates.
            framesLeft--;
            base.Update(gameTime);
        }

        // Lets the game run n frames, or until it ends by itself.
        public void Frames(int n)
        {
            // An ended game never signals again, so waiting would hang.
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

        /// <summary>
        /// Three frames down and three up, so the game sees both the press and the release.
        /// </summary>
        public void Tap(int pad, int button)
        {
            Press(pad, button);
            Frames(3);
            Release(pad, button);
            Frames(3);
        }

        // Runs frame by frame until done() holds, for at most the given seconds; says whether it held.
        public bool Until(Func<bool> done, double seconds = 5)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                // Bounded by wall-clock time rather than frames. It also returns false once the
                // game has ended.
                if (Ended || clock.Elapsed.TotalSeconds > seconds) return false;
                Frames(1);
            }
            return true;
        }

        public void Plug()
        {
            // A game controller with 6 axes, 15 buttons and no hats. The returned device index
            // opens it, and three frames let the game see it arrive.
            pads.Add(SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0)));
            Frames(3);
        }

        public void Unplug(int pad)
        {
            SDL_JoystickClose(pads[pad]);
            // Pad numbers double as SDL device indexes.
            SDL_JoystickDetachVirtual(pad);
            pads.RemoveAt(pad);
        }

        // The first n controllers join and get ready on the title screen.
        public void JoinAndReady(int n)
        {
            for (int pad = 0; pad < n; pad++) Tap(pad, A);
            // The first A joins and the second readies, with three frames between them.
            Frames(3);
            for (int pad = 0; pad < n; pad++) Tap(pad, A);
        }

        // Player one starts the match (a second START past a warning) and the builder may build.
        public void StartMatch()
        {
            Tap(0, Start);
            if (Get<int>("warning") > 0) Tap(0, Start);
            Assert.Equal(2, Get<int>("screen"));
            // Returns once the builder's Delay is past 55.
            Until(() => Builder.Delay > 55);
        }

        // The builder holds A while its cursor is put on each cell (x, y pairs) in turn.
        public void Build(string type, params int[] cells)
        {
            int pad = (int)Builder.Index;
            while (Get<string>("blockType") != type) Tap(pad, RightShoulder);
            Press(pad, A);
            Frames(2);
            for (int c = 0; c < cells.Length; c += 2)
            {
                // The cursor is set directly, and one frame per cell lets the held A place a block
                // there.
                Builder.Position = new Vector2(cells[c], cells[c + 1]);
                Frames(1);
            }
            Release(pad, A);
            Frames(2);
        }

        // A floor along the bottom row with a pit at the right end, then START: the robots are placed at random.
        public void Level()
        {
            var floor = new List<int>();
            // Cells x 0 to 1120 in steps of 40 give 29 blocks along y 680. The rest of the row is
            // left open as the pit.
            for (int x = 0; x <= 1120; x += 40) floor.AddRange(new[] { x, 680 });
            Build("block", floor.ToArray());
            Tap((int)Builder.Index, Start);
        }

        // n players, each on a team of their own, on the Level.
        public void Match(int n)
        {
            JoinAndReady(n);
            StartMatch();
            Level();
            // Phase 3: the robots are placed and play has begun.
            Assert.Equal(3, Get<int>("phase"));
        }

        // Puts player i's robot at (x, y), falling.
        public void Put(int i, int x, int y)
        {
            Players[i].Position = new Vector2(x, y);
            // Zero speed with Jumping set, so the robot drops from there as if in the air.
            Players[i].VelocityUp = Players[i].VelocityDown = 0;
            Players[i].Jumping = true;
        }

        /// <summary>
        /// The team is found by the player's colour in teams.
        /// </summary>
        internal int Score(Player player) { return Get<List<int>>("teamScores")[Get<List<Color>>("teams").IndexOf(player.Color)]; }

        // Game1's own fields, read and set by name.
        public T Get<T>(string field) { return (T)Field(field).GetValue(this); }
        public void Set(string field, object value) { Field(field).SetValue(this, value); }
        /// <summary>
        /// Looked up on Game1 itself, because GetField does not return a base class's private
        /// fields through the derived type. A wrong name gives null, and Get or Set then throws.
        /// </summary>
        static FieldInfo Field(string name) { return typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance); }

        internal List<Player> Players { get { return Get<List<Player>>("players"); } }
        internal Player Builder { get { return Players[Get<int>("turnToBuild")]; } }
    }
}

/*
 * Runs a local multiplayer block-building platform game on the XNA Game loop, where screen selects
 * the menu (1) or play (2) and, in play, phase steps from building a level (1) to placing robots
 * (2) to the stomping match (3). Update and Draw both branch on these two integers, and the
 * handlers share the players, blocks, teams and teamScores lists rather than passing values.
 * Starting a match sets screen to 2 and calls Initialize again, which resets gameplay state and,
 * through the base call, loads gameplay assets. Cursors and robots snap to a 40-pixel grid through
 * FindGridPosition, and HasBlock answers grid occupancy for building, placement and spawning.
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
    /// <summary>
    /// Keeps all game state in fields shared by the Update and Draw helpers below; a value written
    /// by one helper, such as turnToBuild, tempX or playerPaused, is read by others later in the
    /// same frame or in a following one.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Created in the constructor; its preferred back buffer size fixes the 1280 by 720 layout
        /// that every pixel calculation in this class assumes.
        /// </summary>
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Created once in LoadMenuContent and begun and ended around all drawing in Draw; DrawMenu
        /// and DrawGameplay assume the batch is already open.
        /// </summary>
        SpriteBatch spriteBatch;
        /// <summary>
        /// One white texel, stretched and tinted in SpriteBatch.Draw to paint the translucent
        /// panels and the team color squares.
        /// </summary>
        private Texture2D pixel;

        /// <summary>
        /// Cached back buffer size, used for cursor clamping, the fall-off-the-bottom death test
        /// and the robots' start position.
        /// </summary>
        private int screenHeight;
        private int screenWidth;
        /// <summary>
        /// Central 90 percent of the screen; at 1280 by 720 it spans x 64 to 1216 and y 36 to 684,
        /// and only its Y is read, to place the score row.
        /// </summary>
        Rectangle safe;
        /// <summary>
        /// Trial nag state: 0 means not shown yet, 1 means the nag panel is open, 2 means it was
        /// dismissed. UpdateGameplay opens it when a team score is exactly 5 in trial mode, and the
        /// placement phase sets it back to 0 every frame.
        /// </summary>
        int nagScreen;

        // Menu stuff
        private int pauseItem;
        /// <summary>
        /// Highlighted menu option: 1 to 3 are the left column top to bottom, 4 to 6 the right
        /// column, and 0 hides the highlight, which trial mode uses because options are locked
        /// there.
        /// </summary>
        private int menuItem;
        /// <summary>
        /// Start-screen warning: 0 none, 1 for a lone player, 2 when everyone shares one color.
        /// While it is nonzero a further Start press begins the match anyway; a new join or an
        /// un-ready press clears it.
        /// </summary>
        private int warning;
        /// <summary>
        /// Scratch label text reused by the Draw helpers for the option or pause item being drawn.
        /// </summary>
        private string txt;

        /// <summary>
        /// Indexed directly by Player.RoboIndex, which runs 1 to 4, so entry 0 duplicates robot1
        /// and serves only as the width reference for the ready badge.
        /// </summary>
        private List<Texture2D> robotTextures;
        private Texture2D bigFrontWheelTexture;
        private Texture2D bigBackWheelTexture;

        /// <summary>
        /// Scratch rectangle for whichever panel is being drawn; each Draw section sets all four
        /// values before using them.
        /// </summary>
        private int panelWidth;
        private int panelHeight;
        private int panelX;
        private int panelY;

        private Texture2D readyTexture;
        private Texture2D optionTexture;
        private Texture2D aButtonTexture;
        private Texture2D startButtonTexture;

        /// <summary>
        /// 1 is the join and options menu, 2 is gameplay; Initialize and LoadContent branch on it
        /// as well as Update and Draw.
        /// </summary>
        private int screen = 1;
        /// <summary>
        /// Gameplay sub-state: 1 building, 2 placing robots, 3 playing; the pause panel sends it
        /// back to 1 or 2.
        /// </summary>
        private int phase = 1;
        private Texture2D gridTexture;

        // Player stuff
        private int playerPaused = -1;
        /// <summary>
        /// Joined players in join order; players[0] is the host whose pad drives the menu options,
        /// Back and Start, and turnToBuild and playerPaused hold indices into this list.
        /// </summary>
        private List<Player> players;
        /// <summary>
        /// Scratch reference for a newly joined player before it is added to players.
        /// </summary>
        private Player player;
        /// <summary>
        /// Scratch holders for each player's left, right and preview sprites while
        /// LoadGameplayContent loops over players.
        /// </summary>
        private Texture2D playerTexture1, playerTexture2, playerTexture3;

        /// <summary>
        /// Index into players of the builder in phase 1; once a winner is found it also names who
        /// controls the win panel and builds next.
        /// </summary>
        private int turnToBuild;
        /// <summary>
        /// Recounted from the Ready flags each time it is needed, in the menu, placement and menu
        /// drawing.
        /// </summary>
        private int playersReady = 0;
        /// <summary>
        /// Score a team needs to win; the menu cycles it from 10 to 90 in steps of 10.
        /// </summary>
        private int pointsToWin = 10;

        // Teams
        private List<Color> teams;
        /// <summary>
        /// Parallel to teams: teams holds each distinct player color in order of first appearance,
        /// and teamScores[k] is the score of teams[k], so a player's score is found with
        /// teams.IndexOf(player color).
        /// </summary>
        private List<int> teamScores;
        private List<Color> teamColors;
        /// <summary>
        /// Color.Black marks that no team has won yet; this works because Black is not one of the
        /// five palette colors.
        /// </summary>
        private Color winningTeam;

        // Character pictures
        private Texture2D wheelTextureLeft;
        private Texture2D wheelTextureRight;
        private Texture2D antennaTextureLeft;
        private Texture2D antennaTextureRight;

        // Cursor stuff
        private Texture2D cursorTexture;
        /// <summary>
        /// Swapped in as the builder's cursor sprite while B is held to erase.
        /// </summary>
        private Texture2D deleteTexture;
        /// <summary>
        /// Result of the last Start check in building; it stays true until a Start press finds no
        /// spawnable block, and false makes the building panel show the invalid-level message.
        /// </summary>
        private bool blockCheck;

        // Player-to-player collision
        private Rectangle hitBox;
        /// <summary>
        /// Scratch rectangles rebuilt before every overlap test; UpdateAI also reuses hitBox2 for
        /// its look-ahead zones.
        /// </summary>
        private Rectangle hitBox2;

        // Player-to-block collision
        private bool fallHit;
        /// <summary>
        /// Per-player, per-frame flags: fallHit records a resolved landing and jumpHit a head bump,
        /// so the vertical movement step skips falling or rising for that player in that frame.
        /// </summary>
        private bool jumpHit;
        /// <summary>
        /// Set true before each robot's block scan and cleared as soon as any block lies in the
        /// look-ahead area below and ahead of the robot.
        /// </summary>
        private bool deathPit;

        // Temporary block position holders
        private int tempX;
        /// <summary>
        /// Snapped grid coordinates written by FindGridPosition and read by UpdateBuilding when it
        /// creates a block; the Draw helpers reuse both as text coordinates.
        /// </summary>
        private int tempY;

        // Other Settings
        private int gridSpace = 40;
        private Random random;
        /// <summary>
        /// Index into blocks chosen by RandomPosition's retry loop.
        /// </summary>
        private int randomBlock;
        /// <summary>
        /// Menu options kept as the exact strings shown on screen, so every check in this class
        /// compares against these literals and a renamed value must change everywhere.
        /// </summary>
        private string friendlyFire = "Yes";
        private string pointPenalty = "Yes";
        private string position = "Random";
        private string nextBuilder = "Random";
        private string playSounds = "All";

        // Block Stuff
        private List<Block> blocks;
        /// <summary>
        /// Scratch reference for a block being created in UpdateBuilding. The blocks list above
        /// holds all placed blocks in placement order; collision, spawning and HasBlock scan it
        /// front to back.
        /// </summary>
        private Block block;
        private string blockType;
        /// <summary>
        /// Maps a block type name to its texture, plus a name + "-preview" key for each type's
        /// cursor preview drawn while building.
        /// </summary>
        private Dictionary<string, Texture2D> blockTypes;
        private Texture2D blockTexture;
        private Texture2D platformTexture;
        private Texture2D springTexture;
        private Texture2D spikeTexture;
        /// <summary>
        /// Texture handed to Block.Spring when a player lands on a spring.
        /// </summary>
        private Texture2D springUpTexture;
        private Texture2D blockTexturePreview;
        private Texture2D platformTexturePreview;
        private Texture2D springTexturePreview;
        private Texture2D spikeTexturePreview;

        // Particles
        private ParticleEngine robotParticles;
        /// <summary>
        /// Particles per burst: 15 normally, 8 when a four-player level holds more than 384 blocks;
        /// death bursts subtract 2 or 5 from it.
        /// </summary>
        private int particleCount;

        #region Settings

        /// <summary>
        /// Pixels per frame a cursor moves at full stick deflection or with the D-pad.
        /// </summary>
        private int cursorSpeed = 8;
        /// <summary>
        /// Base vertical speed: a human jump starts at half of it, a stomp bounce at 1/1.8, a
        /// spring at 1.375 times and a robot jump at the full value, and falling speed stops
        /// growing once it reaches it.
        /// </summary>
        private float jumpVelocity = 16.0f;
        /// <summary>
        /// Horizontal pixels per frame at full stick, scaled by each player's Velocity; robots move
        /// at two thirds of it.
        /// </summary>
        private float walkingSpeed = 4.0f;
        /// <summary>
        /// Pixels trimmed from each side in player and block overlap tests, so grazing an edge does
        /// not count as a stomp, landing, head bump or wall.
        /// </summary>
        private int collisionPadding = 6;

        #endregion

        // Fonts and audio
        private SpriteFont menuFontBig;
        private SpriteFont menuFontMedium;
        private SpriteFont menuFontSmall;
        private SpriteFont scoreFont;

        private Song song1;
        private Song song2;
        private Song currentSong;

        private SoundEffect sfxJump1;
        private SoundEffect sfxJump2;
        private SoundEffect sfxDie;
        private SoundEffect sfxFall;
        private SoundEffect sfxAppear;
        private SoundEffect sfxJoin;
        private SoundEffect sfxSignout;
        private SoundEffect sfxSelect1;
        private SoundEffect sfxSelect2;
        private SoundEffect sfxSelect3;
        private SoundEffect sfxStart;
        private SoundEffect sfxEnd;

        /// <summary>
        /// Music loop state read in Update: 0 before the first song, 3 while a song plays, 1 when
        /// the next song must start, 2 after starting it until MediaPlayer reports Playing.
        /// </summary>
        private int musicStep = 0;

        /// <summary>
        /// Sets a fixed 1280 by 720 back buffer and derives the safe area from it; screen starts at
        /// 1, so the framework's first Initialize and LoadContent calls set up the menu.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredBackBufferWidth = screenWidth = 1280;
            graphics.PreferredBackBufferHeight = screenHeight = 720;

            // Margin is half of the 10 percent left over: (1280 - 1152) / 2 = 64 and (720 - 648) /
            // 2 = 36.
            int x = (int)(screenWidth - (screenWidth * 0.90f)) / 2;
            int y = (int)(screenHeight - (screenHeight * 0.90f)) / 2;
            safe = new Rectangle(x, y, (int)(screenWidth * 0.90f), (int)(screenHeight * 0.90f));

            // Registered here so Guide, SignedInGamer presence and the purchase calls work in
            // Update and PurchaseGame.
            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Called once by the framework and again from UpdateMenu after it sets screen to 2.
            // base.Initialize then runs LoadContent, which branches on screen the same way, so
            // gameplay state is reset before gameplay assets are loaded into it.
            if (screen == 1) InitializeMenu();
            else if (screen == 2) InitializeGameplay();

            base.Initialize();
        }

        public void InitializeMenu()
        {
            // Palette order matters: a joining player gets the entry at index players.Count, left
            // and right on the menu step through this list with wraparound, and DrawGameplay names
            // the winner by index, 0 yellow through 4 purple.
            teamColors = new List<Color>();
            teamColors.Add(new Color(232, 232, 92)); // Silver Bells
            teamColors.Add(new Color(229, 94, 91)); // Watermelon
            teamColors.Add(new Color(91, 165, 229)); // Borealis
            teamColors.Add(new Color(144, 229, 91)); // Textbook
            teamColors.Add(new Color(179, 92, 229)); // Cotton Candy

            // Must exist before LoadMenuContent fills it, which the framework's call order
            // guarantees at startup.
            robotTextures = new List<Texture2D>();
            players = new List<Player>();

            // Highlight starts on the first option with no warning; both are reset here only, at
            // startup, since quitting to the menu does not call this again.
            menuItem = 1;
            warning = 0;
            random = new Random();
        }

        /// <summary>
        /// Forms one team per distinct player color, clears Ready so every player must be placed
        /// again, and picks the first builder. Example: player colors red, blue, red give teams
        /// [red, blue] and teamScores [0, 0].
        /// </summary>
        public void InitializeGameplay()
        {
            blocks = new List<Block>();
            blockType = "block";
            // Recreated on every match start so the Add calls in LoadGameplayContent, which run
            // right after this, never meet keys left from a previous match.
            blockTypes = new Dictionary<string, Texture2D>();

            // Starts true so the building panel shows instructions rather than the invalid-level
            // message.
            blockCheck = true;

            teams = new List<Color>();
            teamScores = new List<int>();
            winningTeam = Color.Black;

            for (int i = 0; i < players.Count; i++)
            {
                players[i].Ready = false;
                if (!teams.Contains(players[i].Color))
                {
                    teams.Add(players[i].Color);
                    teamScores.Add(0);
                }
            }

            phase = 1;
            playersReady = 0;
            blockType = "block";

            // Random.Next(0, n) returns 0 to n - 1; with one player, or with any other Build Turn
            // setting, the first player who joined builds first.
            if (nextBuilder == "Random" && players.Count > 1) turnToBuild = random.Next(0, players.Count);
            else turnToBuild = 0;
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // The framework calls this first with screen 1, and the base call in Initialize
            // reaches it again with screen 2 when a match starts.
            if (screen == 1) LoadMenuContent();
            else if (screen == 2) LoadGameplayContent();
        }

        public void LoadMenuContent()
        {
            // Runs at startup only, because screen is 1 only then; returning to the menu later
            // reuses the fonts, sounds and textures loaded here.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            menuFontBig = Content.Load<SpriteFont>("fonts/menu-big");
            menuFontMedium = Content.Load<SpriteFont>("fonts/menu-medium");
            menuFontSmall = Content.Load<SpriteFont>("fonts/menu-small");
            scoreFont = Content.Load<SpriteFont>("fonts/score");

            gridTexture = Content.Load<Texture2D>("tools/grid");

            // A 1 by 1 white texture with mipmaps; tinting it in SpriteBatch.Draw gives solid or
            // translucent rectangles of any size and color.
            pixel = new Texture2D(GraphicsDevice, 1, 1, true, SurfaceFormat.Color);
            pixel.SetData(new[] { Color.White });

            readyTexture = Content.Load<Texture2D>("menu/ready");
            optionTexture = Content.Load<Texture2D>("menu/option");
            aButtonTexture = Content.Load<Texture2D>("menu/a-button");
            startButtonTexture = Content.Load<Texture2D>("menu/start-button");

            // Robots
            robotTextures.Add(Content.Load<Texture2D>("menu/robot1"));
            // Five entries so RoboIndex values 1 to 4 index straight in; the first entry repeats
            // robot1.
            robotTextures.Add(Content.Load<Texture2D>("menu/robot1"));
            robotTextures.Add(Content.Load<Texture2D>("menu/robot2"));
            robotTextures.Add(Content.Load<Texture2D>("menu/robot3"));
            robotTextures.Add(Content.Load<Texture2D>("menu/robot4"));

            // Wheels
            bigFrontWheelTexture = Content.Load<Texture2D>("menu/wheel-front");
            bigBackWheelTexture = Content.Load<Texture2D>("menu/wheel-back");

            // Audio
            song1 = Content.Load<Song>("music/itty-bitty");
            song2 = Content.Load<Song>("music/pinball");
            // With looping off, Update can see when a song stops and start the other one.
            MediaPlayer.IsRepeating = false;

            // Starts music once: Next(1, 3) returns 1 or 2, so each song has an even chance, and
            // musicStep 3 hands control to the music loop in Update.
            if (musicStep == 0)
            {
                if (random.Next(1, 3) == 1) currentSong = song1;
                else currentSong = song2;

                MediaPlayer.Play(currentSong);
                musicStep = 3;
            }

            sfxJump1 = Content.Load<SoundEffect>("sounds/jump1");
            sfxJump2 = Content.Load<SoundEffect>("sounds/jump2");
            sfxDie = Content.Load<SoundEffect>("sounds/die");
            sfxFall = Content.Load<SoundEffect>("sounds/fall");
            sfxAppear = Content.Load<SoundEffect>("sounds/appear");
            sfxJoin = Content.Load<SoundEffect>("sounds/join");
            sfxSignout = Content.Load<SoundEffect>("sounds/sign-out");
            sfxSelect1 = Content.Load<SoundEffect>("sounds/select1");
            sfxSelect2 = Content.Load<SoundEffect>("sounds/select2");
            sfxSelect3 = Content.Load<SoundEffect>("sounds/select3");
            sfxStart = Content.Load<SoundEffect>("sounds/start");
            sfxEnd = Content.Load<SoundEffect>("sounds/end");

        }

        /// <summary>
        /// Loads block, cursor and robot art and prepares each player for play; it runs from
        /// Initialize after InitializeGameplay, which creates the blockTypes dictionary filled
        /// here.
        /// </summary>
        public void LoadGameplayContent()
        {
            // Block Types
            blockTexture = Content.Load<Texture2D>("tools/block");
            platformTexture = Content.Load<Texture2D>("tools/platform");
            springTexture = Content.Load<Texture2D>("tools/spring");
            springUpTexture = Content.Load<Texture2D>("tools/spring-up");
            spikeTexture = Content.Load<Texture2D>("tools/spike");

            // Preview Textures
            blockTexturePreview = Content.Load<Texture2D>("tools/block-preview");
            platformTexturePreview = Content.Load<Texture2D>("tools/platform-preview");
            springTexturePreview = Content.Load<Texture2D>("tools/spring-preview");
            spikeTexturePreview = Content.Load<Texture2D>("tools/spike-preview");

            // Keys match the blockType values set in UpdateBuilding and the blockType + "-preview"
            // lookup in DrawGameplay.
            blockTypes.Add("block", blockTexture);
            blockTypes.Add("platform", platformTexture);
            blockTypes.Add("spring", springTexture);
            blockTypes.Add("spike", spikeTexture);
            blockTypes.Add("block-preview", blockTexturePreview);
            blockTypes.Add("platform-preview", platformTexturePreview);
            blockTypes.Add("spring-preview", springTexturePreview);
            blockTypes.Add("spike-preview", spikeTexturePreview);

            cursorTexture = Content.Load<Texture2D>("tools/cursor");
            deleteTexture = Content.Load<Texture2D>("tools/delete");

            wheelTextureLeft = Content.Load<Texture2D>("characters/wheel-left");
            wheelTextureRight = Content.Load<Texture2D>("characters/wheel-right");
            antennaTextureLeft = Content.Load<Texture2D>("characters/antenna-left");
            antennaTextureRight = Content.Load<Texture2D>("characters/antenna-right");

            // Each player's sprites come from the RoboIndex chosen on the menu, so a changed robot
            // shows up at the next match start.
            for (int i = 0; i < players.Count; i++)
            {
                playerTexture1 = Content.Load<Texture2D>("characters/robot" + players[i].RoboIndex + "-left");
                playerTexture2 = Content.Load<Texture2D>("characters/robot" + players[i].RoboIndex + "-right");
                playerTexture3 = Content.Load<Texture2D>("characters/robot" + players[i].RoboIndex + "-preview");

                players[i].Initialize(playerTexture1, playerTexture2, wheelTextureLeft, wheelTextureRight,
                                                                      antennaTextureLeft, antennaTextureRight,
                                                                      playerTexture3, cursorTexture
                                     );

                // Centers a cell-sized square on screen: 1280 / 2 - 20 = 620 and 720 / 2 - 20 =
                // 340; the pause panel resets players to the same spot.
                players[i].Position = new Vector2((screenWidth / 2 - gridSpace / 2), (screenHeight / 2 - gridSpace / 2));
            }

            var particles = new List<Texture2D>();
            particles.Add(Content.Load<Texture2D>("particles/square"));
            particles.Add(Content.Load<Texture2D>("particles/circle"));
            // One engine serves every spawn, death and fall burst, and its remaining particle
            // count also gates when the win panel opens.
            robotParticles = new ParticleEngine(particles);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            #region Music

            // Music runs when the game owns the media player with All sounds, or whenever Music
            // Only is chosen; otherwise musicStep is held at 1 so the next song starts as soon as
            // music is allowed again.
            if ((MediaPlayer.GameHasControl && playSounds == "All") || playSounds == "Music Only")
            {
                // Trace: a song ends while musicStep is 3, so it becomes 1; next frame the other
                // song starts and musicStep becomes 2; once MediaPlayer reports Playing it returns
                // to 3. Step 2 keeps a song that has not started yet from looking stopped and
                // being skipped.
                if (MediaPlayer.State == MediaState.Stopped && musicStep == 3) musicStep = 1;
                else
                {
                    if (musicStep == 1)
                    {
                        if (currentSong == song1) currentSong = song2;
                        else currentSong = song1;

                        MediaPlayer.Play(currentSong);
                        musicStep = 2;
                    }
                    else if (MediaPlayer.State == MediaState.Playing && musicStep == 2) musicStep = 3;
                }
            }
            else musicStep = 1;

            #endregion

            // Exactly one state handler runs per frame, chosen by screen and then phase.
            if (screen == 1)
            {
                UpdateMenu();
            }
            else if (screen == 2)
            {
                if (phase == 1)
                {
                    UpdateBuilding();
                }
                else if (phase == 2)
                {
                    UpdatePlacement();

                    // Clears the trial nag on every placement frame, so it can appear again in the
                    // next match.
                    nagScreen = 0;

                    // Particles move only during placement and unpaused play, so they stay frozen
                    // while a panel is open.
                    robotParticles.Update(blocks);
                }
                else if (phase == 3)
                {
                    // Match logic runs only while nobody holds the pause panel; UpdatePause takes
                    // over otherwise.
                    if (playerPaused == -1)
                    {
                        UpdateGameplay();

                        robotParticles.Update(blocks);
                    }
                    else UpdatePause();
                }
            }

            // Update robot images and wheels
            for (int i = 0; i < players.Count; i++)
            {
                players[i].Update();
            }

            // Update presence mode
            foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
            {
                // Sets the presence of every signed-in profile: waiting for players on the menu,
                // single or multiplayer during play depending on how many joined.
                if (screen == 1) gamer.Presence.PresenceMode = GamerPresenceMode.WaitingForPlayers;
                else if (screen == 2 && players.Count == 1) gamer.Presence.PresenceMode = GamerPresenceMode.SinglePlayer;
                else if (screen == 2 && players.Count > 1) gamer.Presence.PresenceMode = GamerPresenceMode.Multiplayer;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Runs the join screen: controllers join with A, each player picks a robot and color and
        /// readies up, and once all are ready players[0] edits options and starts the match.
        /// </summary>
        private void UpdateMenu()
        {
            #region Player Management

            // Adding a new player
            if (players.Count < 4)
            {
                // Controllers that have not joined have no Player yet, so their pads are polled
                // directly and a slot is skipped if a Player already owns that PlayerIndex. Back
                // on any pad quits only while nobody has joined; with four players the whole loop
                // is skipped.
                for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
                {
                    if (GamePad.GetState(index).Buttons.A == ButtonState.Pressed)
                    {
                        bool joined = false;
                        for (int i = 0; i < players.Count; i++)
                            if (players[i].Index == index) joined = true;

                        if (!joined)
                        {
                            if (playSounds == "All" || playSounds == "SFX Only") sfxJoin.Play();

                            player = new Player();
                            // Player number is one more than the current count, and the color is
                            // the next palette entry, so the first four joiners start on four
                            // different teams.
                            player.Preset(index, players.Count + 1, teamColors[players.Count]);
                            players.Add(player);
                            warning = 0;
                        }
                    }
                    else if (players.Count == 0 && GamePad.GetState(index).Buttons.Back == ButtonState.Pressed) this.Exit();
                }
            }

            // Start screen navigation
            for (int i = 0; i < players.Count; i++)
            {
                // Input acts on the press edge, pressed now and released last frame, so a held
                // button fires once. B first withdraws a Ready mark; a second B removes the player
                // from the list.
                if (players[i].CurrentGamePadState.Buttons.B == ButtonState.Pressed && players[i].PreviousGamePadState.Buttons.B == ButtonState.Released)
                {
                    if (playSounds == "All" || playSounds == "SFX Only") sfxSignout.Play();

                    if (players[i].Ready)
                    {
                        players[i].Ready = false;
                        warning = 0;
                    }
                    else
                    {
                        players.RemoveAt(i);
                        continue;
                    }
                }

                if (!players[i].Ready)
                {
                    // Delay > 5 ignores presses right after a reset; zeroing Delay on ready also
                    // keeps player 0's same press from changing an option, because the options
                    // code below needs Delay > 5 too.
                    if (players[i].CurrentGamePadState.Buttons.A == ButtonState.Pressed && players[i].PreviousGamePadState.Buttons.A == ButtonState.Released && players[i].Delay > 5)
                    {
                        players[i].Ready = true;
                        players[i].Delay = 0;
                        if (playSounds == "All" || playSounds == "SFX Only") sfxJoin.Play();
                    }

                    // A stick direction counts as a press on the frame it crosses 0.8. Up and down
                    // cycle RoboIndex through 1 to 4 with wraparound, 4 going to 1 and 1 to 4.
                    if (players[i].CurrentGamePadState.DPad.Down == ButtonState.Pressed && players[i].PreviousGamePadState.DPad.Down == ButtonState.Released || (players[i].CurrentGamePadState.ThumbSticks.Left.Y < -0.8 && players[i].PreviousGamePadState.ThumbSticks.Left.Y > -0.8))
                    {
                        if (playSounds == "All" || playSounds == "SFX Only") sfxSelect3.Play();
                        if (players[i].RoboIndex == 4) players[i].RoboIndex = 1; // Robot Up
                        else players[i].RoboIndex++;
                    }
                    else if (players[i].CurrentGamePadState.DPad.Up == ButtonState.Pressed && players[i].PreviousGamePadState.DPad.Up == ButtonState.Released || (players[i].CurrentGamePadState.ThumbSticks.Left.Y > 0.8 && players[i].PreviousGamePadState.ThumbSticks.Left.Y < 0.8))
                    {
                        if (playSounds == "All" || playSounds == "SFX Only") sfxSelect3.Play();
                        if (players[i].RoboIndex == 1) players[i].RoboIndex = 4; // Robot Down
                        else players[i].RoboIndex--;
                    }

                    // Left and right step through teamColors with wraparound; a player on index 2
                    // moves to 1 on left and 3 on right, and the first color goes to the last on
                    // left.
                    if (players[i].CurrentGamePadState.DPad.Left == ButtonState.Pressed && players[i].PreviousGamePadState.DPad.Left == ButtonState.Released || (players[i].CurrentGamePadState.ThumbSticks.Left.X < -0.8 && players[i].PreviousGamePadState.ThumbSticks.Left.X > -0.8))
                    {
                        if (playSounds == "All" || playSounds == "SFX Only") sfxSelect3.Play();
                        if (players[i].Color == teamColors[0]) players[i].Color = teamColors[teamColors.Count - 1]; // Team Up
                        else
                        {
                            // Finds the player's current palette index and takes the previous one;
                            // the first-color case was handled above, so c - 1 stays in range.
                            for (int c = 0; c < teamColors.Count; c++)
                            {
                                if (teamColors[c] == players[i].Color)
                                {
                                    players[i].Color = teamColors[c - 1];
                                    break;
                                }
                            }
                        }
                    }
                    else if (players[i].CurrentGamePadState.DPad.Right == ButtonState.Pressed && players[i].PreviousGamePadState.DPad.Right == ButtonState.Released || (players[i].CurrentGamePadState.ThumbSticks.Left.X > 0.8 && players[i].PreviousGamePadState.ThumbSticks.Left.X < 0.8))
                    {
                        if (playSounds == "All" || playSounds == "SFX Only") sfxSelect3.Play();
                        if (players[i].Color == teamColors[teamColors.Count - 1]) players[i].Color = teamColors[0]; // Team Down
                        else
                        {
                            // The last-color case was handled above, so c + 1 stays in range.
                            for (int c = 0; c < teamColors.Count; c++)
                            {
                                if (teamColors[c] == players[i].Color)
                                {
                                    players[i].Color = teamColors[c + 1];
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Starting the game
            if (players.Count > 0)
            {
                // Once anyone has joined, player 0's Back quits the game from this screen.
                if (players[0].CurrentGamePadState.Buttons.Back == ButtonState.Pressed) this.Exit();

                // Options and Start are handled only when every joined player is ready.
                playersReady = 0;
                for (int i = 0; i < players.Count; i++)
                    if (players[i].Ready) playersReady++;

                if (playersReady == players.Count)
                {
                    // In trial mode the options stay fixed and the highlight is hidden; Y offers
                    // the purchase instead.
                    if (Guide.IsTrialMode)
                    {
                        menuItem = 0;
                        if (players[0].CurrentGamePadState.Buttons.Y == ButtonState.Pressed &&
                            players[0].PreviousGamePadState.Buttons.Y == ButtonState.Released)
                        {
                            PurchaseGame();
                        }
                    }
                    else
                    {
                        // Restores the highlight once trial mode no longer applies.
                        if (menuItem == 0) menuItem = 1;

                        // The six options form two columns of three: up and down move within a
                        // column and left and right jump by 3 between columns, so item 5 goes up
                        // to 4, down to 6 and left to 2. Each move also requires warning to be 0.
                        if (warning == 0 && (players[0].CurrentGamePadState.DPad.Up == ButtonState.Pressed &&
                            players[0].PreviousGamePadState.DPad.Up == ButtonState.Released) ||
                            (players[0].CurrentGamePadState.ThumbSticks.Left.Y > 0.8 && players[0].PreviousGamePadState.ThumbSticks.Left.Y < 0.8))
                        {
                            if (warning == 0 && ((menuItem > 1 && menuItem <= 3) || (menuItem > 4 && menuItem <= 6)))
                            {
                                menuItem--;
                                if (playSounds == "All" || playSounds == "SFX Only") sfxSelect3.Play();
                            }
                        }
                        else if (players[0].CurrentGamePadState.DPad.Down == ButtonState.Pressed &&
                            players[0].PreviousGamePadState.DPad.Down == ButtonState.Released ||
                           (players[0].CurrentGamePadState.ThumbSticks.Left.Y < -0.8 && players[0].PreviousGamePadState.ThumbSticks.Left.Y > -0.8))
                        {
                            if (warning == 0 && ((menuItem >= 1 && menuItem < 3) || (menuItem >= 4 && menuItem < 6)))
                            {
                                menuItem++;
                                if (playSounds == "All" || playSounds == "SFX Only") sfxSelect3.Play();
                            }
                        }


                        if (players[0].CurrentGamePadState.DPad.Left == ButtonState.Pressed &&
                            players[0].PreviousGamePadState.DPad.Left == ButtonState.Released ||
                           (players[0].CurrentGamePadState.ThumbSticks.Left.X < -0.8 && players[0].PreviousGamePadState.ThumbSticks.Left.X > -0.8))
                        {
                            if (warning == 0 && menuItem >= 4 && menuItem <= 6)
                            {
                                menuItem -= 3;
                                if (playSounds == "All" || playSounds == "SFX Only") sfxSelect3.Play();
                            }
                        }
                        else if (players[0].CurrentGamePadState.DPad.Right == ButtonState.Pressed &&
                            players[0].PreviousGamePadState.DPad.Right == ButtonState.Released ||
                           (players[0].CurrentGamePadState.ThumbSticks.Left.X > 0.8 && players[0].PreviousGamePadState.ThumbSticks.Left.X < 0.8))
                        {
                            if (warning == 0 && menuItem >= 1 && menuItem <= 3)
                            {
                                menuItem += 3;
                                if (playSounds == "All" || playSounds == "SFX Only") sfxSelect3.Play();
                            }
                        }

                        // A changes the highlighted option, each cycling through fixed values;
                        // Points to Win runs 10, 20, up to 90 and back to 10, and Play Sounds runs
                        // All, Music Only, SFX Only, None and back to All.
                        if (warning == 0 && players[0].Delay > 5 &&
                            players[0].CurrentGamePadState.Buttons.A == ButtonState.Pressed && players[0].PreviousGamePadState.Buttons.A == ButtonState.Released)
                        {
                            if (menuItem == 1)
                            {
                                if (position == "Random") position = "Choose";
                                else position = "Random";
                            }
                            else if (menuItem == 2)
                            {
                                if (nextBuilder == "Random") nextBuilder = "In Order";
                                else if (nextBuilder == "In Order") nextBuilder = "Winner";
                                else if (nextBuilder == "Winner") nextBuilder = "Loser";
                                else nextBuilder = "Random";
                            }
                            else if (menuItem == 3)
                            {
                                if (pointsToWin < 90) pointsToWin += 10;
                                else pointsToWin = 10;
                            }
                            else if (menuItem == 4)
                            {
                                if (pointPenalty == "Yes") pointPenalty = "No";
                                else pointPenalty = "Yes";
                            }
                            else if (menuItem == 5)
                            {
                                if (friendlyFire == "Yes") friendlyFire = "No";
                                else friendlyFire = "Yes";
                            }
                            else if (menuItem == 6)
                            {
                                if (playSounds == "All") playSounds = "Music Only";
                                else if (playSounds == "Music Only")
                                {
                                    playSounds = "SFX Only";
                                    // Leaving Music Only stops the current song; the music loop in
                                    // Update then holds musicStep at 1 until music is on again.
                                    MediaPlayer.Stop();
                                }
                                else if (playSounds == "SFX Only") playSounds = "None";
                                else playSounds = "All";
                            }

                            // Played after the change, so the click is silent when the new setting
                            // excludes sound effects.
                            if (playSounds == "All" || playSounds == "SFX Only") sfxSelect2.Play();
                        }
                    }

                    // Start first validates: one player sets warning 1 and a single shared color
                    // sets warning 2, either of which shows a message instead of starting. A
                    // second Start while a warning shows starts anyway; the warning is then
                    // recomputed to the same nonzero value, so the block at the end does not start
                    // the match twice.
                    if (players[0].CurrentGamePadState.Buttons.Start == ButtonState.Pressed &&
                        players[0].PreviousGamePadState.Buttons.Start == ButtonState.Released)
                    {
                        if (warning > 0)
                        {
                            screen = 2;
                            Initialize();
                        }

                        if (players.Count == 1) warning = 1;
                        else
                        {
                            //check for singular teams
                            bool check = true;
                            // check stays true only when every player has player 0's color.
                            for (int i = 0; i < players.Count; i++)
                                if (players[0].Color != players[i].Color)
                                    check = false;

                            if (check) warning = 2;
                            else warning = 0;
                        }

                        if (warning == 0)
                        {
                            screen = 2;
                            Initialize();
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Lets the player at turnToBuild move a grid cursor, choose a block type, paint or erase
        /// blocks and finish the level with Start; no other player's pad is read in this phase.
        /// </summary>
        private void UpdateBuilding()
        {
            #region Snapping Cursor

            // The stick adds up to cursorSpeed pixels per frame; screen Y grows downward, so stick
            // Y is subtracted. The edge guards stop stick motion at the borders, and the clamp
            // below catches D-pad overshoot.
            if (players[turnToBuild].CurrentGamePadState.ThumbSticks.Left.X < 0 && players[turnToBuild].Position.X > 0)
                players[turnToBuild].Position.X += players[turnToBuild].CurrentGamePadState.ThumbSticks.Left.X * cursorSpeed;
            else if (players[turnToBuild].CurrentGamePadState.ThumbSticks.Left.X > 0 && players[turnToBuild].Position.X < screenWidth - cursorTexture.Width)
                players[turnToBuild].Position.X += players[turnToBuild].CurrentGamePadState.ThumbSticks.Left.X * cursorSpeed;

            if (players[turnToBuild].CurrentGamePadState.ThumbSticks.Left.Y < 0 && players[turnToBuild].Position.Y < screenHeight - cursorTexture.Height)
                players[turnToBuild].Position.Y -= players[turnToBuild].CurrentGamePadState.ThumbSticks.Left.Y * cursorSpeed;
            else if (players[turnToBuild].CurrentGamePadState.ThumbSticks.Left.Y > 0 && players[turnToBuild].Position.Y > 0)
                players[turnToBuild].Position.Y -= players[turnToBuild].CurrentGamePadState.ThumbSticks.Left.Y * cursorSpeed;

            if (players[turnToBuild].CurrentGamePadState.DPad.Left == ButtonState.Pressed) players[turnToBuild].Position.X -= cursorSpeed;
            else if (players[turnToBuild].CurrentGamePadState.DPad.Right == ButtonState.Pressed) players[turnToBuild].Position.X += cursorSpeed;
            if (players[turnToBuild].CurrentGamePadState.DPad.Up == ButtonState.Pressed) players[turnToBuild].Position.Y -= cursorSpeed;
            else if (players[turnToBuild].CurrentGamePadState.DPad.Down == ButtonState.Pressed) players[turnToBuild].Position.Y += cursorSpeed;

            // Keeps a full cell on screen: X stays within 0 to 1240 and Y within 0 to 680.
            players[turnToBuild].Position.X = MathHelper.Clamp(players[turnToBuild].Position.X, 0, screenWidth - gridSpace);
            players[turnToBuild].Position.Y = MathHelper.Clamp(players[turnToBuild].Position.Y, 0, screenHeight - gridSpace);

            #endregion

            #region Other Controls

            // Block Type Controls
            if (players[turnToBuild].CurrentGamePadState.Triggers.Left > 0.1 && players[turnToBuild].PreviousGamePadState.Triggers.Left <= 0.1
            || players[turnToBuild].CurrentGamePadState.Buttons.LeftShoulder == ButtonState.Pressed && players[turnToBuild].PreviousGamePadState.Buttons.LeftShoulder == ButtonState.Released)
            {
                // Left trigger or bumper steps block, spring, platform and back to block; the
                // right side goes the other way. A trigger counts as pressed past 0.1 and, like
                // the bumpers, acts only on the frame it crosses.
                if (blockType == "block") blockType = "spring";
                else if (blockType == "spring") blockType = "platform";
                else blockType = "block";
            }
            else if (players[turnToBuild].CurrentGamePadState.Triggers.Right > 0.1 && players[turnToBuild].PreviousGamePadState.Triggers.Right <= 0.1
                  || players[turnToBuild].CurrentGamePadState.Buttons.RightShoulder == ButtonState.Pressed && players[turnToBuild].PreviousGamePadState.Buttons.RightShoulder == ButtonState.Released)
            {
                if (blockType == "block") blockType = "platform";
                else if (blockType == "platform") blockType = "spring";
                else blockType = "block";
            }

            // Grid Position Locking
            FindGridPosition(turnToBuild);

            // A is read while held, not on the press edge, so moving with A down paints a line of
            // blocks. HasBlock with 0 treats any block, platform included, as occupied, so a cell
            // never holds two. Painting also waits for Delay to pass 55; a new level sets Delay to
            // 45.
            if (players[turnToBuild].CurrentGamePadState.Buttons.A == ButtonState.Pressed && players[turnToBuild].Delay > 55)
            {
                // Holding A also puts back the normal cursor sprite after erasing.
                players[turnToBuild].Cursor = cursorTexture;

                if (!HasBlock(players[turnToBuild].GridPosition, 0))
                {
                    // Create block
                    block = new Block();
                    // tempX and tempY were written by the FindGridPosition call above, so the
                    // block lands exactly on the builder's GridPosition.
                    block.Initialize(blockType, blockTypes[blockType], new Vector2(tempX, tempY));
                    blocks.Add(block);
                }
            }
            else if (players[turnToBuild].CurrentGamePadState.Buttons.B == ButtonState.Pressed)
            {
                // Remove block
                players[turnToBuild].Cursor = deleteTexture;

                // B erases only the first block whose position equals the snapped cell, one block
                // per frame while held.
                for (int i = 0; i < blocks.Count; i++)
                {
                    // Remove the block that is on our grid position
                    if (blocks[i].Position == players[turnToBuild].GridPosition)
                    {
                        blocks.RemoveAt(i);
                        break;
                    }
                }
            }
            else players[turnToBuild].Cursor = cursorTexture;

            // Block Phase Finish
            if (players[turnToBuild].CurrentGamePadState.Buttons.Start == ButtonState.Pressed && players[turnToBuild].PreviousGamePadState.Buttons.Start == ButtonState.Released)
            {
                // Start accepts the level only if some block is below the top row and the cell
                // directly above it is empty or a platform, the same test RandomPosition uses to
                // choose a spawn block. Example: a lone block at (200, 0) fails; a block at (200,
                // 400) with nothing at (200, 360) passes.
                blockCheck = false;
                for (int i = 0; i < blocks.Count; i++)
                {
                    if (blocks[i].Position.Y != 0 && !HasBlock(new Vector2(blocks[i].Position.X, blocks[i].Position.Y - gridSpace), 1))
                    {
                        blockCheck = true;
                        break;
                    }
                }

                if (blockCheck)
                {
                    phase = 2;
                    blockType = "block";

                    // Heavy four-player levels get smaller bursts; particleCount is read by every
                    // burst during placement and play.
                    if (blocks.Count > 384 && players.Count == 4) particleCount = 8;
                    else particleCount = 15;

                    // Human players' placement cursors start on the builder's last cell; robots
                    // are placed by RandomPosition instead.
                    for (int i = 0; i < players.Count; i++)
                    {
                        if (!players[i].Robot)
                            players[i].Position = players[i].GridPosition = players[turnToBuild].GridPosition;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Places every player before play, on a random open block or with a per-player cursor
        /// depending on the Position option, and switches to phase 3 in the same frame everyone
        /// becomes Ready.
        /// </summary>
        private void UpdatePlacement()
        {
            playersReady = 0;

            for (int i = 0; i < players.Count; i++)
            {
                // A robot still at the origin is sent to a random block even when Position is
                // Choose.
                if (players[i].Robot && players[i].Position == Vector2.Zero) RandomPosition(i);

                // Random mode calls RandomPosition for every player; it does nothing until that
                // player's Delay reaches 50, so spawns appear after a pause.
                if (position == "Random") RandomPosition(i);
                else UpdateCursor(i);

                if (players[i].Ready) playersReady++;
            }

            // Phase 3 begins immediately with the start sound; the loop then sets Ready on robots
            // as well.
            if (playersReady == players.Count)
            {
                phase = 3;

                if (playSounds == "All" || playSounds == "SFX Only") sfxStart.Play();

                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].Robot)
                    {
                        players[i].Ready = true;
                    }
                }
            }
        }

        /// <summary>
        /// Moves player i's placement cursor and, on an A press, drops the robot on the snapped
        /// cell. Input is ignored once the player is Ready and until Delay passes 50.
        /// </summary>
        private void UpdateCursor(int i)
        {
            if (!players[i].Ready && players[i].Delay > 50)
            {
                if (players[i].CurrentGamePadState.ThumbSticks.Left.X < 0 && players[i].Position.X > 0)
                    players[i].Position.X += players[i].CurrentGamePadState.ThumbSticks.Left.X * cursorSpeed;
                else if (players[i].CurrentGamePadState.ThumbSticks.Left.X > 0 && players[i].Position.X < screenWidth - cursorTexture.Width)
                    players[i].Position.X += players[i].CurrentGamePadState.ThumbSticks.Left.X * cursorSpeed;

                if (players[i].CurrentGamePadState.ThumbSticks.Left.Y < 0 && players[i].Position.Y < screenHeight - cursorTexture.Height)
                    players[i].Position.Y -= players[i].CurrentGamePadState.ThumbSticks.Left.Y * cursorSpeed;
                else if (players[i].CurrentGamePadState.ThumbSticks.Left.Y > 0 && players[i].Position.Y > 0)
                    players[i].Position.Y -= players[i].CurrentGamePadState.ThumbSticks.Left.Y * cursorSpeed;

                if (players[i].CurrentGamePadState.DPad.Left == ButtonState.Pressed) players[i].Position.X -= cursorSpeed;
                else if (players[i].CurrentGamePadState.DPad.Right == ButtonState.Pressed) players[i].Position.X += cursorSpeed;
                if (players[i].CurrentGamePadState.DPad.Up == ButtonState.Pressed) players[i].Position.Y -= cursorSpeed;
                else if (players[i].CurrentGamePadState.DPad.Down == ButtonState.Pressed) players[i].Position.Y += cursorSpeed;

                // Unlike the builder's clamp, this one uses the cursor texture's size as the
                // margin.
                players[i].Position.X = MathHelper.Clamp(players[i].Position.X, 0, screenWidth - cursorTexture.Width);
                players[i].Position.Y = MathHelper.Clamp(players[i].Position.Y, 0, screenHeight - cursorTexture.Height);

                // Refreshes GridPosition, which both the A test below and the ghost preview in
                // DrawGameplay read.
                FindGridPosition(i);
                
                // Check if grid space is blank
                if (players[i].CurrentGamePadState.Buttons.A == ButtonState.Pressed
                 && players[i].PreviousGamePadState.Buttons.A == ButtonState.Released)
                {
                    // The cell must be empty or hold only a platform, and the cell one block
                    // texture height below must hold any block, platform included. Example:
                    // snapped at (400, 320), the press succeeds when nothing but a platform sits
                    // at (400, 320) and some block sits directly below it.
                    if (!HasBlock(players[i].GridPosition, 1) && HasBlock(new Vector2(players[i].GridPosition.X, players[i].GridPosition.Y + blockTexture.Height), 0))
                    {
                        players[i].Ready = true;
                        // Snaps the robot onto the cell so it stands exactly on the block below.
                        players[i].Position = players[i].GridPosition;
                        if (playSounds == "All" || playSounds == "SFX Only") sfxAppear.Play();
                        // A gray burst centered on the robot marks where it appeared.
                        robotParticles.Create(new Vector2(players[i].Position.X + players[i].Width / 2, players[i].Position.Y + players[i].Height / 2), particleCount, 3, 50, Color.Gray);
                    }
                }
            }
        }

        /// <summary>
        /// Snaps player i's Position to the nearest grid corner, ties going up, and stores it in
        /// GridPosition and in the tempX and tempY fields. Positions at or below 0 snap to 0, since
        /// the first branch then runs on every pass and the loop never breaks.
        /// </summary>
        private void FindGridPosition(int i)
        {
            // Finds the 40-pixel cell containing X. Trace with X = 65: the cell from 40 to 80
            // contains it and 65 + 20 reaches 80, so tempX is 80; X = 55 gives 75, below 80, so
            // tempX is 40.
            for (int x = 0; x <= screenWidth; x += gridSpace)
            {
                // Move grid position to space
                if (players[i].Position.X <= 0) tempX = 0;
                else if (players[i].Position.X >= x && players[i].Position.X <= x + gridSpace)
                {
                    if (players[i].Position.X + gridSpace / 2 >= x + gridSpace) tempX = x + gridSpace;
                    else tempX = x;
                    break;
                }
            }
            
            // Same rounding for Y against the 18 rows.
            for (int y = 0; y <= screenHeight; y += gridSpace)
            {
                // Move grid position to space
                if (players[i].Position.Y <= 0) tempY = 0;
                else if (players[i].Position.Y >= y && players[i].Position.Y <= y + gridSpace)
                {
                    if (players[i].Position.Y + gridSpace / 2 >= y + gridSpace) tempY = y + gridSpace;
                    else tempY = y;
                    break;
                }
            }

            players[i].GridPosition = new Vector2(tempX, tempY);
        }

        /// <summary>
        /// Runs one frame of the match: opens the pause panel when needed, detects a winner and
        /// picks the next builder, then moves each Ready player and resolves player and block
        /// collisions in list order.
        /// </summary>
        private void UpdateGameplay()
        {
            // Pause
            if (Guide.IsVisible && playerPaused == -1)
            {
                // The system guide opening pauses the game under player 0's control.
                playerPaused = 0;
                pauseItem = 1;
            }

            // A disconnected controller pauses the game under that player's index.
            for (int i = 0; i < players.Count; i++)
            {
                if (!GamePad.GetState(players[i].Index).IsConnected && playerPaused == -1)
                {
                    playerPaused = i;
                    pauseItem = 1;
                }
            }

            // Who won?
            if (winningTeam != Color.Black)
            {
                // After a win the panel waits until every particle is gone, so the final bursts
                // finish, then opens for the next builder. Setting Delay to -100 each frame keeps
                // everyone's spawn checks, which need Delay of at least 50, from running
                // meanwhile.
                if (robotParticles.particles.Count <= 0)
                {
                    playerPaused = turnToBuild;
                    pauseItem = 1;
                }

                for (int i = 0; i < players.Count; i++)
                    players[i].Delay = -100;
            }
            else
            {
                // Starts above the highest pointsToWin of 90, so after the loop minPoints holds
                // the lowest team score.
                int minPoints = 100;

                for (int i = 0; i < teams.Count; i++)
                {
                    // The trial nag opens the first time a team score is exactly 5 in a match.
                    if (Guide.IsTrialMode && teamScores[i] == 5 && nagScreen == 0)
                    {
                        nagScreen = 1;
                        playerPaused = 0;
                        pauseItem = 1;
                    }

                    if (teamScores[i] <= minPoints) minPoints = teamScores[i];
                    // Checked only while unpaused, so a win is not taken on the frame the nag
                    // opened; the first team in teams order to reach pointsToWin wins.
                    if (teamScores[i] >= pointsToWin && playerPaused == -1)
                    {
                        winningTeam = teams[i];

                        if (playSounds == "All" || playSounds == "SFX Only") sfxEnd.Play();

                        // The next builder is chosen here for every setting except Loser, which
                        // waits until the loop has found minPoints.
                        if (nextBuilder == "Random") turnToBuild = random.Next(0, players.Count);
                        else if (nextBuilder == "In Order")
                        {
                            // Check person after whoever was before
                            PlayerIndex temp = players[turnToBuild].Index;
                            bool check = false;

                            // Walks PlayerIndex from the current builder's index, wrapping Four to
                            // One, to the next joined controller. Example: builder on Two with
                            // players on One and Three picks Three. The walk always ends, because
                            // the builder's own index is joined.
                            while (!check)
                            {
                                if (temp == PlayerIndex.Four) temp = PlayerIndex.One;
                                else temp++;

                                for (int k = 0; k < players.Count; k++)
                                {
                                    if (players[k].Index == temp)
                                    {
                                        turnToBuild = k;
                                        check = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (nextBuilder == "Winner")
                        {
                            // Random person on winning team
                            List<int> tempList = new List<int>();
                            for (int k = 0; k < players.Count; k++)
                            {
                                if (players[k].Color == winningTeam)
                                {
                                    tempList.Add(k);
                                }
                            }

                            // tempList is never empty, because winningTeam is a player's color.
                            turnToBuild = tempList[random.Next(0, tempList.Count)];
                        }
                    }
                }

                // Losing team last row
                if (winningTeam != Color.Black && nextBuilder == "Loser" && playerPaused == -1)
                {
                    // Random person on losing team
                    List<int> tempList = new List<int>();
                    // Loser mode: the losing team is the first in teams order with the lowest
                    // score, and a random member of it builds next. This runs only on the frame
                    // the winner is found, since winningTeam is no longer Black afterwards.
                    for (int i = 0; i < players.Count; i++)
                    {
                        if (players[i].Color == teams[teamScores.IndexOf(minPoints)])
                        {
                            tempList.Add(i);
                        }
                    }

                    turnToBuild = tempList[random.Next(0, tempList.Count)];
                }

                // Update player controls
                if (playerPaused != -1) return;

                // A pause set above, by the guide, a disconnect or the nag, has already returned
                // before this loop, so no one moves that frame.
                for (int i = 0; i < players.Count; i++)
                {
                    // Start pauses under this player's index; break stops the remaining players
                    // moving this frame.
                    if (playerPaused == -1 && players[i].CurrentGamePadState.Buttons.Start == ButtonState.Pressed &&
                        players[i].PreviousGamePadState.Buttons.Start == ButtonState.Released)
                    {
                        playerPaused = i;
                        pauseItem = 1;
                        break;
                    }

                    // Players without a Ready mark go through spawn selection instead of movement:
                    // robots always spawn randomly, humans follow the Position option.
                    if (!players[i].Ready)
                    {
                        if (players[i].Robot) RandomPosition(i);
                        else
                        {
                            if (position == "Choose") UpdateCursor(i);
                            else RandomPosition(i);
                        }
                        continue;
                    }

                    // Horizontal movement and jumping
                    if (players[i].Robot) UpdateAI(i);
                    else UpdateHuman(i);

                    // What happens when you die
                    if (players[i].Position.Y > screenHeight)
                    {
                        // Falling below the bottom edge, Y past 720, plays the fall sound and
                        // bursts in the team color; under point penalties the team loses a point,
                        // never below zero, and no one else scores.
                        if (playSounds == "All" || playSounds == "SFX Only") sfxFall.Play();
                        robotParticles.Create(new Vector2(players[i].Position.X + players[i].Width / 2, players[i].Position.Y - players[i].Height / 2), particleCount - 5, 2, 50, players[i].Color);
                        robotParticles.Create(new Vector2(players[i].Position.X + players[i].Width / 2, players[i].Position.Y - players[i].Height / 2), 2, 2, 50, Color.White);
                        players[i].Die();

                        if (pointPenalty == "Yes" && teamScores[teams.IndexOf(players[i].Color)] > 0) teamScores[teams.IndexOf(players[i].Color)]--;
                    }
                    else
                    {
                        // Every other Ready player is tested against player i; with friendly fire
                        // off, teammates are skipped entirely.
                        for (int j = 0; j < players.Count; j++)
                        {
                            // If players are on the same team and are forbidden to kill each other, skip kill code
                            if (players[i].Color == players[j].Color && friendlyFire == "No") continue;

                            // Player-to-player collision
                            if (j != i && players[j].Ready)
                            {
                                // Both boxes use integer positions and the players' full sizes,
                                // with no padding at this stage.
                                hitBox = new Rectangle((int)players[i].Position.X, (int)players[i].Position.Y, players[i].Width, players[i].Height);
                                hitBox2 = new Rectangle((int)players[j].Position.X, (int)players[j].Position.Y, players[j].Width, players[j].Height);

                                // Hit the other player
                                if (hitBox.Intersects(hitBox2))
                                {
                                    // Player lands on head
                                    if (players[i].VelocityDown >= 0.5f && hitBox.Y + hitBox.Height > hitBox2.Y
                                     && hitBox.Y + hitBox.Height < hitBox2.Y + hitBox2.Height / 2
                                     && hitBox.X + hitBox.Width > hitBox2.X + collisionPadding && hitBox.X < hitBox2.X + hitBox2.Width - collisionPadding)
                                    {
                                        // Stomp case: i is falling at 0.5 or more, i's bottom edge
                                        // lies inside the top half of j, and the two overlap
                                        // horizontally by more than collisionPadding. If j is at Y
                                        // 300 and 40 pixels tall, i's bottom must fall between 300
                                        // and 320.
                                        if (playSounds == "All" || playSounds == "SFX Only") sfxDie.Play();
                                        robotParticles.Create(new Vector2(players[j].Position.X + players[j].Width / 2, players[j].Position.Y + players[j].Height / 2), particleCount - 2, 2, 50, players[j].Color);
                                        robotParticles.Create(new Vector2(players[j].Position.X + players[j].Width / 2, players[j].Position.Y + players[j].Height / 2), 2, 2, 50, Color.White);
                                        players[j].Die();
                                        players[i].VelocityDown = 0.0f;
                                        // The stomper bounces at 16 / 1.8, about 8.9 pixels per
                                        // frame.
                                        players[i].VelocityUp = jumpVelocity / 1.8f;

                                        // A stomp on another team scores for the stomper's team; a
                                        // teammate stomp, possible only with friendly fire on,
                                        // costs a point under point penalties.
                                        if (players[i].Color != players[j].Color) teamScores[teams.IndexOf(players[i].Color)]++;
                                        else if (players[i].Color == players[j].Color && pointPenalty == "Yes" && teamScores[teams.IndexOf(players[i].Color)] > 0)
                                        {
                                            teamScores[teams.IndexOf(players[i].Color)]--;
                                        }
                                    }
                                    // Player is killed by other player
                                    else if (players[i].VelocityUp > 0.25f && hitBox.Y < hitBox2.Y + hitBox2.Height && hitBox.Y > hitBox2.Y + hitBox2.Height / 2
                                     && hitBox.X + hitBox.Width > hitBox2.X + collisionPadding && hitBox.X < hitBox2.X + hitBox2.Width - collisionPadding)
                                    {
                                        // Mirror case: i is rising faster than 0.25 with its top
                                        // edge in j's bottom half, so j is the one landing on i; i
                                        // dies and j bounces and scores by the same rules.
                                        if (playSounds == "All" || playSounds == "SFX Only") sfxDie.Play();
                                        robotParticles.Create(new Vector2(players[i].Position.X + players[i].Width / 2, players[i].Position.Y + players[i].Height / 2), particleCount - 2, 2, 50, players[i].Color);
                                        robotParticles.Create(new Vector2(players[i].Position.X + players[i].Width / 2, players[i].Position.Y + players[i].Height / 2), 2, 2, 50, Color.White);
                                        players[i].Die();
                                        players[j].VelocityDown = 0.0f;
                                        players[j].VelocityUp = jumpVelocity / 1.8f;

                                        if (players[i].Color != players[j].Color) teamScores[teams.IndexOf(players[j].Color)]++;
                                        else if (players[i].Color == players[j].Color && pointPenalty == "Yes" && teamScores[teams.IndexOf(players[j].Color)] > 0)
                                        {
                                            teamScores[teams.IndexOf(players[j].Color)]--;
                                        }
                                    }
                                }
                            }
                        }

                        // Reset per player so the vertical step below reflects only this player's
                        // block contacts.
                        jumpHit = fallHit = false;

                        // Resolves player i against each block it overlaps, in block order; a
                        // later block acts on the position an earlier one already corrected.
                        for (int j = 0; j < blocks.Count; j++)
                        {
                            // Player-to-block collision
                            hitBox = new Rectangle((int)players[i].Position.X, (int)players[i].Position.Y, players[i].Width, players[i].Height);

                            // Only blocks whose own hitbox overlaps the player are resolved; the
                            // padding checks below then decide which side was hit.
                            if (hitBox.Intersects(blocks[j].HitBox))
                            {
                                // Player hits spike
                                if (blocks[j].Type == "spike")
                                {
                                    // Touching a spike kills at once with the same point penalty
                                    // as falling, and break ends the block scan for this player.
                                    if (playSounds == "All" || playSounds == "SFX Only") sfxDie.Play();
                                    robotParticles.Create(new Vector2(players[i].Position.X + players[i].Width / 2, players[i].Position.Y + players[i].Height / 2), particleCount - 2, 2, 50, players[i].Color);
                                    robotParticles.Create(new Vector2(players[i].Position.X + players[i].Width / 2, players[i].Position.Y + players[i].Height / 2), 2, 2, 50, Color.White);
                                    players[i].Die();

                                    if (pointPenalty == "Yes" && teamScores[teams.IndexOf(players[i].Color)] > 0) teamScores[teams.IndexOf(players[i].Color)]--;
                                    break;
                                }

                                // Player hits object
                                if (blocks[j].Type != "platform" && (hitBox.Y < blocks[j].Position.Y + blocks[j].Height
                                 && hitBox.Y > blocks[j].Position.Y && hitBox.X + hitBox.Width > blocks[j].Position.X + collisionPadding && hitBox.X < blocks[j].Position.X + blocks[j].Width - collisionPadding))
                                {
                                    // Head bump: i's top edge lies inside a non-platform block,
                                    // away from its side padding. i stops rising and is pushed
                                    // down to the block's bottom, and jumpHit skips this frame's
                                    // rise; platforms can be passed from below.
                                    jumpHit = true;
                                    players[i].VelocityUp = 0;
                                    players[i].Position.Y += blocks[j].Position.Y + blocks[j].Height - hitBox.Y;
                                }
                                // Player falls on a block
                                else if (players[i].VelocityUp <= 0 && (hitBox.Y + hitBox.Height > blocks[j].Position.Y && hitBox.Y + hitBox.Height < blocks[j].Position.Y + blocks[j].Height
                                  && players[i].Position.Y + players[i].Height - players[i].VelocityDown - collisionPadding < blocks[j].Position.Y && hitBox.X + hitBox.Width > blocks[j].Position.X + collisionPadding && hitBox.X < blocks[j].Position.X + blocks[j].Width - collisionPadding))
                                {
                                    // Player lands on a spring
                                    if (blocks[j].Type == "spring" && hitBox.X + hitBox.Width > blocks[j].Position.X + collisionPadding * 2 && hitBox.X < blocks[j].Position.X + blocks[j].Width - collisionPadding * 2)
                                    {
                                        if (playSounds == "All" || playSounds == "SFX Only") sfxJump2.Play();
                                        players[i].Jumping = true;
                                        players[i].VelocityDown = 0;
                                        // Landing on a spring needs the tighter overlap of twice
                                        // collisionPadding. It launches at 16 × 1.375 = 22 and
                                        // sets AirTime to 100, outside both AirTime windows
                                        // UpdateHuman checks, so the A button cannot lengthen or
                                        // cut the launch as it starts.
                                        players[i].VelocityUp = jumpVelocity * 1.375f;
                                        players[i].AirTime = 100;
                                        blocks[j].Spring(springUpTexture);
                                        break;
                                    }
                                    else
                                    {
                                        // Reached on a landing: i is not rising, its bottom edge
                                        // is inside the block, and its bottom before this frame's
                                        // fall (Y + Height - VelocityDown - padding) was above the
                                        // block's top, so only arrival from above counts.
                                        // Platforms can be landed on.
                                        fallHit = true;
                                        // Moves i up so its bottom sits one pixel inside the
                                        // block's top: block top at 400 and bottom at 407 moves Y
                                        // up by 6, leaving the bottom at 401. That pixel of
                                        // overlap keeps i intersecting the block next frame, so
                                        // the landing branch keeps holding it.
                                        players[i].Position.Y -= (int)(hitBox.Y + hitBox.Height - blocks[j].Position.Y) - 1; // Hacked!
                                        players[i].Jumping = false;
                                        players[i].VelocityDown = 0;
                                    }
                                }
                                // Player hits right side of a block
                                else if (blocks[j].Type != "platform" && (hitBox.X + hitBox.Width > blocks[j].Position.X && hitBox.X < blocks[j].Position.X
                                 && hitBox.Y + hitBox.Height > blocks[j].Position.Y + collisionPadding && hitBox.Y < blocks[j].Position.Y + blocks[j].Height - collisionPadding))
                                {
                                    // i's left edge is left of the block and its right edge inside
                                    // it, within the vertical padding: i is pushed left until its
                                    // right edge meets the block's left edge. Platforms never
                                    // block sideways.
                                    players[i].Position.X -= hitBox.X + hitBox.Width - blocks[j].Position.X;
                                }
                                // Player hits left side of a block
                                else if (blocks[j].Type != "platform" && (hitBox.X < blocks[j].Position.X + blocks[j].Width && hitBox.X > blocks[j].Position.X
                                 && hitBox.Y + hitBox.Height > blocks[j].Position.Y + collisionPadding && hitBox.Y < blocks[j].Position.Y + blocks[j].Height - collisionPadding))
                                {
                                    // i's left edge is inside the block: i moves right so its left
                                    // edge meets the block's right edge; subtracting hitBox.X -
                                    // Position.X allows for the fraction the int cast dropped.
                                    players[i].Position.X = blocks[j].Position.X + blocks[j].Width - (hitBox.X - players[i].Position.X);
                                }
                            }
                        }

                        // Ceiling bump
                        if (players[i].VelocityUp > 0 && !jumpHit)
                        {
                            // Rising: with no head bump found, i moves up by VelocityUp and is
                            // tested against ceilings again at the new position, so a rise that
                            // entered a block this frame is pushed back below it.
                            players[i].Position.Y -= players[i].VelocityUp;
                            for (int j = 0; j < blocks.Count; j++)
                            {
                                hitBox = new Rectangle((int)players[i].Position.X, (int)players[i].Position.Y, players[i].Width, players[i].Height);

                                if (blocks[j].Type != "platform" && (hitBox.Y < blocks[j].Position.Y + blocks[j].Height
                                    && hitBox.Y > blocks[j].Position.Y && hitBox.X + hitBox.Width > blocks[j].Position.X + collisionPadding && hitBox.X < blocks[j].Position.X + blocks[j].Width - collisionPadding))
                                {
                                    players[i].VelocityUp = 0;
                                    players[i].Position.Y += blocks[j].Position.Y + blocks[j].Height - hitBox.Y;
                                }
                            }
                        }
                        else if (players[i].VelocityUp < 1 && !fallHit)
                        {
                            // Falling: when VelocityUp is under 1 and no landing was found, i
                            // drops by VelocityDown and is tested for landings at the new
                            // position. Springs are excluded here; the block scan above launches
                            // from them on the next frame.
                            players[i].Position.Y += players[i].VelocityDown;
                            for (int j = 0; j < blocks.Count; j++)
                            {
                                hitBox = new Rectangle((int)players[i].Position.X, (int)players[i].Position.Y, players[i].Width, players[i].Height);

                                if (blocks[j].Type != "spring" && players[i].VelocityUp <= 0 && (hitBox.Y + hitBox.Height > blocks[j].Position.Y && hitBox.Y + hitBox.Height < blocks[j].Position.Y + blocks[j].Height
                                  && players[i].Position.Y + players[i].Height - players[i].VelocityDown - collisionPadding < blocks[j].Position.Y && hitBox.X + hitBox.Width > blocks[j].Position.X + collisionPadding && hitBox.X < blocks[j].Position.X + blocks[j].Width - collisionPadding))
                                {
                                    players[i].Position.Y -= (int)(hitBox.Y + hitBox.Height - blocks[j].Position.Y) - 1; // Hacked!
                                    players[i].Jumping = false;
                                    players[i].VelocityDown = 0;
                                }
                            }
                        }

                        // Prevent player from moving off-screen horizontally
                        players[i].Position.X = MathHelper.Clamp(players[i].Position.X, 0, screenWidth - players[i].Width);
                    }
                }
            }
        }

        /// <summary>
        /// Turns player i's pad into velocities and horizontal motion; UpdateGameplay then applies
        /// VelocityUp and VelocityDown and resolves collisions. Without A input the rise shrinks by
        /// 1 per frame, and once it is spent the fall speed grows by 0.3 per frame until it reaches
        /// jumpVelocity. The stick moves by its deflection times walkingSpeed times Velocity; the
        /// D-pad is read only when the stick is centered and moves at the full rate.
        /// </summary>
        private void UpdateHuman(int i)
        {
            // Vertical movement and jumps
            if (players[i].Jumping == false && players[i].VelocityDown <= 0 && players[i].VelocityUp <= 0
             && players[i].CurrentGamePadState.Buttons.A == ButtonState.Pressed && players[i].PreviousGamePadState.Buttons.A == ButtonState.Released)
            {
                if (playSounds == "All" || playSounds == "SFX Only") sfxJump1.Play();
                players[i].Jumping = true;
                players[i].VelocityUp = jumpVelocity / 2;
                players[i].VelocityDown = 0;
            }
            else
            {
                // Controlled jump
                if (players[i].Jumping && players[i].AirTime > 1 && players[i].AirTime < 11 && players[i].CurrentGamePadState.Buttons.A == ButtonState.Pressed)
                {
                    players[i].VelocityUp += 0.25f;
                }
                // Controlled drop
                else if (players[i].Jumping && players[i].VelocityUp > 0 && players[i].AirTime < 50 && players[i].CurrentGamePadState.Buttons.A == ButtonState.Released)
                {
                    // Letting go of A while still rising before AirTime 50 takes 2 off per frame,
                    // cutting the jump short.
                    players[i].VelocityUp -= 2.0f;
                }
                // Rise
                else if (players[i].VelocityUp > 0) players[i].VelocityUp--;
                // Fall
                else if (players[i].VelocityDown < jumpVelocity) players[i].VelocityDown += 0.3f;
            }

            // Horizontal movement
            if (players[i].CurrentGamePadState.ThumbSticks.Left.X < 0) players[i].Position.X += players[i].CurrentGamePadState.ThumbSticks.Left.X * walkingSpeed * players[i].Velocity;
            else if (players[i].CurrentGamePadState.ThumbSticks.Left.X > 0) players[i].Position.X += players[i].CurrentGamePadState.ThumbSticks.Left.X * walkingSpeed * players[i].Velocity;
            else if (players[i].CurrentGamePadState.DPad.Left == ButtonState.Pressed) players[i].Position.X += -1.0f * walkingSpeed * players[i].Velocity;
            else if (players[i].CurrentGamePadState.DPad.Right == ButtonState.Pressed) players[i].Position.X += 1.0f * walkingSpeed * players[i].Velocity;
        }

        /// <summary>
        /// Steers robot i with the same gravity as humans but no A-button control: it turns toward
        /// the player it follows, jumps near other players, at walls and over gaps, and turns back
        /// at a pit when no block beyond it is found.
        /// </summary>
        private void UpdateAI(int i)
        {
            if (players[i].VelocityUp > 0) players[i].VelocityUp--;
            else if (players[i].VelocityDown < jumpVelocity) players[i].VelocityDown += 0.3f;

            hitBox = new Rectangle((int)players[i].Position.X, (int)players[i].Position.Y, players[i].Width, players[i].Height);
            // Band across the full screen width starting one Following height above that player's
            // position and three heights tall; the robot turns toward its target only while it
            // overlaps this band, that is, while roughly level with it.
            hitBox2 = new Rectangle(0, (int)(players[i].Following.Position.Y - players[i].Following.Height), screenWidth, players[i].Following.Height * 3);

            if (hitBox.Intersects(hitBox2))
            {
                // A turn needs Delay over 50, then resets Delay and zeroes Velocity, so turns are
                // spaced out and each one starts from zero speed.
                if (players[i].Following.Position.X < players[i].Position.X && players[i].Delay > 50 && players[i].Direction != "left")
                {
                    players[i].Delay = 0;
                    players[i].Velocity = 0;
                    players[i].Direction = "left";
                }
                else if (players[i].Following.Position.X > players[i].Position.X && players[i].Delay > 50 && players[i].Direction != "right")
                {
                    players[i].Delay = 0;
                    players[i].Velocity = 0;
                    players[i].Direction = "right";
                }
            }

            // Robots move at Velocity × 4 / 1.5, two thirds of the human walking speed.
            if (players[i].Direction == "left") players[i].Position.X -= players[i].Velocity * walkingSpeed / 1.5f;
            else if (players[i].Direction == "right") players[i].Position.X += players[i].Velocity * walkingSpeed / 1.5f;

            for (int k = 0; k < players.Count; k++)
            {
                if (k != i)
                {
                    hitBox = new Rectangle((int)players[i].Position.X, (int)players[i].Position.Y, players[i].Width, players[i].Height);
                    // Each other player's box is grown to three times its width and height around
                    // it; a grounded robot jumps at full jumpVelocity when this zone overlaps it
                    // and the zone's left edge lies in the direction of travel.
                    hitBox2 = new Rectangle((int)players[k].Position.X - players[k].Width, (int)players[k].Position.Y - players[k].Height, players[k].Width * 3, players[k].Height * 3);

                    if (!players[i].Jumping && hitBox.Intersects(hitBox2)
                     && ((players[i].Direction == "left" && hitBox2.X < players[i].Position.X)
                     || (players[i].Direction == "right" && hitBox2.X > players[i].Position.X)))
                    {
                        players[i].Jumping = true;
                        players[i].VelocityUp = jumpVelocity;
                        players[i].VelocityDown = 0;
                    }
                }
            }

            // Refreshes GridPosition for the pit checks after the block scan.
            FindGridPosition(i);
            
            // Nearby block-to-human collision
            deathPit = true;

            for (int k = 0; k < blocks.Count; k++)
            {
                hitBox = new Rectangle((int)players[i].Position.X, (int)players[i].Position.Y, players[i].Width, players[i].Height);
                if (hitBox.Intersects(blocks[k].HitBox))
                {
                    // A non-platform block pressing against the robot's right or left side, within
                    // the vertical padding, makes a grounded robot jump over it.
                    if (blocks[k].Type != "platform" && (hitBox.X + hitBox.Width > blocks[k].Position.X && hitBox.X < blocks[k].Position.X
                    && hitBox.Y + hitBox.Height > blocks[k].Position.Y + collisionPadding && hitBox.Y < blocks[k].Position.Y + blocks[k].Height - collisionPadding))
                    {
                        if (!players[i].Jumping && players[i].VelocityDown <= 0)
                        {
                            players[i].Jumping = true;
                            players[i].VelocityUp = jumpVelocity;
                            players[i].VelocityDown = 0;
                        }
                    }
                    else if (blocks[k].Type != "platform" && (hitBox.X < blocks[k].Position.X + blocks[k].Width && hitBox.X > blocks[k].Position.X && hitBox.Y + hitBox.Height > blocks[k].Position.Y + collisionPadding && hitBox.Y < blocks[k].Position.Y + blocks[k].Height - collisionPadding))
                    {
                        if (!players[i].Jumping && players[i].VelocityDown <= 0)
                        {
                            players[i].Jumping = true;
                            players[i].VelocityUp = jumpVelocity;
                            players[i].VelocityDown = 0;
                        }
                    }
                }
                else
                {
                    // For a block not yet touched, a one-pixel line at the block's mid-height,
                    // reaching one block width past each side, acts as a trip wire: a grounded
                    // robot heading toward it jumps early.
                    hitBox2 = new Rectangle((int)blocks[k].Position.X - blocks[k].Width, (int)blocks[k].Position.Y + blocks[k].Height / 2, blocks[k].Width * 3, 1);

                    if (!players[i].Jumping && players[i].VelocityDown <= 0 && hitBox.Intersects(hitBox2) && blocks[k].Type != "platform"
                     && ((players[i].Direction == "left" && hitBox2.X < players[i].Position.X)
                     || (players[i].Direction == "right" && hitBox2.X > players[i].Position.X)))
                    {
                        players[i].Jumping = true;
                        players[i].VelocityUp = jumpVelocity;
                        players[i].VelocityDown = 0;
                    }
                }

                // Death pit detection
                if (players[i].Direction == "left") hitBox2 = new Rectangle((int)players[i].Position.X - players[i].Width * 2, (int)players[i].Position.Y + players[i].Height, players[i].Width * 2, screenHeight);
                else hitBox2 = new Rectangle((int)players[i].Position.X + players[i].Width, (int)players[i].Position.Y + players[i].Height, players[i].Width * 2, screenHeight);

                // The region just built is two robot widths wide on the side the robot faces, from
                // its feet down screenHeight pixels; any block inside it means there is ground
                // ahead.
                if (hitBox2.Intersects(blocks[k].HitBox)) deathPit = false;
            }

            // With no ground ahead the robot jumps if a block lies one row down and three block
            // widths to the left, or four to the right, measured from its grid corner; otherwise
            // it turns around. With a 40-pixel block texture at GridPosition (400, 320), left
            // checks (280, 360) and right checks (560, 360).
            if (deathPit && players[i].Direction == "left")
            {
                if (HasBlock(new Vector2(players[i].GridPosition.X - blockTexture.Width * 3, players[i].GridPosition.Y + blockTexture.Height), 0))
                {
                    players[i].Jumping = true;
                    players[i].VelocityUp = jumpVelocity;
                    players[i].VelocityDown = 0;
                }
                else
                {
                    players[i].Direction = "right";
                    players[i].Velocity = 0;
                }
            }
            else if (deathPit && players[i].Direction == "right")
            {
                if (HasBlock(new Vector2(players[i].GridPosition.X + blockTexture.Width * 4, players[i].GridPosition.Y + blockTexture.Height), 0))
                {
                    players[i].Jumping = true;
                    players[i].VelocityUp = jumpVelocity;
                    players[i].VelocityDown = 0;
                }
                else
                {
                    players[i].Direction = "left";
                    players[i].Velocity = 0;
                }
            }
        }

        /// <summary>
        /// Drives the pause panel with the pad of players[playerPaused], the index set when the
        /// game paused. A plain pause offers Continue, Restart Level and Quit; after a win the same
        /// slots are Build New Level, Replay Current Level and Quit; the nag screen offers two, buy
        /// and decline.
        /// </summary>
        public void UpdatePause()
        {
            for (int i = 0; i < players.Count; i++) players[i].Delay--;

            // Start resumes only a plain pause; the win and nag panels close only through a chosen
            // item.
            if (winningTeam == Color.Black && nagScreen != 1 && players[playerPaused].CurrentGamePadState.Buttons.Start == ButtonState.Pressed &&
                players[playerPaused].PreviousGamePadState.Buttons.Start == ButtonState.Released)
            {
                playerPaused = -1;
            }
            else
            {
                if (players[playerPaused].CurrentGamePadState.DPad.Down == ButtonState.Pressed &&
                    players[playerPaused].PreviousGamePadState.DPad.Down == ButtonState.Released ||
                   (players[playerPaused].CurrentGamePadState.ThumbSticks.Left.Y < -0.8 &&
                    players[playerPaused].PreviousGamePadState.ThumbSticks.Left.Y > -0.8))
                {
                    if (playSounds == "All" || playSounds == "SFX Only") sfxSelect2.Play();

                    // Down wraps from the last item to the first, the last being 2 on the nag
                    // screen and 3 otherwise; up wraps the other way.
                    if (pauseItem == 3 || (pauseItem == 2 && nagScreen == 1)) pauseItem = 1;
                    else pauseItem++;
                }
                else if (players[playerPaused].CurrentGamePadState.DPad.Up == ButtonState.Pressed &&
                         players[playerPaused].PreviousGamePadState.DPad.Up == ButtonState.Released ||
                        (players[playerPaused].CurrentGamePadState.ThumbSticks.Left.Y > 0.8 &&
                         players[playerPaused].PreviousGamePadState.ThumbSticks.Left.Y < 0.8))
                {
                    if (playSounds == "All" || playSounds == "SFX Only") sfxSelect2.Play();

                    if (pauseItem == 1 && nagScreen == 1) pauseItem = 2;
                    else
                    if (pauseItem == 1) pauseItem = 3;
                    else pauseItem--;
                }

                // pauseItem 1 means buy on the nag screen, Build New Level after a win and
                // Continue otherwise; Continue has no branch of its own and just reaches the
                // unpause below.
                if (players[playerPaused].CurrentGamePadState.Buttons.A == ButtonState.Pressed &&
                    players[playerPaused].PreviousGamePadState.Buttons.A == ButtonState.Released)
                {
                    // Nag screen
                    if (pauseItem == 1 && nagScreen == 1)
                    {
                        PurchaseGame();
                    }
                    // Build a new level
                    else if (pauseItem == 1 && winningTeam != Color.Black)
                    {
                        // New level: everyone returns to the center cell, scores clear, blocks and
                        // particles are dropped, and building restarts with the turnToBuild chosen
                        // when the winner was found.
                        phase = 1;

                        for (int i = 0; i < players.Count; i++)
                        {
                            players[i].Ready = false;
                            // Delay 45 is below the 55 the builder needs to place blocks, so an A
                            // still held from this menu does not place one at once.
                            players[i].Delay = 45;
                            players[i].Position = new Vector2((screenWidth / 2 - gridSpace / 2), (screenHeight / 2 - gridSpace / 2));
                            players[i].VelocityUp = players[i].VelocityDown = 0;
                        }

                        for (int i = 0; i < teamScores.Count; i++) teamScores[i] = 0;

                        blocks = new List<Block>();
                        robotParticles.particles = new List<Particle>();
                    }
                    // Retry game
                    else if (pauseItem == 2 && nagScreen != 1)
                    {
                        // Retry, item 2 outside the nag screen: the same player and score reset as
                        // a new level, but the blocks are kept and play returns to placement.
                        for (int i = 0; i < players.Count; i++)
                        {
                            players[i].Ready = false;
                            players[i].Delay = 45;
                            players[i].Position = new Vector2((screenWidth / 2 - gridSpace / 2), (screenHeight / 2 - gridSpace / 2));
                            players[i].VelocityUp = players[i].VelocityDown = 0;
                        }

                        for (int i = 0; i < teamScores.Count; i++) teamScores[i] = 0;

                        robotParticles.particles = new List<Particle>();

                        phase = 2;
                        blockType = "block";
                    }
                    // Quit
                    else if (pauseItem == 3)
                    {
                        if (playSounds == "All" || playSounds == "SFX Only") sfxSignout.Play();
                        // Quit returns to the menu with players still joined but not ready; menu
                        // options, textures and the players list persist, since InitializeMenu and
                        // LoadMenuContent do not run again.
                        screen = 1;
                        warning = 0;

                        for (int i = 0; i < players.Count; i++)
                        {
                            players[i].Ready = false;
                            players[i].Delay = 0;
                        }
                    }

                    // Every chosen item closes the panel and clears the winner; a dismissed nag
                    // becomes 2 so the score check does not reopen it until placement sets it back
                    // to 0.
                    playerPaused = -1;
                    winningTeam = Color.Black;
                    if (nagScreen == 1) nagScreen = 2;
                }
            }
        }

        /// <summary>
        /// Puts player i on a randomly chosen block; until Delay reaches 50 it does nothing, which
        /// delays spawns and respawns.
        /// </summary>
        public void RandomPosition(int i)
        {
            if (players[i].Delay < 50) return;

            // Pick an open, non-spike block that is not on the top row
            do
            {
                // Retries random picks until the block is below the top row, not a spike, and the
                // cell above it is empty or holds only a platform; the Start check in
                // UpdateBuilding requires at least one block below the top row with such a cell
                // above it.
                randomBlock = random.Next(0, blocks.Count);
            }
            while (blocks[randomBlock].Position.Y == 0 || blocks[randomBlock].Type == "spike"
                || HasBlock(new Vector2(blocks[randomBlock].Position.X, blocks[randomBlock].Position.Y - blocks[randomBlock].Height), 1));

            // Stands the player in the cell directly above the chosen block.
            players[i].Position = new Vector2(blocks[randomBlock].Position.X, blocks[randomBlock].Position.Y - blocks[randomBlock].Height);

            // During placement and play a spawn also marks the player Ready, plays the appear
            // sound and bursts gray particles around it.
            if (phase >= 2)
            {
                players[i].Ready = true;
                if (playSounds == "All" || playSounds == "SFX Only") sfxAppear.Play();
                robotParticles.Create(new Vector2(players[i].Position.X + players[i].Width / 2, players[i].Position.Y + players[i].Height / 2), particleCount, 3, 50, Color.Gray);
            }
        }

        /// <summary>
        /// Returns whether a block sits exactly at coords, comparing positions for equality, so
        /// coords must already be a snapped grid corner. With skipPlatforms 1 a platform there
        /// counts as empty, which lets players be placed in a platform's cell; with 0 any block
        /// counts.
        /// </summary>
        public bool HasBlock(Vector2 coords, int skipPlatforms)
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                // Exit as soon as one is found
                if (blocks[i].Position.X == coords.X && blocks[i].Position.Y == coords.Y)
                {
                    // The first block found at the coordinates decides the answer.
                    if (skipPlatforms == 1 && blocks[i].Type == "platform") return false;
                    else return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Offers the full game to players[0]'s profile: the marketplace if that profile is signed
        /// in and allowed to buy content, otherwise a one-pane sign-in prompt limited to online
        /// profiles.
        /// </summary>
        private void PurchaseGame()
        {
            var gamer = Gamer.SignedInGamers[players[0].Index];
            if (gamer != null && gamer.Privileges.AllowPurchaseContent) Guide.ShowMarketplace(players[0].Index);
            else Guide.ShowSignIn(1, true);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clears to mid-gray and draws the grid texture under everything in a single
            // SpriteBatch pass; DrawMenu and DrawGameplay only add to that batch.
            GraphicsDevice.Clear(new Color(144, 144, 144));

            spriteBatch.Begin();

            // Gridlines
            spriteBatch.Draw(gridTexture, Vector2.Zero, Color.White);

            if (screen == 1)
            {
                DrawMenu();
            }
            else if (screen == 2)
            {
                DrawGameplay();
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws four robot slots, the title panel and a message panel whose content depends on
        /// warning and on whether every joined player is ready.
        /// </summary>
        private void DrawMenu()
        {
            #region Robot Panels

            int robotPanelX;
            int robotPanelY;

            int i = 0;
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                // Slots are 8 cells apart: x = 80 + i × 320 gives 80, 400, 720 and 1040, each a
                // 160-pixel square at y = 80, one per PlayerIndex.
                robotPanelX = 2 * gridSpace + i * gridSpace * 8;
                robotPanelY = 2 * gridSpace;

                // Alpha 25 makes the dark fill mostly see-through over the grid.
                spriteBatch.Draw(pixel, new Rectangle(robotPanelX, robotPanelY, gridSpace * 4, gridSpace * 4), new Color(25, 25, 25, 25));

                bool joined = false;
                for (int j = 0; j < players.Count; j++)
                {
                    if (players[j].Index == index)
                    {
                        // Back wheel, tinted body and front wheel are layered at the same spot, so
                        // only the body takes the team color.
                        spriteBatch.Draw(bigBackWheelTexture, new Vector2(robotPanelX + 20, robotPanelY + 10), Color.White);
                        spriteBatch.Draw(robotTextures[players[j].RoboIndex], new Vector2(robotPanelX + 20, robotPanelY + 10), players[j].Color);
                        spriteBatch.Draw(bigFrontWheelTexture, new Vector2(robotPanelX + 20, robotPanelY + 10), Color.White);

                        // The ready badge sits just right of the robot, using robotTextures[0] as
                        // the width reference.
                        if (players[j].Ready) spriteBatch.Draw(readyTexture, new Vector2(robotPanelX + robotTextures[0].Width + 5, robotPanelY - 10), Color.White);
                        joined = true;
                        break;
                    }
                }

                // Unclaimed slots show the A button centered in their square.
                if (!joined)
                    spriteBatch.Draw(aButtonTexture, new Vector2(robotPanelX + gridSpace * 2 - aButtonTexture.Width / 2, robotPanelY + gridSpace * 2 - aButtonTexture.Height / 2), Color.White);

                i++;
            }

            #endregion

            #region Title Panel

            // Title panel at (80, 280), 200 by 360.
            panelWidth = gridSpace * 5;
            panelHeight = gridSpace * 9;
            panelX = gridSpace * 2;
            panelY = gridSpace * 7;

            spriteBatch.Draw(pixel, new Rectangle(panelX, panelY, panelWidth, panelHeight), new Color(25, 25, 25, 25));
            
            spriteBatch.DrawString(menuFontBig, "Build 'n", new Vector2(panelX + 10, panelY + 8), Color.White);
            spriteBatch.DrawString(menuFontBig, "Bump", new Vector2(panelX + 10, panelY + 50), Color.White);
            
            spriteBatch.DrawString(menuFontSmall, "Game by", new Vector2(panelX + 10, panelY + 221), Color.White);
            spriteBatch.DrawString(menuFontSmall, "Jory Vance", new Vector2(panelX + 10, panelY + 239), Color.White);
            
            spriteBatch.DrawString(menuFontSmall, "Music by", new Vector2(panelX + 10, panelY + 300), Color.White);
            spriteBatch.DrawString(menuFontSmall, "Kevin MacLeod", new Vector2(panelX + 10, panelY + 318), Color.White);

            #endregion

            #region Message Panel

            // Message panel at (360, 280), 840 by 360; a warning takes priority, then the options
            // or the ready instructions.
            panelWidth = gridSpace * 21;
            panelHeight = gridSpace * 9;
            panelX = gridSpace * 9;
            panelY = gridSpace * 7;

            spriteBatch.Draw(pixel, new Rectangle(panelX, panelY, panelWidth, panelHeight), new Color(25, 25, 25, 25));

            if (warning == 1)
            {
                spriteBatch.DrawString(menuFontMedium, "Wait! This is supposed to be a multiplayer game!", new Vector2(panelX + 10, panelY + 25), Color.White);
                spriteBatch.DrawString(menuFontMedium, "You are welcome to press START, anyway, and try", new Vector2(panelX + 10, panelY + 65), Color.White);
                spriteBatch.DrawString(menuFontMedium, "it by yourself, but... please find some friends.", new Vector2(panelX + 10, panelY + 105), Color.White);
            }
            else if (warning == 2)
            {
                spriteBatch.DrawString(menuFontMedium, "Um... everyone is on the same team. No one can", new Vector2(panelX + 10, panelY + 25), Color.White);
                spriteBatch.DrawString(menuFontMedium, "win this way. But then again, no one can lose!", new Vector2(panelX + 10, panelY + 65), Color.White);
                spriteBatch.DrawString(menuFontMedium, "Maybe that's not so bad. Press START to find out.", new Vector2(panelX + 10, panelY + 105), Color.White);
            }
            else if (players.Count >= 1)
            {
                // Recomputed so drawing matches UpdateMenu's rule that options appear only once
                // every joined player is ready.
                playersReady = 0;
                for (i = 0; i < players.Count; i++)
                    if (players[i].Ready) playersReady++;

                if (playersReady == players.Count)
                {
                    if (Guide.IsTrialMode)
                    {
                        spriteBatch.DrawString(menuFontMedium, "In the demo, these settings are locked in place.", new Vector2(panelX + 10, panelY + 25), Color.White);
                        spriteBatch.DrawString(menuFontMedium, "Player " + players[0].Index + ", press START to try the game as is,", new Vector2(panelX + 10, panelY + 65), Color.White);
                        spriteBatch.DrawString(menuFontMedium, "or press the Y button to buy the full game.", new Vector2(panelX + 10, panelY + 105), Color.White);
                    }
                    else
                    {
                        spriteBatch.DrawString(menuFontMedium, "Player " + players[0].Index + ", you're in charge of the game options.", new Vector2(panelX + 10, panelY + 25), Color.White);
                        spriteBatch.DrawString(menuFontMedium, "Try changing some of these values,", new Vector2(panelX + 10, panelY + 65), Color.White);
                        spriteBatch.DrawString(menuFontMedium, "then press START to begin the building phase!", new Vector2(panelX + 10, panelY + 105), Color.White);
                    }

                    #region Gameplay Options

                    // Position Left
                    txt = "Position: ";
                    // Options are drawn in two columns at panelX + 50 and + 450, rows at + 185, +
                    // 225 and + 265, the layout menuItem 1 to 6 navigates. Each value is placed
                    // right after its measured label; the highlighted one gets a warm tint and the
                    // option arrow 40 pixels left of the label.
                    tempX = panelX + 50;
                    tempY = panelY + 185;
                    
                    spriteBatch.DrawString(menuFontMedium, txt, new Vector2(tempX, tempY), Color.White);

                    if (menuItem == 1)
                    {
                        spriteBatch.Draw(optionTexture, new Vector2(tempX - 40, tempY), Color.White);
                        spriteBatch.DrawString(menuFontMedium, position, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), new Color(255, 231, 205));
                    }
                    else spriteBatch.DrawString(menuFontMedium, position, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), Color.White);

                    // Build Turn Left
                    txt = "Build Turn: ";
                    tempX = panelX + 50;
                    tempY = panelY + 225;
                    
                    spriteBatch.DrawString(menuFontMedium, txt, new Vector2(tempX, tempY), Color.White);

                    if (menuItem == 2)
                    {
                        spriteBatch.Draw(optionTexture, new Vector2(tempX - 40, tempY), Color.White);
                        spriteBatch.DrawString(menuFontMedium, nextBuilder, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), new Color(255, 231, 205));
                    }
                    else spriteBatch.DrawString(menuFontMedium, nextBuilder, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), Color.White);

                    // Points to Win Left
                    txt = "Points to Win: ";
                    tempX = panelX + 50;
                    tempY = panelY + 265;
                    
                    spriteBatch.DrawString(menuFontMedium, txt, new Vector2(tempX, tempY), Color.White);

                    if (menuItem == 3)
                    {
                        spriteBatch.Draw(optionTexture, new Vector2(tempX - 40, tempY), Color.White);
                        // Concatenating with an empty string turns the integer into text.
                        spriteBatch.DrawString(menuFontMedium, "" + pointsToWin, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), new Color(255, 231, 205));
                    }
                    else spriteBatch.DrawString(menuFontMedium, "" + pointsToWin, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), Color.White);

                    // Point Penalties Right
                    txt = "Point Penalties: ";
                    tempX = panelX + 450;
                    tempY = panelY + 185;
                    
                    spriteBatch.DrawString(menuFontMedium, txt, new Vector2(tempX, tempY), Color.White);

                    if (menuItem == 4)
                    {
                        spriteBatch.Draw(optionTexture, new Vector2(tempX - 40, tempY), Color.White);
                        spriteBatch.DrawString(menuFontMedium, pointPenalty, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), new Color(255, 231, 205));
                    }
                    else spriteBatch.DrawString(menuFontMedium, pointPenalty, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), Color.White);

                    // Friendly Fire Right
                    txt = "Friendly Fire: ";
                    tempX = panelX + 450;
                    tempY = panelY + 225;
                    
                    spriteBatch.DrawString(menuFontMedium, txt, new Vector2(tempX, tempY), Color.White);

                    if (menuItem == 5)
                    {
                        spriteBatch.Draw(optionTexture, new Vector2(tempX - 40, tempY), Color.White);
                        spriteBatch.DrawString(menuFontMedium, friendlyFire, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), new Color(255, 231, 205));
                    }
                    else spriteBatch.DrawString(menuFontMedium, friendlyFire, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), Color.White);

                    // Play Sounds Right
                    txt = "Play Sounds: ";
                    tempX = panelX + 450;
                    tempY = panelY + 265;

                    spriteBatch.DrawString(menuFontMedium, txt, new Vector2(tempX, tempY), Color.White);

                    if (menuItem == 6)
                    {
                        spriteBatch.Draw(optionTexture, new Vector2(tempX - 40, tempY), Color.White);
                        spriteBatch.DrawString(menuFontMedium, playSounds, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), new Color(255, 231, 205));
                    }
                    else spriteBatch.DrawString(menuFontMedium, playSounds, new Vector2(menuFontMedium.MeasureString(txt).X + tempX, tempY), Color.White);

                    #endregion
                }
                else
                {
                    spriteBatch.DrawString(menuFontMedium, "Press up/down to change your robot character and", new Vector2(panelX + 10, panelY + 25), Color.White);
                    spriteBatch.DrawString(menuFontMedium, "left/right to change your color and team.", new Vector2(panelX + 10, panelY + 65), Color.White);
                    spriteBatch.DrawString(menuFontMedium, "Press A again to mark that you are ready.", new Vector2(panelX + 10, panelY + 105), Color.White);
                }
            }
            else
            {
                spriteBatch.DrawString(menuFontMedium, "Build your own levels right before you play on", new Vector2(panelX + 10, panelY + 25), Color.White);
                spriteBatch.DrawString(menuFontMedium, "them in this head-stomping multiplayer game!", new Vector2(panelX + 10, panelY + 65), Color.White);
                spriteBatch.DrawString(menuFontMedium, "Press the A button to join in or BACK to quit.", new Vector2(panelX + 10, panelY + 105), Color.White);
            }

            #endregion
        }

        /// <summary>
        /// Draws the pause, win or nag panel while paused; otherwise the building instructions,
        /// blocks, cursors, robots, particles and, during play, the team scores.
        /// </summary>
        private void DrawGameplay()
        {
            if (playerPaused != -1)
            {
                #region Pause Panel

                // Pause panel at (120, 120), 1040 by 480.
                panelWidth = gridSpace * 26;
                panelHeight = gridSpace * 12;
                panelX = gridSpace * 3;
                panelY = gridSpace * 3;

                spriteBatch.Draw(pixel, new Rectangle(panelX, panelY, panelWidth, panelHeight), new Color(25, 25, 25, 25));

                // Nag screen
                if (nagScreen == 1)
                {
                    spriteBatch.DrawString(menuFontMedium, "Nag Screen!", new Vector2(panelX + 50, panelY + 65), Color.White);
                    spriteBatch.DrawString(menuFontMedium, "Player " + players[0].Index + ", would you like to buy the full version?", new Vector2(panelX + 50, panelY + 105), Color.White);
                }
                else
                {
                    // Win text
                    if (winningTeam != Color.Black)
                    {
                        // The winner's name comes from its palette index set in InitializeMenu.
                        if (winningTeam == teamColors[0]) txt = "Yellow";
                        else if (winningTeam == teamColors[1]) txt = "Red";
                        else if (winningTeam == teamColors[2]) txt = "Blue";
                        else if (winningTeam == teamColors[3]) txt = "Green";
                        else if (winningTeam == teamColors[4]) txt = "Purple";

                        spriteBatch.DrawString(menuFontMedium, txt + " Team Wins!", new Vector2(panelX + 50, panelY + 65), Color.White);
                        spriteBatch.DrawString(menuFontMedium, "Player " + players[turnToBuild].Index + ", you get to decide what to do next.", new Vector2(panelX + 50, panelY + 105), Color.White);
                    }
                    else
                    {
                        // A plain pause names the player whose controller paused.
                        spriteBatch.DrawString(menuFontMedium, "Bathroom Break! (Player " + players[playerPaused].Index + ")", new Vector2(panelX + 50, panelY + 65), Color.White);
                    }
                }

                // Pause Item 1
                if (nagScreen == 1)
                {
                    txt = "Yes, take my money";
                    tempY = panelY + 185;
                }
                else
                {
                    if (winningTeam != Color.Black)
                    {
                        txt = "Build New Level";
                        tempY = panelY + 185;
                    }
                    else
                    {
                        txt = "Continue";
                        tempY = panelY + 145;
                    }
                }

                // Item rows line up with UpdatePause's numbering: three rows from + 185 after a
                // win, from + 145 on a plain pause, and two on the nag screen, where item 3 is
                // hidden because UpdatePause wraps at 2.
                tempX = panelX + 90;
                
                spriteBatch.DrawString(menuFontMedium, txt, new Vector2(tempX, tempY), Color.White);

                if (pauseItem == 1)
                {
                    spriteBatch.Draw(optionTexture, new Vector2(tempX - 45, tempY), Color.White);
                }

                // Pause Item 2
                if (nagScreen == 1)
                {
                    txt = "No, leave me alone";
                    tempY = panelY + 225;
                }
                else
                {
                    if (winningTeam != Color.Black)
                    {
                        txt = "Replay Current Level";
                        tempY = panelY + 225;
                    }
                    else
                    {
                        txt = "Restart Level";
                        tempY = panelY + 185;
                    }
                }

                tempX = panelX + 90;
                
                spriteBatch.DrawString(menuFontMedium, txt, new Vector2(tempX, tempY), Color.White);

                if (pauseItem == 2)
                {
                    spriteBatch.Draw(optionTexture, new Vector2(tempX - 45, tempY), Color.White);
                }

                // Pause Item 3
                if (nagScreen != 1)
                {
                    if (winningTeam != Color.Black)
                    {
                        tempY = panelY + 265;
                    }
                    else
                    {
                        tempY = panelY + 225;
                    }
                    
                    txt = "Quit to Main Menu";
                    tempX = panelX + 90;
                    
                    spriteBatch.DrawString(menuFontMedium, txt, new Vector2(tempX, tempY), Color.White);

                    if (pauseItem == 3)
                    {
                        spriteBatch.Draw(optionTexture, new Vector2(tempX - 45, tempY), Color.White);
                    }
                }

                #endregion
            }
            else
            {
                if (phase == 1)
                {
                    #region Building Phase

                    // Building panel at (80, 40), 1120 by 160; the invalid-level text replaces the
                    // instructions after a Start press finds no spawnable block.
                    panelWidth = gridSpace * 28;
                    panelHeight = gridSpace * 4;
                    panelX = gridSpace * 2;
                    panelY = gridSpace;

                    spriteBatch.Draw(pixel, new Rectangle(panelX, panelY, panelWidth, panelHeight), new Color(25, 25, 25, 25));

                    if (!blockCheck)
                    {
                        spriteBatch.DrawString(menuFontMedium, "Sorry, this isn't a valid level. There needs to", new Vector2(panelX + 10, panelY + 25), Color.White);
                        spriteBatch.DrawString(menuFontMedium, "be at least one open block for players to start on.", new Vector2(panelX + 10, panelY + 65), Color.White);
                    }
                    else
                    {
                        spriteBatch.DrawString(menuFontMedium, "Player " + players[turnToBuild].Index + ", use the A button to create blocks and the B button to", new Vector2(panelX + 10, panelY + 25), Color.White);
                        spriteBatch.DrawString(menuFontMedium, "remove them. The triggers and shoulder buttons cycle through the", new Vector2(panelX + 10, panelY + 65), Color.White);
                        spriteBatch.DrawString(menuFontMedium, "different block types. When you are done building, press START.", new Vector2(panelX + 10, panelY + 105), Color.White);
                    }

                    #endregion
                }

                #region Draw Characters

                // Draw blocks
                for (int i = 0; i < blocks.Count; i++)
                {
                    // Blocks draw before cursors and robots so those appear on top. While
                    // building, the selected type's preview texture is drawn at the builder's
                    // snapped cell.
                    blocks[i].Draw(spriteBatch);
                }

                // Cursor for building phase
                if (phase == 1) spriteBatch.Draw(blockTypes[blockType + "-preview"], players[turnToBuild].GridPosition, Color.White);
                // Ghost peek for placement phase
                else if (phase >= 2)
                {
                    for (int i = 0; i < players.Count; i++)
                    {
                        // The ghost uses exactly the test UpdateCursor applies on A, so it appears
                        // only where a press would place the robot; it is drawn raised by the
                        // antenna height.
                        if (!players[i].Ready && players[i].Delay > 50 && !HasBlock(players[i].GridPosition, 1) && HasBlock(new Vector2(players[i].GridPosition.X, players[i].GridPosition.Y + blockTexture.Height), 0))
                        {
                            spriteBatch.Draw(players[i].SpritePreview, new Vector2(players[i].GridPosition.X, players[i].GridPosition.Y - antennaTextureLeft.Height), players[i].Color);
                        }
                    }
                }

                // Draw Robots
                if (phase == 1) players[turnToBuild].Draw(spriteBatch);
                else
                {
                    // While building only the builder's robot is drawn; in later phases every
                    // player is, placed or not. Particles follow so bursts cover the robots.
                    for (int i = 0; i < players.Count; i++)
                    {
                        players[i].Draw(spriteBatch);
                    }
                }

                // Draw particles
                robotParticles.Draw(spriteBatch);
                
                #endregion

                // Handled here so it does not cover anything
                if (phase == 3)
                {
                    // One color square and score per team in teams order: squares at x = 80 + i ×
                    // 80 and y = safe.Y + 5 = 41, with the number offset 40 / 1.25 = 32 pixels
                    // right at y = 30.
                    for (int i = 0; i < teams.Count; i++)
                    {
                        spriteBatch.Draw(pixel, new Rectangle(2 * gridSpace + i * gridSpace * 2, safe.Y + 5, gridSpace / 2, gridSpace / 2), teams[i]);
                        spriteBatch.DrawString(scoreFont, "" + teamScores[i], new Vector2(2 * gridSpace + gridSpace / 1.25f + i * gridSpace * 2, safe.Y - 6), Color.White);
                    }
                }
            }
        }
    }
}

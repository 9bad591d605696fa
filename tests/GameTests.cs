/*
 * Plays the real game end to end through PlayedGame.Play: each test opens a game with a chosen
 * number of virtual controllers and drives it with taps, held buttons, axis moves and frame
 * counts, then checks Game1's private fields read by name through Get and Set. Because fields such
 * as screen, phase, warning, teamScores and blocks are looked up by string, renaming one in Game1
 * breaks these tests only at run time. Trial mode comes from Guide.SimulateTrialMode, which starts
 * true; the one test that clears it restores it in a finally block so that later tests see a trial
 * again. PlayedGame turns off test parallelization, so these games run one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static Build_N_Bump.Tests.PlayedGame;

namespace Build_N_Bump.Tests
{
    public class GameTests
    {
        [Fact]
        public void StartShowsTheTitleScreenWithItsContentAndASong()
        {
            // No controller is plugged in, so the title screen, its content and the music must all
            // come up without any pad.
            Play(0, g =>
            {
                g.Frames(5);
                Assert.Equal(1, g.Get<int>("screen"));
                foreach (var font in new[] { "menuFontBig", "menuFontMedium", "menuFontSmall", "scoreFont" })
                    Assert.NotNull(g.Get<SpriteFont>(font));
                foreach (var sound in new[] { "sfxJump1", "sfxJump2", "sfxDie", "sfxFall", "sfxAppear", "sfxJoin", "sfxSignout", "sfxSelect1", "sfxSelect2", "sfxSelect3", "sfxStart", "sfxEnd" })
                    Assert.NotNull(g.Get<SoundEffect>(sound));
                Assert.Equal(5, g.Get<List<Texture2D>>("robotTextures").Count);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                // Either song is accepted, since the check only asks that the active song be one
                // of the two.
                Assert.Contains(MediaPlayer.Queue.ActiveSong, new[] { g.Get<Song>("song1"), g.Get<Song>("song2") });
            });
        }

        [Fact]
        public void ControllersJoinInOrderAndLeaveAndBackQuits()
        {
            Play(4, g =>
            {
                var colors = g.Get<List<Color>>("teamColors");
                // Pads join in order 0 to 3, so list position, PlayerIndex, team color and robot
                // line up: the fourth player gets PlayerIndex.Four, colors[3] and RoboIndex 4.
                for (int pad = 0; pad < 4; pad++) g.Tap(pad, A);
                Assert.Equal(4, g.Players.Count);
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal((PlayerIndex)i, g.Players[i].Index);
                    Assert.Equal(colors[i], g.Players[i].Color);
                    Assert.Equal(i + 1, g.Players[i].RoboIndex);
                }
                // B on pad 1 removes only player Two; the others keep their order and their
                // PlayerIndex values, so the list is not renumbered.
                g.Tap(1, B);
                Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Three, PlayerIndex.Four }, g.Players.Select(p => p.Index));
                foreach (int pad in new[] { 0, 2, 3 }) g.Tap(pad, B);
                Assert.Empty(g.Players);
                Assert.False(g.Ended);
                // Back is pressed only once every player has left; Ended is set by Play's
                // game-thread work once Run returns.
                g.Tap(0, Back);
                Assert.True(g.Ended);
            });
        }

        [Fact]
        public void RobotAndTeamCycleWithWrapAroundAndAMarksReady()
        {
            Play(1, g =>
            {
                var colors = g.Get<List<Color>>("teamColors");
                // The first A joins; the player object fetched next is the same one that later
                // taps change.
                g.Tap(0, A);
                var player = g.Players[0];
                // RoboIndex wraps both ways: Up from 1 gives 4, Down from 4 gives 1, then Down
                // again gives 2.
                g.Tap(0, Up);
                Assert.Equal(4, player.RoboIndex);
                g.Tap(0, Down);
                Assert.Equal(1, player.RoboIndex);
                g.Tap(0, Down);
                Assert.Equal(2, player.RoboIndex);
                // The first player starts on colors[0], so Left wrapping to colors[4] shows that
                // at least five team colors exist; Right from colors[4] returns to colors[0].
                g.Tap(0, Left);
                Assert.Equal(colors[4], player.Color);
                g.Tap(0, Right);
                Assert.Equal(colors[0], player.Color);
                g.Tap(0, Right);
                Assert.Equal(colors[1], player.Color);
                g.Tap(0, A);
                Assert.True(player.Ready);
                // B on a ready player only clears Ready; the player stays joined.
                g.Tap(0, B);
                Assert.False(player.Ready);
                Assert.Single(g.Players);
            });
        }

        [Fact]
        public void StartWarnsWhenAloneOrOnOneTeamAndASecondStartBegins()
        {
            Play(2, g =>
            {
                // Two pads are plugged in but only pad 0 joins, so Start warns with 1, the
                // one-player warning.
                g.JoinAndReady(1);
                g.Tap(0, Start);
                Assert.Equal(1, g.Get<int>("warning"));
                // Pad 1 joining clears the warning back to 0.
                g.Tap(1, A);
                Assert.Equal(0, g.Get<int>("warning"));
                // Pad 1 joins on colors[1]; Left moves it to colors[0], player one's team, so the
                // next Start warns with 2 and the screen stays at 1.
                g.Tap(1, Left);
                g.Tap(1, A);
                g.Tap(0, Start);
                Assert.Equal(2, g.Get<int>("warning"));
                Assert.Equal(1, g.Get<int>("screen"));
                // A second Start past the warning begins the match anyway: screen 2, phase 1.
                g.Tap(0, Start);
                Assert.Equal(2, g.Get<int>("screen"));
                Assert.Equal(1, g.Get<int>("phase"));
            });
        }

        [Fact]
        public void TwoTeamsStartBuildingAtOnce()
        {
            Play(2, g =>
            {
                // nextBuilder is set before joining so the first builder is player one,
                // turnToBuild 0.
                g.Set("nextBuilder", "In Order");
                // Two ready players on two teams start with a single Start, since no warning comes
                // up.
                g.JoinAndReady(2);
                g.Tap(0, Start);
                Assert.Equal(2, g.Get<int>("screen"));
                Assert.Equal(1, g.Get<int>("phase"));
                Assert.Equal(0, g.Get<int>("turnToBuild"));
                Assert.Equal(8, g.Get<Dictionary<string, Texture2D>>("blockTypes").Count);
                Assert.All(g.Players, p => Assert.NotNull(p.SpritePreview));
            });
        }

        [Fact]
        public void PaidOptionsChangeInTurn()
        {
            // Clearing trial mode unlocks the options; the finally block restores it even when an
            // assertion fails.
            Guide.SimulateTrialMode = false;
            try
            {
                Play(1, g =>
                {
                    g.JoinAndReady(1);
                    g.Frames(6);
                    // With the options unlocked the cursor settles on item 1; the trial test
                    // reaches item 0 after the same steps.
                    Assert.Equal(1, g.Get<int>("menuItem"));
                    // Each A steps position; two taps giving Choose then Random show the value
                    // started at Random and cycles through two entries.
                    foreach (var value in new[] { "Choose", "Random" })
                    {
                        g.Tap(0, A);
                        Assert.Equal(value, g.Get<string>("position"));
                    }
                    g.Tap(0, Down);
                    foreach (var value in new[] { "In Order", "Winner", "Loser", "Random" })
                    {
                        g.Tap(0, A);
                        Assert.Equal(value, g.Get<string>("nextBuilder"));
                    }
                    g.Tap(0, Down);
                    // pointsToWin steps by 10 up to 90 and then wraps to 10, so nine taps come
                    // back to the starting 10.
                    foreach (var value in new[] { 20, 30, 40, 50, 60, 70, 80, 90, 10 })
                    {
                        g.Tap(0, A);
                        Assert.Equal(value, g.Get<int>("pointsToWin"));
                    }
                    // Right, not Down, reaches the sound option.
                    g.Tap(0, Right);
                    foreach (var value in new[] { "Music Only", "SFX Only", "None", "All" })
                    {
                        g.Tap(0, A);
                        Assert.Equal(value, g.Get<string>("playSounds"));
                        // Music is checked only at SFX Only, the first value in this cycle that
                        // should stop it.
                        if (value == "SFX Only") Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                    }
                    // Up then one A turns friendlyFire to No; a further Up reaches pointPenalty,
                    // which one A also turns to No.
                    g.Tap(0, Up);
                    g.Tap(0, A);
                    Assert.Equal("No", g.Get<string>("friendlyFire"));
                    g.Tap(0, Up);
                    g.Tap(0, A);
                    Assert.Equal("No", g.Get<string>("pointPenalty"));
                });
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void TrialLocksTheOptionsAsksToBuyAndNagsOnceAtFivePoints()
        {
            // Guide writes its requests to Console, so output is captured to read sign-in
            // requests, then restored in the finally block.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Play(1, g =>
                {
                    g.JoinAndReady(1);
                    g.Frames(6);
                    // In a trial the cursor sits on item 0 and A leaves position at its starting
                    // Random, so the option is locked.
                    g.Tap(0, A);
                    Assert.Equal(0, g.Get<int>("menuItem"));
                    Assert.Equal("Random", g.Get<string>("position"));
                    // Y leads to a sign-in request, seen in the captured log.
                    g.Tap(0, Y);
                    Assert.Contains("sign-in", log.ToString());
                    g.StartMatch();
                    g.Level();
                    // Setting team one's score to 5 brings up the nag, which pauses the game for
                    // player one (playerPaused 0).
                    g.Get<List<int>>("teamScores")[0] = 5;
                    g.Frames(2);
                    Assert.Equal(1, g.Get<int>("nagScreen"));
                    Assert.Equal(0, g.Get<int>("playerPaused"));
                    // Down then A picks the second answer; ten more frames at the same score show
                    // the nag does not return by itself.
                    g.Tap(0, Down);
                    g.Tap(0, A); // No, leave me alone
                    Assert.Equal(-1, g.Get<int>("playerPaused"));
                    g.Frames(10);
                    Assert.Equal(-1, g.Get<int>("playerPaused"));

                    // Clearing nagScreen lets the nag come back while the score is still 5.
                    g.Set("nagScreen", 0);
                    g.Frames(2);
                    // Split gives one more piece than there are matches, so one earlier request
                    // gives 2 pieces and exactly one new request gives 3.
                    int asked = log.ToString().Split("sign-in").Length;
                    g.Tap(0, A); // Yes, take my money
                    Assert.Equal(asked + 1, log.ToString().Split("sign-in").Length);
                    // Answering Yes asks for sign-in, but nothing can be bought, so the game stays
                    // a trial and unpauses.
                    Assert.True(Guide.IsTrialMode);
                    Assert.Equal(-1, g.Get<int>("playerPaused"));
                });
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void BuilderMovesSnapsPlacesRemovesCyclesAndChecksTheLevel()
        {
            Play(2, g =>
            {
                g.JoinAndReady(2);
                g.StartMatch();
                var builder = g.Builder;
                int pad = (int)builder.Index;
                var blocks = g.Get<List<Block>>("blocks");
                float x = builder.Position.X;
                // Holding Right for four frames moves the cursor; after release its grid position
                // lies on 40-pixel cells.
                g.Press(pad, Right);
                g.Frames(4);
                g.Release(pad, Right);
                g.Frames(2);
                Assert.True(builder.Position.X > x);
                Assert.Equal(0, builder.GridPosition.X % 40);
                Assert.Equal(0, builder.GridPosition.Y % 40);
                // Holding A for five frames over one cell still leaves a single block there; B
                // removes it again.
                g.Press(pad, A);
                g.Frames(5);
                g.Release(pad, A);
                g.Frames(2);
                Assert.Single(blocks);
                Assert.Equal("block", blocks[0].Type);
                Assert.Equal(builder.GridPosition, blocks[0].Position);
                g.Tap(pad, B);
                Assert.Empty(blocks);

                // RightShoulder cycles block, platform, spring and back to block; LeftShoulder
                // walks the same cycle backward.
                foreach (var (button, type) in new[] { (RightShoulder, "platform"), (RightShoulder, "spring"), (RightShoulder, "block"),
                                                       (LeftShoulder, "spring"), (LeftShoulder, "platform"), (LeftShoulder, "block") })
                {
                    g.Tap(pad, button);
                    Assert.Equal(type, g.Get<string>("blockType"));
                }
                // Pushing axis 5 fully and letting go steps the type forward like RightShoulder;
                // axis 4 steps it back like LeftShoulder.
                g.Axis(pad, 5, short.MaxValue);
                g.Frames(3);
                g.Axis(pad, 5, 0);
                g.Frames(3);
                Assert.Equal("platform", g.Get<string>("blockType"));
                g.Axis(pad, 4, short.MaxValue);
                g.Frames(3);
                g.Axis(pad, 4, 0);
                g.Frames(3);
                Assert.Equal("block", g.Get<string>("blockType"));

                // A lone block in the top row fails the level check: Start stays in phase 1 with
                // blockCheck false.
                g.Build("block", 400, 0);
                g.Tap(pad, Start);
                Assert.Equal(1, g.Get<int>("phase"));
                Assert.False(g.Get<bool>("blockCheck"));
                // Once a block also sits at y 680, the row Level uses for its floor, Start leaves
                // phase 1.
                g.Build("block", 400, 680);
                g.Tap(pad, Start);
                Assert.NotEqual(1, g.Get<int>("phase"));
            });
        }

        [Fact]
        public void RandomPlacementPutsEveryRobotOnAnOpenBlock()
        {
            Play(3, g =>
            {
                g.Match(3);
                var blocks = g.Get<List<Block>>("blocks");
                Assert.All(g.Players, p =>
                {
                    Assert.True(p.Ready);
                    // A robot stands one cell above its block: a floor block at (400, 680) holds a
                    // robot at x 400, y within 3 of 640.
                    Assert.Contains(blocks, b => b.Position.X == p.Position.X && Math.Abs(b.Position.Y - 40 - p.Position.Y) < 3);
                });
            });
        }

        [Fact]
        public void ChosenPlacementNeedsAFreeCellWithABlockUnderIt()
        {
            Play(1, g =>
            {
                g.Set("position", "Choose");
                g.JoinAndReady(1);
                g.StartMatch();
                // Blocks go at (400, 680), (440, 680) and (440, 640), so (400, 640) is the only
                // tried cell that is free and has a block under it.
                g.Build("block", 400, 680, 440, 680, 440, 640);
                g.Tap(0, Start);
                var player = g.Players[0];
                Assert.True(g.Until(() => player.Delay > 50));
                // (800, 400) has no block below, (440, 640) is itself a block, and only (400, 640)
                // places the robot.
                foreach (var (x, y, placed) in new[] { (800, 400, false), (440, 640, false), (400, 640, true) })
                {
                    player.Position = new Vector2(x, y);
                    g.Tap(0, A);
                    Assert.Equal(placed, player.Ready);
                }
                Assert.Equal(400, player.Position.X);
                Assert.InRange(player.Position.Y, 640, 643);
                // Placing the only player moves the game on to phase 3.
                Assert.Equal(3, g.Get<int>("phase"));
            });
        }

        [Fact]
        public void RobotsWalkAndJump()
        {
            Play(2, g =>
            {
                g.Match(2);
                var player = g.Players[0];
                g.Put(0, 200, 600);
                g.Put(1, 800, 600);
                // Put leaves the robot falling, so the test waits for it to land before taking the
                // standing position.
                Assert.True(g.Until(() => !player.Jumping));
                var standing = player.Position;
                g.Press(0, Right);
                g.Frames(30);
                g.Release(0, Right);
                g.Frames(2);
                // Thirty frames of Right must move it more than 20 pixels; five frames of A lift
                // it more than 20, and it lands back within 2 pixels of where it stood.
                Assert.True(player.Position.X > standing.X + 20);
                g.Press(0, A);
                g.Frames(5);
                Assert.True(player.Position.Y < standing.Y - 20);
                g.Release(0, A);
                Assert.True(g.Until(() => !player.Jumping));
                Assert.InRange(player.Position.Y, standing.Y - 2, standing.Y + 2);
            });
        }

        [Fact]
        public void FallingOffTheBottomKillsRespawnsAndCostsAPointDownToZero()
        {
            Play(2, g =>
            {
                g.Match(2);
                var player = g.Players[0];
                // The score starts at 1 so the two deaths show both cases: 1 drops to 0, then 0
                // stays 0 rather than going negative.
                g.Get<List<int>>("teamScores")[0] = 1;
                foreach (int score in new[] { 0, 0 })
                {
                    // Level's floor ends at x 1120, so x 1200 is over the pit and the robot falls
                    // off the bottom; Ready clears while it is dead and returns on respawn.
                    g.Put(0, 1200, 600);
                    Assert.True(g.Until(() => !player.Ready));
                    Assert.Equal(score, g.Score(player));
                    Assert.True(g.Until(() => player.Ready));
                }
            });
        }

        [Fact]
        public void LandingOnAnotherTeamsHeadScoresAndFriendlyFireNoSparesTeammates()
        {
            Play(3, g =>
            {
                for (int pad = 0; pad < 3; pad++) g.Tap(pad, A);
                // Pad 2 joins on colors[2]; two Lefts move it to colors[0], player one's team.
                g.Tap(2, Left);
                g.Tap(2, Left); // player three joins player one's yellow team
                g.Frames(3);
                for (int pad = 0; pad < 3; pad++) g.Tap(pad, A);
                g.StartMatch();
                g.Level();
                g.Set("friendlyFire", "No");
                var (stomper, enemy, teammate) = (g.Players[0], g.Players[1], g.Players[2]);
                g.Put(1, 400, 600);
                g.Put(2, 800, 600);
                g.Frames(30);
                // Dropping player one from y 480 onto the robot standing at x 400 kills it, scores
                // 1 and leaves the stomper alive.
                g.Put(0, 400, 480);
                Assert.True(g.Until(() => !enemy.Ready));
                Assert.Equal(1, g.Score(stomper));
                Assert.True(stomper.Ready);
                // With friendlyFire No, landing on a teammate leaves it alive and the score at 1.
                g.Put(0, 800, 480);
                g.Frames(60);
                Assert.True(teammate.Ready);
                Assert.Equal(1, g.Score(stomper));
            });
        }

        // The highest the robot gets (its smallest Y) within the given frames.
        static float Peak(PlayedGame g, Player player, int frames)
        {
            // Starting from the current Y means a robot that never rises gives a height of zero.
            float top = player.Position.Y;
            for (int f = 0; f < frames; f++)
            {
                g.Frames(1);
                top = Math.Min(top, player.Position.Y);
            }
            return top;
        }

        [Fact]
        public void ASpringThrowsARobotHigherThanAJump()
        {
            Play(1, g =>
            {
                g.JoinAndReady(1);
                g.StartMatch();
                // The spring is built at (400, 640), on top of the floor cell that Level then
                // builds at (400, 680).
                g.Build("spring", 400, 640);
                g.Level();
                var player = g.Players[0];
                g.Put(0, 200, 600);
                Assert.True(g.Until(() => !player.Jumping));
                g.Press(0, A);
                float jump = player.Position.Y - Peak(g, player, 60);
                g.Release(0, A);
                g.Put(0, 400, 540);
                // Waiting for VelocityUp to turn positive catches the throw before measuring its
                // peak.
                Assert.True(g.Until(() => player.VelocityUp > 0));
                // Spring height is measured from y 600, above the standing height of about 640
                // used for the jump, so the spring's height is understated by about 40 pixels.
                float spring = 600 - Peak(g, player, 60);
                Assert.True(spring > jump + 40, $"spring {spring}, jump {jump}");
            });
        }

        [Fact]
        public void APlatformIsJumpedThroughFromBelowAndStoodOn()
        {
            Play(1, g =>
            {
                g.JoinAndReady(1);
                g.StartMatch();
                // A platform at y 560 gives a standing height of 560 - 40 = 520, hence the range
                // 518 to 522 after the robot jumps up through it from below.
                g.Build("platform", 400, 560);
                g.Level();
                var player = g.Players[0];
                g.Put(0, 400, 600);
                Assert.True(g.Until(() => !player.Jumping));
                g.Press(0, A);
                g.Frames(40);
                g.Release(0, A);
                Assert.True(g.Until(() => !player.Jumping));
                Assert.InRange(player.Position.Y, 518, 522);
            });
        }

        [Fact]
        public void PauseResumesRestartsAndQuitsAndUnpluggingPauses()
        {
            Play(2, g =>
            {
                g.Match(2);
                // The pausing player's index is stored in playerPaused; a second Start by the same
                // player clears it to -1.
                g.Tap(1, Start);
                Assert.Equal(1, g.Get<int>("playerPaused"));
                g.Tap(1, Start);
                Assert.Equal(-1, g.Get<int>("playerPaused"));

                // Unplugging pad 1 pauses the game for player 1; Plug appends, so the new
                // controller is pads[1] again and its Start resumes.
                g.Unplug(1);
                g.Frames(2);
                Assert.Equal(1, g.Get<int>("playerPaused"));
                g.Plug();
                g.Tap(1, Start);
                Assert.Equal(-1, g.Get<int>("playerPaused"));

                var scores = g.Get<List<int>>("teamScores");
                scores[0] = 3;
                g.Tap(0, Start);
                g.Tap(0, Down);
                // A is held until phase 2, where the scores have reset from 3 to 0; after release,
                // random placement brings back phase 3.
                g.Press(0, A); // Restart Level
                Assert.True(g.Until(() => g.Get<int>("phase") == 2));
                Assert.All(scores, score => Assert.Equal(0, score));
                g.Release(0, A);
                Assert.True(g.Until(() => g.Get<int>("phase") == 3));

                g.Tap(0, Start);
                g.Tap(0, Up);
                g.Tap(0, A); // Quit to Main Menu
                // Quitting keeps every player joined but not ready, so two A taps ready them and
                // Start begins a match with no blocks.
                Assert.Equal(1, g.Get<int>("screen"));
                Assert.All(g.Players, p => Assert.False(p.Ready));
                g.Tap(0, A);
                g.Tap(1, A);
                g.Tap(0, Start); // a new match
                Assert.Equal(2, g.Get<int>("screen"));
                Assert.Empty(g.Get<List<Block>>("blocks"));
            });
        }

        [Theory]
        [InlineData("In Order", 1, true)]
        [InlineData("Winner", 2, false)]
        [InlineData("Loser", 1, true)]
        public void AWinGivesThePanelToTheNextBuilderWhoBuildsANewLevelOrReplays(string buildTurn, int nextBuilder, bool buildNewLevel)
        {
            Play(3, g =>
            {
                g.Set("nextBuilder", buildTurn);
                g.Match(3);
                Assert.Equal(0, g.Get<int>("turnToBuild"));
                var scores = g.Get<List<int>>("teamScores");
                // Scores 2, 0 and pointsToWin make player three's team win and player two's the
                // lowest, so In Order and Loser give builder 1 and Winner gives 2.
                scores[0] = 2;
                scores[2] = g.Get<int>("pointsToWin");
                Assert.True(g.Until(() => g.Players[0].Delay < 0));
                // Right is tapped after the win; the sprite still facing left shows robots are
                // held still.
                g.Tap(0, Right); // the win holds every robot still, facing as it was
                Assert.Same(g.Players[0].SpriteLeft, g.Players[0].Sprite);
                Assert.True(g.Until(() => g.Get<int>("playerPaused") != -1));
                Assert.Equal(g.Players[2].Color, g.Get<Color>("winningTeam"));
                Assert.Equal(nextBuilder, g.Get<int>("turnToBuild"));
                // The win pauses for the next builder, who then answers the panel.
                Assert.Equal(nextBuilder, g.Get<int>("playerPaused"));

                if (!buildNewLevel) g.Tap(nextBuilder, Down);
                g.Press(nextBuilder, A);
                Assert.True(g.Until(() => g.Get<int>("phase") != 3));
                Assert.Equal(buildNewLevel ? 1 : 2, g.Get<int>("phase"));
                // A builds a new level (phase 1, no blocks); Down then A replays the old one
                // (phase 2), keeping Level's 29 floor cells, x 0 to 1120 in steps of 40.
                Assert.Equal(buildNewLevel ? 0 : 29, g.Get<List<Block>>("blocks").Count);
                Assert.All(scores, score => Assert.Equal(0, score));
                Assert.Equal(Color.Black, g.Get<Color>("winningTeam"));
            });
        }

        [Fact]
        public void WhenASongEndsTheOtherStartsUnlessSoundsAreNone()
        {
            Play(0, g =>
            {
                var first = g.Get<Song>("currentSong");
                // Until counts wall-clock time, so this allows five seconds for the first song to
                // end and a different one to play.
                Assert.True(g.Until(() => g.Get<Song>("currentSong") != first && MediaPlayer.State == MediaState.Playing));
                g.Set("playSounds", "None");
                Assert.True(g.Until(() => MediaPlayer.State == MediaState.Stopped));
                // A condition that never holds runs 1.5 seconds of frames, showing that with
                // sounds None no song starts again.
                g.Until(() => false, 1.5);
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
            });
        }
    }
}

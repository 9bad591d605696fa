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
                Assert.Contains(MediaPlayer.Queue.ActiveSong, new[] { g.Get<Song>("song1"), g.Get<Song>("song2") });
            });
        }

        [Fact]
        public void ControllersJoinInOrderAndLeaveAndBackQuits()
        {
            Play(4, g =>
            {
                var colors = g.Get<List<Color>>("teamColors");
                for (int pad = 0; pad < 4; pad++) g.Tap(pad, A);
                Assert.Equal(4, g.Players.Count);
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal((PlayerIndex)i, g.Players[i].Index);
                    Assert.Equal(colors[i], g.Players[i].Color);
                    Assert.Equal(i + 1, g.Players[i].RoboIndex);
                }
                g.Tap(1, B);
                Assert.Equal(new[] { PlayerIndex.One, PlayerIndex.Three, PlayerIndex.Four }, g.Players.Select(p => p.Index));
                foreach (int pad in new[] { 0, 2, 3 }) g.Tap(pad, B);
                Assert.Empty(g.Players);
                Assert.False(g.Ended);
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
                g.Tap(0, A);
                var player = g.Players[0];
                g.Tap(0, Up);
                Assert.Equal(4, player.RoboIndex);
                g.Tap(0, Down);
                Assert.Equal(1, player.RoboIndex);
                g.Tap(0, Down);
                Assert.Equal(2, player.RoboIndex);
                g.Tap(0, Left);
                Assert.Equal(colors[4], player.Color);
                g.Tap(0, Right);
                Assert.Equal(colors[0], player.Color);
                g.Tap(0, Right);
                Assert.Equal(colors[1], player.Color);
                g.Tap(0, A);
                Assert.True(player.Ready);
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
                g.JoinAndReady(1);
                g.Tap(0, Start);
                Assert.Equal(1, g.Get<int>("warning"));
                g.Tap(1, A);
                Assert.Equal(0, g.Get<int>("warning"));
                g.Tap(1, Left);
                g.Tap(1, A);
                g.Tap(0, Start);
                Assert.Equal(2, g.Get<int>("warning"));
                Assert.Equal(1, g.Get<int>("screen"));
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
                g.Set("nextBuilder", "In Order");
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
            Guide.SimulateTrialMode = false;
            try
            {
                Play(1, g =>
                {
                    g.JoinAndReady(1);
                    g.Frames(6);
                    Assert.Equal(1, g.Get<int>("menuItem"));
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
                    foreach (var value in new[] { 20, 30, 40, 50, 60, 70, 80, 90, 10 })
                    {
                        g.Tap(0, A);
                        Assert.Equal(value, g.Get<int>("pointsToWin"));
                    }
                    g.Tap(0, Right);
                    foreach (var value in new[] { "Music Only", "SFX Only", "None", "All" })
                    {
                        g.Tap(0, A);
                        Assert.Equal(value, g.Get<string>("playSounds"));
                        if (value == "SFX Only") Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                    }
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
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Play(1, g =>
                {
                    g.JoinAndReady(1);
                    g.Frames(6);
                    g.Tap(0, A);
                    Assert.Equal(0, g.Get<int>("menuItem"));
                    Assert.Equal("Random", g.Get<string>("position"));
                    g.Tap(0, Y);
                    Assert.Contains("sign-in", log.ToString());
                    g.StartMatch();
                    g.Level();
                    g.Get<List<int>>("teamScores")[0] = 5;
                    g.Frames(2);
                    Assert.Equal(1, g.Get<int>("nagScreen"));
                    Assert.Equal(0, g.Get<int>("playerPaused"));
                    g.Tap(0, Down);
                    g.Tap(0, A); // No, leave me alone
                    Assert.Equal(-1, g.Get<int>("playerPaused"));
                    g.Frames(10);
                    Assert.Equal(-1, g.Get<int>("playerPaused"));

                    g.Set("nagScreen", 0);
                    g.Frames(2);
                    int asked = log.ToString().Split("sign-in").Length;
                    g.Tap(0, A); // Yes, take my money
                    Assert.Equal(asked + 1, log.ToString().Split("sign-in").Length);
                    Assert.True(Guide.IsTrialMode);
                    Assert.Equal(-1, g.Get<int>("playerPaused"));
                });
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
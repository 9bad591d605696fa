using System.Collections.Generic;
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
    }
}

/*
 * Starts a game with no save, checks the first screen, the zero currencies and the tutorial
 * prompt, then checks that beating the first enemy turns stage 2 green.
 */
using System.Linq;
using Xunit;

namespace IdleKnife.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMenuAndTheTutorialThenSlicingLevelsUp()
        {
            using var game = new Game();
            game.Do("wait 1");
            Assert.Equal("0", game.Text("SoftCurrencyText"));
            Assert.Equal("0", game.Text("HardCurrencyText"));
            Assert.Equal("1 (green) 2 3 4", game.StageBar());
            Assert.Equal("Kitchen knife", game.Text("KnifeNameText #1"));
            Assert.Equal("Tap the fruit to throw knives!", game.Text("TutorialText"));
            game.DefeatEnemy();
            Assert.Equal("1 (green) 2 (green) 3 4", game.StageBar());
            Assert.Empty(game.Exceptions);
        }
    }
}

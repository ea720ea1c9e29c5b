using UnityEngine;
using Xunit;

namespace RALMELIO.Tests
{
    public class StartTests
    {
        [Fact]
        public void AutoCreateBringsUpTheMenuOverItsLevelBackdrop()
        {
            using var g = new Game();
            Assert.Equal(0, Engine.ExceptionCount);
            Assert.NotNull(GameRoot.I);
            Assert.True(MainMenuUI.I.isActiveAndEnabled);
            Assert.NotNull(GameObject.Find("[Runtime]"));
            Assert.Contains("INICIAR JOGO", g.Run("ui"));
        }
    }
}

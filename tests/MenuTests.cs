/*
 * Checks the main menu by pressing its buttons through Game.Run and reading the printed "ui" page,
 * LevelSession.I, SaveSystem.Data and QualitySettings. Tests that need progress write it with
 * Game.Unlock and then Restart, so the menu is built again over that save;
 * OptionsAreKeptAcrossARestart uses the same restart to show which settings reach the save folder.
 */
using UnityEngine;
using Xunit;

namespace RALMELIO.Tests
{
    public class MenuTests
    {
        [Fact]
        public void NewGameWithItsDifficultyStartsLevelOne()
        {
            using var g = new Game();
            // Thirty frames after choosing a difficulty are enough for level 1 to load.
            g.Run("press INICIAR JOGO", "press DIFÍCIL", "frames 30");
            Assert.Equal(1, LevelSession.I.def.number);
            Assert.Equal(Dificuldade.Dificil, SaveSystem.Data.difficulty);
            // Passes when the menu is inactive or its printed page lacks CRÉDITOS.
            Assert.False(MainMenuUI.I.isActiveAndEnabled && g.Run("ui").Contains("CRÉDITOS"));
            Assert.Equal(0, Engine.ExceptionCount);
        }

        [Fact]
        public void ContinueShowsOnlyWithProgressAndResumesTheSavedLevel()
        {
            using var g = new Game();
            // On an empty save folder the menu offers no CONTINUAR button.
            Assert.DoesNotContain("CONTINUAR", g.Run("ui"));
            Game.Unlock(2);
            g.Restart();
            g.Run("press CONTINUAR", "frames 30");
            Assert.Equal(2, LevelSession.I.def.number);
        }

        [Fact]
        public void LoadGameOffersOnlyUnlockedLevels()
        {
            using var g = new Game();
            Game.Unlock(2);
            g.Restart();
            string page = g.Run("press INICIAR JOGO", "press CARREGAR JOGO", "ui");
            Assert.Contains("button: 2. ", page);
            // Locked levels print as disabled buttons with a dash title, and pressing one starts
            // no level, leaving LevelSession.I null.
            Assert.Contains("button (off): 3. ———", page);
            g.Run("press 3. ———", "frames 10");
            Assert.Null(LevelSession.I);
            g.Run("press 2. ", "frames 30");
            Assert.Equal(2, LevelSession.I.def.number);
        }

        [Fact]
        public void OptionsAreKeptAcrossARestart()
        {
            using var g = new Game();
            // Each "set" line writes a control's value by its label; after Restart the values must
            // come back from the save.
            g.Run("press OPÇÕES", "set Qualidade = Performant", "set VOLUME GERAL = 0.25", "set TAMANHO DA INTERFACE = 0");
            g.Restart();
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            string page = g.Run("press OPÇÕES", "ui");
            Assert.Contains("dropdown Qualidade = Performant", page);
            Assert.Contains("slider VOLUME GERAL = 0.25", page);
            Assert.Contains("slider TAMANHO DA INTERFACE = 0", page);
        }

        [Fact]
        public void HelpAndCreditsOpenAndGoBack()
        {
            using var g = new Game();
            Assert.Contains("ESPAÇO acelera o tempo", g.Run("press AJUDA", "ui"));
            Assert.Contains("Game design e programação", g.Run("press VOLTAR", "press CRÉDITOS", "ui"));
            Assert.Contains("OPÇÕES", g.Run("press VOLTAR", "ui"));
        }

        [Fact]
        public void QuitEndsThePlayer()
        {
            using var g = new Game();
            // Ended is set only after a frame has run past the SAIR press.
            g.Run("press SAIR", "frames 1");
            Assert.True(g.Player.Ended);
        }
    }
}

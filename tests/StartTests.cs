/*
 * Checks start-up: a plain Game boot must bring up GameRoot, the main menu and a "[Runtime]"
 * object with no exceptions, and Program.Main given the example script must print the menu button,
 * the resource label and generator text.
 */
using System;
using System.IO;
using UnityEngine;
using UnityPlayer;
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

        [Fact]
        public void TheReadmeStartCommandRunsTheExampleScriptToQuit()
        {
            // Game(0) runs no frames, and the Engine.Reset after it lets Main boot from nothing;
            // console output is captured and restored in the finally block even if Main throws.
            using var g = new Game(0);
            Engine.Reset();
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            // The path climbs four folders from the test output directory to reach the stubs
            // example script.
            try { Program.Main(new[] { Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Player/example.txt") }); }
            finally { Console.SetOut(console); }
            Assert.Equal(0, Engine.ExceptionCount);
            Assert.Contains("button: INICIAR JOGO", printed.ToString());
            Assert.Contains("label res:", printed.ToString());
            Assert.Contains("Gerador (", printed.ToString());
        }
    }
}

// The start program: Unity's player here. Registers the scenes of the build settings, loads scene 0, then reads
// typed commands from standard input until it ends.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game
{
    public static class Program
    {
        public static void Main()
        {
            Boot();
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) Commands.Execute(line);
        }

        /// <summary>Registers the scenes and loads scene 0; tests start the game through this too.</summary>
        public static void Boot()
        {
            Engine.Reset();
            SceneManager.Register(0, "Menu", Scenes.Menu);
            SceneManager.Register(1, "Lobby", Scenes.Lobby);
            SceneManager.Register(2, "Build", Scenes.Build);
            SceneManager.Register(3, "Solo", Scenes.Solo);
            SceneManager.Register(4, "Options Menu", Scenes.Options);
            SceneManager.Register(5, "Commands", Scenes.CommandsScene);
            SceneManager.LoadScene(0);
            Engine.RunFrames(2);
        }
    }
}

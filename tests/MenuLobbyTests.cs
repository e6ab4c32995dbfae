/*
 * Checks the menu, lobby, network join, scene loading and walking by running the start program
 * with typed commands and reading its printed screens. Most tests make one in-process run through
 * Play and split the output into screens. The two-process tests start separate programs, stream
 * their output into a locked buffer with Watch, and poll it with Until for a marker echo. They
 * feed further commands through standard input and always stop the programs with End. Skins reads
 * which skin children are shown under the first Skins object.
 */
using System.Diagnostics;
using System.Text;
using Xunit;

namespace Game.Tests
{
    /// <summary>Menu, lobby, match start and walking, driven from the start program's typed commands.</summary>
    public class MenuLobbyTests
    {
        static string[] Screens(string output) => Play.Screens(output);
        static string Line(string screen, string name) => Play.Line(screen, name);
        static string[] Lines(string screen, string name) => Play.Lines(screen, name);

        /// <summary>Names of the active children of the first "Skins" object shown (only active objects are printed).</summary>
        static string[] Skins(string screen)
        {
            var lines = screen.Split('\n');
            // Only the first Skins object counts; with none an empty array comes back, which fails
            // any Equal against a skin name.
            int at = Array.FindIndex(lines, l => l.TrimStart().StartsWith("Skins ["));
            if (at < 0) return new string[0];
            // The block runs while lines are indented deeper than Skins, and only lines exactly
            // two deeper count as children; for example, Skins at 4 spaces keeps lines at 6, not
            // at 8. Each name is cut before its " [" tag.
            int indent = lines[at].Length - lines[at].TrimStart().Length;
            return lines.Skip(at + 1)
                .TakeWhile(l => l.Length - l.TrimStart().Length > indent)
                .Where(l => l.Length - l.TrimStart().Length == indent + 2)
                .Select(l => l.Trim().Substring(0, l.Trim().IndexOf(" [")))
                .ToArray();
        }

        /// <summary>
        /// Split yields one piece more than there are matches, so text with two "&gt; wait 0\n"
        /// echoes splits into three pieces and gives 2.
        /// </summary>
        static int Count(string text, string part) => text.Split(part).Length - 1;

        /// <summary>Collects a second machine's output as it comes.</summary>
        static StringBuilder Watch(Process p)
        {
            var sb = new StringBuilder();
            // The handler runs on a reader thread, so appends are locked against Until's reads,
            // and the null Data that ends the stream is skipped. The handler is attached before
            // reading starts, so no early line is lost.
            p.OutputDataReceived += (_, e) => { if (e.Data != null) lock (sb) sb.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            return sb;
        }

        /// <summary>Waits (at most 30 s) until the collected output satisfies the condition; returns it.</summary>
        static string Until(StringBuilder sb, Func<string, bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                string text;
                lock (sb) text = sb.ToString();
                // The text is returned even on timeout, so the caller's asserts fail on what was
                // seen instead of hanging.
                if (done(text) || clock.ElapsedMilliseconds > 30000) return text;
                Thread.Sleep(50);
            }
        }

        static void End(Process p)
        {
            if (p == null) return;
            // Only a running process is killed; the InvalidOperationException that Process throws
            // when it has no process to query is ignored, and the handle is always disposed.
            try { if (!p.HasExited) p.Kill(); p.WaitForExit(5000); } catch (InvalidOperationException) { }
            p.Dispose();
        }

        [Fact]
        public void Host_ShowsLoading_OpensTheLobby_SpawnsThePlayerOnTheFirstPoint()
        {
            // The first screen comes before any wait and shows loading at 0%; 0.05 s later the
            // lobby is open with one player. The skin log line printed in between falls in s[0],
            // since each piece runs up to the next screen echo.
            var s = Screens(Play.Run("click Host", "screen", "wait 0.05", "screen"));
            Assert.Contains("TMP Text \"Création de la session... 0%\"", Line(s[0], "LoadingText"));

            Assert.StartsWith("scene 1 Lobby", s[1].TrimStart());
            Assert.Equal("", Line(s[1], "LoadingScreen"));
            Assert.Contains("(-3.00, 1.00, 0.00)", Line(s[1], "Player(Clone)"));
            Assert.Single(Lines(s[1], "Player(Clone)"));
            Assert.NotEqual("", Line(s[1], "Control_[Player:1]"));
            Assert.Equal(new[] { "Base" }, Skins(s[1]));
            Assert.Contains("[PlayerLobby] Skin 'Base' activé (étape 2) pour [Player:1].", s[0]);
        }

        [Fact]
        public void Join_WithNoHost_ShowsTheNetworkError_ThenTheMenuAfterTwoSeconds()
        {
            // The network error shows at once, the loading screen is still up at 1.9 s, and by 2.1
            // s the menu is back.
            var s = Screens(Play.Run("click Join", "screen", "wait 1.9", "screen", "wait 0.2", "screen"));
            Assert.Contains("\"Erreur réseau. Retour au menu...\"", Line(s[0], "LoadingText"));
            Assert.NotEqual("", Line(s[1], "LoadingScreen"));
            Assert.StartsWith("scene 0 Menu", s[2].TrimStart());
            Assert.Equal("", Line(s[2], "LoadingScreen"));
            Assert.NotEqual("", Line(s[2], "Join"));
        }

        /// <summary>Host and joiner are two processes on the same port. The joiner is not the host, so its Ready
        /// button stays off; when it ends, the host despawns its player.</summary>
        [Fact]
        public void Join_WithAHostInAnotherProcess_SpawnsASecondPlayer_DespawnedWhenTheJoinerEnds()
        {
            Play.Run(); // a fresh boot closes any session an earlier in-process test left open on the port
            Process host = null, joiner = null;
            try
            {
                // The echo of the final "wait 0" shows that every command before it has run; it is
                // the marker Until waits for.
                host = Play.Start("click Host\nwait 0.2\nscreen\nwait 0\n");
                var hostOut = Watch(host);
                Assert.Contains("scene 1 Lobby", Until(hostOut, t => t.Contains("> wait 0\n")));

                // The joiner's click Ready is refused, both on its screen and in the log.
                joiner = Play.Start("click Join\nwait 0.5\nscreen\nclick Ready\nwait 0\n");
                var joinOut = Watch(joiner);
                string joined = Until(joinOut, t => t.Contains("> wait 0\n"));
                string js = Screens(joined).Last();
                Assert.StartsWith("scene 1 Lobby", js.TrimStart());
                Assert.Equal("", Line(js, "LoadingScreen"));
                Assert.Contains("Button (not interactable)", Line(js, "Ready"));
                Assert.Contains("button Ready is not interactable", joined);

                // The host is still running and takes more commands; Flush sends them now, and
                // waiting for the second marker makes its new screen the last one.
                host.StandardInput.Write("wait 0.1\nscreen\nwait 0\n");
                host.StandardInput.Flush();
                var players = Lines(Screens(Until(hostOut, t => Count(t, "> wait 0\n") == 2)).Last(), "Player(Clone)");
                Assert.Equal(2, players.Length);
                Assert.Contains("(-3.00, 1.00, 0.00)", players[0]);
                // The host keeps the first spawn point at x -3, and the joiner gets the next one
                // at x -1.
                Assert.Contains("(-1.00, 1.00, 0.00)", players[1]);

                // Closing the joiner's input ends that program; once it exits, the host's third
                // screen must show only its own player.
                joiner.StandardInput.Close();
                Assert.True(joiner.WaitForExit(20000));
                host.StandardInput.Write("wait 0.1\nscreen\nwait 0\n");
                host.StandardInput.Flush();
                players = Lines(Screens(Until(hostOut, t => Count(t, "> wait 0\n") == 3)).Last(), "Player(Clone)");
                Assert.Single(players);
                Assert.Contains("(-3.00, 1.00, 0.00)", players[0]);
            }
            finally { End(joiner); End(host); }
        }

        [Fact]
        public void Solo_FillsTheLoadingBarTo100_ThenLoadsScene3()
        {
            // At 0.05 s the bar shows 33%; at 0.15 s it is full while the menu scene still shows;
            // a second later scene 3 is loaded.
            var s = Screens(Play.Run("click Solo", "wait 0.05", "screen", "wait 0.1", "screen", "wait 1", "screen"));
            Assert.Contains("\"Chargement... 33%\"", Line(s[0], "LoadingText"));
            Assert.Contains("\"Chargement... 100%\"", Line(s[1], "LoadingText"));
            Assert.Contains("Slider 1", Line(s[1], "LoadingBar"));
            Assert.StartsWith("scene 0 Menu", s[1].TrimStart());
            Assert.StartsWith("scene 3 Solo", s[2].TrimStart());
        }

        [Fact]
        public void Options_LoadsTheOptionsMenu_Quit_EndsTheProgram()
        {
            Assert.StartsWith("scene 4 Options Menu", Screens(Play.Run("click Options", "wait 0.05", "screen"))[0].TrimStart());

            var p = Play.Start("click Quit\nscreen\n"); // input stays open: only Application.Quit can end it
            try
            {
                var output = Watch(p);
                // The parameterless WaitForExit after the timed one also waits until redirected
                // output has been read to its end, so the buffer is complete before it is checked.
                // The screen command after Quit must never have run.
                Assert.True(p.WaitForExit(20000));
                p.WaitForExit();
                lock (output)
                {
                    Assert.Contains("> click Quit", output.ToString());
                    Assert.DoesNotContain("> screen", output.ToString());
                }
            }
            finally { End(p); }
        }

        /// <summary>Buttons Host, Join, Solo | Options, Quit in columns of 3 (indexes 0-2 | 3-4).</summary>
        [Fact]
        public void Selecter_KeysAndAxesMoveTheHighlight_ReturnClicksIt()
        {
            // Positions of the highlight frame over each button, as printed on the Selecter line.
            const string Host = "(-100.00, 100.00, 0.00)", Join = "(-100.00, 0.00, 0.00)", Solo = "(-100.00, -100.00, 0.00)",
                Options = "(100.00, 100.00, 0.00)", Quit = "(100.00, 0.00, 0.00)";
            // Each step's commands are followed by a screen, so s[i + 1] shows that step's
            // highlight and s[0] the state before any key.
            var steps = new (string[] commands, string at)[]
            {
                (new[] { "press S" }, Join),
                (new[] { "press S" }, Solo),
                (new[] { "press D" }, Quit),     // 2 + 3 = 5 overshoots: walks back to the last button
                (new[] { "press D" }, Host),     // 4 + 3 = 7 overshoots by a full column: wraps to the first
                (new[] { "press W" }, Quit),     // above the first: the last
                (new[] { "press A" }, Join),
                (new[] { "press A" }, Options),  // 1 - 3 = -2 wraps by the count: 3
                (new[] { "press S" }, Quit),
                (new[] { "axis Vertical -1", "wait 0.25" }, Host),    // one step, then the 0.5 s repeat delay
                (new[] { "wait 0.5" }, Join),                         // held: repeats
                (new[] { "axis Vertical 0", "wait 0.05", "axis Horizontal -1", "wait 0.05" }, Options),
            };
            var commands = new List<string> { "screen" };
            foreach (var step in steps) { commands.AddRange(step.commands); commands.Add("screen"); }
            // Once the horizontal axis is released, Return clicks the highlighted Options button,
            // and the options scene must load.
            commands.AddRange(new[] { "axis Horizontal 0", "press Return", "wait 0.05", "screen" });
            var s = Screens(Play.Run(commands.ToArray()));

            Assert.Contains("RawImage hidden", Line(s[0], "Selecter"));
            for (int i = 0; i < steps.Length; i++)
            {
                Assert.Contains(steps[i].at, Line(s[i + 1], "Selecter"));
                Assert.Contains("RawImage shown", Line(s[i + 1], "Selecter"));
            }
            Assert.StartsWith("scene 4 Options Menu", s.Last().TrimStart());
        }

        [Fact]
        public void SkinChoice_InEitherLobbyDropdown_LeavesOnlyThatSkinActive()
        {
            // The lobby has two dropdowns: index 2 in Skin leaves only Raccon active, and then
            // index 4 in SkinSelection leaves only Axolot.
            var s = Screens(Play.Run("click Host", "wait 0.3", "choose Skin 2", "screen", "choose SkinSelection 4", "screen"));
            Assert.Equal(new[] { "Raccon" }, Skins(s[0]));
            Assert.Equal(new[] { "Axolot" }, Skins(s[1]));
        }

        [Fact]
        public void Ready_IsInteractableForTheHost_AndLoadsBuild()
        {
            // Ready is not interactable at 0.05 s but is at 0.3 s; after the click the lobby still
            // shows at 0.45 s, and Build is loaded by 0.55 s.
            var s = Screens(Play.Run("click Host", "wait 0.05", "screen", "wait 0.25", "screen", "click Ready", "wait 0.45", "screen", "wait 0.1", "screen"));
            Assert.Contains("Button (not interactable)", Line(s[0], "Ready"));
            Assert.EndsWith("| Button", Line(s[1], "Ready").TrimEnd());
            Assert.StartsWith("scene 1 Lobby", s[2].TrimStart());
            Assert.StartsWith("scene 2 Build", s[3].TrimStart());
        }

        [Fact]
        public void Build_SpawnsTheKitchenOnce_TeleportsThePlayerToItsSpawn_KeepsTheLobbySkin()
        {
            // In the lobby the player turns to -x (hold A) and takes skin 3; the teleport resets position and facing.
            string output = Play.Run("click Host", "wait 0.3", "hold A 0.1", "choose Skin 3", "click Ready", "wait 0.55", "screen", "wait 1.5", "screen");
            var s = Screens(output);
            Assert.StartsWith("scene 2 Build", s[0].TrimStart());
            // Just after Build loads, the player keeps its lobby position, 0.5 left of -3. A
            // further 1.5 s later the kitchen exists once and was tried once, and the player is
            // teleported to (0, 1, 0.5) with GrabPos 0.7 ahead on +z.
            Assert.Contains("(-3.50, 1.00, 0.00)", Line(s[0], "Player(Clone)"));
            Assert.Single(Lines(s[1], "Cuisine(Clone)"));
            Assert.Equal(1, Count(output, "Tentative de spawn de la cuisine"));
            Assert.NotEqual("", Line(s[1], "CaisseSteak"));

            Assert.Contains("Téléportation forcée via NetworkTransform pour [Player:1]", output);
            Assert.Contains("(0.00, 1.00, 0.50)", Line(s[1], "Player(Clone)"));
            Assert.Contains("(0.00, 1.20, 1.20)", Line(s[1], "GrabPos")); // facing +z again
            Assert.Equal(new[] { "Platipus" }, Skins(s[1]));
        }

        [Fact]
        public void Moving_HeldKeysMoveThePlayerAndTurnItTheWayItWalks()
        {
            // Lobby start (-3, 1, 0); GrabPos sits 0.7 in front of the player.
            var s = Screens(Play.Run("click Host", "wait 0.05", "hold D 0.4", "screen", "hold S 0.4", "screen",
                "hold A 0.4", "screen", "hold W 0.2", "screen"));
            // Each 0.4 s hold moves 2 units, and GrabPos stays 0.7 ahead in the walking direction
            // at height 1.2. D gives x -1 with GrabPos at -0.3; S then gives z -2 and -2.7, A
            // gives x -3 and -3.7, and W for 0.2 s gives z -1 and -0.3.
            Assert.Contains("(-1.00, 1.00, 0.00)", Line(s[0], "Player(Clone)"));
            Assert.Contains("(-0.30, 1.20, 0.00)", Line(s[0], "GrabPos"));
            Assert.Contains("(-1.00, 1.00, -2.00)", Line(s[1], "Player(Clone)"));
            Assert.Contains("(-1.00, 1.20, -2.70)", Line(s[1], "GrabPos"));
            Assert.Contains("(-3.00, 1.00, -2.00)", Line(s[2], "Player(Clone)"));
            Assert.Contains("(-3.70, 1.20, -2.00)", Line(s[2], "GrabPos"));
            Assert.Contains("(-3.00, 1.00, -1.00)", Line(s[3], "Player(Clone)"));
            Assert.Contains("(-3.00, 1.20, -0.30)", Line(s[3], "GrabPos"));
        }
    }
}

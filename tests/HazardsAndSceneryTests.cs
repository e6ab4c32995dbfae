// Hazards, scenery, the solo sandbox and the options screens, driven through the host's scenes.
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class HazardsAndSceneryTests
    {
        // Build loads about 0.55 s after Ready; the host's player is then put on Spawn 1 (0, 1, 0.5), facing +z.
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] ToBuild = { "click Host", "wait 2", "click Ready", "wait 3" };
        static string[] Run(params string[] commands) => Screens(Play.Run(commands));
        static string[] Build(params string[] commands) => Run(ToBuild.Concat(commands).ToArray());
        static string[] Solo(params string[] commands) => Run(new[] { "click Solo", "wait 2" }.Concat(commands).ToArray());
        static string[] Every(float seconds, int count) =>
            Enumerable.Repeat(new[] { "wait " + seconds.ToString(Inv), "screen" }, count).SelectMany(c => c).ToArray();
        static string[] Screens(string output) => Play.Screens(output);
        static string[] Lines(string screen, string name) => Play.Lines(screen, name);
        static string Line(string screen, string name) => Play.Line(screen, name);

        static float[] Floats(Match m) => m.Groups.Cast<Group>().Skip(1).Select(g => float.Parse(g.Value, Inv)).ToArray();
        /// <summary>The vector after the label: the position by default, or after "v=", "| scale ".</summary>
        static float[] Vec(string line, string label = "] ") => Floats(Regex.Match(line, Regex.Escape(label) + @"\((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)"));
        static float ScaleX(string line) => line.Contains("| scale ") ? Vec(line, "| scale ")[0] : 1;

        [Fact]
        public void Puddles_WineBottlesBreakIntoPuddlesThatGrow_AndTheMopPushedOntoOneCleansItAway()
        {
            // One bottle falls at (8, 3, -6) in the open, the other at (-8, 3, -4), south of the mop at (-8, 0.5, 0).
            // Then the player walks west past the mop's north side to x = -8 and pushes it south onto that puddle.
            var push = new[] { "hold A 1.6", "hold S 0.5", "screen", "wait 0.5", "screen", "wait 1", "screen" };
            var s = Run(ToBuild.Take(3).Concat(Every(0.25f, 16)).Concat(push).ToArray());
            List<string> At(string p) => s.Select(x => Lines(x, "Puddle(Clone)").FirstOrDefault(l => l.Contains(p))).ToList();
            List<string> open = At("(8.00, 0.15, -6.00)"), mopped = At("(-8.00, 0.15, -4.00)");
            int first = open.FindIndex(l => l != null);
            Assert.Equal(2, Lines(s[first - 1], "WineBottle").Length);
            Assert.Empty(Lines(s[first], "WineBottle"));
            var grows = open.Skip(first).Select(ScaleX).ToList();
            Assert.True(grows[0] < 2 && grows.Last() == 2);
            Assert.Equal(grows.OrderBy(x => x), grows);
            Assert.Equal(new[] { -8f, 0.5f, -2.5f }, Vec(Line(s[^3], "Mop")));
            Assert.Equal(2, ScaleX(mopped[^3]));
            Assert.True(ScaleX(mopped[^2]) < 2, "shrinks once the mop is on it");
            Assert.Null(mopped.Last());
        }

        [Fact]
        public void Puddles_APlayerRunningIntoAPuddleTripsAndFalls()
        {
            // Right to x = 8, then down into the open puddle at (8, 0.15, -6); D right after does nothing while it falls.
            var s = Build("hold D 1.6", "screen", "hold S 1.2", "hold D 0.4", "screen", "wait 2", "hold D 0.4", "screen");
            Assert.Contains("Emitter event:/SFX/Fall stopped", Line(s[0], "Fall Sound"));
            Assert.Contains("Emitter event:/SFX/Fall playing", Line(s[1], "Fall Sound"));
            var fallen = Vec(Line(s[1], "Player(Clone)"));
            Assert.True(fallen[0] == 8 && fallen[2] < -6.5f, "thrown on past the puddle, not walking");
            Assert.Equal(10f, Vec(Line(s[2], "Player(Clone)"))[0]);
        }

        [Fact]
        public void Puddles_TheWaterLeakDripsFirstAfter30To79sThenEvery20To49s()
        {
            // A screen a second, 3.45 s to 130.45 s into Build; the leak's puddles lie at y = 0.16, the bottles' at 0.15.
            var counts = Build(Every(1, 128)).Select(x => Lines(x, "Puddle(Clone)").Count(l => l.Contains(", 0.16, "))).ToList();
            float first = 3.45f + counts.FindIndex(n => n >= 1), second = 3.45f + counts.FindIndex(n => n >= 2);
            Assert.InRange(first, 30, 80);
            Assert.InRange(second - first, 19, 50);
        }

        [Fact]
        public void Mop_StandsBackOnItsSpotAfterResting30s()
        {
            // The mop rests leaning at (-8, 0.5, 0) from the start; at 30 s it is put back on its spot, upright.
            var s = Build("wait 26.5", "screen", "wait 2", "screen");
            Assert.Matches(@"\(-8.00, 0.50, 0.00\).* rotation \(0.00, 0.00, 20.00\)", Line(s[0], "Mop"));
            Assert.Matches(@"\(-8.00, 0.50, 0.00\)(?!.*rotation)", Line(s[1], "Mop"));
        }

        [Fact]
        public void Mop_PushedOffTheFloorFallsAndComesBackToItsSpot()
        {
            // West along z = 0 the player pushes the mop past the floor's edge at x = -20; below y = -10 it is put back.
            var s = Build("hold S 0.1", "hold A 3.8", "wait 0.5", "screen", "wait 1.5", "screen");
            var mop = Vec(Line(s[0], "Mop"));
            Assert.True(mop[0] < -20 && mop[1] < 0, "falling off the edge");
            Assert.Equal(-19f, Vec(Line(s[0], "Player(Clone)"))[0]);
            Assert.Matches(@"\(-8.00, 0.50, 0.00\)(?!.*rotation)", Line(s[1], "Mop"));
        }

        [Fact]
        public void Punch_FSwingsTheLeftArmThenTheRightArmOutAndBackToRest()
        {
            // F four times, 1.5 s apart: left, right, left, right; the bones rest at z = 0.1 (clav) to 0.4 (fist).
            var s = Solo(Enumerable.Repeat(new[] { "press F", "screen", "wait 0.1", "screen", "wait 1.4", "screen" }, 4).SelectMany(c => c).ToArray());
            for (int i = 0; i < 4; i++)
            {
                string arm = i % 2 == 0 ? " L" : " R", other = i % 2 == 0 ? " R" : " L";
                Assert.True(Vec(Line(s[3 * i + 1], "fist" + arm))[2] > 1.5f, "swung out");
                foreach (var (part, speed, rest) in new[] { ("clav", 5, 0.1), ("should", 10, 0.2), ("elb", 20, 0.3), ("fist", 30, 0.4) })
                {
                    Assert.Contains($"v=(0.00, 0.00, {speed}.00)", Line(s[3 * i], part + arm));
                    Assert.Equal(rest, Vec(Line(s[3 * i + 1], part + other))[2], 2);
                    Assert.Equal(rest, Vec(Line(s[3 * i + 2], part + arm))[2], 2);
                }
            }
        }

        static int HP(string screen, string name = "Dummy") => int.Parse(Regex.Match(Line(screen, name), @"HP=(\d+)").Groups[1].Value);

        [Fact]
        public void Weapons_AnEquippedFistPushesThePlayerItHitsEachTime()
        {
            // The left fist reaches the Dummy at (-0.6, 1, 2.1); the right one swings past it.
            var s = Solo("screen", "press F", "wait 0.2", "screen", "wait 1.3", "press F", "wait 0.2", "screen", "wait 1.3", "press F", "wait 0.2", "screen");
            Assert.Contains("(-0.60, 1.00, 2.10) | Rigidbody v=(0.00, 0.00, 0.00) | Harmable HP=100", Line(s[0], "Dummy"));
            Assert.True(Vec(Line(s[1], "Dummy"), "v=")[2] > 0 && HP(s[1]) < 100);
            Assert.True(Vec(Line(s[2], "Dummy"), "v=")[2] == 0 && HP(s[2]) == HP(s[1]));
            Assert.True(Vec(Line(s[3], "Dummy"), "v=")[2] > 0 && HP(s[3]) < HP(s[1]), "the arm came back and hits again");
        }

        [Fact]
        public void Weapons_ETakesTheKnifeInReachEAgainDropsItAndETakesNothingOutOfReach()
        {
            // The last E drops the knife from the left fist swinging back, 0.3 s into a punch: out of the body's reach.
            var s = Solo("press E", "screen", "press E", "wait 0.1", "screen", "press E", "screen", "press F", "wait 0.2", "screen",
                "wait 0.1", "press E", "wait 0.5", "press E", "wait 0.5", "screen");
            bool Held(string screen) => Regex.IsMatch(screen, @"\n  fist L \[[^\n]*\n    Knife \[");
            Assert.True(Held(s[0]) && !Held(s[1]) && Held(s[2]) && !Held(s[4]));
            Assert.Contains("\nKnife [Untagged] (-0.60, 1.20, 0.40)", s[1]);
            Assert.True(Vec(Line(s[3], "Dummy"), "v=")[2] > 0.15f, "knife and fist push (a bare fist: 0.08)");
            Assert.True(Vec(Line(s[4], "Knife"))[2] > 1, "left where it was dropped");
        }

        [Fact]
        public void Weapons_KnifePunchesKnockTheDummyDownBelow0HpAndItsHpIsBackAt100()
        {
            // The knife in the left fist; each round punches left then right.
            var s = Solo(new[] { "press E" }.Concat(Enumerable.Repeat(new[] { "press F", "wait 1.5", "press F", "wait 1.5", "screen" }, 4).SelectMany(c => c)).ToArray());
            int down = Array.FindIndex(s, x => Line(x, "Dummy").Contains("IsInFall"));
            Assert.True(down > 0 && HP(s[down - 1]) < 100, "hurt before");
            Assert.Contains("PlayerController IsInFall | Harmable HP=100", Line(s[down], "Dummy"));
        }

        static int Value(string screen) => int.Parse(Line(screen, "FishQTE").Split("Slider ")[1].Split(' ')[0]);

        /// <summary>Watches the fishing bar, then plays again pressing F on the first frame whose cursor value passes.</summary>
        static (string[] watch, string[] play) Fish(Func<int, int, int, bool> press)
        {
            var watch = new[] { "click Solo" }.Concat(Every(0.25f, 10)).Concat(new[] { "wait 0.02", "screen" }).ToArray();
            var w = Run(watch);
            // Zone x = -345 + 7 * min; the host gives difficulty 20 and speed 2.
            int min = (int)Math.Round((Vec(Line(w[^1], "Zone"))[0] + 345) / 7), v = Value(w[^1]), n = 0;
            bool forward = v > Value(w[^2]) ? v < 100 : v <= 0;
            do { n++; v += forward ? 2 : -2; if (v >= 100 || v <= 0) { v = Math.Clamp(v, 0, 100); forward = v == 0; } }
            while (!press(v, min, min + 20));
            var wait = "wait " + ((n - 1) / 60.0).ToString("0.0000", Inv);
            return (w, Run(watch.Concat(new[] { wait, "press F", "screen" }).Concat(Every(0.5f, 3)).ToArray()));
        }

        [Fact]
        public void FishQTE_TheBarGrowsInAndFInsideTheZoneCatchesTheFish()
        {
            var (watch, play) = Fish((v, min, max) => Math.Abs(v - (min + max) / 2) <= 2);
            var grows = watch.Select(x => Line(x, "FishQTE")).Where(l => l != "").Select(ScaleX).ToList();
            Assert.True(grows[0] < 1 && grows.Last() == 1);
            Assert.NotEqual(Value(watch[^2]), Value(watch[^1]));
            Assert.True(Line(play[^5], "Fish") == "" && Line(play[^4], "Fish") != "", "shown when F is pressed");
            Assert.True(ScaleX(Line(play[^3], "FishQTE")) < 1);
            Assert.Equal("", Line(play[^1], "FishQTE"));
        }

        [Fact]
        public void FishQTE_FOutsideTheZoneCatchesNothingAndTheBarGoes()
        {
            var (_, play) = Fish((v, min, max) => v <= min - 6 || v >= max + 6);
            Assert.All(play, x => Assert.Equal("", Line(x, "Fish")));
            Assert.True(ScaleX(Line(play[^3], "FishQTE")) < 1);
            Assert.Equal("", Line(play[^1], "FishQTE"));
        }

        [Fact]
        public void Street_CarsDriveAndComeBackInANewColourWalkersWalkToADestination()
        {
            var s = Build(Every(1, 12)); // 3.45 s to 14.45 s after Build loads
            // The first car drives from x = -20 to 20 at 8 units/s; its Body line, next, has the colour.
            var car = s.Select(x => x.Split('\n')).Select(l => l.SkipWhile(y => !y.StartsWith("  Car [")).Take(2).ToArray()).ToList();
            var xs = car.Select(l => Vec(l[0])[0]).ToList();
            var colours = car.Select(l => Regex.Match(l[1], @"_Red=([\d.]+) _Green=([\d.]+) _Blue=([\d.]+)")).ToList();
            foreach (var rgb in colours.Select(Floats)) // each channel 0, 0.5 or 1; one full, or all 0
                Assert.True(rgb.All(v => v == 0 || v == 0.5f || v == 1) && (rgb.Contains(1f) || rgb.Sum() == 0), string.Join(",", rgb));
            int back = xs.FindIndex(x => x == -20);
            Assert.True(back > 1 && Math.Abs(xs[back - 1] - xs[back - 2] - 8) < 0.01, "drove, then back at its start");
            Assert.NotEqual(colours[back - 1].Value, colours[back].Value); // the seeded roll differs
            int waited = xs.Skip(back).TakeWhile(x => x == -20).Count();
            Assert.True(waited <= 8 && xs[back + waited] > -20, "waits up to 8 s, then drives again");

            // Walkers appear at (-15, 0, 15) and walk 3.5 units/s: those not yet arrived tell when they appeared.
            var walkers = s.SelectMany((x, i) => Lines(x, "Walker(Clone)").Select(l => (t: 3.45f + i, l))).ToList();
            Assert.Contains(walkers, w => Regex.IsMatch(w.l, @"\] \(15.00, 0.00, (12|18).00\) \| NavMeshAgent to \(15.00, 0.00, (12|18).00\)"));
            var seen = walkers.Where(w => Vec(w.l)[0] < 15)
                .Select(w => w.t - MathF.Sqrt(MathF.Pow(Vec(w.l)[0] + 15, 2) + MathF.Pow(Vec(w.l)[2] - 15, 2)) / 3.5f).OrderBy(t => t).ToList();
            var appeared = seen.Where((t, i) => i == 0 || t - seen[i - 1] > 0.5f).ToList();
            Assert.True(appeared.Count >= 2 && appeared.Zip(appeared.Skip(1), (a, b) => b - a).All(gap => gap > 1.9f && gap < 9.1f));
        }

        [Fact]
        public void Scenery_BillboardsFaceTheirTargetsWallsFadeWhileCrossedAndTheAmbienceFollowsTheListener()
        {
            // S 1.5 s takes the player to z = -7, where its ray along -X crosses Wall West; W 0.4 s brings it back out.
            var s = Build("screen", "hold S 1.5", "screen", "hold W 0.4", "screen");
            Assert.Matches(@"\n    Icon \[Untagged\] \(0.00, 2.50, 2.00\).* rotation \(323.13, 180.00, 0.00\)", s[0]); // to the camera (0, 10, -8)
            Assert.Matches(@"\n    Icon \[Untagged\] \(9.00, 2.50, 2.00\).* rotation \(0.00, 257.47, 0.00\)", s[0]); // to the kitchen's origin, upright
            Assert.Contains("] (0.00, 5.00, -5.00)", Line(s[0], "Ambience")); // the listener (0, 10, -8) kept in (-5, 0, -5)..(5, 5, 5)
            Assert.Contains("material Wall material", Line(s[0], "Wall West"));
            Assert.Contains("material Transparent", Line(s[1], "Wall West"));
            Assert.Contains("material Wall material", Line(s[1], "Wall East"));
            Assert.Contains("material Wall material", Line(s[2], "Wall West"));
        }

        [Fact]
        public void Scenery_AnItemKeptBelowItsHeightVanishesAfterItsDelay()
        {
            // A salad from x = -2, let go past the floor's west edge: below -5 about 1.1 s later, gone 10 s after that.
            var s = Build("hold A 0.4", "press W", "press E", "wait 1", "hold A 3.5", "press E", "wait 0.05", "press E",
                "wait 10.6", "screen", "wait 1", "screen");
            Assert.True(Vec(Line(s[0], "Salade(Clone)"))[1] < -5);
            Assert.Equal("", Line(s[1], "Salade(Clone)"));
        }

        [Fact]
        public void Scenery_WalkersDestroyThemselvesTenSecondsAfterAppearing()
        {
            // Arrived 8.6 s after appearing, gone at 10 s; appearing 2 s apart or more, one at most stands on a destination.
            var s = Build(Every(1, 17));
            var arrived = s.Select(x => Lines(x, "Walker(Clone)").Count(l => Regex.IsMatch(l, @"\] \(15.00, 0.00, (12|18).00\)"))).ToList();
            Assert.Contains(1, arrived);
            Assert.All(arrived, n => Assert.True(n <= 1));
        }

        [Fact]
        public void Scenery_TheFpsCounterShowsTheFrameRate()
        {
            var s = Run("wait 2.9", "screen", "wait 0.2", "screen");
            Assert.Contains("Text \"\"", Line(s[0], "FPSText"));
            Assert.Contains("Text \"60 FPS \"", Line(s[1], "FPSText"));
        }

        static string Handle(string screen, string slider) => Regex.Match(screen, slider + @" \[[^\n]*\n( *Handle[^\n]*)").Groups[1].Value;

        [Fact]
        public void Options_TheCursorMovesOverTheSlidersChangesTheSelectedOneAndOpensCommands()
        {
            var s = Run("click Options", "wait 0.1", "press S", "hold A 0.5", "hold D 0.2", "screen",
                "press W", "press W", "screen", "press F", "wait 0.1", "screen");
            Assert.Contains("Slider 0.82", Line(s[0], "Music")); // 1 - 30 * 0.01 + 12 * 0.01
            Assert.Contains("RGBA(0.50, 0.50, 0.50, 1.00)", Handle(s[0], "Music"));
            Assert.All(new[] { "SFX", "Master" }, n => Assert.Matches("Slider 1$", Line(s[0], n)));
            Assert.Contains("RawImage shown", Line(s[1], "SelecterOptions"));
            Assert.All(new[] { "SFX", "Music", "Master" }, n => Assert.DoesNotContain("RGBA", Handle(s[1], n)));
            Assert.StartsWith("scene 5 Commands", s[2].Trim());

            // A held stick moves the cursor at once, then again every 0.5 s.
            var stick = Run("click Options", "wait 0.1", "axis Vertical -1", "wait 0.25", "screen", "wait 0.5", "screen");
            Assert.Contains("RGBA(0.50, 0.50, 0.50, 1.00)", Handle(stick[0], "Music"));
            Assert.Contains("RGBA(0.50, 0.50, 0.50, 1.00)", Handle(stick[1], "Master"));
        }

        [Fact]
        public void Options_SlidersSetTheBusesEscapeLeavesAndTheSlidersStartFromTheBuses()
        {
            var s = Run("click Options", "wait 0.1", "slide SFX 0.4", "slide Music 0.5", "slide Master 0.6", "press Escape", "wait 0.1", "screen",
                "click Options", "wait 0.1", "screen");
            Assert.StartsWith("scene 0 Menu", s[0].Trim());
            Assert.Empty(Lines(s[0], "MenuBackground"));
            foreach (var (n, v) in new[] { ("SFX", "0.4"), ("Music", "0.5"), ("Master", "0.6") }) Assert.Contains("Slider " + v, Line(s[1], n));
        }

        [Fact]
        public void Options_TheMenuBackgroundIsKeptIntoCommandsAndRemovedOnTheMenu()
        {
            var s = Run("click Options", "wait 0.1", "press W", "press F", "wait 0.1", "screen", "click Back", "wait 0.1", "screen");
            // One background, the kept one: kept objects are listed before the scene's own, such as its SceneMusic.
            Assert.StartsWith("scene 5 Commands", s[0].Trim());
            Assert.Single(Lines(s[0], "MenuBackground"));
            Assert.True(s[0].IndexOf("\nMenuBackground [") < s[0].IndexOf("\nSceneMusic ["));
            Assert.StartsWith("scene 0 Menu", s[1].Trim());
            Assert.Empty(Lines(s[1], "MenuBackground"));
        }
    }
}

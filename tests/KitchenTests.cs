/*
 * Drives the game through typed command scripts and checks the printed screens of the kitchen
 * stations: crates, cutting board, cooker, fryer, bin, plates, recipe station and serving. Cook
 * collects the commands and tracks the player's x, so each E call first walks sideways to the
 * target crate. Screens runs the whole script once and splits the output at every screen echo.
 * Line, At, P and Count pick object lines, positions and counts out of one screen, and Held checks
 * that an item sits kinematic at the grab point. Every test is a fresh run, so no state is shared
 * between them.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>The kitchen from crate to customer, played with the keys in the Build scene.</summary>
    public class KitchenTests
    {
        // The crates' x (all at z = 2); the host's player starts at x = 0 facing the cutting board.
        const int Poubelle = -12, Steak = -10, Tomate = -8, Patate = -6, Salade = -2, Decoupe = 0, Cuisson = 3, Friture = 6, Recettes = 9, Assiette = 11;

        /// <summary>Typed commands from the kitchen on: E walks sideways to a crate's x, faces it and presses E.</summary>
        sealed class Cook
        {
            /// <summary>
            /// Every script starts by hosting, readying and waiting, so the Build scene and its
            /// kitchen are loaded before the first kitchen command.
            /// </summary>
            readonly List<string> commands = new() { "click Host", "wait 2", "click Ready", "wait 3" };
            /// <summary>
            /// The player's x as the script assumes it; only E updates it, so sideways holds added
            /// through Do leave it stale.
            /// </summary>
            int x;

            /// <summary>
            /// Holds D or A for the distance divided by 5, the walking speed these scripts assume;
            /// for example, going from x 0 to Steak at -10 adds hold A 2. W and E are then pressed
            /// at the crate, followed by a wait so the action can finish.
            /// </summary>
            public Cook E(int crate, double wait = 1)
            {
                // Invariant formatting keeps the dot as the decimal separator on any machine
                // culture; for example, Poubelle to Assiette is 23 units and gives hold D 4.6.
                if (crate != x) commands.Add(FormattableString.Invariant($"hold {(crate > x ? "D" : "A")} {Math.Abs(crate - x) / 5.0}"));
                x = crate;
                return Do("press W", "press E", FormattableString.Invariant($"wait {wait}"));
            }

            public Cook Do(params string[] more) { commands.AddRange(more); return this; }

            /// <summary>Each screen printed, in order.</summary>
            public string[] Screens() => Play.Run(commands.ToArray()).Split("> screen").Skip(1).ToArray();
        }

        /// <summary>A plate on the recipe station, a salad on it, F: the Salade dish stands on the station.</summary>
        static Cook SaladDish() => new Cook().E(Assiette).E(Recettes, 2.5).E(Salade).E(Recettes).Do("press F", "wait 1");

        /// <summary>The screen line of the first object so named (and placed at a position starting so).</summary>
        static string Line(string screen, string name, string at = "(") =>
            screen.Split('\n').FirstOrDefault(l => l.TrimStart().StartsWith(name + " [") && At(l).StartsWith(at)) ?? "";

        /// <summary>
        /// Takes the first parenthesised triple of signed decimals on the line, or an empty string
        /// when there is none; since an empty string never starts with "(", Line skips objects
        /// printed without a position.
        /// </summary>
        static string At(string line) => Regex.Match(line, @"\(-?[\d.]+, -?[\d.]+, -?[\d.]+\)").Value;

        /// <summary>
        /// Splits the triple into x, y and z with the invariant culture, so "(-8.00, 1.00, 2.00)"
        /// gives [-8, 1, 2]; a line without a position leaves one empty piece, and float.Parse
        /// throws on it.
        /// </summary>
        static float[] P(string line) => At(line).Trim('(', ')').Split(", ").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();

        static int Count(string screen, string text) => screen.Split('\n').Count(l => l.Contains(text));

        /// <summary>In the player's hands: kinematic, at the grab point (placed there before this frame's move).</summary>
        static void Held(string screen, string name)
        {
            // A missing item gives an empty line, so the kinematic check is the first to fail.
            string line = Line(screen, name);
            Assert.Contains("kinematic", line);
            // The largest per-axis gap to GrabPos on the same screen must stay under 0.1, so x, y
            // and z must all match.
            float[] item = P(line), grab = P(Line(screen, "GrabPos"));
            Assert.True(item.Zip(grab, (a, b) => Math.Abs(a - b)).Max() < 0.1f, line);
        }

        [Fact]
        public void Crate_PutsItsIngredientInTheHands_WhichFollowThePlayer_AndFullHandsTakeNoOther()
        {
            // The tomato and plate crates are visited with full hands; each screen shows the steak
            // still held and no tomato or plate spawned. By the second screen the player has
            // walked 2 units right, so the steak is at x -8.
            var s = new Cook().E(Steak).Do("screen").E(Tomate).Do("screen").E(Assiette).Do("screen").Screens();
            Held(s[0], "Steak(Clone)");
            Assert.Contains("[Item]", Line(s[0], "Steak(Clone)"));
            Held(s[1], "Steak(Clone)");
            Assert.StartsWith("(-8.00,", At(Line(s[1], "Steak(Clone)")));
            Assert.Equal("", Line(s[1], "Tomate(Clone)"));
            Held(s[2], "Steak(Clone)");
            Assert.Equal("", Line(s[2], "Assiette(Clone)"));
        }

        [Fact]
        public void W_StopsThePlayerInFrontOfACrate_WhereEStillWorks()
        {
            // Holding W for 0.6 s would cover about 3 units, but the player stops at z 1.08, and E
            // there still starts a cut, as the cutting effect shows.
            var s = new Cook().E(Steak).Do("hold D 2", "hold W 0.6", "press E", "wait 1", "screen").Screens();
            Assert.StartsWith("(0.00, 1.00, 1.08)", At(Line(s[0], "Player(Clone)")));
            Assert.NotEqual("", Line(s[0], "CuttingVFX(Clone)"));
        }

        [Fact]
        public void E_AwayFromCrates_LetsTheIngredientFall()
        {
            // Backing off with S leaves no crate in reach, so E drops the steak: it gets a moving
            // body, stays at x -10 and falls below y 1.2, while the player walks on to x -8.
            var s = new Cook().E(Steak).Do("hold S 0.2", "press E", "wait 1", "hold D 0.4", "screen").Screens();
            string steak = Line(s[0], "Steak(Clone)");
            Assert.Contains("Rigidbody v=", steak);
            Assert.StartsWith("(-10.00,", At(steak));
            Assert.True(P(steak)[1] < 1.2f, steak);
            Assert.StartsWith("(-8.00,", At(Line(s[0], "Player(Clone)")));
        }

        [Fact]
        public void E_AwayFromCrates_ThrowsAFinalPlateAlongThePlayersMove()
        {
            // The vertical axis is held at -1 while E is pressed, so the throw follows a move
            // toward -z, and the dish must land more than 2 units past the player on z.
            var s = SaladDish().E(Recettes).Do("hold S 0.4", "wait 1", "axis Vertical -1", "press E", "axis Vertical 0", "wait 1", "screen").Screens();
            string dish = Line(s[0], "Salade(Clone)");
            Assert.Contains("[FinalPlate]", dish);
            Assert.Contains("Rigidbody v=", dish);
            Assert.True(P(dish)[2] < P(Line(s[0], "Player(Clone)"))[2] - 2, dish);
        }

        [Fact]
        public void Decoupe_CutsAnIngredientInFiveSeconds_WhileThePlayerCannotMove()
        {
            // Hold D during the cut must not move the player. After 1 + 0.4 + 4 = 5.4 s the
            // five-second cut is done, and the next hold D moves the player 2 units to x 2 with
            // the cut steak in hand.
            var s = new Cook().E(Steak).E(Decoupe).Do("screen", "hold D 0.4", "wait 4", "screen", "hold D 0.4", "screen").Screens();
            Assert.Contains("mesh Steak mesh", Line(s[0], "Steak(Clone)"));
            Assert.NotEqual("", Line(s[0], "CuttingVFX(Clone)"));
            Assert.Contains("Cut playing", Line(s[0], "Cut Sound"));
            Assert.Contains("mesh Steak cut", Line(s[1], "Steak(Clone)"));
            Assert.Equal("", Line(s[1], "CuttingVFX(Clone)"));
            Assert.Contains("Cut stopped", Line(s[1], "Cut Sound"));
            Assert.StartsWith("(0.00,", At(Line(s[1], "Player(Clone)")));
            Assert.StartsWith("(2.00,", At(Line(s[2], "Player(Clone)")));
            Held(s[2], "Steak(Clone)");
        }

        [Fact]
        public void Decoupe_RefusesAnIngredientAlreadyCut()
        {
            // The 5.5 s wait lets the first cut finish and the steak return to the hands; the
            // second E on the board then starts nothing.
            var s = new Cook().E(Steak).E(Decoupe, 5.5).E(Decoupe).Do("screen", "hold D 0.4", "screen").Screens();
            Assert.Equal("", Line(s[0], "CuttingVFX(Clone)"));
            Assert.StartsWith("(2.00,", At(Line(s[1], "Player(Clone)")));
            Held(s[1], "Steak(Clone)");
        }

        [Fact]
        public void Cuisson_CooksACutSteak_ReadyIconAt30s_BurntAt60s()
        {
            // The screens come about 1 s, 31 s and 61 s after the steak is placed: raw with a
            // hidden icon, then cooked with the ready icon, then burnt with fire and the icon
            // hidden again.
            var s = new Cook().E(Steak).E(Decoupe, 5.5).E(Cuisson).Do("screen", "wait 30", "screen", "wait 30", "screen").Screens();
            Assert.Contains("[PlacedItem] (3.00, 1.60, 2.00)", Line(s[0], "Steak(Clone)"));
            Assert.NotEqual("", Line(s[0], "CookingVFX(Clone)"));
            Assert.NotEqual("", Line(s[0], "Cook VFX"));
            Assert.Contains("alpha=0", Line(s[0], "CookIcon"));

            Assert.Contains("material Steak cooked", Line(s[1], "Steak(Clone)"));
            Assert.Contains("alpha=1 | Image sprite=orange ready", Line(s[1], "CookIcon"));

            Assert.Contains("mesh Steak burnt | material Steak burnt", Line(s[2], "Steak(Clone)"));
            Assert.NotEqual("", Line(s[2], "FireVFX(Clone)"));
            Assert.Equal("", Line(s[2], "CookingVFX(Clone)"));
            Assert.Contains("alpha=0", Line(s[2], "CookIcon"));
        }

        [Fact]
        public void Friture_FriesACutPotato()
        {
            var s = new Cook().E(Patate).E(Decoupe, 5.5).E(Friture).Do("wait 30", "screen").Screens();
            string potato = Line(s[0], "Patate(Clone)");
            Assert.Matches(@"\(6.00, 1.60, 2.00\) .*Rigidbody kinematic", potato);
            Assert.Contains("material Frite cooked", potato);
            // Each station has a CookIcon line, so the fryer's is picked by its x of 6.
            Assert.Contains("alpha=1 | Image sprite=orange ready", Line(s[0], "CookIcon", "(6.00"));
        }

        [Fact]
        public void CookingStations_RefuseUncutFood_NonPotatoInTheFryer_AndASecondItem()
        {
            // One script covers four steps: an uncut steak refused by the cooker, the cut steak
            // refused by the fryer, the steak placed on the cooker with 2.5 s to settle, and a cut
            // potato refused by the occupied cooker.
            var s = new Cook().E(Steak).E(Cuisson).Do("screen").E(Decoupe, 5.5).E(Friture).Do("screen")
                .E(Cuisson, 2.5).E(Patate).E(Decoupe, 5.5).E(Cuisson).Do("screen").Screens();
            Held(s[0], "Steak(Clone)");
            Assert.Equal("", Line(s[0], "CookingVFX(Clone)"));
            Held(s[1], "Steak(Clone)");
            Assert.Contains("mesh Steak cut", Line(s[1], "Steak(Clone)"));
            Assert.Equal("", Line(s[1], "CookingVFX(Clone)"));
            Assert.Contains("[PlacedItem] (3.00, 1.60, 2.00)", Line(s[2], "Steak(Clone)"));
            string potato = Line(s[2], "Patate(Clone)");
            Assert.Contains("mesh Patate cut", potato);
            Assert.DoesNotContain("PlacedItem", potato);
            Assert.NotEqual("(3.00, 1.60, 2.00)", At(potato));
        }

        [Fact]
        public void CookingStations_GiveTheirOwnCookedFoodBackToEmptyHands_NotBefore()
        {
            // A steak on the cooker, then a potato on the fryer: with both cooked, each station gives back its own.
            var s = new Cook().E(Steak).E(Decoupe, 5.5).E(Cuisson, 10).E(Cuisson).Do("screen")
                .E(Patate).E(Decoupe, 5.5).E(Friture, 30).E(Friture).Do("hold S 0.2", "screen", "press E", "wait 1")
                .E(Cuisson).Do("hold S 0.2", "screen").Screens();
            // After only 10 s the steak is raw, so the second E leaves it placed with its sound
            // on. The fried potato comes back to the hands and is dropped away from the crates. By
            // then the cooker gives back a cooked steak and its sound stops.
            Assert.Contains("[PlacedItem] (3.00, 1.60, 2.00)", Line(s[0], "Steak(Clone)"));
            Assert.Contains("Cook playing", Line(s[0], "Cook Sound"));
            Held(s[1], "Patate(Clone)");
            Assert.Contains("material Frite cooked", Line(s[1], "Patate(Clone)"));
            Held(s[2], "Steak(Clone)");
            Assert.Equal(0, Count(s[2], "Cook playing"));
            Assert.Contains("[Item]", Line(s[2], "Steak(Clone)"));
            Assert.Contains("mesh Steak cooked | material Steak cooked", Line(s[2], "Steak(Clone)"));
            Assert.Contains("alpha=0", Line(s[2], "CookIcon"));
        }

        [Fact]
        public void Poubelle_DespawnsTheHeldItem()
        {
            var s = new Cook().E(Salade).Do("screen").E(Poubelle).Do("screen").Screens();
            Held(s[0], "Salade(Clone)");
            Assert.Equal("", Line(s[1], "Salade(Clone)"));
        }

        [Fact]
        public void Poubelle_RefusesAPlate()
        {
            var s = new Cook().E(Assiette).E(Poubelle).Do("screen").Screens();
            Held(s[0], "Assiette(Clone)");
            Assert.StartsWith("(-12.00,", At(Line(s[0], "Assiette(Clone)")));
        }

        [Fact]
        public void Assiette_GivesAPlate_WhichGoesOnTheRecipeStation()
        {
            var s = new Cook().E(Assiette).Do("screen").E(Recettes).Do("screen").Screens();
            Held(s[0], "Assiette(Clone)");
            Assert.Contains("[Assiette]", Line(s[0], "Assiette(Clone)"));
            // StartsWith on the whole line, indentation included, also pins where the plate sits
            // in the printed tree.
            Assert.StartsWith("    Assiette(Clone) [PlacedItem] (9.00, 1.60, 2.00)", Line(s[1], "Assiette(Clone)"));
            Assert.Contains("PutPlate playing", Line(s[1], "Put Plate Sound"));
        }

        [Fact]
        public void Recettes_AddsAnIngredientSomeRecipeHolds_WithIconAndVisual()
        {
            // Besides the icon, an untagged tomato visual appears 0.1 above the plate, and only
            // one tomato line remains, so the held tomato is not left in the scene.
            var s = new Cook().E(Assiette).E(Recettes, 2.5).E(Tomate).E(Recettes).Do("screen").Screens();
            Assert.Contains("sprite=Tomate", Line(s[0], "IngredientIcon(Clone)", "(9.00"));
            Assert.Contains("[Untagged]", Line(s[0], "Tomate(Clone)", "(9.00, 1.70, 2.00)"));
            Assert.Equal(1, Count(s[0], "Tomate(Clone)"));
            Assert.Contains("PutIngredient playing", Line(s[0], "Put Ingredient Sound"));
        }

        [Fact]
        public void Recettes_RefusesWithoutPlate_AnIngredientNoRecipeHoldsWithTheOthers_AndOneAlreadyThere()
        {
            // A tomato with no plate is refused; on the plate the first tomato is kept, while a
            // second tomato and a steak are refused, so one icon and no steak visual remain.
            var s = new Cook().E(Tomate).E(Recettes).Do("screen").E(Assiette).E(Recettes, 2.5)
                .E(Tomate).E(Recettes).E(Tomate).E(Recettes).E(Steak).E(Recettes).Do("screen").Screens();
            Assert.Equal(0, Count(s[0], "IngredientIcon(Clone)"));
            Assert.Equal(1, Count(s[1], "IngredientIcon(Clone)"));
            Assert.Contains("sprite=Tomate", Line(s[1], "IngredientIcon(Clone)"));
            Assert.Equal(1, Count(s[1], "Tomate(Clone) [Untagged]"));
            Assert.Equal(0, Count(s[1], "Steak(Clone) [Untagged]"));
        }

        [Fact]
        public void F_ValidatesTheCompleteSetIntoItsDish_WhichEmptyHandsTake()
        {
            // The dish replaces the plate and its icons at y 1.63; E with empty hands 1.5 s later
            // takes it, and the ready effect goes with it.
            var s = SaladDish().Do("screen").E(Recettes, 1.5).Do("hold S 0.2", "screen").Screens();
            Assert.StartsWith("    Salade(Clone) [FinalPlate] (9.00, 1.63, 2.00)", Line(s[0], "Salade(Clone)"));
            Assert.NotEqual("", Line(s[0], "PlateReadyVFX(Clone)"));
            Assert.Equal("", Line(s[0], "Assiette(Clone)"));
            Assert.Equal(0, Count(s[0], "IngredientIcon(Clone)"));
            Held(s[1], "Salade(Clone)");
            Assert.Contains("[FinalPlate]", Line(s[1], "Salade(Clone)"));
            Assert.Equal("", Line(s[1], "PlateReadyVFX(Clone)"));
        }

        [Fact]
        public void F_ValidatesOnlyTheExactSet()
        {
            // A tomato alone makes no dish, so F leaves the plate placed; once the salad is added
            // the pair becomes SaladeTomate, the only final plate.
            var s = new Cook().E(Assiette).E(Recettes, 2.5).E(Tomate).E(Recettes).Do("press F", "wait 1", "screen")
                .E(Salade).E(Recettes).Do("press F", "wait 1", "screen").Screens();
            Assert.Equal(0, Count(s[0], "[FinalPlate]"));
            Assert.Contains("[PlacedItem]", Line(s[0], "Assiette(Clone)"));
            Assert.Contains("[FinalPlate] (9.00, 1.63, 2.00)", Line(s[1], "SaladeTomate(Clone)"));
            Assert.Equal(1, Count(s[1], "[FinalPlate]"));
        }

        [Fact]
        public void E_FacingACustomer_ServesTheDish()
        {
            // From x 9, holding A for 2.4 s walks 12 units and S turns the player toward the
            // customers; E sets the dish on the table at x -4, z -5, and that order disappears.
            var s = SaladDish().E(Recettes).Do("screen", "hold A 2.4", "hold S 0.6", "press E", "wait 1", "screen").Screens();
            Assert.NotEqual("", Line(s[0], "Order", "(-4.00"));
            string dish = Line(s[1], "Salade(Clone)");
            Assert.StartsWith("Salade(Clone) [PlacedItem] (-4.00,", dish);
            Assert.Equal(-5f, P(dish)[2]);
            Assert.Equal("", Line(s[1], "Order", "(-4.00"));
        }
    }
}

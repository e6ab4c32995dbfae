/*
 * Checks the service phase: customer orders and tickets, patience bars, scoring of right and wrong
 * dishes and of critics, eating and leaving, and the service clock that drives the music. Each run
 * goes from host to Build through ToBuild; many also cook a dish with Cook and serve it with
 * Serve. The checks read the log with regexes and the screens through Block and Line. Orders and
 * serves come from separate runs, so these tests depend on every run giving the customers the same
 * orders.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    /// <summary>Customers' orders and tickets, patience, scoring, eating and leaving, service time and music.</summary>
    public class ServiceTests
    {
        /// <summary>
        /// Hosting, readying and waiting reach the Build scene with the service already running.
        /// </summary>
        static readonly string[] ToBuild = { "click Host", "wait 2", "click Ready", "wait 3" };

        // Crate x of each ingredient a dish needs (RecipeData); then the recipe station's and the plates' crates.
        static readonly Dictionary<string, float[]> Recipe = new()
        {
            ["Salade"] = new[] { -2f }, ["SaladeTomate"] = new[] { -2f, -8f },
            ["SteakFrite"] = new[] { -10f, -6f }, ["FishnChips"] = new[] { -4f, -6f },
        };
        /// <summary>
        /// The recipe station's and the plate crate's x, between which Cook walks.
        /// </summary>
        const float Recettes = 9, Assiette = 11;

        /// <summary>
        /// Hold time is the distance over 5 units per second, formatted with a dot; for example,
        /// going from 9 to -2 gives hold A 2.2.
        /// </summary>
        static string Walk(float from, float to) =>
            string.Format(CultureInfo.InvariantCulture, "hold {0} {1}", to > from ? "D" : "A", Math.Abs(to - from) / 5);

        /// <summary>From the host's spawn: a plate on the recipe station, the dish's ingredients, F, and the dish in hand.</summary>
        static List<string> Cook(string dish)
        {
            // Takes a plate and sets it on the station with 2.5 s to settle, then brings each
            // ingredient from its crate in turn; F makes the dish and the last E takes it.
            var c = new List<string> { Walk(0, Assiette), "press W", "press E", "wait 1", Walk(Assiette, Recettes), "press W", "press E", "wait 2.5" };
            foreach (var x in Recipe[dish])
                c.AddRange(new[] { Walk(Recettes, x), "press W", "press E", "wait 1", Walk(x, Recettes), "press W", "press E", "wait 2.5" });
            c.AddRange(new[] { "press F", "wait 1", "press E", "wait 1" });
            return c;
        }

        /// <summary>Cooks the dish, walks in front of the customer at x, shows the screen, serves, shows it again.</summary>
        static string Serve(string dish, float clientX, params string[] after)
        {
            var c = new List<string>(ToBuild);
            c.AddRange(Cook(dish));
            // From the station to the customer's x, S for 0.56 s brings the player to the table;
            // the screens before and after E are the pair TimeTaken compares.
            c.AddRange(new[] { Walk(Recettes, clientX), "hold S 0.56", "screen", "press E", "screen" });
            c.AddRange(after);
            return Play.Run(c.ToArray());
        }

        /// <summary>The dish each customer asked for, read from the game's log.</summary>
        static Dictionary<string, string> Orders(string output = null) =>
            Regex.Matches(output ?? Play.Run(ToBuild), @"(Client \d) demande : (\w+)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);

        /// <summary>
        /// Salade maps to SaladeTomate and every other dish to Salade, so the result always differs
        /// from the input.
        /// </summary>
        static string Other(string dish) => dish == "Salade" ? "SaladeTomate" : "Salade";

        /// <summary>
        /// Reads the number after the field and an equals sign or space, as in "totalTime=297.5" or
        /// "Slider 0.5"; a missing field leaves an empty group, and float.Parse throws on it.
        /// </summary>
        static float Number(string line, string field) =>
            float.Parse(Regex.Match(line, field + @"[= ](-?[\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);

        static string[] Screens(string output) => Play.Screens(output);

        /// <summary>The line of the named object in a screen and the lines of its children under it.</summary>
        static string Block(string screen, string name)
        {
            var lines = screen.Split('\n');
            int i = Array.FindIndex(lines, l => l.TrimStart().StartsWith(name + " ["));
            if (i < 0) return "";
            // The block holds the following lines while they are indented deeper than the named
            // line, so the next sibling or any shallower line ends it.
            int depth = lines[i].Length - lines[i].TrimStart().Length, j = i + 1;
            while (j < lines.Length && lines[j].Length - lines[j].TrimStart().Length > depth) j++;
            return string.Join("\n", lines[i..j]);
        }

        /// <summary>
        /// A missing block is an empty string, which splits into one empty piece, so the line is
        /// empty too.
        /// </summary>
        static string Line(string screen, string name) => Block(screen, name).Split('\n')[0];

        /// <summary>Each ticket as its sprite and its count, e.g. "Ticket_Salade_TV x2".</summary>
        static string[] Tickets(string screen) =>
            Regex.Matches(Block(screen, "Orders"), @"Ticket\(Clone\) \[Untagged\] \(0.00, 0.00, 0.00\) \| Image sprite=(\w+)\n\s+Count \[Untagged\] \(0.00, 0.00, 0.00\) \| Text ""(x\d)""")
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray();

        /// <summary>Seconds of service time the serve took off: totalTime on the screen before it minus the one after.</summary>
        static float TimeTaken(string[] screens) =>
            Number(Line(screens[^2], "ServiceManager"), "totalTime") - Number(Line(screens[^1], "ServiceManager"), "totalTime");

        [Fact]
        public void EachCustomerOrdersAndEachTableGetsOneTicketWithItsCount()
        {
            string output = Play.Run(ToBuild.Append("screen").ToArray());
            string screen = Screens(output)[0];

            // Four customers sit two per table, and each table orders one dish, shown both as its
            // order sprite and as one ticket counted x2.
            var orders = Orders(output);
            Assert.Equal(4, orders.Count);
            Assert.Equal(orders["Client 1"], orders["Client 2"]);
            Assert.Equal(orders["Client 3"], orders["Client 4"]);
            Assert.EndsWith("| Image sprite=" + orders["Client 1"], Line(Block(screen, "Table 1"), "Order"));
            Assert.EndsWith("| Image sprite=" + orders["Client 3"], Line(Block(screen, "Table 2"), "Order"));
            Assert.Equal(new[] { $"Ticket_{orders["Client 1"]}_TV x2", $"Ticket_{orders["Client 3"]}_TV x2" }, Tickets(screen));
        }

        [Fact]
        public void PatienceBarAndTicketColourRunDownUntilUnservedCustomersLeave()
        {
            // Remaining patience at each screen: ~177.5, ~91.5, ~88.5, ~21.5, ~18.5, then out.
            var commands = new List<string>(ToBuild);
            // The waits place the screens on both sides of each ticket-colour change, and the last
            // one past the end of patience.
            foreach (var wait in new[] { "0", "86", "3", "67", "3", "19" }) commands.AddRange(new[] { "wait " + wait, "screen" });
            string output = Play.Run(commands.ToArray());
            var screens = Screens(output);
            string dish = Orders(output)["Client 1"];

            var seen = new List<string>();
            foreach (var screen in screens.SkipLast(1))
            {
                // Patience and the service started on the same frame: remaining patience = totalTime - 120.
                float ratio = (Number(Line(screen, "ServiceManager"), "totalTime") - 120) / 180;
                // For example, a totalTime of 297.5 gives 177.5 / 180 ≈ 0.986, which both tables'
                // Patience sliders must match within 0.01.
                Assert.InRange(Number(Line(Block(screen, "Table 1"), "Patience"), "Slider"), ratio - 0.01f, ratio + 0.01f);
                Assert.InRange(Number(Line(Block(screen, "Table 2"), "Patience"), "Slider"), ratio - 0.01f, ratio + 0.01f);
                seen.Add(Tickets(screen)[0]);
            }
            // The ticket goes from TV to TJ between the screens at ~91.5 and ~88.5, and from TJ to
            // TR between ~21.5 and ~18.5.
            Assert.Equal(new[] { "TV", "TV", "TJ", "TJ", "TR" }.Select(c => $"Ticket_{dish}_{c} x2"), seen);

            string end = screens[^1];
            // All four customers leave unserved yet each prints this line once; afterwards no
            // customer, ticket or order is left.
            Assert.Equal(4, Regex.Matches(output, "Client a ete servi !").Count);
            Assert.DoesNotContain("[Client]", end);
            Assert.Empty(Tickets(end));
            Assert.Equal("", Line(Block(end, "Table 1"), "Order"));
            Assert.Equal("", Line(Block(end, "Table 2"), "Order"));
        }

        [Fact]
        public void RightDishScoresEveryWaitingCustomerAtTheTable()
        {
            var orders = Orders();
            string dish = orders["Client 1"];
            // Serving from x -5 reaches Table 1, whose customers sit at x -5 and -3.
            string output = Serve(dish, -5);
            var screen = Screens(output)[^1];

            Assert.Contains("Bons plats servis : 1", output);
            Assert.Contains("Bons plats servis : 2", output);
            // Two customers at 100 points each make 200 and two good plates, and a right dish
            // costs no service time.
            Assert.EndsWith(" points=200 goodPlate=2 badPlate=0", Line(screen, "ServiceManager"));
            Assert.InRange(TimeTaken(Screens(output)), 0, 0.1f);
            string table = Block(screen, "Table 1");
            Assert.EndsWith("Emitter event:/SFX/Served playing", Line(table, "Served Sound"));
            Assert.EndsWith("Emitter event:/SFX/GoodDish playing", Line(table, "Good Dish Sound"));
            Assert.EndsWith("Emitter event:/SFX/BadDish stopped", Line(table, "Bad Dish Sound"));
            Assert.Equal("", Line(table, "Order"));
            // Each diner gets a copy at its seat; the plate itself lies on the table.
            Assert.StartsWith($"{dish}(Clone)(Clone) [Untagged] (-5.00, 1.05, -4.70)", Line(Block(screen, "Client 1"), dish + "(Clone)(Clone)").Trim());
            Assert.StartsWith($"{dish}(Clone)(Clone) [Untagged] (-3.00, 1.05, -4.70)", Line(Block(screen, "Client 2"), dish + "(Clone)(Clone)").Trim());
            Assert.StartsWith($"{dish}(Clone) [PlacedItem] (-4.00,", Line(screen, dish + "(Clone)"));
            // Table 2's ticket is then the only one left.
            Assert.Equal(new[] { $"Ticket_{orders["Client 3"]}_TV x2" }, Tickets(screen));
        }

        [Fact]
        public void WrongDishCostsPointsAndFifteenSecondsPerCustomer()
        {
            string output = Serve(Other(Orders()["Client 1"]), -5);
            var screen = Screens(output)[^1];

            Assert.Contains("Mauvais plats servis : 2", output);
            Assert.DoesNotContain("Bons plats servis", output);
            // Each customer of a wrong dish costs 10 points and 15 s, so the two make -20 and 30
            // s.
            Assert.EndsWith(" points=-20 goodPlate=0 badPlate=2", Line(screen, "ServiceManager"));
            Assert.InRange(TimeTaken(Screens(output)), 29.9f, 30.1f);
            string table = Block(screen, "Table 1");
            Assert.EndsWith("Emitter event:/SFX/GoodDish stopped", Line(table, "Good Dish Sound"));
            Assert.EndsWith("Emitter event:/SFX/BadDish playing", Line(table, "Bad Dish Sound"));
        }

        [Fact]
        public void CriticScoresThreeHundredOrLosesAHundredAndIsNotCountedInPlates_BesideARegularCustomer()
        {
            // Table 2: Client 3 is a critic, Client 4 a regular customer; each is scored as what it is.
            string dish = Orders()["Client 3"];

            // For a right dish, 300 for the critic plus 100 for the regular customer makes 400,
            // but only the regular counts as a good plate.
            string right = Serve(dish, 3);
            Assert.EndsWith(" points=400 goodPlate=1 badPlate=0", Line(Screens(right)[^1], "ServiceManager"));
            Assert.EndsWith("Emitter event:/SFX/GoodDish playing", Line(Block(Screens(right)[^1], "Table 2"), "Good Dish Sound"));

            string wrong = Serve(Other(dish), 3);
            // For a wrong dish, the critic loses 100 and the regular 10, giving -110 and one bad
            // plate, while the time lost is still 30 s.
            Assert.EndsWith(" points=-110 goodPlate=0 badPlate=1", Line(Screens(wrong)[^1], "ServiceManager"));
            Assert.InRange(TimeTaken(Screens(wrong)), 29.9f, 30.1f);
            Assert.EndsWith("Emitter event:/SFX/BadDish playing", Line(Block(Screens(wrong)[^1], "Table 2"), "Bad Dish Sound"));
        }

        [Fact]
        public void ServedCustomersEatForTenSecondsThenLeaveAndTheDishIsConsumed()
        {
            const string dish = "Salade"; // any dish will do
            // The extra screens come 9.8 s and 10.1 s after the serve, on either side of the
            // ten-second meal.
            var screens = Screens(Serve(dish, 3, "wait 9.8", "screen", "wait 0.3", "screen"));

            string eating = screens[^2], left = screens[^1];
            Assert.StartsWith($"{dish}(Clone)(Clone) [Untagged] (3.00, 1.05, -4.70)", Line(Block(eating, "Client 3"), dish + "(Clone)(Clone)").Trim());
            Assert.StartsWith($"{dish}(Clone) [PlacedItem] (4.00,", Line(eating, dish + "(Clone)"));
            Assert.Equal("", Block(left, "Client 3"));
            Assert.DoesNotContain(dish + "(Clone)", left);
            // The other table's customers still wait.
            Assert.NotEqual("", Block(left, "Client 1"));
            Assert.NotEqual("", Block(left, "Client 2"));
        }

        [Fact]
        public void ServiceTimeRunsDownRaisingMusicPanicThenStopsIt()
        {
            string lobby = Play.Run("click Host", "wait 2", "screen");
            // In the lobby its own music plays with Panic at 0.
            Assert.EndsWith("| Emitter event:/Music/Lobby playing Panic=0", Line(Screens(lobby)[0], "Control"));

            var commands = new List<string>(ToBuild);
            // totalTime at each screen: ~297.5, ~122, ~120, ~32, ~30, 0.
            foreach (var wait in new[] { "0", "175.5", "2", "88", "2", "31" }) commands.AddRange(new[] { "wait " + wait, "screen" });
            // Each screen gives the rounded totalTime and the second part of the Control line, its
            // music emitter: Panic rises to 1 at 120 s and to 2 at 30 s, and the music stops at 0.
            var seen = Screens(Play.Run(commands.ToArray())).Select(screen =>
                Number(Line(screen, "ServiceManager"), "totalTime").ToString("0", CultureInfo.InvariantCulture) + " " + Line(screen, "Control").Split(" | ")[1]);
            Assert.Equal(new[]
            {
                "298 Emitter event:/Music/Build playing Panic=0",
                "122 Emitter event:/Music/Build playing Panic=0",
                "120 Emitter event:/Music/Build playing Panic=1",
                "32 Emitter event:/Music/Build playing Panic=1",
                "30 Emitter event:/Music/Build playing Panic=2",
                "0 Emitter event:/Music/Build stopped Panic=2",
            }, seen);
        }
    }
}

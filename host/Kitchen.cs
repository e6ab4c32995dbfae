// The Build scene and the kitchen's prefabs, as Unity's scene and prefab files would hold them.
// Content only: the scripts in src/ do the work.
using System.Collections.Generic;
using System.Linq;
using Fusion;
using FMODUnity;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.VFX;

namespace Game
{
    public static partial class Scenes
    {
        /// <summary>2: the kitchen session: the kitchen spawned over the network, orders and service, the street and hazards.</summary>
        public static void BuildScene()
        {
            Music("Build");
            Floor();

            // Art the order scripts load by path.
            foreach (var ticket in new[] { "TicketSalade", "TicketBeef", "TicketFnC", "TicketSalade_tomato" })
                Make.Art("Sprites/Plats/" + ticket);
            foreach (var dish in Kitchen.DishNames)
            {
                Make.Art("Sprites/Plats/" + dish);
                foreach (var colour in new[] { "TV", "TJ", "TR" }) Make.Art($"Sprites/Plats/Ticket_{dish}_{colour}");
            }
            var dishes = Kitchen.Dishes();

            var init = Make.Obj("GameSceneNetworkInitializer");
            Make.Add<NetworkObject>(init);
            Make.Add<GameSceneNetworkInitializer>(init, g => { g.cuisinePrefab = Kitchen.Cuisine(dishes); g.spawnPosition = Vector3.zero; });

            // Spawn 1 is the host's: facing +z it stands 1.0 from the face of the CaisseDecoupe crate.
            var manager = Make.Obj("GameManager");
            Make.Add<NetworkObject>(manager);
            var spawns = new[] { new Vector3(0, 1, 0.5f), new Vector3(1, 1, -1), new Vector3(-1, 1, -1), new Vector3(2, 1, -1) };
            Make.Set(Make.Add<GameManager>(manager), "spawnPositions",
                spawns.Select((p, i) => Make.Obj("Spawn " + (i + 1), manager.transform, p.x, p.y, p.z).transform).ToArray());

            var ticketPrefab = Make.Obj("Ticket");
            Make.Add<Image>(ticketPrefab);
            Make.Text("Count", ticketPrefab.transform, "x0");
            Make.Prefab(ticketPrefab);
            var orders = Make.Obj("OrderUIManager");
            var orderList = Make.Obj("Orders", orders.transform).transform;
            Make.Add<OrderUIManager>(orders, o => { o.orderListContainer = orderList; o.orderUIPrefab = ticketPrefab; o.counterFont = new Font("Counter"); });

            Make.Add<ServiceManager>(Make.Obj("ServiceManager"));

            var cam = Make.Obj("Main Camera", null, 0, 10, -8);
            cam.transform.rotation = Quaternion.Euler(50, 0, 0);
            Make.Add<Camera>(cam);
            Make.Add<StudioListener>(cam);
            // Each player's ray (WallTransparencyRayCast on the player prefab) runs along -X for 10 units from the player:
            // it crosses the west wall while the player is south of z = -6 and east of it, never the east wall.
            Wall("Wall West", -6, 6, -8, 1, 12, 4);
            Wall("Wall East", 13, 3, 0, 1, 6, 20);

            var ambience = Make.Obj("Ambience");
            Make.Emitter(ambience, "event:/Ambience/Kitchen");
            var limit = Make.Add<MoveLimit>(ambience);
            Make.Set(limit, "min", new Vector3(-5, 0, -5));
            Make.Set(limit, "max", new Vector3(5, 5, 5));

            // The street behind the crates: one lane each way, walkers crossing from the west.
            var street = Make.Obj("Street").transform;
            Car(-20, 20, 14);
            Car(20, -20, 16);
            var walker = Make.Obj("Walker");
            Make.Add<NavMeshAgent>(walker);
            Make.Add<TheFinalCountdown>(walker);
            Make.Look(walker, "Walker mesh", "Walker material");
            Make.Prefab(walker);
            var walkers = Make.Add<WalkerSpawner>(Make.Obj("WalkerSpawner", street, -15, 0, 15));
            Make.Set(walkers, "walker", walker);
            Make.Set(walkers, "destination", new[] { Make.Obj("Walk To 1", street, 15, 0, 12).transform, Make.Obj("Walk To 2", street, 15, 0, 18).transform });

            var puddle = Make.Obj("Puddle");
            puddle.transform.localScale = new Vector3(2, 2, 2); // Puddle grows from nothing to this scale
            Make.Add<Puddle>(puddle);
            Make.Sphere(puddle, 0.5f, true);
            Make.Add<Animator>(puddle);
            Make.Look(puddle, "Puddle mesh", "Puddle material");
            Make.Prefab(puddle);
            Make.Set(Make.Add<WaterLeak>(Make.Obj("WaterLeak", null, -6, 2, -6)), "waterPrefab", puddle);

            var mop = Make.Obj("Mop", null, -8, 0.5f, 0, "Mop");
            mop.transform.rotation = Quaternion.Euler(0, 0, 20); // leaning; it stands up straight when it returns to its spot
            Make.Add<Mop>(mop);
            Make.Body(mop);
            Make.Box(mop, 0.2f, 1, 0.2f);
            Make.Look(mop, "Mop mesh", "Mop material");

            // No collider: a bottle comes to rest with its origin exactly on the floor (y = 0), where it breaks.
            // One breaks in the open; the other 4 south of the mop, where the mop can be pushed onto its puddle.
            foreach (var (bx, bz) in new[] { (8f, -6f), (-8f, -4f) })
            {
                var bottle = Make.Obj("WineBottle", null, bx, 3, bz);
                Make.Set(Make.Add<WineBottle>(bottle), "puddle", puddle);
                Make.Body(bottle);
                Make.Look(bottle, "WineBottle mesh", "WineBottle material");
            }

            void Wall(string name, float x, float y, float z, float sx, float sy, float sz)
            {
                var wall = Make.Obj(name, null, x, y, z, "Wall");
                Make.Box(wall, sx, sy, sz);
                Make.Look(wall, "Wall mesh", "Wall material");
            }

            void Car(float fromX, float toX, float z)
            {
                var car = Make.Obj("Car", street, fromX, 0.5f, z);
                var move = Make.Add<CarMovement>(car);
                Make.Set(move, "start", Make.Obj("Lane Start", street, fromX, 0.5f, z).transform);
                Make.Set(move, "end", Make.Obj("Lane End", street, toX, 0.5f, z).transform);
                Make.Set(move, "speed", 8f);
                var body = Make.Obj("Body", car.transform);
                Make.Look(body, "Car mesh", "Car material");
                Make.Add<CarColor>(body);
            }
        }
    }

    /// <summary>The kitchen's prefabs: ingredients, plate, dishes, and the kitchen itself with its crates and tables.</summary>
    public static class Kitchen
    {
        internal static readonly string[] DishNames = { "Salade", "SteakFrite", "FishnChips", "SaladeTomate" };
        static readonly IngredientType[] Foods = { IngredientType.Steak, IngredientType.Tomate, IngredientType.Patate, IngredientType.Poisson, IngredientType.Salade };

        /// <summary>A new prefab of one ingredient, named after its type, as a crate hands it out.</summary>
        public static GameObject Ingredient(IngredientType type)
        {
            string name = type.ToString();
            var go = Make.Obj(name, tag: "Item");
            Make.Add<NetworkObject>(go);
            Make.Add<IngredientsManager>(go, m =>
            {
                m.ingredientType = type;
                m.cutMesh = new Mesh(name + " cut");
                m.cookedMesh = new Mesh(name + " cooked");
                m.burnedMesh = new Mesh(name + " burnt");
                m.steakCookedMaterial = new Material("Steak cooked");
                m.steakBurnedMaterial = new Material("Steak burnt");
                m.poissonCookedMaterial = new Material("Poisson cooked");
                m.poissonBurnedMaterial = new Material("Poisson burnt");
                m.friteCookedMaterial = new Material("Frite cooked");
                m.friteBurnedMaterial = new Material("Frite burnt");
                m.cookingVFXPrefab = Effect("CookingVFX");
                m.readyVFXPrefab = Effect("ReadyVFX");
                m.fireVFXPrefab = Effect("FireVFX");
                m.cuttingVFXPrefab = Effect("CuttingVFX");
            });
            Make.Body(go);
            Make.Box(go, 0.3f, 0.3f, 0.3f);
            Make.Add<NetworkTransform>(go);
            Make.Look(go, name + " mesh", name + " material");
            Make.Add<DestroyItemManager>(go, d => { d.heightTarget = -5; d.destroyDelay = 10; });
            Make.Emitter(Make.Obj("Cut Sound", go.transform), "event:/SFX/Cut");
            Make.Emitter(Make.Obj("Cook Sound", go.transform), "event:/SFX/Cook");
            return Make.Prefab(go);
        }

        /// <summary>A networked visual effect, spawned by IngredientsManager.</summary>
        static GameObject Effect(string name)
        {
            var go = Make.Obj(name);
            Make.Add<NetworkObject>(go);
            Make.Add<VisualEffect>(go);
            return Make.Prefab(go);
        }

        /// <summary>The plate and the finished dishes: a plate-type item that can be carried.</summary>
        static GameObject Plate(string name, string tag = null)
        {
            var go = Make.Obj(name, tag: tag);
            Make.Add<NetworkObject>(go);
            Make.Add<IngredientsManager>(go, m => m.ingredientType = IngredientType.Plate);
            Make.Body(go);
            Make.Box(go, 0.5f, 0.1f, 0.5f);
            Make.Add<NetworkTransform>(go);
            Make.Look(go, name + " mesh", name + " material");
            return Make.Prefab(go);
        }

        /// <summary>The four dishes, registered where RecipeData loads them (Resources/Plats).</summary>
        internal static List<GameObject> Dishes() => DishNames.Select(name =>
        {
            var dish = Plate(name);
            Resources.Add("Plats/" + name, dish);
            return dish;
        }).ToList();

        /// <summary>The kitchen: a row of crates at z = 2 (each a network object right under the root) and two tables with customers, the second a critic beside a regular one.</summary>
        internal static GameObject Cuisine(List<GameObject> dishes)
        {
            var root = Make.Obj("Cuisine");
            Make.Add<NetworkObject>(root);
            var kitchen = root.transform;

            // The stations that hold food stand 3 apart: Grab takes a station's cooked food or dish within 2 of its SpawnPosition.
            Crate(kitchen, "CaissePoubelle", -12);
            Crate(kitchen, "CaisseSteak", -10);
            Crate(kitchen, "CaisseTomate", -8);
            Crate(kitchen, "CaissePatate", -6);
            Crate(kitchen, "CaissePoisson", -4);
            Crate(kitchen, "CaisseSalade", -2);
            var cutting = Crate(kitchen, "CaisseDecoupe", 0);
            Make.Add<Ingredient>(cutting);
            Make.Add<CamFacer>(Icon(cutting, "Icon Decoupe"));
            Cooker(kitchen, "CaisseCuisson", 3);
            Cooker(kitchen, "CaisseFriture", 6);
            var recipes = Recipes(kitchen, 9);
            Make.Add<FaceTargetUI>(Icon(recipes, "Icon Recettes"), f => { f.target = kitchen; f.mode = FaceTargetUI.FaceMode.FaceObject; });
            var plates = Crate(kitchen, "CaisseAssiette", 11);
            Make.Add<PlateSpawner>(plates, p => p.platePrefab = Plate("Assiette", "Assiette"));

            var table1 = Table(kitchen, "Table 1", -4);
            Client(kitchen, table1, 1, -1, false, dishes);
            Client(kitchen, table1, 2, +1, false, dishes);
            var table2 = Table(kitchen, "Table 2", 4);
            Client(kitchen, table2, 3, -1, true, dishes);
            Client(kitchen, table2, 4, +1, false, dishes);
            return Make.Prefab(root);
        }

        static GameObject Crate(Transform kitchen, string tag, float x)
        {
            var go = Make.Obj(tag, kitchen, x, 1, 2, tag);
            Make.Add<NetworkObject>(go);
            Make.Box(go);
            Make.Look(go, "Crate mesh", tag + " material");
            Make.Obj("SpawnPosition", go.transform, 0, 0.6f, 0);
            return go;
        }

        /// <summary>A station icon floating above a crate.</summary>
        static GameObject Icon(GameObject crate, string sprite)
        {
            var go = Make.Obj("Icon", crate.transform, 0, 1.5f, 0);
            Make.Add<Image>(go, i => i.sprite = new Sprite(sprite));
            return go;
        }

        static void Cooker(Transform kitchen, string tag, float x)
        {
            var go = Crate(kitchen, tag, x);
            Make.Add<Ingredient>(go);
            var icon = Make.Obj("CookIcon", go.transform, 0, 1.5f, 0);
            Make.Add<CanvasGroup>(icon);
            Make.Add<CookTimer>(go, c =>
            {
                c.cookIcon = Make.Add<Image>(icon);
                c.orangeReadySprite = new Sprite("orange ready");
                c.cookVFX = StationEffect(go, "Cook VFX");
                c.fireVFX = StationEffect(go, "Fire VFX");
            });
        }

        /// <summary>A local effect on a station, hidden until CookTimer shows it.</summary>
        static GameObject StationEffect(GameObject station, string name)
        {
            var go = Make.Obj(name, station.transform, 0, 0.6f, 0);
            Make.Add<VisualEffect>(go);
            go.SetActive(false);
            return go;
        }

        static GameObject Recipes(Transform kitchen, float x)
        {
            var go = Crate(kitchen, "CaisseRecettes", x);
            var spot = go.transform.Find("SpawnPosition");
            var readyVfx = Make.Obj("PlateReadyVFX");
            var effect = Make.Add<VisualEffect>(readyVfx);
            Make.Prefab(readyVfx);
            var plates = Make.Add<PlateManager>(go, p =>
            {
                p.plateSpawnPosition = spot;
                p.vfxPlateReady = new SimpleVFXHandler { vfxPrefab = effect, spawnPoint = spot };
            });
            Make.Set(plates, "putPlate", Make.Emitter(Make.Obj("Put Plate Sound", go.transform), "event:/SFX/PutPlate"));
            Make.Set(plates, "putIngredient", Make.Emitter(Make.Obj("Put Ingredient Sound", go.transform), "event:/SFX/PutIngredient"));

            var iconPrefab = Make.Obj("IngredientIcon");
            Make.Add<Image>(iconPrefab);
            Make.Prefab(iconPrefab);
            var icons = Make.Obj("Icons", go.transform, 0, 2.2f, 0).transform;
            var target = Make.Obj("Target", go.transform, 0, 2.2f, 0).transform;
            var visuals = Make.Obj("Visuals", go.transform, 0, 0.7f, 0).transform;
            Make.Add<FusionUIManager>(go, f =>
            {
                f.iconContainer = icons;
                f.ingredientIconPrefab = iconPrefab;
                f.targetSprite = target;
                f.ingredientSprites = Foods.Select(t => new Sprite(t.ToString())).ToList(); // looked up by type name
                f.visualContainer = visuals;
                f.ingredientVisualMappings = Foods.Select(t => new IngredientVisualMap { type = t, prefab = Ingredient(t) }).ToList();
                f.visualOffsets = new List<IngredientVisualOffset>();
            });
            return go;
        }

        /// <summary>A table in front of the crates, with its order icon (hidden until a customer orders), patience bar and sounds.</summary>
        static Table Table(Transform kitchen, string name, float x)
        {
            var go = Make.Obj(name, kitchen, x, 0.5f, -5);
            Make.Box(go, 2, 1, 1);
            Make.Look(go, "Table mesh", "Table material");
            var order = Make.Obj("Order", go.transform, 0, 2, 0);
            var slider = Make.Slider("Patience", go.transform, 0, 1.7f);
            Make.Obj("Dish Spot", go.transform, 0, 0.55f, 0);
            var table = Make.Add<Table>(go, t =>
            {
                t.orderUI = order;
                t.orderIcon = Make.Add<Image>(order);
                t.orderUISlider = Make.Add<OrderUISlider>(slider.gameObject, s => s.patienceSlider = slider);
            });
            Make.Set(table, "servedSound", Make.Emitter(Make.Obj("Served Sound", go.transform), "event:/SFX/Served"));
            Make.Set(table, "goodDishSound", Make.Emitter(Make.Obj("Good Dish Sound", go.transform), "event:/SFX/GoodDish"));
            Make.Set(table, "badDishSound", Make.Emitter(Make.Obj("Bad Dish Sound", go.transform), "event:/SFX/BadDish"));
            order.SetActive(false);
            return table;
        }

        /// <summary>A customer seated one unit left (side -1) or right (+1) of the table, on the crates' side of it.</summary>
        static void Client(Transform kitchen, Table table, int number, int side, bool critic, List<GameObject> dishes)
        {
            var go = Make.Obj("Client " + number, kitchen, table.transform.localPosition.x + side, 1, -3.5f, "Client");
            Make.Box(go, 0.8f, 2, 0.8f);
            Make.Look(go, "Client mesh", critic ? "Critic material" : "Client material");
            var seat = Make.Obj("Seat Plate", go.transform, 0, 0.05f, -1.2f); // on the table top
            // ClientRequestManager comes first: CreatureController reaches it with GetComponent.
            Make.Add<ClientRequestManager>(go, c =>
            {
                c.possibleDishes = new List<GameObject>(dishes);
                c.dishSpawnPoint = table.transform.Find("Dish Spot");
                c.dishIconUI = table.orderUI;
                c.dishIconImage = table.orderIcon;
            });
            Make.Add<CreatureController>(go, c =>
            {
                c.targetTable = table.transform;
                c.isCritic = critic;
                c.SpawnPositionPlat = seat.transform;
                c.patienceMaxTime = 180;
            });
        }
    }
}

// The scenes of the build settings and the player prefab, as Unity's scene and prefab files would hold them.
// Content only: the scripts in src/ do the work.
using System.Collections.Generic;
using System.Linq;
using Fusion;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public static partial class Scenes
    {
        /// <summary>
        /// Each call adds a separate SceneMusic object to the scene being built, so Music("Menu")
        /// gives its emitter the event path "event:/Music/Menu".
        /// </summary>
        static void Music(string name) => Make.Emitter(Make.Obj("SceneMusic"), "event:/Music/" + name);

        /// <summary>
        /// A 40 by 1 by 40 box placed 0.5 below the origin; Lobby and Solo build on it, with their
        /// spawns and bodies at y 1.
        /// </summary>
        static GameObject Floor() => Make.Box(Make.Obj("Floor", null, 0, -0.5f, 0), 40, 1, 40).gameObject;

        /// <summary>0: the main menu, with the persistent Control object that also carries the music.</summary>
        public static void Menu()
        {
            // Control carries both Control and MusicGetter, plus an emitter of its own, apart from
            // the SceneMusic emitter that Music("Menu") adds next.
            var control = Make.Obj("Control");
            Make.Add<Control>(control);
            Make.Add<MusicGetter>(control);
            Make.Emitter(control, "");
            Music("Menu");

            // The loading screen is a child of MenuManager, and its bar and text are children of
            // the loading screen; each is handed to MenuManager under the field name given in the
            // string.
            var menuObj = Make.Obj("MenuManager");
            var menu = Make.Add<MenuManager>(menuObj);
            var loading = Make.Obj("LoadingScreen", menuObj.transform);
            Make.Set(menu, "loadingScreen", loading);
            Make.Set(menu, "loadingSlider", Make.Slider("LoadingBar", loading.transform, 0, -50));
            Make.Set(menu, "loadingText", Make.Add<TextMeshProUGUI>(Make.Obj("LoadingText", loading.transform)));

            var canvas = Make.Obj("Canvas").transform;
            // Two columns: Host, Join and Solo at x −100 from y 100 down to −100, Options and Quit
            // at x 100 at y 100 and 0; Selecter receives the buttons in this array order.
            var buttons = new[]
            {
                Make.Button("Host", canvas, -100, 100, menu.OnHostButtonClicked),
                Make.Button("Join", canvas, -100, 0, menu.OnJoinButtonClicked),
                Make.Button("Solo", canvas, -100, -100, menu.OnPlaySoloButtonClicked),
                Make.Button("Options", canvas, 100, 100, menu.OnOptionsButtonClicked),
                Make.Button("Quit", canvas, 100, 0, menu.OnQuitButtonClicked),
            };
            var selecter = Make.Add<Selecter>(Make.Obj("Selecter", canvas));
            Make.Set(selecter, "buttons", buttons);
            // 3 is the number of buttons in the left column.
            Make.Set(selecter, "height", 3);
            // The Selecter's own RawImage starts disabled.
            Make.Add<RawImage>(selecter.gameObject, i => i.enabled = false);

            // The FPSDisplay gets its FPSText from a text child made inside the setup callback.
            Make.Add<FPSDisplay>(Make.Obj("FPSDisplay", canvas), f => f.FPSText = Make.Text("FPSText", f.transform));
        }

        /// <summary>The networked player: lobby identity, movement, grabbing and the five skins.</summary>
        static GameObject PlayerPrefab()
        {
            // Tagged "Player", with no parent and at the origin; Solo tags its body and its dummy
            // the same way.
            var player = Make.Obj("Player", null, 0, 0, 0, "Player");
            // Spawning and scene loads look for this component: every NetworkBehaviour whose
            // nearest NetworkObject is this one, PlayerController included, gets its id, runner
            // and Spawned call through it.
            Make.Add<NetworkObject>(player);
            Make.Add<NetworkTransform>(player);
            var rb = Make.Body(player, 70);
            Make.Box(player, 0.8f, 2, 0.8f);
            Make.Add<PlayerLobby>(player);
            var controller = Make.Add<PlayerController>(player);
            // The fall emitter sits on a child and is stored in PlayerController's private
            // fallSound, which FallSound plays.
            Make.Set(controller, "fallSound", Make.Emitter(Make.Obj("Fall Sound", player.transform), "event:/SFX/Fall"));
            // Grab shares the body's Rigidbody and the PlayerController made above; its grab point
            // is 0.2 up and 0.7 ahead of the player's centre, and each of the five ingredient
            // types gets its prefab from Kitchen.Ingredient.
            Make.Add<Grab>(player, g =>
            {
                g.rb = rb;
                g.playerController = controller;
                g.grabObjPos = Make.Obj("GrabPos", player.transform, 0, 0.2f, 0.7f).transform;
                g.steakPrefab = Kitchen.Ingredient(IngredientType.Steak);
                g.tomatePrefab = Kitchen.Ingredient(IngredientType.Tomate);
                g.patatePrefab = Kitchen.Ingredient(IngredientType.Patate);
                g.poissonPrefab = Kitchen.Ingredient(IngredientType.Poisson);
                g.saladePrefab = Kitchen.Ingredient(IngredientType.Salade);
            });
            Make.Add<RaycastManager>(player);
            Make.Add<Harmable>(player);
            // The wall ray starts at the player itself.
            Make.Add<WallTransparencyRayCast>(player, w => { w.rayOrigin = player.transform; w.transparentMaterial = new Material("Transparent"); });
            var skins = Make.Obj("Skins", player.transform);
            // Each skin is a child of Skins with a look whose mesh and material are named after
            // it; only Base starts active, so a new player shows one skin.
            foreach (var skin in new[] { "Base", "Red Panda", "Raccon", "Platipus", "Axolot" })
            {
                var look = Make.Obj(skin, skins.transform);
                Make.Look(look, skin + " mesh", skin + " material");
                look.SetActive(skin == "Base");
            }
            // The whole hierarchy built above, children included, becomes the prefab.
            return Make.Prefab(player);
        }

        /// <summary>1: players spawn on four points; the host's Ready button starts the match.</summary>
        public static void Lobby()
        {
            Music("Lobby");
            Floor();
            // One prefab, shared by LobbyManager and GameManagerLobby below.
            var player = PlayerPrefab();
            var lobbyObj = Make.Obj("LobbyManager");
            // With a NetworkObject, this object is among the scene objects the runner attaches
            // once this scene has loaded; the spawn points below are its children.
            Make.Add<NetworkObject>(lobbyObj);
            var lobby = Make.Add<LobbyManager>(lobbyObj);
            Make.Set(lobby, "playerPrefab", player);
            // Spawn i+1 stands at x = i·2 − 3, so the four points lie at x −3, −1, 1 and 3, all at
            // y 1 and z 0.
            Make.Set(lobby, "spawnPositions", Enumerable.Range(0, 4).Select(i => Make.Obj("Spawn " + (i + 1), lobbyObj.transform, i * 2 - 3, 1, 0).transform).ToArray());

            var canvas = Make.Obj("Canvas").transform;
            // The Ready button gets no click handler here and starts not interactable;
            // GameManagerLobby receives it as readyButton.
            var ready = Make.Button("Ready", canvas, 0, -200, null);
            ready.interactable = false;
            Make.Add<GameManagerLobby>(Make.Obj("GameManagerLobby"), g =>
            {
                g.readyButton = ready;
                // Two separate dropdowns: "Skin" at y 100 on the canvas goes to GameManagerLobby,
                // and "SkinSelection" at y 50 under SkinSelectionUI goes to that component.
                g.skinDropdown = Make.Add<TMP_Dropdown>(Make.Obj("Skin", canvas, 0, 100));
                Make.Set(g, "playerPrefab", player);
            });
            var skinUI = Make.Add<SkinSelectionUI>(Make.Obj("SkinSelectionUI", canvas));
            Make.Set(skinUI, "skinDropdown", Make.Add<TMP_Dropdown>(Make.Obj("SkinSelection", skinUI.transform, 0, 50)));
        }

        /// <summary>
        /// Forwards to BuildScene of this partial class.
        /// </summary>
        public static void Build() => BuildScene();

        /// <summary>3: no session. A body that punches and takes weapons, a dummy to hit, a loose weapon, the fishing bar.</summary>
        public static void Solo()
        {
            Music("Solo");
            Floor();
            // The body has no NetworkObject, so no runner attaches its PlayerController; this
            // scene runs without a session.
            var body = Make.Obj("Body", null, 0, 1, 0, "Player");
            var bodyRb = Make.Body(body, 70);
            Make.Box(body, 0.8f, 2, 0.8f);
            Make.Add<PlayerController>(body);
            Make.Add<Harmable>(body);
            // PunchAct receives its eight bone bodies by field name: the part name followed by L
            // or R, as in clavL or fistR.
            var punch = Make.Add<PunchAct>(body);
            foreach (var side in new[] { "L", "R" })
            {
                // The left arm is at x −0.6 and the right at 0.6, just outside the 0.8-wide body
                // box.
                float x = side == "L" ? -0.6f : 0.6f;
                var previous = bodyRb; // each bone is jointed to the one before it, the clavicle to the body
                // ToList runs the lambda once per part, in order, so each bone is made only once
                // and previous has advanced along the chain before the fist is picked.
                var parts = new[] { "clav", "should", "elb", "fist" }.Select((part, i) =>
                {
                    // Bone i sits at y 0.5 − 0.1i and z 0.1 + 0.1i, so the chain steps down and
                    // forward: the fist (i = 3) ends at y 0.2, z 0.4 relative to the body.
                    var bone = Make.Obj(part + " " + side, body.transform, x, 0.5f - i * 0.1f, 0.1f + i * 0.1f);
                    var rb = Make.Body(bone, 1, false, false);
                    Make.Set(punch, part + side, rb);
                    Make.Add<CharacterJoint>(bone, j => j.connectedBody = previous);
                    previous = rb;
                    return bone;
                }).ToList();
                var fist = parts.Last();
                Make.Sphere(fist, 0.15f, true);
                // The fist's Harmful is marked equipped and refers to the body, with min 5 and max
                // 15.
                Make.Add<Harmful>(fist, h => { Make.Set(h, "reference", body.transform); Make.Set(h, "min", 5); Make.Set(h, "max", 15); Make.Set(h, "equipped", true); });
                Make.Add<Fist>(fist);
            }

            var dummy = Make.Obj("Dummy", null, -0.6f, 1, 2.1f, "Player"); // in the left arm's reach
            Make.Body(dummy, 70);
            Make.Box(dummy, 0.8f, 2, 0.8f);
            Make.Add<PlayerController>(dummy);
            Make.Add<Harmable>(dummy);

            var weapon = Make.Obj("Knife", null, 0.75f, 1, 0); // its grab zone reaches the body, which cannot walk here
            Make.Look(weapon, "Knife mesh", "Knife material");
            // The 0.4 sphere around x 0.75 spans x 0.35 to 1.15, overlapping the body box, which
            // spans x −0.4 to 0.4.
            Make.Sphere(weapon, 0.4f, true);
            Make.Box(weapon, 0.1f, 0.1f, 0.5f, true);
            // Unlike the fists, the knife's Harmful has no reference and is not marked equipped;
            // its min and max are 20 and 40.
            Make.Add<Harmful>(weapon, h => { Make.Set(h, "min", 20); Make.Set(h, "max", 40); });

            var canvas = Make.Obj("Canvas").transform;
            // The caught fish starts hidden; the FishQTE win listener below shows it.
            var caught = Make.Obj("Fish", canvas);
            Make.Look(caught, "Fish mesh", "Fish material");
            caught.SetActive(false);
            var qteObj = Make.Obj("FishQTE", canvas, 0, -200);
            // The bar's maximum is 100; FishQTE receives it together with a Zone image made as a
            // child of the same object.
            var bar = Make.Add<Slider>(qteObj, s => s.maxValue = 100);
            Make.Add<FishQTE>(qteObj, q =>
            {
                Make.Set(q, "slider", bar);
                Make.Set(q, "zone", Make.Add<Image>(Make.Obj("Zone", qteObj.transform)));
                q.difficulty = 20;
                q.speed = 2;
                q.winEvent.AddListener(() => caught.SetActive(true));
            });
        }

        /// <summary>
        /// Options and CommandsScene both place this background.
        /// </summary>
        static void Background() => Make.Add<MenuBackground>(Make.Obj("MenuBackground"));

        /// <summary>4: the option cursor over three volume sliders and the Commands entry.</summary>
        public static void Options()
        {
            Music("Options");
            Background();
            var options = Make.Obj("OptionsMenu");
            Make.Add<OptionsMenu>(options);
            // Slider i sits at y 100 − 100i: SFX at 100, Music at 0 and Master at −100, with the
            // Commands entry below at −200.
            var sliders = new[] { "SFX", "Music", "Master" }.Select((n, i) => Make.Slider(n, options.transform, 0, 100 - i * 100)).ToArray();
            Make.Add<RawImage>(Make.Obj("Commands Entry", options.transform, 0, -200));
            // The cursor starts at y −200, on the Commands entry, and receives the three sliders
            // in SFX, Music, Master order.
            var cursor = Make.Add<SelecterOptions>(Make.Obj("SelecterOptions", options.transform, 0, -200));
            Make.Set(cursor, "slider", sliders);
            Make.Add<RawImage>(cursor.gameObject, i => i.enabled = false);
            // VolumeManager's fields are filled by array index, so the order of the names above
            // decides which slider drives which volume.
            var volumes = Make.Add<VolumeManager>(Make.Obj("VolumeManager"), v => { v.sfx = sliders[0]; v.music = sliders[1]; v.master = sliders[2]; });
            // Any slider change calls SetVolumes; the new value passed to the listener is ignored.
            foreach (var s in sliders) s.onValueChanged.AddListener(_ => volumes.SetVolumes());
        }

        /// <summary>5: the list of commands, with a way back.</summary>
        public static void CommandsScene()
        {
            // The Commands scene reuses the Options music event.
            Music("Options");
            Background();
            var commands = Make.Obj("Commands");
            // OptionsMenu is added here for its QuitToMenu, which the Back button calls.
            var back = Make.Add<OptionsMenu>(commands);
            Make.Text("Keys", commands.transform, "W A S D: bouger   E: prendre / poser   F: interagir");
            Make.Button("Back", commands.transform, 0, -200, back.QuitToMenu);
        }
    }
}

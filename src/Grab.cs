/*
 * Runs one player's pick-up, carry, throw and station-use loop for kitchen items over Fusion
 * networking. Each tick the peer with input authority reads the confirm key, drops or throws what
 * it holds, or dispatches on the tag of the object its RaycastManager reports. Station work goes
 * out as request RPCs to the state authority, which spawns, places, despawns or replaces items.
 * Its answers set HeldByPlayer, tags and the held object on every peer. Retry coroutines resend a
 * request every half second until grabbedObj changes, and two timers block station use right after
 * a regrab or a placement.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Fusion;
using Debug = UnityEngine.Debug;

/// <summary>
/// One instance sits on each player object. Every RPC below runs on that same player's Grab on each
/// target peer, so fields such as grabbedObj or isRegrabPending hold that peer's view of this one
/// player.
/// </summary>
public class Grab : NetworkBehaviour
{
    public Animator animator;
    /// <summary>
    /// Replicated reference to the carried object. UpdateGrabbedObj copies it into grabbedObj at
    /// the start of every tick, so a local change to grabbedObj only lasts past the next tick if
    /// this property is set to match.
    /// </summary>
    [Networked] public NetworkObject GrabbedNetworkObject { get; set; }
    /// <summary>
    /// Local cache of the carried object; null means empty hands. The retry coroutines poll it as
    /// their completion signal: spawn retries stop once it is set, and placement retries stop once
    /// it is null.
    /// </summary>
    private GameObject grabbedObj;
    public Rigidbody rb;
    public Transform grabObjPos;
    private FixedJoint grabJoint;
    private GameObject detectedCaisse;
    private RaycastManager raycastManager;
    public PlayerController playerController;
    private Control input;
    /// <summary>
    /// Ingredient prefabs, picked by crate tag in RpcRequestSpawnIngredient and by ingredientType
    /// in RpcRequestRegrab; a prefab left unassigned makes that request return without spawning
    /// anything.
    /// </summary>
    public GameObject steakPrefab;
    public GameObject tomatePrefab;
    public GameObject patatePrefab;
    public GameObject poissonPrefab;
    public GameObject saladePrefab; 
    private bool objectGrabForBalance = false;
    /// <summary>
    /// Networked grab flag; FixedUpdateNetwork copies it into the animator's IsGrabbing bool on
    /// every peer each tick.
    /// </summary>
    [Networked] public bool IsGrabbing { get; set; }
    /// <summary>
    /// Reset at the start of each input tick; HandleInteractions sets it so at most one station
    /// action is taken per tick.
    /// </summary>
    private bool hasProcessedThrowThisFrame = false;
    private bool isThrowKeyHeld = false;
    /// <summary>
    /// Previous tick's key state, used with hasProcessedThrowAction to turn a held key into a
    /// single press event.
    /// </summary>
    private bool wasThrowKeyHeldLastTick = false;
    /// <summary>
    /// Set with justGrabbedTimer after a successful regrab; while it is true, falling, throwing and
    /// all station interactions are ignored for this player.
    /// </summary>
    private bool justGrabbed = false;
    private float justGrabbedTimer = 0f;
    private bool hasProcessedThrowAction = false;
    /// <summary>
    /// Counts down from placeCooldown after RpcGlobalReleaseObject; HandleInteractions refuses
    /// every station action while it is above zero.
    /// </summary>
    private float placeCooldownTimer = 0f;
    private const float placeCooldown = 2.0f;
    /// <summary>
    /// True from the moment a regrab is requested until a response RPC or RpcResetRegrabPending
    /// clears it; it stops the hold-follow pass from dropping the object and stops a second plate
    /// regrab from being requested.
    /// </summary>
    private bool isRegrabPending = false;
    /// <summary>
    /// Set when a cooking or recipe-plate placement is started, and reset at the start of every
    /// input tick.
    /// </summary>
    private bool hasPlacedThisFrame = false;
    private float justGrabbedCooldown = 2.0f;
    /// <summary>
    /// Forces the hold-follow pass in FixedUpdateNetwork to pin the object even before its
    /// HeldByPlayer value has reached this peer; RpcSetGrabbedObj and RpcRegrabPlateResponse set
    /// it, and the end of the input tick clears it.
    /// </summary>
    private bool isSpawningObject = false;
    private bool isRegrabSyncPending = false;
    /// <summary>
    /// FixedUpdateNetwork reads input and raycastManager.detectedObject without a null check, so
    /// both must be found here. Control is looked up scene-wide, and RaycastManager comes from this
    /// same GameObject through ValidateComponents.
    /// </summary>
    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        input = FindAnyObjectByType<Control>();
        ValidateComponents();
    }
    /// <summary>
    /// Fills grabbedObj from the replicated property as soon as this object exists on the peer, so
    /// the first tick starts with a matching cache.
    /// </summary>
    public override void Spawned()
    {
        UpdateGrabbedObj();
    }
    /// <summary>
    /// Every peer refreshes grabbedObj and the animator; only the input-authority peer runs the
    /// rest. Order matters: per-tick flags and timers first, then key edge detection, then dropping
    /// on a fall, then throwing, then station use, then pinning the held object to the hand, then
    /// clearing isSpawningObject.
    /// </summary>
    public override void FixedUpdateNetwork()
    {
        UpdateGrabbedObj();
        if (animator != null)
        {
            animator.SetBool("IsGrabbing", IsGrabbing);
        }
        if (HasInputAuthority)
        {
            hasProcessedThrowThisFrame = false;
            hasPlacedThisFrame = false;
            // Runner.DeltaTime is one tick's length. With the 2 s cooldown and 60 ticks per
            // second, the timer reaches zero after about 120 ticks, and justGrabbed is cleared on
            // the tick after that.
            if (justGrabbedTimer > 0)
            {
                justGrabbedTimer -= Runner.DeltaTime;
            }
            else
            {
                justGrabbed = false;
            }

            // The timer is clamped at zero so that the strict "> 0f" checks in HandleInteractions
            // open again once it has run out.
            if (placeCooldownTimer > 0f)
            {
                placeCooldownTimer -= Runner.DeltaTime;
            }
            else
            {
                placeCooldownTimer = 0f;
            }

            bool isThrowKeyPressed = input.Key(Actions.CONFIRM);
            // Both guards come from the previous tick's key state, so a key held for ticks 1 to 3
            // gives true on tick 1 only, and the key must be released for a tick before it can
            // fire again.
            bool isThrowKeyJustPressed = isThrowKeyPressed && !hasProcessedThrowAction && !wasThrowKeyHeldLastTick;

            if (isThrowKeyPressed)
            {
                hasProcessedThrowAction = true;
                isThrowKeyHeld = true;
            }
            else
            {
                hasProcessedThrowAction = false;
                isThrowKeyHeld = false;
            }

            wasThrowKeyHeldLastTick = isThrowKeyPressed;

            // While the player is falling, the carried object is made dynamic, pushed with 50
            // times the player's networked force, and released on the state authority; the local
            // hold is then cleared. Objects grabbed in the last 2 s stay held.
            if (playerController.IsInFall && grabbedObj != null && !justGrabbed)
            {
                grabbedObj.GetComponent<Rigidbody>().isKinematic = false;
                grabbedObj.GetComponent<Rigidbody>().AddForce(playerController.NetworkedForce * 50);
                IngredientsManager ingredientManager = grabbedObj.GetComponent<IngredientsManager>();
                if (ingredientManager != null)
                {
                    RpcReleaseObject(ingredientManager.Object.Id);
                }
                grabbedObj = null;
                GrabbedNetworkObject = null;
                RpcSyncIsGrabbingForAll(false, Runner.LocalPlayer);
            }

            // A throw only happens when the raycast reports nothing. HandleInteractions needs a
            // detected object, so within one tick either a throw or a station action can run,
            // never both. Only a FinalPlate gets the push; other items just drop.
            if (isThrowKeyJustPressed && raycastManager.detectedObject == null && grabbedObj != null && !justGrabbed)
            {
                if (grabbedObj.CompareTag("FinalPlate"))
                {
                    grabbedObj.GetComponent<Rigidbody>().isKinematic = false;
                    grabbedObj.GetComponent<Rigidbody>().AddForce(playerController.NetworkedForce * 50);
                }
                else
                {
                    grabbedObj.GetComponent<Rigidbody>().isKinematic = false;
                }
                IngredientsManager ingredientManager = grabbedObj.GetComponent<IngredientsManager>();
                if (ingredientManager != null)
                {
                    RpcReleaseObject(ingredientManager.Object.Id);
                }
                grabbedObj = null;
                GrabbedNetworkObject = null;
                RpcSyncIsGrabbingForAll(false, Runner.LocalPlayer);
            }

            // HandleInteractions gets only the just-pressed state, so holding the key does not
            // repeat station actions on later ticks.
            if (isThrowKeyJustPressed)
            {
                HandleInteractions(isThrowKeyJustPressed);
            }

            // Hold-follow pass. An object being spawned, or one held by this player and not tagged
            // PlacedItem, gets its NetworkTransform turned off so replication does not fight the
            // manual placement. It is then snapped to grabObjPos and its pose is broadcast. An
            // object another player now holds is let go unless a spawn, regrab or recent grab is
            // still settling. Objects without IngredientsManager are always let go.
            if (grabbedObj != null)
            {
                IngredientsManager ingredientManager = grabbedObj.GetComponent<IngredientsManager>();
                if (ingredientManager != null)
                {
                    if (isSpawningObject || (ingredientManager.HeldByPlayer == Runner.LocalPlayer && ingredientManager.CurrentTag != "PlacedItem"))
                    {
                        NetworkTransform networkTransform = grabbedObj.GetComponent<NetworkTransform>();
                        if (networkTransform != null && networkTransform.enabled)
                        {
                            networkTransform.enabled = false;
                        }
                        EnableGrabbing();
                        grabbedObj.transform.position = grabObjPos.position;
                        grabbedObj.transform.rotation = Quaternion.identity;
                        RpcUpdatePosition(grabbedObj.GetComponent<NetworkObject>().Id, grabObjPos.position, Quaternion.identity);
                    }
                    else if (ingredientManager.HeldByPlayer != PlayerRef.None && ingredientManager.HeldByPlayer != Runner.LocalPlayer && !isSpawningObject && !justGrabbed && !isRegrabPending)
                    {
                        grabbedObj = null;
                        GrabbedNetworkObject = null;
                        RpcSyncIsGrabbingForAll(false, Runner.LocalPlayer);
                    }
                }
                else
                {
                    grabbedObj = null;
                    GrabbedNetworkObject = null;
                    RpcSyncIsGrabbingForAll(false, Runner.LocalPlayer);
                }
            }
            else
            {
                // With empty hands, this runs on every input tick and keeps isHoldPlate and
                // IsGrabbing false.
                DisableGrabbing();
            }
            // Clearing isSpawningObject after the hold-follow pass means the flag only bridges the
            // gap between the RPC that set it and one pass of pinning on this peer.
            if (grabbedObj != null)
            {
                IngredientsManager ingredientManager = grabbedObj.GetComponent<IngredientsManager>();
                if (ingredientManager != null && ingredientManager.HeldByPlayer == Runner.LocalPlayer)
                {
                    if (justGrabbedTimer < 15f)
                    {
                        isSpawningObject = false;
                    }
                }
                else
                {
                    isSpawningObject = false;
                }
            }
            else
            {
                isSpawningObject = false;
            }
        }
    }
    /// <summary>
    /// Station dispatcher. It takes the raycast's current target and stops early when there is no
    /// RaycastManager, the player just grabbed something, an action already ran this tick, or
    /// either timer is still running. Most branches only send requests, so grabbedObj changes later
    /// when the state authority answers. The recipe-ingredient, trash and client branches empty the
    /// hand at once.
    /// </summary>
    private void HandleInteractions(bool isThrowKeyPressed)
    {
        if (raycastManager != null)
        {
            detectedCaisse = raycastManager.detectedObject;
        }
        else
        {
            return;
        }
        if (justGrabbed)
        {
            return;
        }

        if (isThrowKeyPressed && detectedCaisse != null)
        {
            if (hasProcessedThrowThisFrame)
            {
                return;
            }
            hasProcessedThrowThisFrame = true;

            if (justGrabbedTimer > 0f)
            {
                return;
            }

            if (placeCooldownTimer > 0f)
            {
                return;
            }

            // Each case is keyed on the Unity tag of the detected station; an unknown tag does
            // nothing.
            switch (detectedCaisse.tag)
            {
                case "CaisseSteak":
                case "CaisseTomate":
                case "CaissePatate":
                case "CaissePoisson":
                case "CaisseSalade":
                    // Ingredient crates only give an item into empty hands. The spawn request is
                    // retried until the new item shows up in grabbedObj.
                    if (grabbedObj == null && detectedCaisse.GetComponent<NetworkObject>() != null)
                    {
                        StartCoroutine(TrySpawnIngredientWithRetry(detectedCaisse.GetComponent<NetworkObject>().Id, Runner.LocalPlayer, detectedCaisse.tag, grabObjPos.position));
                    }
                    break;
                case "CaisseCuisson":
                case "CaisseFriture":
                    // CaisseCuisson takes a cut, uncooked Steak, Poisson or Patate with canBeCook
                    // set, and CaisseFriture takes only a cut, uncooked Patate. For example, a cut
                    // raw Patate works at both stations, a cut Steak only at CaisseCuisson, and an
                    // uncut Steak at neither.
                    if (grabbedObj != null && grabbedObj.CompareTag("Item"))
                    {
                        IngredientsManager ingredientManagerCook = grabbedObj.GetComponent<IngredientsManager>();
                        if (ingredientManagerCook != null &&
                            ((detectedCaisse.tag == "CaisseCuisson" && ingredientManagerCook.canBeCook &&
                              (ingredientManagerCook.ingredientType == IngredientType.Steak ||
                               ingredientManagerCook.ingredientType == IngredientType.Poisson ||
                               ingredientManagerCook.ingredientType == IngredientType.Patate) &&
                              ingredientManagerCook.isCut && !ingredientManagerCook.isCooked)
                            || (detectedCaisse.tag == "CaisseFriture" && ingredientManagerCook.canBeCook &&
                                ingredientManagerCook.ingredientType == IngredientType.Patate &&
                                ingredientManagerCook.isCut && !ingredientManagerCook.isCooked)) &&
                            detectedCaisse.GetComponent<NetworkObject>() != null)
                        {
                            StartCoroutine(TryPlaceForCookingWithRetry(detectedCaisse.GetComponent<NetworkObject>().Id, ingredientManagerCook.Object.Id, Runner.LocalPlayer));
                            hasPlacedThisFrame = true;
                        }
                    }
                    else if (grabbedObj == null)
                    {
                        Transform spawnPosition = detectedCaisse.transform.Find("SpawnPosition");
                        if (spawnPosition != null)
                        {
                            // Scans a 2-unit sphere around the station's SpawnPosition child; only
                            // items with colliders are found, and only ones that are free or
                            // already held by this player are considered.
                            Collider[] colliders = Physics.OverlapSphere(spawnPosition.position, 2f);
                            foreach (var collider in colliders)
                            {
                                if (collider.CompareTag("Item") || collider.CompareTag("PlacedItem"))
                                {
                                    IngredientsManager ingredManager = collider.GetComponent<IngredientsManager>();
                                    if (ingredManager != null)
                                    {
                                        if (ingredManager.HeldByPlayer == PlayerRef.None ||
                                            ingredManager.HeldByPlayer == Runner.LocalPlayer)
                                        {
                                            // Only cooked or burned items are taken. The first
                                            // match sets the pending flag, asks for a regrab after
                                            // a 0.2 s delay and ends the scan, so raw items on the
                                            // station are left alone.
                                            if (ingredManager.isCooked || ingredManager.isBurned)
                                            {
                                                isRegrabPending = true;
                                                StartCoroutine(DelayedRegrabRequest(ingredManager.Object.Id, Runner.LocalPlayer));
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                case "CaisseDecoupe":
                    // Only an uncut item with canBeCut is sent for cutting. The request is sent
                    // once without retries, and the local hold is not changed here.
                    if (grabbedObj != null && grabbedObj.CompareTag("Item"))
                    {
                        IngredientsManager ingredientManagerDecoupe = grabbedObj.GetComponent<IngredientsManager>();
                        if (ingredientManagerDecoupe != null 
                            && ingredientManagerDecoupe.canBeCut 
                            && !ingredientManagerDecoupe.isCut
                            && detectedCaisse.GetComponent<NetworkObject>() != null)
                        {
                            NetworkObject caisseObj = detectedCaisse.GetComponent<NetworkObject>();
                            RpcRequestPlaceForCutting(caisseObj.Id, ingredientManagerDecoupe.Object.Id, Runner.LocalPlayer);
                        }
                    }
                    break;
                case "CaisseRecettes":
                    if (isThrowKeyPressed &&
                        detectedCaisse.GetComponent<NetworkObject>() != null)
                    {
                        // A held Assiette is placed on the recipe station with retries; the
                        // retries stop once the release RPC has emptied the hand.
                        if (grabbedObj != null && grabbedObj.CompareTag("Assiette"))
                        {
                            NetworkObject assietteObj = grabbedObj.GetComponent<NetworkObject>();
                            if (assietteObj != null)
                            {
                                NetworkObject caisseNetworkObject = detectedCaisse.GetComponent<NetworkObject>();
                                if (caisseNetworkObject != null)
                                {
                                    StartCoroutine(TryPlacePlateForRecipesWithRetry(caisseNetworkObject.Id, assietteObj.Id, Runner.LocalPlayer));
                                    hasPlacedThisFrame = true;
                                }
                            }
                        }
                        else if (grabbedObj != null && grabbedObj.CompareTag("Item"))
                        {
                            IngredientsManager ingredientManagerForPlace = grabbedObj.GetComponent<IngredientsManager>();
                            PlateManager plateManager = detectedCaisse.GetComponent<PlateManager>();

                            if (plateManager != null && ingredientManagerForPlace != null &&
                                detectedCaisse.GetComponent<NetworkObject>() != null)
                            {
                                if (HasStateAuthority)
                                {
                                    plateManager.AddIngredient(ingredientManagerForPlace);
                                    grabbedObj = null;
                                    GrabbedNetworkObject = null;
                                    RpcSyncIsGrabbingForAll(false, Runner.LocalPlayer);
                                }
                                else
                                {
                                    NetworkObject plateNetworkObject = detectedCaisse.GetComponent<NetworkObject>();
                                    if (plateNetworkObject != null)
                                    {
                                        plateManager.RpcAddIngredient(ingredientManagerForPlace.Object.Id, Runner.LocalPlayer);
                                        grabbedObj = null;
                                        GrabbedNetworkObject = null;
                                        RpcSyncIsGrabbingForAll(false, Runner.LocalPlayer);
                                    }
                                }
                            }
                        }
                        else if (grabbedObj == null && !isRegrabPending && !hasPlacedThisFrame)
                        {
                            Transform spawnPosition = detectedCaisse.transform.Find("SpawnPosition");
                            if (spawnPosition != null)
                            {
                                Collider[] colliders = Physics.OverlapSphere(spawnPosition.position, 2f);
                                foreach (var collider in colliders)
                                {
                                    if (collider.CompareTag("FinalPlate"))
                                    {
                                        IngredientsManager ingredManager = collider.GetComponent<IngredientsManager>();
                                        NetworkObject ingredNetworkObj = collider.GetComponent<NetworkObject>();
                                        if (ingredManager != null && ingredNetworkObj != null)
                                        {
                                            NetworkId ingredIdCur = ingredNetworkObj.Id;
                                            // An unset NetworkId cannot be found by the state
                                            // authority, so such plates are skipped.
                                            if (ingredIdCur.IsValid)
                                            {
                                                if (ingredManager.HeldByPlayer == PlayerRef.None)
                                                {
                                                    isRegrabPending = true;
                                                    RpcRequestRegrabPlate(ingredNetworkObj.Id, Runner.LocalPlayer);
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                case "CaisseAssiette":
                    // Plate crates only give a plate into empty hands, through the same retry
                    // pattern as ingredient crates.
                    if (grabbedObj == null && detectedCaisse.GetComponent<NetworkObject>() != null)
                    {
                        StartCoroutine(TrySpawnPlateWithRetry(detectedCaisse.GetComponent<NetworkObject>().Id, Runner.LocalPlayer, detectedCaisse.tag, grabObjPos.position));
                    }
                    break;
                case "CaissePoubelle":
                    // Only Items can be thrown away. The hand is emptied whether or not the
                    // despawn request finds the object.
                    if (grabbedObj != null && grabbedObj.CompareTag("Item"))
                    {
                        NetworkObject ingredientNetworkObject = grabbedObj.GetComponent<NetworkObject>();
                        if (ingredientNetworkObject != null)
                        {
                            RpcRequestDespawn(ingredientNetworkObject.Id);
                        }
                        grabbedObj = null;
                        GrabbedNetworkObject = null;
                        RpcSyncIsGrabbingForAll(false, Runner.LocalPlayer);
                    }
                    break;
                case "Client":
                    // Only a FinalPlate can be served, and only to a client whose IsAvailable
                    // returns true. After TryServeDish is called, ownership is released on the
                    // state authority and the hand is emptied.
                    if (grabbedObj != null && grabbedObj.CompareTag("FinalPlate"))
                    {
                        ClientRequestManager clientReqManager = detectedCaisse.GetComponent<ClientRequestManager>();
                        if (clientReqManager != null && clientReqManager.IsAvailable())
                        {
                            clientReqManager.TryServeDish(grabbedObj);

                            IngredientsManager ingredientManagerClient = grabbedObj.GetComponent<IngredientsManager>();
                            if (ingredientManagerClient != null)
                            {
                                RpcReleaseObject(ingredientManagerClient.Object.Id);
                            }
                            grabbedObj = null;
                            GrabbedNetworkObject = null;
                            RpcSyncIsGrabbingForAll(false, Runner.LocalPlayer);
                        }
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Runs on the state authority; an id that no longer resolves, such as one already despawned by
    /// an earlier request, does nothing.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcRequestDespawn(NetworkId objectId)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            Runner.Despawn(networkObject);
        }
    }
    /// <summary>
    /// Sends the regrab request 0.2 s after the press; isRegrabPending stays true for the whole
    /// wait.
    /// </summary>
    private IEnumerator DelayedRegrabRequest(NetworkId ingredientId, PlayerRef player)
    {
        yield return new WaitForSeconds(0.2f);
        RpcRequestRegrab(ingredientId, player);
    }
    /// <summary>
    /// Runs on the state authority, and only on a forward tick of a running runner. It maps the
    /// crate tag to a prefab and spawns it with input authority given to the requesting player. It
    /// then marks the item held and tells every peer to set it as grabbed. Exceptions are logged,
    /// not thrown back into the tick.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcRequestSpawnIngredient(NetworkId caisseId, PlayerRef player, string caisseTag, Vector3 spawnPosition)
    {
        if (!Runner.IsRunning || !Runner.IsForward) return;
        
        try
        {
            var caisseNetworkObject = Runner.FindObject(caisseId);
            if (caisseNetworkObject == null) return;
            
            var caisseObj = caisseNetworkObject.gameObject;
            GameObject ingredientPrefab = null;

            switch (caisseTag)
            {
                case "CaisseSteak": ingredientPrefab = steakPrefab; break;
                case "CaisseTomate": ingredientPrefab = tomatePrefab; break;
                case "CaissePatate": ingredientPrefab = patatePrefab; break;
                case "CaissePoisson": ingredientPrefab = poissonPrefab; break;
                case "CaisseSalade": ingredientPrefab = saladePrefab; break;
                default: return;
            }

            if (ingredientPrefab == null) return;

            // The fourth argument gives the requesting player input authority over the new
            // ingredient.
            var newIngredient = Runner.Spawn(ingredientPrefab, spawnPosition, Quaternion.identity, player);
            if (newIngredient != null)
            {
                IngredientsManager ingredientManager = newIngredient.GetComponent<IngredientsManager>();
                if (ingredientManager != null)
                {
                    RpcGrabObject(ingredientManager.Object.Id, player);
                    RpcSetGrabbedObj(ingredientManager.Object.Id);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }
    /// <summary>
    /// Runs on the state authority. The station's Ingredient component does the placing; if the
    /// station, the ingredient or that component is missing, nothing happens and the hand stays
    /// full, so the retry loop sends again.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void Rpc_RequestPlaceForCooking(NetworkId caisseId, NetworkId ingredientId, PlayerRef player)
    {
        NetworkObject caisseNetworkObject = Runner.FindObject(caisseId);
        NetworkObject ingredientNetworkObject = Runner.FindObject(ingredientId);
        if (caisseNetworkObject == null)
        {
            return;
        }
        if (ingredientNetworkObject == null)
        {
            return;
        }
        GameObject caisseObj = caisseNetworkObject.gameObject;
        GameObject ingredientObj = ingredientNetworkObject.gameObject;
        Ingredient ingredientScript = caisseObj.GetComponent<Ingredient>();
        if (ingredientScript == null)
        {
            return;
        }
        // Releasing after the placement clears the hold on every peer and starts the place
        // cooldown, which is also what ends TryPlaceForCookingWithRetry.
        ingredientScript.PlaceIngredientForCuisson(caisseObj, ingredientObj);
        if (ingredientObj.GetComponent<IngredientsManager>() != null)
        {
            RpcGlobalReleaseObject(ingredientId);
        }
    }
    /// <summary>
    /// Same lookups as the cooking request, plus the forward-tick guard. No release RPC follows
    /// this placement.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcRequestPlaceForCutting(NetworkId caisseId, NetworkId ingredientId, PlayerRef player)
    {
        if (!Runner.IsRunning || !Runner.IsForward) return;
        NetworkObject caisseNetworkObject = Runner.FindObject(caisseId);
        NetworkObject ingredientNetworkObject = Runner.FindObject(ingredientId);
        if (caisseNetworkObject == null)
        {
            return;
        }
        if (ingredientNetworkObject == null)
        {
            return;
        }
        GameObject caisseObj = caisseNetworkObject.gameObject;
        GameObject ingredientObj = ingredientNetworkObject.gameObject;
        Ingredient ingredientScript = caisseObj.GetComponent<Ingredient>();
        if (ingredientScript == null)
        {
            return;
        }
        ingredientScript.PlaceIngredientForDecoupe(caisseObj, ingredientObj);
    }
    /// <summary>
    /// Sent by the state authority to every peer's copy of this Grab. It frees the ingredient and,
    /// where that peer still holds it, restores gravity, solid collision and NetworkTransform
    /// replication. It then clears the hold state and starts the place cooldown.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcGlobalReleaseObject(NetworkId ingredientId)
    {
        NetworkObject ingredientNetworkObject = Runner.FindObject(ingredientId);
        IngredientsManager ingredientManager = ingredientNetworkObject?.GetComponent<IngredientsManager>();
        if (ingredientManager != null)
        {
            ingredientManager.HeldByPlayer = PlayerRef.None;
            RpcSyncHeldByPlayer(ingredientId, PlayerRef.None);
        }
        if (grabbedObj != null)
        {
            Rigidbody rb = grabbedObj.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = false;
                rb.useGravity = true;
            }
            Collider col = grabbedObj.GetComponent<Collider>();
            if (col != null)
            {
                col.isTrigger = false;
            }
            NetworkTransform networkTransform = grabbedObj.GetComponent<NetworkTransform>();
            if (networkTransform != null)
            {
                networkTransform.enabled = true;
            }
            RpcReleaseObject(ingredientId);
        }
        grabbedObj = null;
        GrabbedNetworkObject = null;
        IsGrabbing = false;
        if (animator != null)
        {
            animator.SetBool("IsGrabbing", false);
        }
        // Starting the 2 s cooldown here means that after a cooking or recipe placement,
        // HandleInteractions refuses all station use for the next 2 s.
        placeCooldownTimer = placeCooldown;
        RpcSyncIsGrabbingForAll(false, Runner.LocalPlayer);
    }
    /// <summary>
    /// Runs on the state authority. A missing ingredient, or one held by another player, gets a
    /// negative response. A cooked or burned one is replaced by a fresh spawn of its type's prefab.
    /// The spawn copies its state, looks and ownership, after which the old object and its effects
    /// are despawned and the new one is handed to the requester.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcRequestRegrab(NetworkId ingredientId, PlayerRef player)
    {
        NetworkObject ingredientNetworkObject = Runner.FindObject(ingredientId);
        if (ingredientNetworkObject == null)
        {
            RpcRegrabResponse(player, false, ingredientId);
            return;
        }
        IngredientsManager ingredientManager = ingredientNetworkObject.GetComponent<IngredientsManager>();
        if (ingredientManager == null)
        {
            return;
        }
        if (ingredientManager.HeldByPlayer != PlayerRef.None && ingredientManager.HeldByPlayer != player)
        {
            RpcRegrabResponse(player, false, ingredientId);
            return;
        }
        if (ingredientManager.isCooked || ingredientManager.isBurned)
        {
            GameObject prefab = null;
            switch (ingredientManager.ingredientType)
            {
                case IngredientType.Steak: prefab = steakPrefab; break;
                case IngredientType.Tomate: prefab = tomatePrefab; break;
                case IngredientType.Patate: prefab = patatePrefab; break;
                case IngredientType.Poisson: prefab = poissonPrefab; break;
                case IngredientType.Salade: prefab = saladePrefab; break;
                default: return;
            }
            if (prefab == null) return;
            // The new item spawns at this Grab's hand position, so it appears already in place for
            // the carrier.
            Vector3 spawnPos = ingredientNetworkObject.transform.position;
            Grab requester = GetComponent<Grab>();
            if (requester != null && requester.grabObjPos != null)
            {
                spawnPos = requester.grabObjPos.position;
            }
            else
            {
                var playerObj = Runner.GetPlayerObject(player);
                if (playerObj != null)
                {
                    requester = playerObj.GetComponent<Grab>();
                    if (requester != null && requester.grabObjPos != null)
                    {
                        spawnPos = requester.grabObjPos.position;
                    }
                }
            }
            var newIngredient = Runner.Spawn(prefab, spawnPos, Quaternion.identity, player);
            if (newIngredient != null)
            {
                IngredientsManager newIngredientManager = newIngredient.GetComponent<IngredientsManager>();
                if (newIngredientManager != null)
                {
                    // State flags are copied one by one, and the tag is forced to Item so the copy
                    // counts as a loose carried ingredient, not a placed one.
                    newIngredientManager.ingredientType = ingredientManager.ingredientType;
                    newIngredientManager.isCut = ingredientManager.isCut;
                    newIngredientManager.isCooked = ingredientManager.isCooked;
                    newIngredientManager.isBurned = ingredientManager.isBurned;
                    newIngredientManager.canBeCut = ingredientManager.canBeCut;
                    newIngredientManager.canBeCook = ingredientManager.canBeCook;
                    newIngredientManager.CurrentTag = "Item";
                    newIngredient.gameObject.tag = "Item";
                    // Mesh priority is burned, then cooked, then cut; each step needs its mesh
                    // assigned. For example, a cut and cooked steak gets cookedMesh, or cutMesh if
                    // cookedMesh is null.
                    MeshFilter meshFilter = newIngredient.GetComponent<MeshFilter>();
                    if (meshFilter != null)
                    {
                        if (newIngredientManager.isBurned && newIngredientManager.burnedMesh != null)
                            meshFilter.mesh = newIngredientManager.burnedMesh;
                        else if (newIngredientManager.isCooked && newIngredientManager.cookedMesh != null)
                            meshFilter.mesh = newIngredientManager.cookedMesh;
                        else if (newIngredientManager.isCut && newIngredientManager.cutMesh != null)
                            meshFilter.mesh = newIngredientManager.cutMesh;
                    }
                    // Only Steak, Poisson and Patate have cooked or burned materials here, with
                    // burned checked first; other types keep the prefab's material.
                    Renderer renderer = newIngredient.GetComponent<Renderer>();
                    if (renderer != null)
                    {
                        if (newIngredientManager.isBurned)
                        {
                            if (newIngredientManager.ingredientType == IngredientType.Steak && newIngredientManager.steakBurnedMaterial != null)
                                renderer.material = newIngredientManager.steakBurnedMaterial;
                            else if (newIngredientManager.ingredientType == IngredientType.Poisson && newIngredientManager.poissonBurnedMaterial != null)
                                renderer.material = newIngredientManager.poissonBurnedMaterial;
                            else if (newIngredientManager.ingredientType == IngredientType.Patate && newIngredientManager.friteBurnedMaterial != null)
                                renderer.material = newIngredientManager.friteBurnedMaterial;
                        }
                        else if (newIngredientManager.isCooked)
                        {
                            if (newIngredientManager.ingredientType == IngredientType.Steak && newIngredientManager.steakCookedMaterial != null)
                                renderer.material = newIngredientManager.steakCookedMaterial;
                            else if (newIngredientManager.ingredientType == IngredientType.Poisson && newIngredientManager.poissonCookedMaterial != null)
                                renderer.material = newIngredientManager.poissonCookedMaterial;
                            else if (newIngredientManager.ingredientType == IngredientType.Patate && newIngredientManager.friteCookedMaterial != null)
                                renderer.material = newIngredientManager.friteCookedMaterial;
                        }
                    }
                    // The old item's effect objects are despawned before the item itself, and
                    // their flags are reset.
                    if (HasStateAuthority)
                    {
                        if (ingredientManager.CookingVFXInstance != null)
                        {
                            Runner.Despawn(ingredientManager.CookingVFXInstance);
                            ingredientManager.CookingVFXInstance = null;
                        }
                        if (ingredientManager.FireVFXInstance != null)
                        {
                            Runner.Despawn(ingredientManager.FireVFXInstance);
                            ingredientManager.FireVFXInstance = null;
                        }
                        if (ingredientManager.ReadyVFXInstance != null)
                        {
                            Runner.Despawn(ingredientManager.ReadyVFXInstance);
                            ingredientManager.ReadyVFXInstance = null;
                        }
                        ingredientManager.VFXCookActive = false;
                        ingredientManager.VFXFireActive = false;
                        ingredientManager.VFXReadyActive = false;
                    }
                    // Pushes the copied tag, holder, cooked, burned and cut state to every peer,
                    // with both timer flags sent as false.
                    RpcSyncTag(newIngredient.Id, "Item");
                    RpcSyncHeldByPlayer(newIngredient.Id, player);
                    RpcSyncCookingState(newIngredient.Id, newIngredientManager.isCooked, false);
                    RpcSyncBurnedState(newIngredient.Id, newIngredientManager.isBurned);
                    RpcSyncCutState(newIngredient.Id, newIngredientManager.isCut, "Item", newIngredientManager.canBeCook, false);
                    // The cooking zone's CookTimer drops its reference, since the ingredient it
                    // pointed to is despawned just below.
                    if (ingredientManager.cookingZone != null)
                    {
                        CookTimer cookTimer = ingredientManager.cookingZone.GetComponentInParent<CookTimer>();
                        if (cookTimer != null)
                        {
                            cookTimer.ingredientManager = null;
                        }
                    }
                    if (ingredientNetworkObject != null && ingredientNetworkObject.IsValid)
                    {
                        Runner.Despawn(ingredientNetworkObject);
                    }
                    // The replacement is marked as held by the requester and set as grabbed on
                    // every peer, and then the pending flag is cleared everywhere.
                    RpcGrabObject(newIngredient.Id, player);
                    RpcSetGrabbedObj(newIngredient.Id);
                    if (requester != null)
                    {
                        requester.RpcResetRegrabPending();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Every peer clears the pending flag, whatever the outcome.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcRegrabResponse(PlayerRef player, bool canRegrab, NetworkId ingredientId)
    {
        isRegrabPending = false;
    }
    private IEnumerator VerifyHeldByPlayerSync(NetworkObject networkObject, GameObject ingredientObj, IngredientsManager ingredientManager, PlayerRef player, NetworkId ingredientId)
    {
        float timeout = 2f;
        float elapsed = 0f;
        while (elapsed < timeout && ingredientManager.HeldByPlayer != player)
        {
            yield return null;
            elapsed += Runner.DeltaTime;
        }
    }
    private IEnumerator AttachIngredientAfterSync(NetworkObject networkObject, GameObject ingredientObj, IngredientsManager ingredientManager, PlayerRef player, NetworkId ingredientId)
    {
        float timeout = 1f;
        float elapsed = 0f;
        while (elapsed < timeout && ingredientManager.HeldByPlayer != player)
        {
            yield return null;
            elapsed += Runner.DeltaTime;
        }
        if (ingredientManager.HeldByPlayer == player)
        {
            NetworkTransform ingredientNetworkTransform = ingredientObj.GetComponent<NetworkTransform>();
            if (ingredientNetworkTransform != null)
            {
                ingredientNetworkTransform.enabled = false;
            }

            grabbedObj = ingredientObj;
            GrabbedNetworkObject = networkObject;
            ingredientObj.transform.position = grabObjPos.position;
            ingredientObj.transform.rotation = Quaternion.identity;
            isSpawningObject = true;
            EnableGrabbing();
            justGrabbed = true;
            justGrabbedTimer = justGrabbedCooldown;
            RpcUpdatePosition(ingredientId, grabObjPos.position, Quaternion.identity);
            ingredientManager.StartRegrabProtection();
        }
    }

    /// <summary>
    /// Runs on the state authority, and only on a forward tick of a running runner. Only the
    /// CaisseAssiette tag is handled; the station's PlateSpawner makes the plate, which is then
    /// marked held, set as grabbed on every peer and moved to the given position.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcRequestSpawnPlate(NetworkId caisseId, PlayerRef player, string caisseTag, Vector3 spawnPosition)
    {
        if (!Runner.IsRunning || !Runner.IsForward) return;
        
        try
        {
            var caisseNetworkObject = Runner.FindObject(caisseId);
            if (caisseNetworkObject == null)
            {
                return;
            }
            GameObject caisseObj = caisseNetworkObject.gameObject;
            
            if (caisseTag == "CaisseAssiette")
            {
                PlateSpawner plateSpawner = caisseObj.GetComponent<PlateSpawner>();
                if (plateSpawner != null)
                {
                    NetworkObject plateNetworkObject = plateSpawner.SpawnPlate(caisseObj, spawnPosition);
                    if (plateNetworkObject != null)
                    {
                        IngredientsManager plateManager = plateNetworkObject.GetComponent<IngredientsManager>();
                        if (plateManager != null)
                        {
                            RpcGrabObject(plateManager.Object.Id, player);
                            RpcSetGrabbedObj(plateManager.Object.Id);
                            RpcUpdatePosition(plateManager.Object.Id, spawnPosition, Quaternion.identity);
                        }
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }
    /// <summary>
    /// Sends up to 3 requests, 0.5 s apart, and stops early once a plate has arrived in grabbedObj.
    /// In the worst case that is 3 requests over 1.5 s.
    /// </summary>
    private IEnumerator TrySpawnPlateWithRetry(NetworkId caisseId, PlayerRef player, string caisseTag, Vector3 spawnPosition)
    {
        int maxRetries = 3;
        float retryDelay = 0.5f;
        for (int attempt = 0; attempt < maxRetries; attempt++)
        {
            RpcRequestSpawnPlate(caisseId, player, caisseTag, spawnPosition);
            yield return new WaitForSeconds(retryDelay);
            if (grabbedObj != null)
            {
                break;
            }
        }
    }
    /// <summary>
    /// Sent by the state authority to every peer. Each peer records the object as this player's
    /// held item. Only the input-authority peer pins it to the hand, turns off its NetworkTransform
    /// and flags isSpawningObject. An id that no longer resolves clears the hold instead.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RpcSetGrabbedObj(NetworkId objectId)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            GrabbedNetworkObject = networkObject;
            grabbedObj = networkObject.gameObject;
            if (HasInputAuthority)
            {
                isSpawningObject = true;
                NetworkTransform networkTransform = networkObject.GetComponent<NetworkTransform>();
                if (networkTransform != null)
                {
                    networkTransform.enabled = false;
                }
                grabbedObj.transform.position = grabObjPos.position;
                grabbedObj.transform.rotation = Quaternion.identity;
                EnableGrabbing();
                RpcUpdatePosition(objectId, grabObjPos.position, Quaternion.identity);
            }
            IsGrabbing = true;
            RpcSyncIsGrabbingForAll(true, Runner.LocalPlayer);
        }
        else
        {
            GrabbedNetworkObject = null;
            grabbedObj = null;
            IsGrabbing = false;
            RpcSyncIsGrabbingForAll(false, Runner.LocalPlayer);
        }
    }
    /// <summary>
    /// Called at the start of every tick, so GrabbedNetworkObject is the source of truth for
    /// grabbedObj.
    /// </summary>
    private void UpdateGrabbedObj()
    {
        if (GrabbedNetworkObject != null)
        {
            grabbedObj = GrabbedNetworkObject.gameObject;
        }
        else
        {
            grabbedObj = null;
        }
    }
    /// <summary>
    /// Runs on the state authority: it records the holder on the ingredient and broadcasts it to
    /// every peer. Objects without IngredientsManager are ignored.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RpcGrabObject(NetworkId objectId, PlayerRef player)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
            if (ingredientManager != null)
            {
                ingredientManager.HeldByPlayer = player;
                RpcSyncHeldByPlayer(objectId, player);
                if (HasStateAuthority)
                {
                    StartCoroutine(CheckHeldByPlayerAfterDelay(networkObject, player));
                }
            }
        }
    }
    private IEnumerator CheckHeldByPlayerAfterDelay(NetworkObject networkObject, PlayerRef player)
    {
        yield return new WaitForSeconds(0.1f);
        IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
    }
    /// <summary>
    /// Runs on the state authority. It frees the ingredient and turns its NetworkTransform back on
    /// so its replicated pose takes over again, then tells every peer it is free.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcReleaseObject(NetworkId objectId)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
            if (ingredientManager != null)
            {
                ingredientManager.HeldByPlayer = PlayerRef.None;
                NetworkTransform networkTransform = networkObject.GetComponent<NetworkTransform>();
                if (networkTransform != null)
                {
                    networkTransform.enabled = true;
                }
                RpcSyncHeldByPlayer(objectId, PlayerRef.None);
            }
        }
    }
    /// <summary>
    /// Every peer applies the pose. Peers where this player has no input authority, or where the
    /// item counts as held by the local player or still spawning, also turn off its
    /// NetworkTransform while someone holds it, so replication does not pull the item back.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcUpdatePosition(NetworkId objectId, Vector3 newPosition, Quaternion newRotation)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
            if (ingredientManager != null)
            {
                if (!HasInputAuthority || ingredientManager.HeldByPlayer == Runner.LocalPlayer || isSpawningObject)
                {
                    networkObject.transform.position = newPosition;
                    networkObject.transform.rotation = newRotation;
                    NetworkTransform networkTransform = networkObject.GetComponent<NetworkTransform>();
                    if (networkTransform != null && ingredientManager.HeldByPlayer != PlayerRef.None)
                    {
                        networkTransform.enabled = false;
                    }
                }
                else
                {
                    networkObject.transform.position = newPosition;
                    networkObject.transform.rotation = newRotation;
                }
            }
        }
    }
    /// <summary>
    /// Applied only on the peer whose local player matches grabbingPlayer; other peers take
    /// IsGrabbing from the networked property in FixedUpdateNetwork.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcSyncIsGrabbingForAll(bool isGrabbing, PlayerRef grabbingPlayer = default)
    {
        if (Runner.LocalPlayer == grabbingPlayer)
        {
            IsGrabbing = isGrabbing;
            if (animator != null)
            {
                animator.SetBool("IsGrabbing", isGrabbing);
            }
        }
    }
    /// <summary>
    /// Kinematic and gravity are always set as opposites.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcSyncRigidbodyState(NetworkId objectId, bool isKinematic)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            Rigidbody rb = networkObject.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = isKinematic;
                rb.useGravity = !isKinematic;
            }
        }
    }
    /// <summary>
    /// Sets both the Unity tag and CurrentTag, because this code checks items through CompareTag in
    /// some places and through CurrentTag in others.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcSyncTag(NetworkId objectId, string newTag)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            networkObject.gameObject.tag = newTag;
            IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
            if (ingredientManager != null)
            {
                ingredientManager.CurrentTag = newTag;
            }
        }
    }
    /// <summary>
    /// Writes the holder on every peer, so the hold-follow pass on each peer sees the same owner.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcSyncHeldByPlayer(NetworkId objectId, PlayerRef heldByPlayer)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
            if (ingredientManager != null)
            {
                ingredientManager.HeldByPlayer = heldByPlayer;
                if (Runner.LocalPlayer == heldByPlayer)
                {
                    isRegrabSyncPending = false;
                }
            }
        }
    }
    /// <summary>
    /// Runs every tick while holding. It pins the object to the hand, makes it kinematic and
    /// broadcasts that, and turns its collider into a trigger so it passes through things instead
    /// of pushing them. Held objects need a Collider and a NetworkObject, and a FinalPlate also
    /// needs a Rigidbody. Only a FinalPlate sets isHoldPlate on the player controller.
    /// </summary>
    private void EnableGrabbing()
    {
        if (grabbedObj != null)
        {
            IsGrabbing = true;
            grabbedObj.transform.position = grabObjPos.position;
            grabbedObj.transform.rotation = Quaternion.identity;
            Rigidbody rb = grabbedObj.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = true;
                RpcSyncRigidbodyState(grabbedObj.GetComponent<NetworkObject>().Id, true);
            }

            if (grabbedObj.CompareTag("FinalPlate"))
            {
                playerController.isHoldPlate = true;
                grabbedObj.GetComponent<Collider>().isTrigger = true;
                rb.isKinematic = true;
                RpcSyncRigidbodyState(grabbedObj.GetComponent<NetworkObject>().Id, true);
            }
            else
            {
                playerController.isHoldPlate = false;
                grabbedObj.GetComponent<Collider>().isTrigger = true;
            }
        }
    }
    /// <summary>
    /// Clears both the local and the networked reference, along with the plate and grab flags.
    /// </summary>
    private void DisableGrabbing()
    {
        playerController.isHoldPlate = false;
        IsGrabbing = false;
        grabbedObj = null;
        GrabbedNetworkObject = null;
        RpcSyncIsGrabbingForAll(false);
    }
    /// <summary>
    /// Only fetches the RaycastManager from this same GameObject.
    /// </summary>
    private void ValidateComponents()
    {
        raycastManager = GetComponent<RaycastManager>();
    }
    /// <summary>
    /// Same 3-try, 0.5 s pattern as the plate spawn; each attempt sends the hand position at the
    /// moment it is sent.
    /// </summary>
    private IEnumerator TrySpawnIngredientWithRetry(NetworkId caisseId, PlayerRef player, string caisseTag, Vector3 spawnPosition)
    {
        int maxRetries = 3;
        float retryDelay = 0.5f;
        for (int attempt = 0; attempt < maxRetries; attempt++)
        {
            RpcRequestSpawnIngredient(caisseId, player, caisseTag, grabObjPos.position);
            yield return new WaitForSeconds(retryDelay);
            if (grabbedObj != null)
            {
                break;
            }
        }
    }
    /// <summary>
    /// Stops once grabbedObj is null, which RpcGlobalReleaseObject does after a placement succeeds;
    /// at most 3 requests are sent.
    /// </summary>
    private IEnumerator TryPlaceForCookingWithRetry(NetworkId caisseId, NetworkId ingredientId, PlayerRef player)
    {
        int maxRetries = 3;
        float retryDelay = 0.5f;
        for (int attempt = 0; attempt < maxRetries; attempt++)
        {
            Rpc_RequestPlaceForCooking(caisseId, ingredientId, player);
            yield return new WaitForSeconds(retryDelay);
            if (grabbedObj == null)
            {
                break;
            }
        }
    }
    /// <summary>
    /// Runs on the state authority. It puts the plate at the station's SpawnPosition child, or at
    /// the station itself if there is none. The plate becomes a free, kinematic PlacedItem, and
    /// every peer gets its tag, holder and pose. It is then handed to the station's PlateManager
    /// and released.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcRequestPlacePlateForRecipes(NetworkId caisseId, NetworkId plateId, PlayerRef player)
    {
        NetworkObject caisseNetworkObject = Runner.FindObject(caisseId);
        NetworkObject plateNetworkObject = Runner.FindObject(plateId);
        if (caisseNetworkObject == null || plateNetworkObject == null)
        {
            Debug.LogWarning($"[Grab] RpcRequestPlacePlateForRecipes: Assiette avec ID {plateId} non trouvée.");
            return;
        }
        GameObject caisseObj = caisseNetworkObject.gameObject;
        GameObject plateObj = plateNetworkObject.gameObject;
        PlateManager plateManager = caisseObj.GetComponent<PlateManager>();
        if (plateManager == null)
        {
            return;
        }
        Transform placementPosition = caisseObj.transform.Find("SpawnPosition");
        if (placementPosition == null)
        {
            placementPosition = caisseObj.transform;
        }
        IngredientsManager plateIngManager = plateObj.GetComponent<IngredientsManager>();
        if (plateIngManager != null)
        {
            plateObj.transform.position = placementPosition.position;
            plateObj.transform.rotation = placementPosition.rotation;
            // The PlacedItem tag also keeps the hold-follow pass from pinning this plate to
            // anyone's hand again.
            plateObj.tag = "PlacedItem";

            plateIngManager.NetworkedPosition = placementPosition.position;
            plateIngManager.NetworkedRotation = placementPosition.rotation;
            plateIngManager.CurrentTag = "PlacedItem";
            plateIngManager.HeldByPlayer = PlayerRef.None;

            Rigidbody plateRb = plateObj.GetComponent<Rigidbody>();
            if (plateRb != null)
            {
                plateRb.isKinematic = true;
                plateRb.useGravity = false;
                RpcSyncRigidbodyState(plateId, true);
            }

            NetworkTransform plateNetworkTransform = plateObj.GetComponent<NetworkTransform>();
            if (plateNetworkTransform != null)
            {
                plateNetworkTransform.enabled = true;
            }

            RpcSyncTag(plateId, "PlacedItem");
            RpcSyncHeldByPlayer(plateId, PlayerRef.None);
            RpcUpdatePosition(plateId, placementPosition.position, placementPosition.rotation);
            RpcSyncIsGrabbingForAll(false);

            plateManager.PlacePlateOnTable(plateObj);

            // The release runs after PlacePlateOnTable and starts the 2 s place cooldown, which
            // also empties grabbedObj and ends the retry loop.
            RpcGlobalReleaseObject(plateId);

            if (HasStateAuthority)
            {
                // One second later the plate's pose is set again and broadcast, overriding
                // whatever moved it during that time.
                StartCoroutine(ForceRepositionAfterDelay(plateId, placementPosition.position, placementPosition.rotation));
            }
        }
    }

    /// <summary>
    /// Sends up to 3 placement requests, 0.5 s apart, and stops once the hand is empty.
    /// </summary>
    private IEnumerator TryPlacePlateForRecipesWithRetry(NetworkId caisseId, NetworkId plateId, PlayerRef player)
    {
        int maxRetries = 3;
        float retryDelay = 0.5f;
        for (int attempt = 0; attempt < maxRetries; attempt++)
        {
            RpcRequestPlacePlateForRecipes(caisseId, plateId, player);
            yield return new WaitForSeconds(retryDelay);
            if (grabbedObj == null)
            {
                break;
            }
        }
    }
    /// <summary>
    /// Runs on the state authority; after waiting 1 s, it writes the pose to both the transform and
    /// the IngredientsManager's networked fields, then sends it to all peers.
    /// </summary>
    private IEnumerator ForceRepositionAfterDelay(NetworkId objectId, Vector3 position, Quaternion rotation)
    {
        yield return new WaitForSeconds(1f);
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
            if (ingredientManager != null)
            {
                networkObject.transform.position = position;
                networkObject.transform.rotation = rotation;
                ingredientManager.NetworkedPosition = position;
                ingredientManager.NetworkedRotation = rotation;
                RpcSyncPositionForAll(objectId, position, rotation);
            }
        }
    }
    /// <summary>
    /// On every peer the object is frozen: kinematic, no gravity, NetworkTransform off. It is then
    /// set to the given pose, so the manual position wins over replication.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncPositionForAll(NetworkId objectId, Vector3 position, Quaternion rotation)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            Rigidbody rb = networkObject.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = true;
                rb.useGravity = false;
            }
            NetworkTransform networkTransform = networkObject.GetComponent<NetworkTransform>();
            if (networkTransform != null)
            {
                networkTransform.enabled = false;
            }
            networkObject.transform.position = position;
            networkObject.transform.rotation = rotation;
            IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
            if (ingredientManager != null)
            {
                ingredientManager.NetworkedPosition = position;
                ingredientManager.NetworkedRotation = rotation;
            }
        }
    }
    private IEnumerator DelayedRegrabPlateRequest(NetworkId plateId, PlayerRef player)
    {
        yield return new WaitForSeconds(0.2f);
        RpcRequestRegrabPlate(plateId, player);
    }
    /// <summary>
    /// Runs on the state authority. It approves only an unheld object tagged FinalPlate; every
    /// refusal answers with a default id so the requester still clears its pending flag.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcRequestRegrabPlate(NetworkId plateId, PlayerRef player)
    {
        NetworkObject plateNetworkObject = Runner.FindObject(plateId);
        if (plateNetworkObject == null)
        {
            RpcRegrabPlateResponse(player, false, default);
            return;
        }
        IngredientsManager plateManager = plateNetworkObject.GetComponent<IngredientsManager>();
        if (plateManager == null)
        {
            RpcRegrabPlateResponse(player, false, default);
            return;
        }
        if (plateManager.HeldByPlayer != PlayerRef.None)
        {
            RpcRegrabPlateResponse(player, false, default);
            return;
        }
        if (plateNetworkObject.gameObject.CompareTag("FinalPlate"))
        {
            RpcRegrabPlateResponse(player, true, plateId);
        }
        else
        {
            RpcRegrabPlateResponse(player, false, default);
        }
    }
    /// <summary>
    /// Runs on every peer's copy of the requester's Grab. All peers clear the pending flag. On
    /// approval the plate is detached with its world position kept, tagged FinalPlate and assigned
    /// to the player. Only the requester's own peer pins it to the hand and starts the 2 s
    /// justGrabbed window; other peers drop any stale reference to it.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcRegrabPlateResponse(PlayerRef player, bool canRegrab, NetworkId plateId)
    {
        isRegrabPending = false;
        if (!canRegrab)
        {
            return;
        }
        NetworkObject plateNetworkObject = Runner.FindObject(plateId);
        if (plateNetworkObject == null)
        {
            return;
        }
        GameObject plateObj = plateNetworkObject.gameObject;
        IngredientsManager plateManager = plateObj.GetComponent<IngredientsManager>();
        if (plateManager == null)
        {
            return;
        }
        plateObj.transform.SetParent(null, true);
        NetworkTransform networkTransform = plateObj.GetComponent<NetworkTransform>();
        if (networkTransform != null)
        {
            networkTransform.enabled = false;
        }
        plateObj.tag = "FinalPlate";
        plateManager.CurrentTag = "FinalPlate";
        plateManager.HeldByPlayer = player;
        RpcSyncTag(plateManager.Object.Id, "FinalPlate");
        RpcSyncHeldByPlayer(plateManager.Object.Id, player);
        if (Runner.LocalPlayer == player)
        {
            grabbedObj = plateObj;
            GrabbedNetworkObject = plateNetworkObject;
            plateObj.transform.position = grabObjPos.position;
            plateObj.transform.rotation = Quaternion.identity;
            isSpawningObject = true;
            EnableGrabbing();
            // For the next 2 s the plate cannot be thrown, dropped by a fall or used at a station,
            // and the hold-follow pass will not let it go.
            justGrabbed = true;
            justGrabbedTimer = justGrabbedCooldown;
            RpcUpdatePosition(plateId, grabObjPos.position, Quaternion.identity);
        }
        else if (grabbedObj != null && grabbedObj.GetComponent<NetworkObject>().Id == plateId)
        {
            grabbedObj = null;
            GrabbedNetworkObject = null;
        }
        RpcGrabObject(plateManager.Object.Id, player);
        RpcSyncIsGrabbingForAll(true, player);
    }
    /// <summary>
    /// Applies the cut state, the tag, canBeCook and the timer flag on every peer.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncCutState(NetworkId objectId, bool cut, string tag, bool canCook, bool timerActive)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
            if (ingredientManager != null)
            {
                ingredientManager.isCut = cut;
                ingredientManager.CurrentTag = tag;
                ingredientManager.canBeCook = canCook;
                ingredientManager.isTimerActive = timerActive;
                networkObject.gameObject.tag = tag;
            }
        }
    }
    /// <summary>
    /// Applies the cooked state and the timer flag on every peer.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncCookingState(NetworkId objectId, bool cooked, bool timerActive)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
            if (ingredientManager != null)
            {
                ingredientManager.isCooked = cooked;
                ingredientManager.isTimerActive = timerActive;
            }
        }
    }
    /// <summary>
    /// Applies the burned state on every peer.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncBurnedState(NetworkId objectId, bool burned)
    {
        NetworkObject networkObject = Runner.FindObject(objectId);
        if (networkObject != null)
        {
            IngredientsManager ingredientManager = networkObject.GetComponent<IngredientsManager>();
            if (ingredientManager != null)
            {
                ingredientManager.isBurned = burned;
            }
        }
    }
    /// <summary>
    /// Any peer can send this; every peer clears the pending flag on this player's Grab.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    public void RpcResetRegrabPending()
    {
        isRegrabPending = false;
    }
}

/*
 * Tracks one networked ingredient through cutting, cooking and burning with Photon Fusion. The
 * state authority advances elapsedTime in FixedUpdateNetwork, swaps meshes and materials as
 * thresholds are crossed, spawns and despawns the VFX network objects, and broadcasts each change
 * to every peer by RPC. Other peers forward start and stop requests to the authority, replay sound
 * flags, and pin the VFX and any item held by another player to the networked pose. Start sets
 * which types can be cut or cooked, so the timer calls depend on it having run.
 */
using UnityEngine;
using Fusion;
using TMPro;
using System.Collections.Generic;
using FMODUnity;

public class IngredientsManager : NetworkBehaviour
{
    public IngredientType ingredientType;
    /// <summary>
    /// Set on a proxy once the one-second snap has run for the current timer; cleared when the
    /// timer stops, which also turns the NetworkTransform back on.
    /// </summary>
    private bool hasRepositioned = false;

    [Header("Cuisson")]
    public Mesh cutMesh;
    public Mesh cookedMesh;
    public Mesh burnedMesh;
    /// <summary>
    /// Cooking and burning both count from one elapsedTime that restarts at zero with the timer:
    /// with 30 and 60, the item is cooked at 30 s and burns at 60 s unless StopTimer runs first.
    /// </summary>
    public float timerDuration = 30f;
    public float burnDuration = 60f;

    /// <summary>
    /// Cutting counts on the same elapsedTime and isTimerActive, so a cut and a cook cannot run at
    /// once on one item.
    /// </summary>
    public float cutDuration = 5f;

    /// <summary>
    /// One run flag serves the cook timer and the cut timer. The authority sets it and also pushes
    /// it through RpcSyncTimerActive.
    /// </summary>
    [Networked]
    public bool isTimerActive { get; set; }

    [Networked]
    public bool isCooked { get; set; }

    [Networked]
    public bool isBurned { get; set; }

    [Networked]
    public float elapsedTime { get; set; }

    /// <summary>
    /// False until Start enables it for steak and fish, or a finished cut turns it on, so a cut
    /// salade or tomate also becomes cookable.
    /// </summary>
    [Networked]
    public bool canBeCook { get; set; } = false;

    /// <summary>
    /// Counts down only on proxies. While it is above zero, the snap of a held item to the
    /// networked pose is skipped; StartRegrabProtection sets it to 10 seconds.
    /// </summary>
    private float regrabProtectionTimer = 0f;
    private const float REGRAB_PROTECTION_DURATION = 10f;

    /// <summary>
    /// Handles to spawned VFX network objects, kept so the authority can despawn them on stop, burn
    /// or destroy.
    /// </summary>
    [Networked]
    public NetworkObject CookingVFXInstance { get; set; }

    [Networked]
    public NetworkObject FireVFXInstance { get; set; }

    [Networked]
    public NetworkObject ReadyVFXInstance { get; set; }

    public Transform cookingZone;

    [Header("Découpe")]
    [Networked]
    public bool isCut { get; set; }

    [Networked]
    public bool canBeCut { get; set; }

    public Transform cuttingZone;

    /// <summary>
    /// The authority writes this from its transform every tick. Proxies copy it to items held by
    /// others and to the VFX. Start seeds it only when no VFX prefab is set and it is still zero.
    /// </summary>
    [Header("Synchronisation réseau")]
    [Networked]
    public Vector3 NetworkedPosition { get; set; }

    [Networked]
    public Quaternion NetworkedRotation { get; set; }

    /// <summary>
    /// Mirrors the authority's tag; each proxy applies it to its own GameObject every tick.
    /// </summary>
    [Networked]
    public string CurrentTag { get; set; }

    private Renderer ingredientRenderer;

    private Rigidbody ingredientRb;

    /// <summary>
    /// Resolved in Start: the controller whose input authority matches HeldByPlayer, or else the
    /// first controller in the scene.
    /// </summary>
    private PlayerController playerController;

    public Material steakCookedMaterial;

    public Material steakBurnedMaterial;

    public Material poissonCookedMaterial;

    public Material poissonBurnedMaterial;

    public Material friteCookedMaterial;

    public Material friteBurnedMaterial;

    [Header("VFX Prefabs")]
    public GameObject cookingVFXPrefab;
    public GameObject readyVFXPrefab;
    public GameObject fireVFXPrefab;
    public GameObject cuttingVFXPrefab;

    [Networked]
    private NetworkObject CuttingVFXInstance { get; set; }

    /// <summary>
    /// Limits the ready VFX to the first time the item is cooked.
    /// </summary>
    [Networked]
    private bool vfxReadyPlayed { get; set; }

    [Networked]
    private bool VFXCuttingActive { get; set; }

    [Networked]
    public bool VFXReadyActive { get; set; }

    [Networked]
    public bool VFXCookActive { get; set; }

    [Networked]
    public bool VFXFireActive { get; set; }

    /// <summary>
    /// Raised only by the authority, when a timer starts or stops, when a cut finishes, and when a
    /// cut item with no parent is stopped.
    /// </summary>
    [Networked]
    private bool PlayCutSound { get; set; } = false;

    [Networked]
    private bool PlayCookSound { get; set; } = false;

    [Networked]
    private bool StopSounds { get; set; } = false;

    /// <summary>
    /// PlayerRef.None means no one holds the item. It gates the controller lookup, the IsCutting
    /// updates, the proxy snap and the physics reset.
    /// </summary>
    [Networked]
    public PlayerRef HeldByPlayer { get; set; } = PlayerRef.None;

    private StudioEventEmitter cutSound;

    private StudioEventEmitter cookSound;

    public void Start()
    {
        ingredientRenderer = GetComponent<Renderer>();
        ingredientRb = GetComponent<Rigidbody>();

        // The emitters sit on child objects with these exact names. Either may be missing, so each
        // use is null-checked.
        cutSound = transform.Find("Cut Sound")?.GetComponent<StudioEventEmitter>();
        cookSound = transform.Find("Cook Sound")?.GetComponent<StudioEventEmitter>();

        playerController = null;
        // Preferring the holder's controller puts IsCutting on the player who is cutting.
        if (HeldByPlayer != PlayerRef.None)
        {
            foreach (var pc in FindObjectsOfType<PlayerController>())
            {
                if (pc.Object.InputAuthority == HeldByPlayer)
                {
                    playerController = pc;
                    break;
                }
            }
        }
        if (playerController == null)
        {
            playerController = FindFirstObjectByType<PlayerController>();
        }

        // Seeds the networked pose only when no VFX prefab is assigned; otherwise it keeps its
        // value until the authority's first tick writes it.
        if (cookingVFXPrefab == null && readyVFXPrefab == null && fireVFXPrefab == null && cuttingVFXPrefab == null && NetworkedPosition == Vector3.zero)
        {
            NetworkedPosition = transform.position;
        }
        if (NetworkedRotation == Quaternion.identity)
        {
            NetworkedRotation = transform.rotation;
        }
        CurrentTag = gameObject.tag;

        // Steak and poisson can be cut and cooked. Salade, tomate and patate can only be cut until
        // a finished cut sets canBeCook. Any other type gets neither.
        if (ingredientType == IngredientType.Steak || ingredientType == IngredientType.Poisson)
        {
            canBeCook = true;
            canBeCut = true;
        }
        else if (ingredientType == IngredientType.Salade || ingredientType == IngredientType.Tomate || ingredientType == IngredientType.Patate)
        {
            canBeCut = true;
        }
    }

    /// <summary>
    /// Only the authority despawns the VFX, and only while the runner and a valid object id still
    /// exist, so other peers never despawn objects.
    /// </summary>
    private void OnDestroy()
    {
        if (Object != null && Object.Runner != null)
        {
            if (Object.Id.IsValid && HasStateAuthority)
            {
                if (CookingVFXInstance != null)
                {
                    Runner.Despawn(CookingVFXInstance);
                    CookingVFXInstance = null;
                }
                if (FireVFXInstance != null)
                {
                    Runner.Despawn(FireVFXInstance);
                    FireVFXInstance = null;
                }
                if (ReadyVFXInstance != null)
                {
                    Runner.Despawn(ReadyVFXInstance);
                    ReadyVFXInstance = null;
                }
                if (CuttingVFXInstance != null)
                {
                    Runner.Despawn(CuttingVFXInstance);
                    CuttingVFXInstance = null;
                }
            }
        }
    }

    /// <summary>
    /// Starts cooking. On the authority it zeroes elapsedTime, raises the cook sound and VFX flags,
    /// spawns the cooking VFX as a child of the item and broadcasts the run flag. On any other
    /// peer, RpcStartTimer forwards the call once to the authority, where this method runs again.
    /// </summary>
    public void StartTimer()
    {
        if (HasStateAuthority)
        {
            PlayCookSound = true;
            isTimerActive = true;
            elapsedTime = 0f;

            VFXCookActive = true;
            if (cookingVFXPrefab != null)
            {
                // Spawned at NetworkedPosition, the pose written on the authority's last tick,
                // which can differ from this frame's transform.
                var cookingVFX = Runner.Spawn(cookingVFXPrefab, NetworkedPosition, NetworkedRotation);
                CookingVFXInstance = cookingVFX;
                // Parenting with world position kept makes the VFX follow the item; the coroutine
                // snaps it to the networked pose again 0.1 s later.
                cookingVFX.transform.SetParent(transform, true);
                StartCoroutine(ForceVFXRepositionAfterDelay(cookingVFX));
            }
            RpcSyncTimerActive(Object.Id, isTimerActive);
        }
        else
        {
            RpcStartTimer();
        }
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcStartTimer()
    {
        StartTimer();
    }

    /// <summary>
    /// Stops the timer without touching isCooked or isBurned. elapsedTime is zeroed on the
    /// authority's next tick, because the timer is then inactive.
    /// </summary>
    public void StopTimer()
    {
        if (HasStateAuthority)
        {
            StopSounds = true;
            isTimerActive = false;
            VFXCookActive = false;
            VFXFireActive = false;
            if (CookingVFXInstance != null)
            {
                Runner.Despawn(CookingVFXInstance);
                CookingVFXInstance = null;
            }
            if (FireVFXInstance != null)
            {
                Runner.Despawn(FireVFXInstance);
                FireVFXInstance = null;
            }
            RpcSyncTimerActive(Object.Id, isTimerActive);
        }
        else
        {
            RpcStopTimer();
        }
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcStopTimer()
    {
        StopTimer();
    }

    /// <summary>
    /// Does nothing if the item cannot be cut or is already cut. Unlike StartTimer, the cutting VFX
    /// is spawned at the transform and is not parented.
    /// </summary>
    public void StartCutTimer()
    {
        if (HasStateAuthority)
        {
            if (!canBeCut || isCut) return;

            PlayCutSound = true;
            isTimerActive = true;
            elapsedTime = 0f;

            if (playerController != null && HeldByPlayer != PlayerRef.None)
            {
                playerController.IsCutting = true;
                // IsCutting is set on the authority's controller, then by RPC on each peer for the
                // holder.
                RpcSyncIsCutting(true, HeldByPlayer);
            }

            VFXCuttingActive = true;
            if (cuttingVFXPrefab != null)
            {
                var cuttingVFX = Runner.Spawn(cuttingVFXPrefab, transform.position, transform.rotation);
                CuttingVFXInstance = cuttingVFX;
            }

            RpcSyncCutTimerState(Object.Id, isTimerActive, elapsedTime);
            RpcSyncTimerActive(Object.Id, isTimerActive);
        }
        else
        {
            RpcStartCutTimer();
        }
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcStartCutTimer()
    {
        StartCutTimer();
    }

    /// <summary>
    /// Runs on each peer, the authority included. It finds the item by id and writes the values
    /// straight into it.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncCutTimerState(NetworkId objectId, bool isTimerActive, float elapsedTime)
    {
        var netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            var ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.isTimerActive = isTimerActive;
                ingredient.elapsedTime = elapsedTime;
            }
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncTimerActive(NetworkId objectId, bool isTimerActive)
    {
        var netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            var ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.isTimerActive = isTimerActive;
            }
        }
    }

    public override void FixedUpdateNetwork()
    {
        // Every peer stops, then plays, the emitters its sound flags ask for; the flags are then cleared.
        if (StopSounds) { cutSound?.Stop(); cookSound?.Stop(); }
        if (PlayCutSound) cutSound?.Play();
        if (PlayCookSound) cookSound?.Play();
        PlayCutSound = PlayCookSound = StopSounds = false;
        // Only the authority advances timers, changes state and owns the physics; other peers
        // follow in the else branch.
        if (HasStateAuthority)
        {
            if (isTimerActive)
            {
                // With the defaults 30 and 60, cooking fires on the first tick elapsedTime reaches
                // 30, and burning on the first tick it reaches 60. The isCooked and isBurned
                // checks keep each one from firing twice.
                elapsedTime += Runner.DeltaTime;
                if (canBeCook && !isCooked && elapsedTime >= timerDuration)
                {
                    CookingIngredient();
                }
                if (canBeCook && !isBurned && elapsedTime >= burnDuration)
                {
                    BurningIngredient();
                }
                // For an item that is still uncut, reaching cutDuration on any running timer
                // completes the cut and stops the timer.
                if (canBeCut && !isCut && elapsedTime >= cutDuration)
                {
                    VFXCuttingActive = false;
                    if (CuttingVFXInstance != null)
                    {
                        if (CuttingVFXInstance.IsValid)
                            Runner.Despawn(CuttingVFXInstance);
                        CuttingVFXInstance = null;
                    }
                    CuttingIngredient();

                    // Repeats values CuttingIngredient has already set, then pushes the stopped
                    // timer to every peer.
                    canBeCook = true;
                    isTimerActive = false;
                    RpcSyncCutTimerState(Object.Id, isTimerActive, elapsedTime);
                    RpcSyncTimerActive(Object.Id, isTimerActive);
                }
            }
            else
            {
                // Keeps elapsedTime at zero while idle.
                elapsedTime = 0f;
            }
            // Stops the timer and sounds of an item that is cut but not cookable once it has no
            // parent.
            if (gameObject.transform.parent == null && isCut && !canBeCook)
            {
                isTimerActive = false;
                StopSounds = true;
                RpcSyncTimerActive(Object.Id, isTimerActive);
            }
            // Suppression automatique du VFX sécurité
            if (ReadyVFXInstance != null && !VFXReadyActive)
            {
                if (ReadyVFXInstance.IsValid)
                    Runner.Despawn(ReadyVFXInstance);
                ReadyVFXInstance = null;
            }

            // An item that is neither held nor timing falls under physics, unless it lies within
            // 0.5 units of the SpawnPosition child of an object tagged CaisseRecettes; there it is
            // held kinematic, without gravity. The tag search runs every tick.
            if (HeldByPlayer == PlayerRef.None && !isTimerActive)
            {
                bool isInCaisseRecettes = false;
                var caisses = GameObject.FindGameObjectsWithTag("CaisseRecettes");
                foreach (var caisse in caisses)
                {
                    var spawnPos = caisse.transform.Find("SpawnPosition");
                    if (spawnPos != null && Vector3.Distance(transform.position, spawnPos.position) < 0.5f) // seuil ajustable
                    {
                        isInCaisseRecettes = true;
                        break;
                    }
                }
                if (ingredientRb != null)
                {
                    if (isInCaisseRecettes)
                    {
                        ingredientRb.isKinematic = true;
                        ingredientRb.useGravity = false;
                    }
                    else
                    {
                        ingredientRb.isKinematic = false;
                        ingredientRb.useGravity = true;
                    }
                }
            }

            // Written last, so the networked pose and tag reflect this tick's physics and
            // parenting.
            NetworkedPosition = transform.position;
            NetworkedRotation = transform.rotation;
            CurrentTag = gameObject.tag;
        }
        else
        {
            // Protection contre les rubber banding lors des nouvelles prises
            if (regrabProtectionTimer > 0f)
            {
                regrabProtectionTimer -= Runner.DeltaTime;
            }

            // Correction automatique des états incohérents au spawn ou pendant le jeu
            if (HeldByPlayer != Runner.LocalPlayer && HeldByPlayer != PlayerRef.None && CurrentTag != "PlacedItem" && !isTimerActive && regrabProtectionTimer <= 0f)
            {
                // Si l'objet est tenu par un autre joueur, pas de timer, pas d'item poser : force la position synchronisée (sauf protection regrab)
                transform.position = NetworkedPosition;
                transform.rotation = NetworkedRotation;
            }

            // The authority's tag wins each tick, so a local tag change on a proxy lasts only
            // until the next tick.
            gameObject.tag = CurrentTag;

            // A proxy keeps its own cut countdown and asks the authority to finish the cut. The
            // request can repeat on each tick until isCut arrives from the authority.
            if (isTimerActive && canBeCut && !isCut)
            {
                elapsedTime += Runner.DeltaTime;
                if (elapsedTime >= cutDuration)
                {
                    RpcTriggerCut();
                }
            }
            // Each tick, proxies re-parent each VFX to the item if needed and pin it to the
            // networked pose.
            if (CookingVFXInstance != null)
            {
                if (CookingVFXInstance.transform.parent != transform)
                {
                    CookingVFXInstance.transform.SetParent(transform, true);
                }
                CookingVFXInstance.transform.position = NetworkedPosition;
                CookingVFXInstance.transform.rotation = NetworkedRotation;
            }
            if (FireVFXInstance != null)
            {
                if (FireVFXInstance.transform.parent != transform)
                {
                    FireVFXInstance.transform.SetParent(transform, true);
                }
                FireVFXInstance.transform.position = NetworkedPosition;
                FireVFXInstance.transform.rotation = NetworkedRotation;
            }
            if (ReadyVFXInstance != null)
            {
                if (ReadyVFXInstance.transform.parent != transform)
                {
                    ReadyVFXInstance.transform.SetParent(transform, true);
                }
                ReadyVFXInstance.transform.position = NetworkedPosition;
                ReadyVFXInstance.transform.rotation = NetworkedRotation;
            }
            // Proxies only drop their handle; despawning is left to the authority.
            if (CuttingVFXInstance != null && !VFXCuttingActive)
            {
                CuttingVFXInstance = null;
            }
            if (ReadyVFXInstance != null && !VFXReadyActive)
            {
                ReadyVFXInstance = null;
            }

            // On a proxy, an unheld item with a running timer is snapped to the networked pose one
            // second later, and the NetworkTransform is then switched off.
            if (HeldByPlayer == PlayerRef.None && isTimerActive && !hasRepositioned)
            {
                StartCoroutine(ForceLocalRepositionAfterDelay());
            }
            else if (hasRepositioned && !isTimerActive)
            {
                // Once the timer stops, the NetworkTransform follows the host's moves again.
                var networkTransform = GetComponent<NetworkTransform>();
                if (networkTransform != null) networkTransform.enabled = true;
                hasRepositioned = false;
            }
        }
    }

    /// <summary>
    /// Swaps to the cooked mesh and, for steak, poisson or patate, the cooked material. The first
    /// time, it shows the ready VFX for one second. The timer keeps running, so burning can follow.
    /// </summary>
    private void CookingIngredient()
    {
        isCooked = true;
        if (cookedMesh != null)
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                meshFilter.mesh = cookedMesh;
            }
        }

        if (ingredientType == IngredientType.Steak && steakCookedMaterial != null)
        {
            ingredientRenderer.material = steakCookedMaterial;
        }
        else if (ingredientType == IngredientType.Poisson && poissonCookedMaterial != null)
        {
            ingredientRenderer.material = poissonCookedMaterial;
        }
        else if (ingredientType == IngredientType.Patate && friteCookedMaterial != null)
        {
            ingredientRenderer.material = friteCookedMaterial;
        }

        if (!vfxReadyPlayed)
        {
            // Affichage VFX ready
            VFXReadyActive = true;
            if (HasStateAuthority && readyVFXPrefab != null)
            {
                var readyVFX = Runner.Spawn(readyVFXPrefab, NetworkedPosition, NetworkedRotation);
                ReadyVFXInstance = readyVFX;
                readyVFX.transform.SetParent(transform, true);
                StartCoroutine(StopReadyVFXAfterDelay(1f));
            }
            vfxReadyPlayed = true;
        }

        if (HasStateAuthority)
        {
            RpcSyncCookingState(Object.Id, isCooked, isTimerActive);
            // Sets the tag back to Item on every peer.
            RpcSyncTag(Object.Id, "Item");

            RpcSyncTimerActive(Object.Id, isTimerActive);
        }
    }

    /// <summary>
    /// Stops the timer, swaps the cooking VFX for a fire VFX, and applies the burned mesh and
    /// material. The fire VFX stays until StopTimer or OnDestroy despawns it.
    /// </summary>
    private void BurningIngredient()
    {
        isBurned = true;
        isTimerActive = false;

        VFXCookActive = false;
        VFXFireActive = true;
        if (HasStateAuthority)
        {
            if (CookingVFXInstance != null)
            {
                Runner.Despawn(CookingVFXInstance);
                CookingVFXInstance = null;
            }
            if (fireVFXPrefab != null)
            {
                var fireVFX = Runner.Spawn(fireVFXPrefab, NetworkedPosition, NetworkedRotation);
                FireVFXInstance = fireVFX;
                fireVFX.transform.SetParent(transform, true);
                StartCoroutine(ForceVFXRepositionAfterDelay(fireVFX));
            }
        }

        if (burnedMesh != null)
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                meshFilter.mesh = burnedMesh;
            }
        }
        if (ingredientType == IngredientType.Steak && steakBurnedMaterial != null)
        {
            ingredientRenderer.material = steakBurnedMaterial;
        }
        else if (ingredientType == IngredientType.Poisson && poissonBurnedMaterial != null)
        {
            ingredientRenderer.material = poissonBurnedMaterial;
        }
        else if (ingredientType == IngredientType.Patate && friteBurnedMaterial != null)
        {
            ingredientRenderer.material = friteBurnedMaterial;
        }

        if (HasStateAuthority)
        {
            RpcSyncCookingState(Object.Id, isCooked, isTimerActive);
            RpcSyncBurnedState(Object.Id, isBurned);

            RpcSyncTimerActive(Object.Id, isTimerActive);
        }
    }

    /// <summary>
    /// On the authority, marks the item cut, stops sounds and switches to cutMesh. It then enables
    /// cooking, removes the cutting VFX, shows the ready VFX for a second and retags the item as
    /// Item. Last, it stops the timer, clears the holder's IsCutting and sends it all in one
    /// RpcSyncCutState. Other peers forward the call to the authority.
    /// </summary>
    private void CuttingIngredient()
    {
        if (HasStateAuthority)
        {
            isCut = true;
            if (cutSound != null)
            {
                cutSound.Stop();
                StopSounds = true;
            }
            if (cutMesh != null)
            {
                MeshFilter meshFilter = GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    meshFilter.mesh = cutMesh;
                }
            }
            canBeCook = true;

            VFXCuttingActive = false;
            if (CuttingVFXInstance != null)
            {
                if (CuttingVFXInstance.IsValid)
                    Runner.Despawn(CuttingVFXInstance);
                CuttingVFXInstance = null;
            }

            VFXReadyActive = true;
            if (readyVFXPrefab != null)
            {
                var readyVFX = Runner.Spawn(readyVFXPrefab, NetworkedPosition, NetworkedRotation);
                ReadyVFXInstance = readyVFX;
                readyVFX.transform.SetParent(transform, true);
                StartCoroutine(StopReadyVFXAfterDelay(1f));
            }
            else
            {
                // Without a ready prefab the flag is lowered at once, and no coroutine is started.
                VFXReadyActive = false;
            }

            gameObject.tag = "Item";
            CurrentTag = "Item";

            isTimerActive = false;

            if (playerController != null && HeldByPlayer != PlayerRef.None)
            {
                playerController.IsCutting = false;
                RpcSyncIsCutting(false, HeldByPlayer);
            }

            RpcSyncCutState(Object.Id, isCut, CurrentTag, canBeCook, isTimerActive, VFXReadyActive, VFXCuttingActive);
            RpcSyncTimerActive(Object.Id, isTimerActive);
        }
        else
        {
            RpcTriggerCut();
        }
    }

    /// <summary>
    /// Every caller here starts it only on the authority. After the delay it lowers the ready flag,
    /// despawns the VFX and rebroadcasts the full cut state, even when the trigger was cooking.
    /// </summary>
    private System.Collections.IEnumerator StopReadyVFXAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        VFXReadyActive = false;
        if (HasStateAuthority && ReadyVFXInstance != null)
        {
            if (ReadyVFXInstance.IsValid)
                Runner.Despawn(ReadyVFXInstance);
            ReadyVFXInstance = null;
        }
        RpcSyncCutState(Object.Id, isCut, CurrentTag, canBeCook, isTimerActive, VFXReadyActive, VFXCuttingActive);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RpcTriggerCut()
    {
        // Late requests from proxies reach the host after the cut and are ignored.
        if (!isCut) CuttingIngredient();
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncCookingState(NetworkId objectId, bool cooked, bool timerActive)
    {
        var netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            var ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.isCooked = cooked;
                ingredient.isTimerActive = timerActive;
            }
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncBurnedState(NetworkId objectId, bool burned)
    {
        var netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            var ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.isBurned = burned;
            }
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncTag(NetworkId objectId, string newTag)
    {
        var netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            netObj.gameObject.tag = newTag;
            var ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.CurrentTag = newTag;
            }
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncHeldByPlayer(NetworkId objectId, PlayerRef heldByPlayer)
    {
        var netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            var ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.HeldByPlayer = heldByPlayer;
            }
        }
    }

    /// <summary>
    /// Goes to all peers. The peer whose local player is the holder sets IsCutting to the given
    /// value; any other peer sets its own controller's IsCutting to false.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All)]
    private void RpcSyncIsCutting(bool isCutting, PlayerRef player, RpcInfo info = default)
    {
        if (playerController != null && Runner.LocalPlayer == player)
        {
            playerController.IsCutting = isCutting;
        }
        else if (playerController != null && Runner.LocalPlayer != player)
        {
            playerController.IsCutting = false;
        }
    }

    /// <summary>
    /// Applies the whole cut result on each peer: the networked flags, the GameObject tag and the
    /// cut mesh. It also drops the VFX handles whose flags are off.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncCutState(NetworkId objectId, bool cut, string tag, bool canCook, bool timerActive, bool vfxReadyActive, bool vfxCuttingActive)
    {
        var netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            var ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.isCut = cut;
                ingredient.CurrentTag = tag;
                ingredient.canBeCook = canCook;
                ingredient.isTimerActive = timerActive;
                ingredient.VFXReadyActive = vfxReadyActive;
                ingredient.VFXCuttingActive = vfxCuttingActive;

                ingredient.gameObject.tag = tag;
                if (cut && ingredient.cutMesh != null)
                {
                    MeshFilter meshFilter = ingredient.GetComponent<MeshFilter>();
                    if (meshFilter != null)
                    {
                        meshFilter.mesh = ingredient.cutMesh;
                    }
                }
                if (!vfxReadyActive && ingredient.ReadyVFXInstance != null)
                {
                    ingredient.ReadyVFXInstance = null;
                }
                if (!vfxCuttingActive && ingredient.CuttingVFXInstance != null)
                {
                    ingredient.CuttingVFXInstance = null;
                }
            }
        }
    }

    /// <summary>
    /// Copies the networked pose onto the transform.
    /// </summary>
    private void OnPositionChanged()
    {
        transform.position = NetworkedPosition;
        transform.rotation = NetworkedRotation;
    }

    private void OnHeldByPlayerChanged()
    {
    }

    private System.Collections.IEnumerator ForceLocalRepositionAfterDelay()
    {
        yield return new WaitForSeconds(1f);
        transform.position = NetworkedPosition;
        transform.rotation = NetworkedRotation;

        var networkTransform = GetComponent<NetworkTransform>();
        if (networkTransform != null)
        {
            // After the one-time snap, the NetworkTransform on this proxy is switched off until
            // the timer stops; meanwhile the transform is moved only by the code in this class.
            networkTransform.enabled = false;
        }

        hasRepositioned = true;
    }


    /// <summary>
    /// If the VFX still exists 0.1 s after spawning, it is re-parented to the item and pinned to
    /// the networked pose.
    /// </summary>
    private System.Collections.IEnumerator ForceVFXRepositionAfterDelay(NetworkObject vfxNetworkObject)
    {
        yield return new WaitForSeconds(0.1f);

        if (vfxNetworkObject != null && vfxNetworkObject.IsValid)
        {
            vfxNetworkObject.transform.SetParent(this.transform, true);
            vfxNetworkObject.transform.position = NetworkedPosition;
            vfxNetworkObject.transform.rotation = NetworkedRotation;
        }
    }

    /// <summary>
    /// Lets a proxy skip the snap to the networked pose for 10 seconds after a new grab.
    /// </summary>
    public void StartRegrabProtection()
    {
        regrabProtectionTimer = REGRAB_PROTECTION_DURATION;
    }
}

/*
 * Places a grabbed ingredient on a station in a Photon Fusion game. For cooking, the station's
 * "SpawnPosition" child must be free and the ingredient must suit the station's tag. The object is
 * then pinned there, with its physics and NetworkTransform switched off and its networked fields
 * set. RPCs push its position, tag, holder and timer flag to every peer. The position RPC starts a
 * short loop on each peer that keeps reapplying the pose, and the state authority sends the pose
 * again after one second. Cutting only checks that the ingredient can still be cut and starts its
 * cut timer. Each RPC finds its object by NetworkId and does nothing if the lookup finds nothing.
 */
using UnityEngine;
using Fusion;
using System.Collections;

public class Ingredient : NetworkBehaviour
{

    //Cuisson
    public void PlaceIngredientForCuisson(GameObject planche, GameObject grabbedObj)
    {
        // Find with a plain name searches direct children only, so a station without that child
        // ignores the call.
        Transform spawnPosition = planche.transform.Find("SpawnPosition");

        if (spawnPosition != null)
        {
            // Checks a 0.2-unit radius around the spot. Any collider other than the grabbed object
            // tagged Item or PlacedItem there means the spot is taken, and the method leaves with
            // nothing changed.
            Collider[] colliders = Physics.OverlapSphere(spawnPosition.position, 0.2f);
            foreach (var collider in colliders)
            {
                if (collider.gameObject != grabbedObj &&
                    (collider.CompareTag("Item") || collider.CompareTag("PlacedItem")))
                {
                    return;
                }
            }

            IngredientsManager ingredientManager = grabbedObj.GetComponent<IngredientsManager>();

            if (ingredientManager == null)
            {
                return;
            }

            // Cuisson valide pour viande, poisson, patate en cuisson
            bool cuissonValide = planche.CompareTag("CaisseCuisson") &&
                                 (ingredientManager.ingredientType == IngredientType.Steak ||
                                  ingredientManager.ingredientType == IngredientType.Poisson ||
                                  ingredientManager.ingredientType == IngredientType.Patate) &&
                                 ingredientManager.isCut &&
                                 !ingredientManager.isCooked;

            // Cuisson valide pour patate en friture
            bool fritureValide = planche.CompareTag("CaisseFriture") &&
                                 ingredientManager.ingredientType == IngredientType.Patate &&
                                 ingredientManager.isCut &&
                                 !ingredientManager.isCooked;

            // For example, a cut, uncooked Patate is accepted on both CaisseCuisson and
            // CaisseFriture, a cut Steak only on CaisseCuisson, and an uncut or already cooked
            // ingredient on neither.
            if (cuissonValide || fritureValide)
            {
                // Parenting keeps the world pose, and the next lines then snap the object to the
                // spot with no rotation.
                grabbedObj.transform.SetParent(planche.transform, true);

                Vector3 placePosition = spawnPosition.position;
                grabbedObj.transform.position = placePosition;
                grabbedObj.transform.rotation = Quaternion.identity;

                // Disabling NetworkTransform stops it from writing its synced pose back over the
                // one set here.
                NetworkTransform networkTransform = grabbedObj.GetComponent<NetworkTransform>();

                if (networkTransform != null)
                {
                    networkTransform.SyncParent = false;
                    networkTransform.enabled = false;
                }

                Rigidbody rb = grabbedObj.GetComponent<Rigidbody>();

                if (rb != null)
                {
                    // A kinematic body with no gravity stays where it was placed instead of
                    // falling off the station.
                    rb.isKinematic = true;
                    rb.useGravity = false;
                }

                ingredientManager.NetworkedPosition = placePosition;
                ingredientManager.NetworkedRotation = Quaternion.identity;
                ingredientManager.CurrentTag = "PlacedItem";
                ingredientManager.HeldByPlayer = PlayerRef.None;

                grabbedObj.tag = "PlacedItem";

                // These RPCs are declared with StateAuthority as their source. They repeat the
                // position, tag and holder on every peer, including ones where the local
                // assignments above did not run.
                RpcSyncPositionForAll(ingredientManager.Object.Id, placePosition, Quaternion.identity);
                RpcSyncTag(ingredientManager.Object.Id, "PlacedItem");
                RpcSyncHeldByPlayer(ingredientManager.Object.Id, PlayerRef.None);

                ingredientManager.cookingZone = spawnPosition;

                // The station's CookTimer, if any, is pointed at this ingredient; stations without
                // one still start the ingredient's own timer below.
                CookTimer cookTimer = planche.GetComponent<CookTimer>();

                if (cookTimer != null)
                {
                    cookTimer.ingredientManager = ingredientManager;
                }

                // StartTimer runs locally only. The RPC that follows sets isTimerActive on every
                // peer.
                ingredientManager.StartTimer();
                RpcSyncTimerActive(ingredientManager.Object.Id, true);

                // Only the state authority schedules the delayed resend, which avoids a duplicate
                // broadcast from each peer.
                if (HasStateAuthority)
                {
                    StartCoroutine(ForceRepositionAfterDelay(ingredientManager.Object.Id, placePosition, Quaternion.identity));
                }
            }
        }
    }

    /// <summary>
    /// Waits one second, then writes the same pose locally and broadcasts it again. Nothing happens
    /// if the object can no longer be found.
    /// </summary>
    private IEnumerator ForceRepositionAfterDelay(NetworkId objectId, Vector3 position, Quaternion rotation)
    {
        yield return new WaitForSeconds(1.0f);

        NetworkObject netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            IngredientsManager ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                netObj.transform.position = position;
                netObj.transform.rotation = rotation;
                ingredient.NetworkedPosition = position;
                ingredient.NetworkedRotation = rotation;
                RpcSyncPositionForAll(objectId, position, rotation);
            }
        }
    }



    /// <summary>
    /// On each receiving peer, freezes the body and disables NetworkTransform before writing the
    /// pose, so neither gravity nor synced state moves it. It then keeps enforcing the pose on that
    /// peer for a short while.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncPositionForAll(NetworkId objectId, Vector3 position, Quaternion rotation)
    {
        NetworkObject netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            Rigidbody rb = netObj.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = true;
                rb.useGravity = false;
            }

            NetworkTransform networkTransform = netObj.GetComponent<NetworkTransform>();
            if (networkTransform != null)
            {
                networkTransform.enabled = false;
            }

            netObj.transform.position = position;
            netObj.transform.rotation = rotation;

            IngredientsManager ingredient = netObj.GetComponent<IngredientsManager>();

            if (ingredient != null)
            {
                ingredient.NetworkedPosition = position;
                ingredient.NetworkedRotation = rotation;
                StartCoroutine(ForceClientPositionSync(objectId, position, rotation));
            }
        }
    }


    /// <summary>
    /// Only sets the flag; the timer itself is started by the caller on its own side.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncTimerActive(NetworkId objectId, bool isTimerActive)
    {
        NetworkObject netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            IngredientsManager ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.isTimerActive = isTimerActive;
            }
        }
    }



    /// <summary>
    /// Keeps the GameObject tag and CurrentTag in step. Unity throws if the tag is not defined in
    /// the project's tag list.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncTag(NetworkId objectId, string newTag)
    {
        NetworkObject netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            netObj.gameObject.tag = newTag;
            IngredientsManager ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.CurrentTag = newTag;
            }
        }
    }

    //Decoupe
    public void PlaceIngredientForDecoupe(GameObject planche, GameObject grabbedObj)
    {
        // Unlike cooking, cutting does no occupancy check and does not move, parent or freeze the
        // object.
        Transform spawnPosition = planche.transform.Find("SpawnPosition");

        if (spawnPosition != null)
        {
            IngredientsManager ingredientManager = grabbedObj.GetComponent<IngredientsManager>();

            if (ingredientManager == null)
            {
                return;
            }

            // Rejects ingredients that cannot be cut or are already cut, so the cut timer never
            // restarts on them.
            if (!ingredientManager.canBeCut || ingredientManager.isCut)
            {
                return;
            }

            ingredientManager.cuttingZone = spawnPosition;

            ingredientManager.StartCutTimer();
            RpcSyncTimerActive(ingredientManager.Object.Id, true);
        }
    }

    /// <summary>
    /// PlayerRef.None marks the ingredient as held by nobody on every peer.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RpcSyncHeldByPlayer(NetworkId objectId, PlayerRef heldByPlayer)
    {
        NetworkObject netObj = Runner.FindObject(objectId);
        if (netObj != null)
        {
            IngredientsManager ingredient = netObj.GetComponent<IngredientsManager>();
            if (ingredient != null)
            {
                ingredient.HeldByPlayer = heldByPlayer;
            }
        }
    }

    /// <summary>
    /// Reapplies the pose every 0.1 s until about 0.5 s have passed, which is roughly five passes.
    /// This keeps late network updates from displacing the object.
    /// </summary>
    private IEnumerator ForceClientPositionSync(NetworkId objectId, Vector3 position, Quaternion rotation)
    {
        float duration = 0.5f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            NetworkObject netObj = Runner.FindObject(objectId);

            if (netObj != null)
            {
                IngredientsManager ingredient = netObj.GetComponent<IngredientsManager>();

                if (ingredient != null)
                {
                    netObj.transform.position = position;
                    netObj.transform.rotation = rotation;
                    ingredient.NetworkedPosition = position;
                    ingredient.NetworkedRotation = rotation;
                }
            }

            // WaitForSeconds uses scaled game time, so a changed timeScale stretches or shortens
            // this loop.
            yield return new WaitForSeconds(0.1f);
            elapsed += 0.1f;
        }
    }

}

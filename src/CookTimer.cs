using UnityEngine;
using UnityEngine.UI;

public class CookTimer : MonoBehaviour
{
    public Image cookIcon;

    public IngredientsManager ingredientManager;

    [Header("Sprites")]
    public Sprite orangeReadySprite;

    [Header("VFX Effects")]
    public GameObject fireVFX;
    public GameObject cookVFX;

    private CanvasGroup canvasGroup;
    private Vector3 baseIconPosition;

    private bool fadingIn = true;
    private bool animateFloat = false;

    public float floatAmplitude = 5f;
    public float floatFrequency = 2f;

    void Start()
    {
        // S'assurer que les UI sont définies avant d'initialiser quoi que ce soit
        if (cookIcon == null)
        {
            return;
        }

        // Ajout du CanvasGroup pour gérer le fondu de la cookIcon
        canvasGroup = cookIcon.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = cookIcon.gameObject.AddComponent<CanvasGroup>();
        }
        canvasGroup.alpha = 0; // Initialement masqué
        cookIcon.enabled = true;

        baseIconPosition = cookIcon.rectTransform.anchoredPosition;
    }

    void Update()
    {
        // With no ingredient or no active timer, the icon and both effects are hidden.
        if (ingredientManager == null || !ingredientManager.isTimerActive)
        {
            canvasGroup.alpha = 0;
            if (cookVFX != null) cookVFX.SetActive(false);
            if (fireVFX != null) fireVFX.SetActive(false);
            return;
        }

        string zone = gameObject.tag;

        // Utilise la position réseau si disponible.
        Vector3 vfxPosition = ingredientManager.NetworkedPosition;
        // The networked position is used only when within 0.1 of the local one; otherwise local
        // wins.
        if (Vector3.Distance(ingredientManager.NetworkedPosition, ingredientManager.transform.position) > 0.1f)
        {
            // Si l’écart est trop grand, on prend la position locale comme fallback
            vfxPosition = ingredientManager.transform.position;
        }

        // VFX Cuisson
        if (ingredientManager.VFXCookActive && cookVFX != null)
        {
            cookVFX.SetActive(true);
            cookVFX.transform.position = vfxPosition;
        }
        else if (cookVFX != null)
        {
            cookVFX.SetActive(false);
        }

        // VFX Feu
        if (ingredientManager.VFXFireActive && fireVFX != null)
        {
            fireVFX.SetActive(true);
            fireVFX.transform.position = vfxPosition;
        }
        else if (fireVFX != null)
        {
            fireVFX.SetActive(false);
        }

        // Valider que l'ingrédient est en train de cuire ou frire
        if (ingredientManager.canBeCook)
        {
            // The ready icon is shown only on cooking or frying stations.
            if (zone == "CaisseCuisson" || zone == "CaisseFriture")
            {
                float elapsedTime = ingredientManager.elapsedTime;
                float burnDuration = ingredientManager.burnDuration;
                float cookDuration = ingredientManager.timerDuration;

                // Icône orange quand l'ingrédient est prêt à être retourné
                if (elapsedTime >= cookDuration && elapsedTime < burnDuration)
                {
                    cookIcon.sprite = orangeReadySprite;
                    canvasGroup.alpha = 1;
                    animateFloat = true;
                }
                // Icône disparaît quand l'ingrédient commence à brûler
                else if (elapsedTime >= burnDuration)
                {
                    // Float is left on here, but the hidden icon makes it invisible.
                    canvasGroup.alpha = 0; // Disparition immédiate
                }
                else
                {
                    canvasGroup.alpha = 0;
                    animateFloat = false;
                }
            }
            else
            {
                canvasGroup.alpha = 0; // Si l'ingrédient n'est pas en cook
            }
        }
        else
        {
            canvasGroup.alpha = 0; // Si l'ingrédient ne peut pas cuire
        }

        // Appliquer l'animation de float au CookIcon
        if (animateFloat)
        {
            // Bobs the icon by floatAmplitude pixels, a full cycle every 2π / floatFrequency
            // seconds (about 3.1 s at 2).
            Vector3 floatOffset = new Vector3(0, Mathf.Sin(Time.time * floatFrequency) * floatAmplitude, 0);
            cookIcon.rectTransform.anchoredPosition = baseIconPosition + floatOffset;
        }
        else
        {
            cookIcon.rectTransform.anchoredPosition = baseIconPosition; // Pas de float
        }
    }
}

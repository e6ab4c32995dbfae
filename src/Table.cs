/*
 * Shows one table's order, with a patience bar, an order panel with its icon, and three sounds for
 * serving and for a good or bad dish. Each method acts only on the references that are assigned
 * and does nothing for the rest.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class Table : MonoBehaviour
{
    public List<CreatureController> clients = new();
    public GameObject chosenDishPrefab;
    public OrderUISlider orderUISlider;
    public GameObject orderUI;
    public Image orderIcon;
    [SerializeField]
    private StudioEventEmitter servedSound, goodDishSound, badDishSound;

    public void UpdatePatienceBar(float current, float max)
    {
        if (orderUISlider != null)
        {
            // The slider gets the fraction current/max, so 15 of 30 gives 0.5; a max of 0 gives a
            // float infinity or NaN, not an exception.
            orderUISlider.SetSliderValue(current / max);
        }
    }

    public void SetupOrderUI(Sprite sprite)
    {
        if (orderUI != null)
        {
            orderUI.SetActive(true);
        }
        // The icon is set even when orderUI is not assigned; the two checks are independent.
        if (orderIcon != null)
        {
            orderIcon.sprite = sprite;
        }
    }

    public void HideOrderUI()
    {
        if (orderUI != null)
        {
            orderUI.SetActive(false);
        }
    }

    public void ServedSound()
    {
        if (servedSound != null) servedSound.Play();
    }

    public void GoodDish()
    {
        if (goodDishSound != null) goodDishSound.Play();
    }

    public void BadDish()
    {
        if (badDishSound != null) badDishSound.Play();
    }
}

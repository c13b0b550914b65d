/*
 * Runs a guide window with two tabs. ShowCards and ShowMagicBuildings each hide the other panel,
 * show their own, and colour their own button with activeButtonColor while setting the other
 * button to white. ToggleGuideCanvas shows or hides the whole window and leaves the tab state as
 * it is.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuideCanvas : MonoBehaviour {
    // Referenciák
    [Space]
    [Header("References")]
    [SerializeField]
    private GameObject guideCanvas;
    [SerializeField]
    private GameObject cardsObject;
    [SerializeField]
    private GameObject magicBuildingsObject;
    
    // Gomb-színek
    [Header("Buttons")]
    [SerializeField]
    private Color activeButtonColor;
    [SerializeField]
    private Image cardsButton;
    [SerializeField]
    private Image magicBuildingsButton;

    // Kártyák részére
    public void ShowCards () {
        // The other panel is hidden first, so exactly one panel is active after either call, no
        // matter which was shown before.
        magicBuildingsObject.SetActive(false);
        cardsObject.SetActive(true);

        // Gombok színeinek beállítása
        magicBuildingsButton.color = Color.white;
        cardsButton.color = activeButtonColor;
    }
    // Mágikus épületek részére
    public void ShowMagicBuildings () {
        cardsObject.SetActive(false);
        magicBuildingsObject.SetActive(true);

        // Gombok színeinek beállítása
        cardsButton.color = Color.white;
        magicBuildingsButton.color = activeButtonColor;
    }

    // Útmutató-ablak nyitása, csukása
    public void ToggleGuideCanvas () {
        guideCanvas.SetActive(!guideCanvas.activeSelf);
    }
}

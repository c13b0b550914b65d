/*
 * A persistent options overlay that keeps the music slider, its number field and the audio mixer
 * in step, and saves the value through SaveSystem. Only the first object tagged Options survives
 * scene loads; later copies destroy themselves. The slider holds a 0–1 value, the field shows it
 * as 0–100, and Apply passes 20 times its natural logarithm to the mixer's Music parameter before
 * saving.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using TMPro;

public class SettingsScript : MonoBehaviour
{
    [Header("General")]
    [SerializeField] private GameObject optionsObject;
    [SerializeField] private GameObject settingsObject;
    [SerializeField] private GaltedexLogger galtedexLogger;

    [Space]
    [Header("Audio Settings")]
    [SerializeField] private AudioMixer mixer;
    [SerializeField] private Slider musicSlider;
    [SerializeField] private TMP_InputField musicInputField;

    private void Start()
    {
        DestroyIfDuplicate();
        LoadSettings();
    }

    private void DestroyIfDuplicate()
    {
        if (GameObject.FindGameObjectsWithTag("Options").Length > 1)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    public void ToggleOptions()
    {
        optionsObject.SetActive(!optionsObject.activeSelf);
    }

    public void ToggleSettings()
    {
        settingsObject.SetActive(!settingsObject.activeSelf);
    }

    public void LoadSettings()
    {
        PlayerSettingsFile loadedData = SaveSystem.LoadPlayerSettings();

        musicSlider.value = loadedData.MusicVolume;

        // Apply also saves, so each start writes back the value it just loaded.
        Apply();
    }

    public void OnMusicSliderVolumeChange()
    {
        // The 0–1 slider is shown as a whole percentage; for example, 0.456 becomes "46".
        musicInputField.text = Mathf.Round(musicSlider.value * 100).ToString();
    }

    public void OnMusicInputEditEnd()
    {
        try
        {
            float newVal = float.Parse(musicInputField.text);

            // Out-of-range entries are clamped, and the clamped value is written back to the
            // field.
            if (newVal > 100) { newVal = 100; musicInputField.text = "100"; }
            if (newVal < 0) { newVal = 0; musicInputField.text = "0"; }

            musicSlider.value = newVal / 100;
        }
        catch
        {
            // Unparsable text sets the slider to 0.001 rather than 0, so Apply gets a finite
            // logarithm: ln(0.001) × 20 ≈ -138.
            musicSlider.value = 0.001f;
            musicInputField.text = "0";
        }
    }

    public void Apply()
    {
        // For example, a slider at 1 gives 0 and a slider at 0.5 gives about -13.9.
        mixer.SetFloat("Music", Mathf.Log(musicSlider.value) * 20);
        SaveSystem.Save(new PlayerSettingsFile { MusicVolume = musicSlider.value });
    }
}

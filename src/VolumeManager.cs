/*
 * Links three UI sliders to the FMOD SFX, Music and master buses. Start reads each bus's current
 * volume into its slider, and SetVolumes writes all three slider values back to their buses in one
 * call, so calling it from any one slider's change event updates every bus.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using FMOD;
using FMOD.Studio;


public class VolumeManager : MonoBehaviour
{
    public Slider sfx;
    public Slider music;
    public Slider master;
    private float sfxVol;
    private float musicVol;
    private float masterVol;
    private Bus sfxBus;
    private Bus musicBus;
    private Bus masterBus;

    void Start()
    {
        sfxBus = RuntimeManager.GetBus("bus:/SFX");
        musicBus = RuntimeManager.GetBus("bus:/Music");
        masterBus = RuntimeManager.GetBus("bus:/");
        sfxBus.getVolume(out sfxVol);
        musicBus.getVolume(out musicVol);
        masterBus.getVolume(out masterVol);
        sfx.value = sfxVol;
        music.value = musicVol;
        master.value = masterVol;
    }
    public void SetVolumes()
    {
        sfxBus.setVolume(sfx.value);
        musicBus.setVolume(music.value);
        masterBus.setVolume(master.value);
    }
}

/*
 * On every active scene change, copies the event of the SceneMusic object's emitter onto this
 * object's own emitter and plays it with Panic at 0. While a ServiceManager is known, Update
 * raises Panic to 1 when its totalTime is 121 or less and to 2 when it is 31 or less, and stops
 * the music at 0 or below.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicGetter : MonoBehaviour
{
    private ServiceManager serviceManager;
    private StudioEventEmitter music;
    void Start()
    {
        SceneManager.activeSceneChanged += SearchMusic;             
    }

    void Update()
    {
        if(serviceManager != null)
        {
            if(serviceManager.totalTime <= 0)
            {
                // Stop is called again every frame while the time stays at or below zero.
                music.Stop();
                return;
            }
            if (serviceManager.totalTime <= 31)
            {                
                music.SetParameter("Panic", 2);
            }
            else if (serviceManager.totalTime <= 121)
            {                
                music.SetParameter("Panic", 1);
            }
        }        
    }
    
    private void OnDestroy()
    {
        SceneManager.activeSceneChanged -= SearchMusic;
    }

    private void SearchMusic(Scene act, Scene next)
    {
        serviceManager = FindFirstObjectByType<ServiceManager>();
        music = GetComponent<StudioEventEmitter>();
        StudioEventEmitter currMusic = GameObject.Find("SceneMusic").GetComponent<StudioEventEmitter>();
        music.EventReference = currMusic.EventReference;
        music.SetParameter("Panic", 0);
        music.Play();
    }
}

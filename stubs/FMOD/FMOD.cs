// Stand-in for FMOD (FMOD.Studio, FMODUnity): emitters keep whether they play and their parameters;
// buses keep their volume. No sound is made.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FMOD.Studio
{
    public struct Bus
    {
        internal string path;
        public void getVolume(out float volume) => volume = FMODUnity.RuntimeManager.volumes.TryGetValue(path ?? "", out var v) ? v : 1f;
        public void setVolume(float volume) { if (path != null) FMODUnity.RuntimeManager.volumes[path] = volume; }
    }
}

namespace FMODUnity
{
    public struct EventReference
    {
        public string Path;
    }

    public static class RuntimeManager
    {
        internal static readonly Dictionary<string, float> volumes = new Dictionary<string, float>();
        /// <summary>
        /// Any path gives a bus here, unlike FMOD for Unity, which throws when no bus has that
        /// path.
        /// </summary>
        public static FMOD.Studio.Bus GetBus(string path) => new FMOD.Studio.Bus { path = path };
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void SetParameter(string name, float value) => parameters[name] = value;
        internal override string Describe() =>
            $"Emitter {EventReference.Path}{(playing ? " playing" : " stopped")}" + string.Concat(parameters.Select(p => $" {p.Key}={p.Value:0.##}"));
    }

    public class StudioListener : MonoBehaviour { }
}

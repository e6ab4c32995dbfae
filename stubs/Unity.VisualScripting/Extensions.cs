// Stand-in for Unity.VisualScripting: only the GetComponent<T>(this Object) extension that the menu cursors
// reach through their `using`.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        public static T GetComponent<T>(this Object uo) =>
            uo is GameObject go ? go.GetComponent<T>() : uo is Component c ? c.GetComponent<T>() : default;
    }
}

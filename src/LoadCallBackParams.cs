using System;
using UnityEngine;

namespace BrateTra
{
    /// <summary>
    /// One queued prefab request of a bundle that is still loading. A struct, so each queued entry
    /// keeps its own name and callback.
    /// </summary>
    public struct LoadCallBackParams
    {
        public string name;
        public Action<GameObject> callback;
    }
}

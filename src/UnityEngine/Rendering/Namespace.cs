namespace UnityEngine.Rendering { }

// Stand-in for Unity: the UnityEngine.Rendering namespace, which the program names in `using`s only.
namespace UnityEngine.Rendering { }

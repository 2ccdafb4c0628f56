// Part of the engine stand-in: the UnityEngine.EventSystems namespace, imported by some scripts but
// none of its types used.
namespace UnityEngine.EventSystems
{
    internal static class NamespacePlaceholder { }
}

// Stand-in for the Unity engine: sub-namespaces that the game's files name in a using line and take nothing from.
namespace UnityEngine.Events
{
}

namespace UnityEngine.EventSystems
{
}

namespace UnityEngine.Animations
{
}

namespace UnityEngine.Audio
{
}

namespace UnityEngine.Serialization
{
}

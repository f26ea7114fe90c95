// Stand-in for Unity: namespaces the game's files import without using anything from them.
namespace UnityEngine.SceneManagement { internal static class Unused { } }
namespace UnityEngine.Advertisements { internal static class Unused { } }
namespace UnityEngine.Purchasing { internal static class Unused { } }

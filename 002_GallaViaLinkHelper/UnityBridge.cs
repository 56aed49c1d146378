// The code names Unity's namespace as Microsoft.Practices.Unity (Unity 2); the Unity package names it Unity.
global using Unity;

namespace Microsoft.Practices.Unity { }

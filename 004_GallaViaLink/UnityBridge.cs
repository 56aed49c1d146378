// The code names Unity's namespace as Microsoft.Practices.Unity (Unity 2); the Unity package names it Unity.
global using Unity;
global using Unity.Lifetime;

namespace Microsoft.Practices.Unity { }

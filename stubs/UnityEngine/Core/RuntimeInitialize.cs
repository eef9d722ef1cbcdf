// Stand-in for UnityEngine.RuntimeInitializeOnLoadMethodAttribute and RuntimeInitializeLoadType (Unity core): run by StandIn.Host.Boot.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has AfterAssembliesLoaded, BeforeSplashScreen and SubsystemRegistration, absent
    /// here.
    /// </summary>
    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad,
        BeforeSceneLoad,
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
        public RuntimeInitializeLoadType loadType { get; }
    }
}

// Stand-in for Unity's Unity.Burst and Unity.Jobs (compile attribute, job interface): not Unity's code, written from the game's calls.
// The game only imports these namespaces; Burst compilation and job scheduling do not exist here.
using System;

namespace Unity.Burst
{
    /// <summary>
    /// Takes no options, unlike Burst's attribute, which has settings such as CompileSynchronously.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute { }
}

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }
}

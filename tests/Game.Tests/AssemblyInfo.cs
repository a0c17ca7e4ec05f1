// The engine stand-in is one static world: tests run one after another, and they save into a folder of their own.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class TestSaves
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init() => UnityEngine.Application.persistentDataPath = System.IO.Directory.CreateTempSubdirectory("game-tests").FullName;
}

/*
 * Static spatial hash that sorts entities into XZ cells, keyed by cell index; Init must run before
 * Cells is used.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

public static class EnemyGrid
{
    public static float2 CellSize = new float2(20f, 20f);
    public static NativeParallelMultiHashMap<int2, Entity> Cells;

    public static int2 GetCellIndex(float3 position)
    {
        return new int2(
            (int)math.floor(position.x / CellSize.x),
            (int)math.floor(position.z / CellSize.y)
        );
    }

    public static void Init(int estimatedCapacity, Allocator allocator)
    {
        // Disposing first frees any map left by an earlier Init.
        if (Cells.IsCreated) Cells.Dispose();
        Cells = new NativeParallelMultiHashMap<int2, Entity>(estimatedCapacity, allocator);
    }

    public static void Dispose()
    {
        if (Cells.IsCreated) Cells.Dispose();
    }
}

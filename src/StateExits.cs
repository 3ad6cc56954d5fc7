/*
 * Exiting entities grouped as a list of entity lists, plus a reference to the enter/exit system.
 */
using GGECS;
using GGUtil;
using GGUtil.Containers;
using Unity.Collections;
using Unity.Mathematics;

namespace BRANETEC
{
    public struct StateExits
    {
        internal NativeList<UnsafeNativeList<ECSEntity>> entities;

        internal AIOnEnterExitStateSystem system;
    }
}

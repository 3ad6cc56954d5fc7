/*
 * Resolves numeric AI ids to their assets through the shared Assets registries and narrows the
 * result to the requested subtype. Machine ids are looked up in the AIObject registry and state
 * ids in the StateObjectBase registry.
 */
using GGUtil;
using UnityEngine;

namespace BRANETEC.Unity
{
    internal static class AIAssetUtil
    {
        public static FSMObject GetFSM(FSMId id)
        {
            // The TryGet result is not checked. If the id resolves to a different subtype, the as
            // cast returns null; for example, an FSMId that points at a UtilityObject gives null.
            Assets<AIObject>.TryGet(id.id, out var obj);
            
            return obj as FSMObject;
        }

        public static UtilityObject GetUtility(UtilityId id)
        {
            Assets<AIObject>.TryGet(id.id, out var obj);

            return obj as UtilityObject;
        }

        public static FSMStateObject GetFSMState(AIStateId id)
        {
            Assets<StateObjectBase>.TryGet(id.id, out var state);

            return state as FSMStateObject;
        }
        
        public static UtilityStateObject GetUtilityState(AIStateId id)
        {
            Assets<StateObjectBase>.TryGet(id.id, out var state);

            return state as UtilityStateObject;
        }

        /// <summary>
        /// Unlike the typed getters, this returns the registered state without narrowing it, so FSM
        /// and utility states both come back.
        /// </summary>
        public static StateObjectBase GetState(AIStateId id)
        {
            Assets<StateObjectBase>.TryGet(id.id, out var state);

            return state;
        }
    }
}

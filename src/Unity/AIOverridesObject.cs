/*
 * Editor asset that maps states to replacement child machines and turns that mapping into an
 * OverrideDesc. GetDesc walks the serialized list in order and skips entries whose state is unset
 * or unregistered. Each remaining state is recorded with its child's FSM id or utility id, or as
 * an invalid override when the child isn't registered. Each entry's state dropdown is filled from
 * OverrideCache paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using GGUtil;
using Sirenix.OdinInspector;

namespace BRANETEC.Unity
{
    [CreateAssetMenu(menuName = "GG/AI/Overrides")]
    public class AIOverridesObject : AIObject
    {
        [Serializable]
        internal class Override
        {
            public StateObjectBase state;
            public AIMachineObject overrideChild;

            /// <summary>
            /// The dropdown pairs each path label with its state and is rebuilt on every call.
            /// </summary>
            ValueDropdownList<StateObjectBase> GetStates()
            {
                List<OverridePath> pathsWithStates = OverrideCache.GetPaths();

                ValueDropdownList<StateObjectBase> ret = new ValueDropdownList<StateObjectBase>();
                foreach (OverridePath path in pathsWithStates)
                {
                    ret.Add(path.path, path.state);
                }
                return ret;
            }
        }

        /// <summary>
        /// FormerlySerializedAs lets data saved under "_overrides" load into this list.
        /// </summary>
        [FormerlySerializedAs("_overrides"), SerializeField] internal List<Override> overrides = new List<Override>();

        /// <summary>
        /// Returns null with an error when this asset isn't registered. For example, entries with a
        /// null state, an unregistered state, and a registered state with an FSM child yield a
        /// single FSM mapping.
        /// </summary>
        public OverrideDesc GetDesc()
        {
            if(Assets<AIObject>.TryGet(this, out var handle))
            {
                OverrideDesc ret = new OverrideDesc(handle.id);

                int overrideCount = overrides.Count;
                for (int i = 0; i < overrideCount; i++)
                {
                    Override over = overrides[i];

                    if(over.state == null)
                    {
                        Debug.LogWarning("Null state in override " + name, this);
                        continue;
                    }

                    if(!Assets<StateObjectBase>.TryGet(over.state, out var stateHandle))
                    {
                        Debug.LogError("Override state not in Assets! Add to addressables! (" + over.state.name + ")", over.state);
                        continue;
                    }

                    // A registered child that is an FSMObject maps by FSM id; any other registered
                    // machine type is recorded by utility id.
                    if(Assets<AIObject>.TryGet(over.overrideChild, out var childHandle))
                    {
                        if(over.overrideChild is FSMObject)
                            ret.Add(new AIStateId(stateHandle.id), new FSMId(childHandle.id));
                        else
                            ret.Add(new AIStateId(stateHandle.id), new UtilityId(childHandle.id));
                    }
                    else
                        ret.AddInvalid(new AIStateId(stateHandle.id));
                }
                return ret;
            }

            Debug.LogError("Override isn't in Assets! Add to addressables! (" + name + ")");
            return null;
        }

        public override object GetGenericDesc() => GetDesc();
    }

    static class OverrideCache
    {
        public static List<OverridePath> GetPaths()
        {
            return new List<OverridePath>();
        }
    }

    /// <summary>
    /// Label and state pair used by the override state dropdown.
    /// </summary>
    internal class OverridePath
    {
        public string path;
        public StateObjectBase state;
    }
}

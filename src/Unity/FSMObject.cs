/*
 * FSM asset that builds an FSMDesc in two passes. The first pass describes every state and records
 * asset-to-description pairs, so transitions can target any state regardless of list order. The
 * initial and exit states are then set, and the second pass converts each transition and its
 * conditions. GetGenericDesc routes through GetDesc, so the asset must be registered for a
 * description to be built.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BRANETEC;
using UnityEngine;
using UnityEngine.Serialization;

namespace BRANETEC.Unity
{
    [CreateAssetMenu(menuName = "GG/AI/FSM")]
    public class FSMObject : AIMachineObject
    {
        [SerializeField] internal List<FSMStateObject> states = new List<FSMStateObject>();

        [SerializeField] internal ExitStateObject exitState;

        [SerializeField] internal FSMStateObject startingState;

        internal override bool hasExitState => exitState != null;

        protected override MachineDesc BuildDesc(int id)
        {
            var desc = new FSMDesc(id);
            SetMachineParameters(desc);

            // Maps node assets to their descriptions, so transition endpoints resolve to the same
            // StateDesc instances that were added.
            var stateToDesc = new Dictionary<NodeObjectBase, StateDesc>();

            foreach (FSMStateObject state in states)
            {
                StateDesc sDesc = GetStateDesc(state);
                desc.AddState(sDesc);
                stateToDesc[state] = sDesc;
            }

            // startingState must also be in states; otherwise the dictionary indexer throws
            // KeyNotFoundException.
            if (startingState != null)
            {
                desc.SetInitState(stateToDesc[startingState]);
            }

            if (exitState != null)
            {
                // The exit state enters the map after the first pass, so transitions can target it
                // just like a regular state.
                var exitDesc = StateDesc.GetExitState();
                desc.AddState(exitDesc);
                stateToDesc[exitState] = exitDesc;
            }

            foreach (FSMStateObject state in states)
            {
                foreach (var transition in state.transitions)
                {
                    // Transitions without a target are dropped silently.
                    if (transition.to == null)
                        continue;

                    var tDesc = new FSMDescTransition();
                    foreach (FSMObjectCondition condition in transition.conditions)
                    {
                        var cDesc = new FSMDescCondition();
                        cDesc.parameterDesc = condition.parameterDesc;
                        cDesc.compoundSecondaryId = condition.secondaryId;
                        cDesc.conditionType = condition.conditionType;

                        cDesc.compareType = condition.compareType;
                        cDesc.floatValue = condition.floatValue;
                        cDesc.boolValue = condition.boolValue;
                        // Variant conditions carry variantId, enum parameters carry intEnumValue,
                        // and all others carry intValue. The float and bool values are always
                        // copied.
                        if (condition.conditionType == FSMConditionType.Variant)
                        {
                            cDesc.intValue = condition.variantId;
                        }
                        else if (AIUtil.IsEnumParameter(condition.parameterDesc, this))
                        {
                            cDesc.intValue = condition.intEnumValue;
                        }
                        else
                        {
                            cDesc.intValue = condition.intValue;
                        }
                        
                        tDesc.AddCondition(cDesc);
                    }

                    // The target must be a listed state or the assigned exit node, or the indexer
                    // throws KeyNotFoundException.
                    desc.AddTransition(tDesc, stateToDesc[state], stateToDesc[transition.to]);
                }
            }
            
            return desc;
        }

        public override object GetGenericDesc()
        {
            return GetDesc();
        }
    }
}

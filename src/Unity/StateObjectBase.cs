/*
 * Base editor state holding an optional child machine, a title, parameter sets, child machine
 * parameter sets and state components.
 */
using GGECS.Parameters;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace BRANETEC.Unity
{
    public abstract class StateObjectBase : NodeObjectBase
    {
        /// <summary>
        /// FormerlySerializedAs lets data saved under childAI load into childMachine.
        /// </summary>
        [FormerlySerializedAs("childAI"), Header("Child")]
        public AIMachineObject childMachine;

        [Header("State Info")]
        public string title = "State";

        public List<StateObjectParamSet> paramSets = new List<StateObjectParamSet>();
        public List<StateObjectChildMachineSet> childParameterSets = new List<StateObjectChildMachineSet>();

        public List<AIStateCompObjectBase> comps = new List<AIStateCompObjectBase>();
    }
}

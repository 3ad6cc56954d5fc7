/*
 * Transition asset pointing at a target node and carrying conditions. FSMObject skips any
 * transition whose target is null.
 */
using System.Collections.Generic;
using GGECS.Parameters;
using GGUtil;
using Unity.Mathematics;
using UnityEngine;

namespace BRANETEC.Unity
{
    internal class FSMTransitionObject : ScriptableObject, IAIChildObject
    {
        public FSMObject parent;
        public NodeObjectBase to;

        public List<FSMObjectCondition> conditions = new List<FSMObjectCondition>();

        /// <summary>
        /// Gives the owning FSM for IAIChildObject.
        /// </summary>
        public AIMachineObject GetAIParent()
        {
            return parent;
        }
    }
}

/*
 * Editor asset for one evaluator. BuildDesc copies its weight, converts its considerations in
 * order, and links the owning decider to the result node; an evaluator with a null result is
 * skipped.
 */
using GGUtil;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace BRANETEC.Unity
{
    class UtilityEvaluatorObject : ScriptableObject, IAIChildObject
    {
        public UtilityObject parent;

        public NodeObjectBase result;

        [Space]
        public float weight = 1;

        public List<UtilityObjectConsideration> considerations = new List<UtilityObjectConsideration>();

        [TextArea]
        public string comment;

        public AIMachineObject GetAIParent() => parent;

        private void OnAfterConsiderationGUI(int index)
        {
        }
    }
}

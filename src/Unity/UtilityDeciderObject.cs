/*
 * Editor node for a utility decider: a title plus evaluators whose results link it onward.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BRANETEC.Unity
{
    class UtilityDeciderObject : NodeObjectBase
    {
        public string title;
        public List<UtilityEvaluatorObject> evaluators = new List<UtilityEvaluatorObject>();
    }
}

/*
 * Base editor node that stores its owning machine and graph position, and reports that owner as
 * its AI parent.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace BRANETEC.Unity
{
    public abstract class NodeObjectBase : ScriptableObject, IAIChildObject
    {
        [SerializeField]
        internal AIMachineObject parent;
        [SerializeField]
        internal Vector2 position;

        public AIMachineObject GetAIParent()
        {
            return parent;
        }
    }
}

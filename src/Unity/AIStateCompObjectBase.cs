/*
 * Non-generic base that lets state assets hold components of any struct type and add them to a
 * StateDesc.
 */
using UnityEngine;

namespace BRANETEC.Unity
{
    public abstract class AIStateCompObjectBase : ScriptableObject
    {
        internal abstract bool isCompletable { get; }

        public abstract void AddCompDesc(StateDesc desc);

        public abstract IAIStateBase GetComponentBase();
    }
}

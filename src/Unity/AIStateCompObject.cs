/*
 * Generic bases for state component assets that wrap a struct component and add it to a StateDesc.
 * The plain and completable bases use different StateDesc methods. The serialized variants return
 * a field set in the inspector.
 */
using UnityEngine;

namespace BRANETEC.Unity
{
    public abstract class AIStateCompObject<T> : AIStateCompObjectBase where T : struct, IAIStateComp
    {
        /// <summary>
        /// False here marks components added through AddStateComponent; the completable base
        /// reports true.
        /// </summary>
        internal override bool isCompletable => false;

        public sealed override void AddCompDesc(StateDesc desc)
        {
            desc.AddStateComponent(GetComponent());
        }

        protected abstract T GetComponent();

        /// <summary>
        /// Returning the struct as IAIStateBase boxes it, giving callers a type-agnostic copy.
        /// </summary>
        public sealed override IAIStateBase GetComponentBase()
        {
            return GetComponent();
        }
    }
    
    public abstract class AISerializedStateCompObject<T> : AIStateCompObject<T> where T : struct, IAIStateComp
    {
        /// <summary>
        /// Returned by value, so each call hands out a copy of the serialized struct.
        /// </summary>
        [SerializeField] protected T component;

        protected override T GetComponent()
        {
            return component;
        }
    }
    
    public abstract class AICompletableStateCompObject<T> : AIStateCompObjectBase where T : struct, IAICompletableStateComp
    {
        internal override bool isCompletable => true;

        public sealed override void AddCompDesc(StateDesc desc)
        {
            desc.AddCompletableStateComponent(GetComponent());
        }

        protected abstract T GetComponent();

        public sealed override IAIStateBase GetComponentBase()
        {
            return GetComponent();
        }
    }
    
    
    public abstract class AISerializedCompletableStateCompObject<T> : AICompletableStateCompObject<T> where T : struct, IAICompletableStateComp
    {
        [SerializeField] internal T component;
        
        /// <summary>
        /// Sealed, so subclasses of the serialized completable variant cannot replace the field as
        /// the source; the plain serialized variant leaves this open.
        /// </summary>
        protected sealed override T GetComponent()
        {
            return component;
        }
    }
}

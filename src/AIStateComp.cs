/*
 * Marker interfaces for state components, plus wrappers that turn a stored component into
 * ComponentData when a state runs. Completable components first get an AICompleteFor stamped on
 * them. It names the running state and gives a one-bit mask from the component's index, which
 * AIControllerComp.SetCompleted later ORs into the machine's completion mask.
 */
using Unity.Collections;
using System;
using GGECS;

namespace BRANETEC
{
    /// <summary>
    /// These need to be structs or byte array comps copyable for Burst to be able to copy into the Tuple of the System' state comp lookups.
    /// </summary>
    public interface IAIStateComp : IAIStateBase { }
    public interface IAIStateBase : IECSComponent { }
    public interface IAICompletableStateComp : IAIStateComp, IECSComponent
    {
        /// <summary>
        /// Needs a setter so that the completable wrapper can stamp the state and bit before the
        /// component data is created.
        /// </summary>
        public AICompleteFor completeFor { set; get; }
    }

    /// <summary>
    /// This is systems use only. IAICompletableStateComp can never intentionally use this.
    /// </summary>
    public struct AICompleteFor: IECSComponent
    {
        public AIStateId id;
        public int       mask;
    }

    internal abstract class AIStateCompWrapper
    {
        internal abstract bool isCompletable { get; }

        internal abstract ComponentData CreateStateCompData(AIStateId runningFor, int index, Allocator allocator);
    }

    internal class AIStateCompWrapper<T> : AIStateCompWrapper where T : struct, IAIStateComp
    {
        #region Fields

        public T comp;

        #endregion

        #region Properties

        internal override bool isCompletable => false;

        #endregion

        public AIStateCompWrapper(T comp)
        {
            this.comp          = comp;
        }

        internal override ComponentData CreateStateCompData(AIStateId runningFor, int index, Allocator allocator)
        {
            return ComponentData.Create(comp, allocator);
        }
    }

    internal class AICompletableStateCompWrapper<T> : AIStateCompWrapper where T : struct, IAICompletableStateComp
    {
        #region Fields

        public T comp;

        #endregion

        #region Properties

        internal override bool isCompletable => true;

        #endregion

        public AICompletableStateCompWrapper(T comp)
        {
            this.comp          = comp;
        }

        /// <summary>
        /// The bit is 1 shifted left by index, so index 2 gives mask 4. The stamp is written into
        /// the stored comp field, so each call overwrites the previous stamp before the value is
        /// passed to ComponentData.Create.
        /// </summary>
        internal override ComponentData CreateStateCompData(AIStateId runningFor, int index, Allocator allocator)
        {
            AICompleteFor finished = default;
            finished.id       = runningFor;
            finished.mask     = (1 << index);
            comp.completeFor = finished;
            return ComponentData.Create(comp, allocator);
        }
    }
}

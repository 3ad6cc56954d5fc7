/*
 * Describes a finite state machine as managed objects: states, an initial state, and transitions
 * that hold conditions on parameters. AddState makes the first added state the initial one unless
 * SetInitState changes it, and marks the machine completable once an exit state is added. Each
 * transition is stored on its source state and points to its target.
 */
using System.Collections.Generic;
using GGECS.Parameters;

namespace BRANETEC
{
    /// <summary>
    /// Complete description of the FSM. This is used to convert the configuration into native types.
    /// </summary>
    public class FSMDesc : MachineDesc
    {
        #region Fields

        internal FSMId                      id;
        internal StateDesc                  initState;
        internal bool                       hasExitState;

        #endregion

        #region Properties

        /// <summary>
        /// Only AddState sets hasExitState, so an exit state reached only through SetInitState or a
        /// transition does not make the machine completable.
        /// </summary>
        internal override bool isCompletable => hasExitState;

        #endregion

        internal List<StateDesc> states = new List<StateDesc>();

        public FSMDesc(int id)
        {
            this.id = new FSMId(id);
        }

        public void AddState(StateDesc state)
        {
            states.Add(state);

            // If we don't have an initial state set, set to the first one we add.
            if (initState == null)
                initState = state;

            if (state.isExitState)
                hasExitState = true;
        }

        public void SetInitState(StateDesc state)
        {
            initState = state;
        }

        /// <summary>
        /// The transition object is modified and stored by reference, so adding the same instance
        /// twice retargets both entries to the last toState.
        /// </summary>
        public void AddTransition(FSMDescTransition transition, StateDesc fromState, StateDesc toState)
        {
            transition.toState = toState;
            fromState.transitions.Add(transition);
        }
    }

    public class FSMDescTransition
    {
        #region Fields

        internal StateDesc toState;

        #endregion

        public void AddCondition(FSMDescCondition condition) { conditions.Add(condition); }

        public List<FSMDescCondition> conditions = new List<FSMDescCondition>();
    }

    /// <summary>
    /// One condition holds fields for float, int and bool values, and each setter writes only its
    /// own field.
    /// </summary>
    public class FSMDescCondition
    {
        public ParameterDesc        parameterDesc       = new ParameterDesc();
        public FSMConditionType     conditionType;
        public int                  compoundSecondaryId = 0;
        public ECSCompareType       compareType;
        public float                floatValue          = 0.0f;
        public int                  intValue            = 0;
        public bool                 boolValue           = false;

        public void SetFloat(float value)
        {
            this.floatValue = value;
        }

        public void SetInt(int value)
        {
            this.intValue = value;
        }

        public void SetBool(bool value)
        {
            this.boolValue = value;
        }
    }
}

/*
 * Describes a utility machine as a tree of deciders, each holding weighted evaluators that lead
 * either to a state or to another decider, with a default state per decider. Evaluators score
 * through considerations. Each consideration type converts its settings into a
 * UtilityConsideration through CreateConsideration, packing its scores and ranges into the shared
 * data, value1, value2, missingScore and curve slots. Parameter considerations resolve their
 * parameter either by database name or by machine slot index. The first decider added becomes the
 * initial one unless SetInitDecider replaces it, and adding an exit state marks the machine
 * completable.
 */
using System.Collections.Generic;
using GGECS.Parameters;
using GGECS.Unity;
using UnityEngine;

namespace BRANETEC
{
    public class UtilityDesc : MachineDesc
    {
        #region Fields

        internal UtilityId                  id;
        internal UtilityDescDecider         initDecider;
        internal bool                       hasExitState;

        #endregion

        #region Properties

        /// <summary>
        /// True only after AddState has been given an exit state; the default states of deciders
        /// and the results of evaluators do not count.
        /// </summary>
        internal override bool isCompletable => hasExitState;

        #endregion

        internal List<UtilityDescDecider>   deciders = new List<UtilityDescDecider>();
        /// <summary>
        /// States are listed separately from the decider tree; AddEvaluator and SetDefaultState
        /// only link to states and do not add them here.
        /// </summary>
        internal List<StateDesc>            states   = new List<StateDesc>();

        public UtilityDesc(int id)
        {
            this.id = new UtilityId(id);
        }

        public void AddDecider(UtilityDescDecider decider)
        {
            deciders.Add(decider);

            // If we don't have an initial decider set, set to the first one we add.
            if (initDecider == null)
                initDecider = decider;
        }

        /// <summary>
        /// Leaves the initial decider unchanged; it only records the state and notes whether it is
        /// an exit state.
        /// </summary>
        public void AddState(StateDesc state)
        {
            states.Add(state);

            if (state.isExitState)
                hasExitState = true;
        }

        public void SetInitDecider(UtilityDescDecider decider)
        {
            initDecider = decider;
        }

        /// <summary>
        /// Points the evaluator at a final state and clears its decider link, so exactly one of the
        /// two targets is set on the stored evaluator.
        /// </summary>
        public void AddEvaluator(UtilityDescEvaluator evaluator, UtilityDescDecider fromDecider, StateDesc result)
        {
            evaluator.stateResult = result;
            evaluator.decider     = null;
            fromDecider.evaluators.Add(evaluator);
        }

        /// <summary>
        /// Points the evaluator at a nested decider and clears its state result. The evaluator is
        /// stored by reference, so reusing one instance under two deciders makes them share its
        /// target.
        /// </summary>
        public void AddEvaluator(UtilityDescEvaluator evaluator, UtilityDescDecider fromDecider, UtilityDescDecider decider)
        {
            evaluator.decider     = decider;
            evaluator.stateResult = null;
            fromDecider.evaluators.Add(evaluator);
        }

        /// <summary>
        /// Sets the decider's default state; a later call replaces it.
        /// </summary>
        public void SetDefaultState(UtilityDescDecider decider, StateDesc state)
        {
            decider.defaultState = state;
        }
    }

    /// <summary>
    /// A decider keeps its evaluators in insertion order, together with one default state.
    /// </summary>
    public class UtilityDescDecider
    {
        #region Fields

        internal StateDesc defaultState;
        internal List<UtilityDescEvaluator> evaluators = new List<UtilityDescEvaluator>();

        #endregion
    }

    public class UtilityDescEvaluator
    {
        #region Fields

        /// <summary>
        /// After AddEvaluator at most one of decider and stateResult is non-null; on a fresh
        /// evaluator both are null.
        /// </summary>
        internal UtilityDescDecider decider;
        internal StateDesc stateResult;

        #endregion

        #region Properties

        public void AddConsideration(UtilityDescConsideration consideration) { considerations.Add(consideration); }

        #endregion

        internal List<UtilityDescConsideration> considerations = new List<UtilityDescConsideration>();
        public float weight = 1.0f;
    }

    /// <summary>
    /// Each subclass fills a fresh UtilityConsideration from its public fields, setting the type
    /// and only the slots that type uses.
    /// </summary>
    public abstract class UtilityDescConsideration
    {
        internal abstract UtilityConsideration CreateConsideration();
    }

    /// <summary>
    /// Base for considerations that read a parameter; it shares the parameter reference, the
    /// compound secondary id and the evaluation type.
    /// </summary>
    public abstract class UtilityDescParameterConsideration : UtilityDescConsideration
    {
        public ParameterDesc                parameterDesc       = new ParameterDesc();
        public int                          compoundSecondaryId = 0;
        public UtilityConsiderationEvaluationType evaluationType;

        /// <summary>
        /// Database parameters are looked up by name, and an unknown name yields
        /// AIParameterId.invalid rather than an error. Machine parameters use machineIndex cast to
        /// ushort, so slot 3 becomes machine parameter 3.
        /// </summary>
        private protected AIParameterId GetAIParameterId()
        {
            var paramId = new ECSParameterId();

            if (parameterDesc.isDatabaseParameter)
            {
                if (ECSParameterIdDatabase.TryGetParameterId(parameterDesc.parameterName, out paramId))
                {
                    return AIParameterId.CreateDatabaseAIParameterId(paramId);
                }
                return AIParameterId.invalid;
            }
            else
            {
                return AIParameterId.CreateMachineAIParameterId((ushort)parameterDesc.machineIndex);
            }
        }

        /// <summary>
        /// An explicit key type always wins. With None, a database parameter that exists takes its
        /// key type from the database; otherwise None is returned unchanged.
        /// </summary>
        private protected ECSParameterKeyType GetParameterKeyType()
        {
            // Default to computed types for database id.
            if (parameterDesc.parameterKeyType == ECSParameterKeyType.None &&
                parameterDesc.isDatabaseParameter && ECSParameterIdDatabase.DoesParameterExist(parameterDesc.parameterName))
            {
                return ECSParameterIdDatabase.GetParameterKeyType(parameterDesc.parameterName);
            }

            return parameterDesc.parameterKeyType;
        }
    }

    /// <summary>
    /// data holds value, value1 holds doesNotEqualsScore and value2 holds equalsScore, along with
    /// missingScore and the chosen evaluationType.
    /// </summary>
    public class UtilityDescIntEqualityConsideration : UtilityDescParameterConsideration
    {
        public int   value;
        public float missingScore;
        public float doesNotEqualsScore;
        public float equalsScore;

        internal override UtilityConsideration CreateConsideration()
        {
            UtilityConsideration considerations = new UtilityConsideration();

            considerations.type                 = UtilityConsiderationType.Parameter;
            considerations.aiParamId            = GetAIParameterId();
            considerations.compoundSecondaryId  = compoundSecondaryId;
            considerations.paramKeyType         = GetParameterKeyType();
            considerations.evaluationType       = evaluationType;
            considerations.data                 = value;
            considerations.missingScore         = missingScore;
            considerations.value1               = doesNotEqualsScore;
            considerations.value2               = equalsScore;

            return considerations;
        }
    }

    /// <summary>
    /// The int range for the curve is carried as floats in value1 and value2, so minValue 0 and
    /// maxValue 10 become 0f and 10f; the AnimationCurve is converted into a Curve.
    /// </summary>
    public class UtilityDescIntCurveConsideration : UtilityDescParameterConsideration
    {
        public float missingScore;
        public int   minValue;
        public int   maxValue;
        public AnimationCurve curve;

        internal override UtilityConsideration CreateConsideration()
        {
            UtilityConsideration considerations = new UtilityConsideration();

            considerations.type                 = UtilityConsiderationType.Parameter;
            considerations.aiParamId            = GetAIParameterId();
            considerations.compoundSecondaryId  = compoundSecondaryId;
            considerations.paramKeyType         = GetParameterKeyType();
            considerations.evaluationType       = evaluationType;
            considerations.missingScore         = missingScore;
            considerations.value1               = minValue;
            considerations.value2               = maxValue;
            considerations.curve                = new Curve(curve);

            return considerations;
        }
    }

    public class UtilityDescFloatConsideration : UtilityDescParameterConsideration
    {
        public float missingScore;
        public float minValue;
        public float maxValue;
        public AnimationCurve curve;

        internal override UtilityConsideration CreateConsideration()
        {
            UtilityConsideration considerations = new UtilityConsideration();

            considerations.type                 = UtilityConsiderationType.Parameter;
            considerations.aiParamId            = GetAIParameterId();
            considerations.compoundSecondaryId  = compoundSecondaryId;
            considerations.paramKeyType         = GetParameterKeyType();
            // The float consideration always uses Curve evaluation, whatever evaluationType is set
            // to.
            considerations.evaluationType       = UtilityConsiderationEvaluationType.Curve;
            considerations.missingScore         = missingScore;
            considerations.value1               = minValue;
            considerations.value2               = maxValue;
            considerations.curve                = new Curve(curve);

            return considerations;
        }
    }

    /// <summary>
    /// value1 holds falseScore and value2 holds trueScore; no data or curve is set.
    /// </summary>
    public class UtilityDescBoolConsideration : UtilityDescParameterConsideration
    {
        public float missingScore;
        public float falseScore;
        public float trueScore;
        internal override UtilityConsideration CreateConsideration()
        {
            UtilityConsideration considerations = new UtilityConsideration();

            considerations.type                 = UtilityConsiderationType.Parameter;
            considerations.aiParamId            = GetAIParameterId();
            considerations.compoundSecondaryId  = compoundSecondaryId;
            considerations.paramKeyType         = GetParameterKeyType();
            considerations.missingScore         = missingScore;
            considerations.value1               = falseScore;
            considerations.value2               = trueScore;

            return considerations;
        }
    }

    /// <summary>
    /// Only value2 is filled, with maxDuration; value1 keeps its default, and the curve is
    /// converted as for the other curve types.
    /// </summary>
    public class UtilityDescFrameConsideration : UtilityDescParameterConsideration
    {
        public float missingScore;
        public float maxDuration;
        public AnimationCurve curve;

        internal override UtilityConsideration CreateConsideration()
        {
            UtilityConsideration considerations = new UtilityConsideration();

            considerations.type                 = UtilityConsiderationType.Parameter;
            considerations.aiParamId            = GetAIParameterId();
            considerations.compoundSecondaryId  = compoundSecondaryId;
            considerations.paramKeyType         = GetParameterKeyType();
            considerations.missingScore         = missingScore;
            considerations.value2               = maxDuration;
            considerations.curve                = new Curve(curve);

            return considerations;
        }
    }

    /// <summary>
    /// Trigger considerations carry no missing score; value1 and value2 hold the not-triggered and
    /// triggered scores.
    /// </summary>
    public class UtilityDescTriggerConsideration : UtilityDescParameterConsideration
    {
        public float notTriggeredScore;
        public float triggeredScore;

        internal override UtilityConsideration CreateConsideration()
        {
            UtilityConsideration considerations = new UtilityConsideration();

            considerations.type                 = UtilityConsiderationType.Parameter;
            considerations.aiParamId            = GetAIParameterId();
            considerations.compoundSecondaryId  = compoundSecondaryId;
            considerations.paramKeyType         = GetParameterKeyType();
            considerations.value1               = notTriggeredScore;
            considerations.value2               = triggeredScore;

            return considerations;
        }
    }

    /// <summary>
    /// Targets one state of the machine: data stores the state's numeric id, so state must be set
    /// before CreateConsideration or the access throws NullReferenceException.
    /// </summary>
    public class UtilityDescCompleteConsideration : UtilityDescConsideration
    {
        public StateDesc state;
        public float notCurrentStateScore;
        public float stateNotCompleteScore;
        public float stateCompleteScore;

        internal override UtilityConsideration CreateConsideration()
        {
            UtilityConsideration considerations = new UtilityConsideration();

            considerations.type         = UtilityConsiderationType.Complete;
            considerations.data         = state.id.id;
            // missingScore takes notCurrentStateScore, while value1 and value2 take the
            // not-complete and complete scores.
            considerations.missingScore = notCurrentStateScore;
            considerations.value1       = stateNotCompleteScore;
            considerations.value2       = stateCompleteScore;

            return considerations;
        }
    }

    /// <summary>
    /// Only the range is stored, in value1 and value2; no parameter or curve is involved.
    /// </summary>
    public class UtilityDescRandomConsideration : UtilityDescConsideration
    {
        public float minValue;
        public float maxValue;

        internal override UtilityConsideration CreateConsideration()
        {
            UtilityConsideration considerations = new UtilityConsideration();

            considerations.type   = UtilityConsiderationType.Random;
            considerations.value1 = minValue;
            considerations.value2 = maxValue;

            return considerations;
        }
    }

    /// <summary>
    /// As with the complete consideration, data is the target state's numeric id and missingScore
    /// is its not-current score; value2 holds maxDuration and value1 keeps its default.
    /// </summary>
    public class UtilityDescDurationConsideration : UtilityDescConsideration
    {
        public StateDesc state;
        public float notCurrentStateScore;
        public float maxDuration;
        public AnimationCurve curve;

        internal override UtilityConsideration CreateConsideration()
        {
            UtilityConsideration considerations = new UtilityConsideration();

            considerations.type         = UtilityConsiderationType.Duration;
            considerations.data         = state.id.id;
            considerations.missingScore = notCurrentStateScore;
            considerations.value2       = maxDuration;
            considerations.curve        = new Curve(curve);

            return considerations;
        }
    }

    /// <summary>
    /// Compares against value, stored in data, with no parameter reference; value1 and value2 hold
    /// the unequal and equal scores.
    /// </summary>
    public class UtilityDescVariantConsideration : UtilityDescConsideration
    {
        public int value;
        public float doesNotEqualsScore;
        public float equalsScore;

        internal override UtilityConsideration CreateConsideration()
        {
            UtilityConsideration considerations = new UtilityConsideration();

            considerations.type   = UtilityConsiderationType.Variant;
            considerations.data   = value;
            considerations.value1 = doesNotEqualsScore;
            considerations.value2 = equalsScore;

            return considerations;
        }
    }
}

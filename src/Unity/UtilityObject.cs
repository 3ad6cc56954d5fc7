/*
 * Turns a utility machine's editor assets into a UtilityDesc and holds the per-consideration
 * settings that step reads. BuildDesc makes three passes that share two lookup tables. It first
 * builds a description for every decider, then for every state and the optional exit state, and
 * only then walks each decider's evaluators, because an evaluator's result and its Complete and
 * Duration considerations may name any decider or state. UtilityObjectConsideration keeps one flat
 * set of fields: its Show predicates pick which fields the inspector offers for the chosen type
 * and parameter, and BuildDesc reads those same fields by type when mapping them onto concrete
 * consideration descriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using GGUtil;
using GGECS.Parameters;
using Sirenix.OdinInspector;

namespace BRANETEC.Unity
{
    /// <summary>
    /// Machine asset made of deciders that evaluators link to other deciders, to utility states or
    /// to an optional exit state, starting from startingDecider.
    /// </summary>
    [CreateAssetMenu(menuName = "GG/AI/Utility")]
    public class UtilityObject : AIMachineObject
    {

        /// <summary>
        /// Must also appear in deciders, because BuildDesc resolves it through the decider table; a
        /// decider outside the list throws KeyNotFoundException there, and null throws
        /// ArgumentNullException.
        /// </summary>
        [SerializeField] internal UtilityDeciderObject startingDecider;
        /// <summary>
        /// Optional; when set, BuildDesc registers a generic exit state description under this
        /// object so that evaluators whose result is this object resolve.
        /// </summary>
        [SerializeField] internal ExitStateObject exitState;
        internal override bool hasExitState => exitState != null;

        /// <summary>
        /// Every decider and state that an evaluator, a consideration or startingDecider refers to
        /// must be listed in these lists, since BuildDesc only resolves objects it has registered
        /// from them.
        /// </summary>
        [SerializeField] internal List<UtilityDeciderObject> deciders = new List<UtilityDeciderObject>();
        [SerializeField] internal List<UtilityStateObject> states = new List<UtilityStateObject>();

        /// <summary>
        /// Logs an error and returns null when this asset isn't registered in
        /// Assets&lt;AIObject&gt;; otherwise the UtilityDesc takes its id from that registration
        /// handle and the passes below fill it.
        /// </summary>
        protected override MachineDesc BuildDesc(int id)
        {
            if(Assets<AIObject>.TryGet(this, out var handle))
            {
                UtilityDesc ret = new UtilityDesc(handle.id);

                SetMachineParameters(ret);

                // Editor objects mapped to the descriptions built for them. States are keyed by
                // NodeObjectBase so that utility states and the exit state share one table;
                // assigning through the indexer means a repeated entry keeps its last description.
                Dictionary<UtilityDeciderObject, UtilityDescDecider> knownDeciders = new Dictionary<UtilityDeciderObject, UtilityDescDecider>();
                Dictionary<NodeObjectBase, StateDesc> knownStates = new Dictionary<NodeObjectBase, StateDesc>();

                // First pass: every decider is created and added before any evaluator is read, so
                // an evaluator can target a decider listed after its own.
                foreach (UtilityDeciderObject deciderObject in deciders)
                {
                    UtilityDescDecider desc = new UtilityDescDecider();
                    ret.AddDecider(desc);
                    knownDeciders[deciderObject] = desc;
                }
                // The initial decider is looked up only once the table holds all deciders.
                ret.SetInitDecider(knownDeciders[startingDecider]);

                // Second pass: each utility state gets its description and sticky score before any
                // evaluator is processed, because Complete and Duration considerations and
                // evaluator results look states up by object.
                foreach (UtilityStateObject stateObj in states)
                {
                    StateDesc stateDesc = GetStateDesc(stateObj);

                    stateDesc.stickyScore = stateObj.stickyScore;
                    ret.AddState(stateDesc);
                    knownStates[stateObj] = stateDesc;
                }

                // The exit state goes into the same table, so an evaluator whose result is this
                // ExitStateObject resolves; any other ExitStateObject is absent from the table and
                // its lookup throws.
                if(exitState != null)
                {
                    StateDesc desc = StateDesc.GetExitState();
                    ret.AddState(desc);
                    knownStates[exitState] = desc;
                }

                // Third pass: each decider's connected evaluators become descriptions that link
                // that decider to their result, with the weight copied and the considerations
                // mapped one by one.
                foreach (UtilityDeciderObject deciderObject in deciders)
                {
                    foreach (UtilityEvaluatorObject evalObject in deciderObject.evaluators)
                    {
                        // An unconnected evaluator is dropped with a warning before any of its
                        // considerations are built.
                        if(evalObject.result == null)
                        {
                            Debug.LogWarning("Unconnected evaluator detected! Ignoring! (in Utility AI: [" + name + "])", this);
                            continue;
                        }

                        UtilityDescEvaluator eval = new UtilityDescEvaluator();
                        eval.weight = evalObject.weight;

                        // Each consideration maps by type onto a concrete description. con is null
                        // only for a Parameter consideration whose parameter doesn't exist; that
                        // consideration is left out while the rest of the evaluator is kept.
                        foreach (UtilityObjectConsideration cObject in evalObject.considerations)
                        {
                            UtilityDescConsideration con;
                            switch (cObject.type)
                            {
                                case UtilityConsiderationType.Parameter:
                                    // A missing parameter drops only this consideration, with a
                                    // warning, instead of failing the whole machine.
                                    if (AIUtil.DoesParameterExist(cObject.parameterDesc))
                                    {
                                        // Frame parameters are handled before the value-type
                                        // switch, so any frame parameter becomes a frame
                                        // consideration carrying maxDuration, missingScore and the
                                        // curve.
                                        if (AIUtil.GetAIParameterType(cObject.parameterDesc, this) == AIParameterType.Frame)
                                            con = new UtilityDescFrameConsideration() { parameterDesc = cObject.parameterDesc, maxDuration = cObject.maxDuration, missingScore = cObject.missingScore, curve = cObject.curve };
                                        else
                                        {
                                            // Other parameters are split by value type; a type
                                            // with no case throws InvalidEnumArgumentException,
                                            // which propagates out of BuildDesc.
                                            switch (AIUtil.GetParameterType(cObject.parameterDesc, this))
                                            {
                                                case ECSParameterValueType.Trigger:
                                                    // Triggers take score1 as the not-triggered score
                                                    // and score2 as the triggered score, as the
                                                    // inspector labels them.
                                                    con = new UtilityDescTriggerConsideration() { parameterDesc = cObject.parameterDesc, compoundSecondaryId = cObject.secondaryId, notTriggeredScore = cObject.score1, triggeredScore = cObject.score2 };
                                                    break;
                                                // Float parameters carry the minFloat to maxFloat
                                                // range, the curve, missingScore and the secondary
                                                // id.
                                                case ECSParameterValueType.Float:
                                                    con = new UtilityDescFloatConsideration() { parameterDesc = cObject.parameterDesc, compoundSecondaryId = cObject.secondaryId, minValue = cObject.minFloat, maxValue = cObject.maxFloat, missingScore = cObject.missingScore, curve = cObject.curve };
                                                    break;
                                                // Bool maps score1 to the false score and score2 to
                                                // the true score; with score1 0.2 and score2 0.9 the
                                                // description gets falseScore 0.2 and trueScore 0.9.
                                                case ECSParameterValueType.Bool:
                                                    con = new UtilityDescBoolConsideration() { parameterDesc = cObject.parameterDesc, compoundSecondaryId = cObject.secondaryId, falseScore = cObject.score1, trueScore = cObject.score2, missingScore = cObject.missingScore };
                                                    break;
                                                case ECSParameterValueType.Int:
                                                    // Int parameters split on evaluationType: Equality
                                                    // compares against one value with two fixed scores,
                                                    // while Curve carries the minInt to maxInt range and
                                                    // the curve.
                                                    if (cObject.evaluationType == UtilityConsiderationEvaluationType.Equality)
                                                    {
                                                        UtilityDescIntEqualityConsideration intCon = new UtilityDescIntEqualityConsideration();
                                                        intCon.parameterDesc = cObject.parameterDesc;
                                                        intCon.compoundSecondaryId = cObject.secondaryId;
                                                        intCon.evaluationType = cObject.evaluationType;
                                                        // score1 is the score for a mismatch and score2 the
                                                        // score for a match, as with Variant below.
                                                        intCon.doesNotEqualsScore = cObject.score1;
                                                        intCon.equalsScore = cObject.score2;
                                                        // Enum-backed ints compare against intEnumCompare
                                                        // and plain ints against intCompare; with
                                                        // intEnumCompare 3 and intCompare 7, an enum
                                                        // parameter gets value 3 and a plain one gets 7.
                                                        if(AIUtil.IsEnumParameter(cObject.parameterDesc, this))
                                                            intCon.value = cObject.intEnumCompare;
                                                        else
                                                            intCon.value = cObject.intCompare;
                                                        intCon.missingScore = cObject.missingScore;
                                                        con = intCon;
                                                    }
                                                    else
                                                        con = new UtilityDescIntCurveConsideration() { parameterDesc = cObject.parameterDesc, compoundSecondaryId = cObject.secondaryId, evaluationType = cObject.evaluationType, minValue = cObject.minInt, maxValue = cObject.maxInt, missingScore = cObject.missingScore, curve = cObject.curve };
                                                    break;
                                                default:
                                                    throw new InvalidEnumArgumentException();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The null-conditional keeps the warning itself from
                                        // throwing when parameterDesc is null.
                                        Debug.LogWarning("Parameter " + cObject.parameterDesc?.parameterName + " does not exist! Ignoring for consideration! (in Utility AI: [" + name + "])", this);
                                        con = null;
                                    }
                                    break;
                                // Complete looks its target up in the state table, so targetState
                                // must be one of states; missingScore fills notCurrentStateScore,
                                // score1 the not-complete score and score2 the complete score.
                                case UtilityConsiderationType.Complete:
                                    con = new UtilityDescCompleteConsideration() { state = knownStates[cObject.targetState], stateNotCompleteScore = cObject.score1, stateCompleteScore = cObject.score2, notCurrentStateScore = cObject.missingScore };
                                    break;
                                // Duration uses the same state lookup and the same missingScore
                                // mapping, and adds the curve and maxDuration.
                                case UtilityConsiderationType.Duration:
                                    con = new UtilityDescDurationConsideration() { curve = cObject.curve, state = knownStates[cObject.targetState], maxDuration = cObject.maxDuration, notCurrentStateScore = cObject.missingScore };
                                    break;
                                // Random takes score1 as its minimum and score2 as its maximum,
                                // and reads no parameter or state.
                                case UtilityConsiderationType.Random:
                                    con = new UtilityDescRandomConsideration() { minValue = cObject.score1, maxValue = cObject.score2 };
                                    break;
                                // Variant compares against variantId, scoring score1 on a mismatch
                                // and score2 on a match.
                                case UtilityConsiderationType.Variant:
                                    con = new UtilityDescVariantConsideration() { value = cObject.variantId, doesNotEqualsScore = cObject.score1, equalsScore = cObject.score2 };
                                    break;
                                // A consideration type with no case throws
                                // InvalidEnumArgumentException, like the value-type switch above.
                                default:
                                    throw new InvalidEnumArgumentException();
                            }
                            if (con != null)
                                eval.AddConsideration(con);
                        }

                        // The result's runtime type picks the link target: another decider, a
                        // utility state or the exit state. Each target must have been registered
                        // in the earlier passes, or its lookup throws. Any other node type logs a
                        // warning, and the evaluator, considerations included, is not added.
                        if(evalObject.result is UtilityDeciderObject decObj)
                            ret.AddEvaluator(eval, knownDeciders[deciderObject], knownDeciders[decObj]);
                        else if(evalObject.result is UtilityStateObject stateObj)
                            ret.AddEvaluator(eval, knownDeciders[deciderObject], knownStates[stateObj]);
                        else if (evalObject.result is ExitStateObject stateObj2)
                            ret.AddEvaluator(eval, knownDeciders[deciderObject], knownStates[stateObj2]);
                        else
                            Debug.LogWarning("Null result for evaluator " + evalObject.name + " in "+name, this);
                    }
                }
                return ret;
            }

            Debug.LogError("Utility Machine missing from Assets! Add to addressables! ("+name+")", this);
            return null;
        }

        /// <summary>
        /// AIAddFromAssetsSystem calls this on each asset and dispatches on the type of the
        /// returned object.
        /// </summary>
        public override object GetGenericDesc() => GetDesc();
    }

    /// <summary>
    /// Inspector data for one evaluator consideration, whose fields change meaning with type.
    /// score1 and score2 form a two-sided pair: false/true, mismatch/match, not complete/complete,
    /// or random min/max. missingScore also serves as the not-current-state score for Complete and
    /// Duration, and maxDuration serves both Duration and frame parameters. Each Show predicate
    /// gates a field on the type and parameter that BuildDesc reads it for.
    /// </summary>
    [Serializable]
    class UtilityObjectConsideration
    {
        public UtilityConsiderationType type;

        /// <summary>
        /// Picked from AIUtil's dropdown entries and read only for Parameter considerations.
        /// </summary>
        [ValueDropdown(nameof(GetParameterNames)), ShowIf(nameof(ShowParameter))]
        public ParameterDesc parameterDesc = new ParameterDesc();

        /// <summary>
        /// Needed only when the parameter's key type uses a secondary id alone; the validator then
        /// rejects values below 1.
        /// </summary>
        [DatabaseString("compoundSecondaryId"), ShowIf(nameof(ShowSecondaryId)), ValidateInput(nameof(ValidateSecondaryId), "Secondary Id must be defined")]
        public int secondaryId;
        /// <summary>
        /// Required for Variant considerations, where it must be at least 1 and BuildDesc compares
        /// against it.
        /// </summary>
        [DatabaseString("variantId"), ShowIf(nameof(ShowVariantId)), ValidateInput(nameof(ValidateVariantId), "Variant Id must be defined")]
        public int variantId;

        /// <summary>
        /// Must be one of the owning machine's states, since BuildDesc looks Complete and Duration
        /// targets up in its state table.
        /// </summary>
        [ShowIf(nameof(ShowTargetState))]
        public UtilityStateObject targetState;

        /// <summary>
        /// Chooses equality or curve scoring for plain Int parameters; the inspector hides it for
        /// enum-backed ints.
        /// </summary>
        [ShowIf(nameof(ShowEvaluationType))]
        public UtilityConsiderationEvaluationType evaluationType;
        /// <summary>
        /// intCompare is the equality value for plain ints and intEnumCompare the one for
        /// enum-backed ints; BuildDesc picks between them by the parameter's enum flag.
        /// </summary>
        [ShowIf(nameof(ShowIntCompare))]
        public int intCompare;
        [ShowIf(nameof(ShowIntEnumCompare))]
        public int intEnumCompare;

        /// <summary>
        /// Range for an Int parameter in Curve mode, copied into minValue and maxValue.
        /// </summary>
        [ShowIf(nameof(ShowMinMaxInt))]
        public int minInt;
        [ShowIf(nameof(ShowMinMaxInt))]
        public int maxInt;

        [ShowIf(nameof(ShowMinMaxFloat))]
        public float minFloat;
        [ShowIf(nameof(ShowMinMaxFloat))]
        public float maxFloat;

        /// <summary>
        /// Defaults to a straight line from (0, 0) to (1, 1).
        /// </summary>
        [ShowIf(nameof(ShowCurve))]
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
        /// <summary>
        /// Used by Duration considerations and frame-parameter considerations, both of which also
        /// take the curve.
        /// </summary>
        [ShowIf(nameof(ShowDurationFields))]
        public float maxDuration;
        [ShowIf(nameof(ShowScore))]
        public float score1;
        [ShowIf(nameof(ShowScore))]
        public float score2;
        [ShowIf(nameof(ShowMissingScore)), LabelText(nameof(GetMissingScoreLabel))]
        public float missingScore;

        private bool ShowParameter()
        {
            return type == UtilityConsiderationType.Parameter;
        }
        private bool ShowTargetState()
        {
            return type == UtilityConsiderationType.Complete || type == UtilityConsiderationType.Duration;
        }

        private ValueDropdownList<ParameterDesc> GetParameterNames()
        {
            return AIUtil.GetValueDropDownEntries();
        }
        private bool ValidateParameter(ParameterDesc desc)
        {
            return AIUtil.DoesParameterExist(desc);
        }

        /// <summary>
        /// True only for an existing parameter keyed by a component or shared-component secondary
        /// id alone.
        /// </summary>
        private bool ShowSecondaryId()
        {
            return AIUtil.DoesParameterExist(parameterDesc) && (parameterDesc.parameterKeyType == ECSParameterKeyType.ComponentSecondaryIdOnly || parameterDesc.parameterKeyType == ECSParameterKeyType.SharedComponentSecondaryIdOnly);
        }
        /// <summary>
        /// Passes whenever the field is hidden; when it is shown, 0 and negative values fail and 1
        /// passes.
        /// </summary>
        private bool ValidateSecondaryId(int check)
        {
            return !ShowSecondaryId() || !(check < 1);
        }

        private bool ShowVariantId()
        {
            return type == UtilityConsiderationType.Variant;
        }
        /// <summary>
        /// Same rule as the secondary id, checked only for Variant, where values below 1 fail.
        /// </summary>
        private bool ValidateVariantId(int check)
        {
            return !ShowVariantId() || !(check < 1);
        }

        /// <summary>
        /// The evaluation type applies only to an existing non-frame, non-enum Int parameter.
        /// </summary>
        private bool ShowEvaluationType()
        {
            return type == UtilityConsiderationType.Parameter && AIUtil.DoesParameterExist(parameterDesc) && AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Parameter && AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Int && !AIUtil.IsEnumParameter(parameterDesc);
        }
        /// <summary>
        /// The plain compare value appears only when that evaluation type is Equality.
        /// </summary>
        private bool ShowIntCompare()
        {
            return type == UtilityConsiderationType.Parameter && AIUtil.DoesParameterExist(parameterDesc) && AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Parameter && AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Int && !AIUtil.IsEnumParameter(parameterDesc) && evaluationType == UtilityConsiderationEvaluationType.Equality;
        }

        /// <summary>
        /// Hidden for Random and for missing or Trigger parameters, none of which BuildDesc gives a
        /// missing score; for the other types it shows once targetState is set.
        /// </summary>
        private bool ShowMissingScore()
        {
            if (type == UtilityConsiderationType.Random)
                return false;

            if (type == UtilityConsiderationType.Parameter)
            {
                if (!AIUtil.DoesParameterExist(parameterDesc) || (AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Parameter && AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Trigger))
                    return false;
                else
                    return true;
            }
            else
                return targetState != null;
        }
        /// <summary>
        /// For Complete and Duration, BuildDesc stores this value as notCurrentStateScore, so the
        /// label names it that way.
        /// </summary>
        private string GetMissingScoreLabel()
        {
            if (type == UtilityConsiderationType.Complete || type == UtilityConsiderationType.Duration)
                return "Not State Score";
            else
                return "Missing Parameter Score";
        }

        /// <summary>
        /// The curve shows for frame parameters, Float parameters, Int parameters in Curve mode,
        /// and Duration considerations with a target state.
        /// </summary>
        private bool ShowCurve()
        {
            if (type == UtilityConsiderationType.Parameter && AIUtil.DoesParameterExist(parameterDesc))
            {
                if (AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Frame || AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Float
                    || (AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Int && evaluationType == UtilityConsiderationEvaluationType.Curve))
                {
                    return true;
                }
            }
            return type == UtilityConsiderationType.Duration && ShowDurationFields();
        }
        private ValueDropdownList<UtilityStateObject> GetTargetStates()
        {
            return null;
        }

        /// <summary>
        /// Int range fields show only for a plain Int parameter in Curve mode, which is the branch
        /// where BuildDesc copies them.
        /// </summary>
        private bool ShowMinMaxInt()
        {
            if (type == UtilityConsiderationType.Parameter && AIUtil.DoesParameterExist(parameterDesc) && AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Parameter
                && AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Int && !AIUtil.IsEnumParameter(parameterDesc) && evaluationType == UtilityConsiderationEvaluationType.Curve)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Float range fields show for any existing non-frame Float parameter.
        /// </summary>
        private bool ShowMinMaxFloat()
        {
            return type == UtilityConsiderationType.Parameter && AIUtil.DoesParameterExist(parameterDesc) && AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Parameter
                   && AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Float;
        }
        /// <summary>
        /// score1 and score2 show for Bool, Trigger and equality Int parameters, for Complete with
        /// a target, and for Random and Variant; Float, curve Int and frame parameters rely on the
        /// curve instead, and Duration never shows them.
        /// </summary>
        private bool ShowScore()
        {
            if(type == UtilityConsiderationType.Parameter)
            {
                if (AIUtil.DoesParameterExist(parameterDesc) && AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Parameter)
                {
                    ECSParameterValueType vtype = AIUtil.GetParameterValueType(parameterDesc);

                    if (vtype == ECSParameterValueType.Int && evaluationType == UtilityConsiderationEvaluationType.Curve)
                        return false;
                    return vtype != ECSParameterValueType.Float;
                }
                else
                    return false;
            }
            else if(type == UtilityConsiderationType.Complete)
                return targetState != null;
            else
                return type == UtilityConsiderationType.Random || type == UtilityConsiderationType.Variant;
        }
        private string GetScore1Label()
        {
            if (type == UtilityConsiderationType.Parameter)
            {
                ECSParameterValueType paramType = AIUtil.GetParameterValueType(parameterDesc);

                if(paramType == ECSParameterValueType.Int)
                    return "Does Not Equal Score";
                else if (paramType == ECSParameterValueType.Bool)
                    return "False Score";
                else if (paramType == ECSParameterValueType.Trigger)
                    return "Not Triggered Score";
            }
            if (type == UtilityConsiderationType.Complete)
                return "Not Completed Score";
            if (type == UtilityConsiderationType.Random)
                return "Min Random Score";
            if (type == UtilityConsiderationType.Variant)
                return "Does Not Equal Score";

            return "";
        }
        private string GetScore2Label()
        {
            if (type == UtilityConsiderationType.Parameter)
            {
                ECSParameterValueType paramType = AIUtil.GetParameterValueType(parameterDesc);

                if (paramType == ECSParameterValueType.Int)
                    return "Equals Score";
                else if (paramType == ECSParameterValueType.Bool)
                    return "True Score";
                else if (paramType == ECSParameterValueType.Trigger)
                    return "Triggered Score";
            }

            if (type == UtilityConsiderationType.Complete)
                return "Completed Score";
            if (type == UtilityConsiderationType.Random)
                return "Max Random Score";
            if (type == UtilityConsiderationType.Variant)
                return "Equals Score";

            return "";
        }

        /// <summary>
        /// maxDuration applies to Duration with a target state and to frame parameters, the two
        /// cases where BuildDesc copies it.
        /// </summary>
        private bool ShowDurationFields()
        {
            return (type == UtilityConsiderationType.Duration && targetState != null) || (type == UtilityConsiderationType.Parameter && AIUtil.DoesParameterExist(parameterDesc) && AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Frame);
        }

        /// <summary>
        /// The enum compare value replaces the plain one for an existing enum-backed, non-frame Int
        /// parameter.
        /// </summary>
        private bool ShowIntEnumCompare()
        {
            return type == UtilityConsiderationType.Parameter && AIUtil.DoesParameterExist(parameterDesc) && AIUtil.GetAIParameterType(parameterDesc) == AIParameterType.Parameter && AIUtil.GetParameterValueType(parameterDesc) == ECSParameterValueType.Int
                && AIUtil.IsEnumParameter(parameterDesc);
        }

        /// <summary>
        /// Returns an empty list, not null, whenever the enum compare field is hidden.
        /// </summary>
        private ValueDropdownList<int> GetEnumValues()
        {
            if (!ShowIntEnumCompare())
                return new ValueDropdownList<int>();

            return AIUtil.GetEnumValues(parameterDesc);
        }
    }
}

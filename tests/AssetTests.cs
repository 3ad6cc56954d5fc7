/*
 * Builds AI assets as ScriptableObjects and registers each machine and state asset in the Assets
 * registries as it is made. It then creates a world and an AIManager and bakes entities whose
 * first behaviour is an AIControllerComponent pointing at a machine asset. Each test drives the
 * host with Update and checks the entity's state components, the values in its machines' parameter
 * slots and what was written to Console.Error. Every test makes its assets before calling
 * AssetHost.
 */
using System;
using System.Collections;
using System.IO;
using BRANETEC.Unity;
using GGECS;
using GGECS.Parameters;
using GGECS.Unity;
using GGUtil;
using UnityEngine;
using Xunit;

namespace BRANETEC.Tests
{
    /// <summary>
    /// Concrete asset components, one per test state component; Chore's derives from the
    /// completable base, so a state holding it can wait for it through a Complete condition.
    /// </summary>
    class IdleObject : AISerializedStateCompObject<Idle> { }
    class WalkObject : AISerializedStateCompObject<Walk> { }
    class RunObject : AISerializedStateCompObject<Run> { }
    class RestObject : AISerializedStateCompObject<Rest> { }
    class ChoreObject : AISerializedCompletableStateCompObject<Chore> { }

    /// <summary>
    /// Assets filled as the engine's loader fills them, registered as it registers them.
    /// </summary>
    public class AssetTests
    {
        /// <summary>
        /// Registers the asset under AIObject, StateObjectBase or both, according to its type;
        /// assets of neither type are only created. The name set here is what the log messages
        /// checked in the failure test quote.
        /// </summary>
        static T Make<T>(string name) where T : ScriptableObject, new()
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            if (asset is AIObject ai)
                Assets<AIObject>.Register(ai);
            if (asset is StateObjectBase state)
                Assets<StateObjectBase>.Register(state);
            return asset;
        }

        static T State<T>(string name, params AIStateCompObjectBase[] comps) where T : StateObjectBase, new()
        {
            var state = Make<T>(name);
            state.comps.AddRange(comps);
            return state;
        }

        static FSMTransitionObject To(NodeObjectBase to, params FSMObjectCondition[] conditions)
        {
            // Made directly rather than through Make, so a transition is never registered as an
            // asset of its own.
            var transition = ScriptableObject.CreateInstance<FSMTransitionObject>();
            transition.to = to;
            transition.conditions.AddRange(conditions);
            return transition;
        }

        /// <summary>
        /// Slot refers to a parameter by its index in the machine's own slots; Database sets only a
        /// name, leaving the other fields at their defaults, and refers to a parameter registered
        /// in ECSParameterIdDatabase.
        /// </summary>
        static ParameterDesc Slot(int index) => new ParameterDesc { isDatabaseParameter = false, machineIndex = index };
        static ParameterDesc Database(string name) => new ParameterDesc { parameterName = name };

        /// <summary>
        /// An FSM whose one state holds the given component and opens no child.
        /// </summary>
        static FSMObject Single(string name, AIStateCompObjectBase comp)
        {
            var fsm = Make<FSMObject>(name);
            fsm.states.Add(State<FSMStateObject>(name + ".state", comp));
            return fsm;
        }

        static Host AssetHost()
        {
            // A fresh world per call keeps entities apart between tests; 0.25 is the time per
            // update, so the 0.25-second Duration conditions below are met after a single update.
            var world = new ECSWorld();
            return new Host(world, new AIManager(world, 0.25f, true));
        }

        static ECSEntity Bake(Host host, AIMachineObject machine, AIOverridesObject overrides = null, params ECSComponentBehaviourBase[] more)
        {
            // The controller always goes first, with the extra behaviours copied after it in
            // order; with none, the array holds only the controller.
            var behaviours = new ECSComponentBehaviourBase[more.Length + 1];
            behaviours[0] = new AIControllerComponent { machine = machine, overrides = overrides };
            more.CopyTo(behaviours, 1);
            return ECSComponentBehaviourBase.CreateEntity(host.world, behaviours);
        }

        [Fact]
        public void AnFSMAssetRegistersAtStartAndRunsOnABakedEntity()
        {
            // The child declares its own int slot 0, which the first state fills with 9 when it
            // opens the child.
            var child = Single("asset.fsm.child", new RunObject());
            child.parameter0 = new MachineObjectParameter("count") { parameterType = ECSParameterValueType.Int };
            var fsm = Make<FSMObject>("asset.fsm");
            // Slot 0 is an int that the first state sets to 3 on entry; slot 1 is a time parameter
            // that the first state's second param set names without a value.
            fsm.parameter0 = new MachineObjectParameter("count") { parameterType = ECSParameterValueType.Int };
            fsm.parameter1 = new MachineObjectParameter("since") { isTimeParameter = true };
            var first = State<FSMStateObject>("asset.fsm.first", new IdleObject(), new ChoreObject());
            first.paramSets.Add(new StateObjectParamSet { index = 0, intValue = 3 });
            first.paramSets.Add(new StateObjectParamSet { index = 1 });
            first.childMachine = child;
            first.childParameterSets.Add(new StateObjectChildMachineSet { index = 0, intValue = 9 });
            var second = State<FSMStateObject>("asset.fsm.second", new WalkObject());
            // second is added before first, so the list order can't decide where the machine
            // starts; startingState does.
            fsm.states.Add(second);
            fsm.states.Add(first);
            fsm.startingState = first;
            fsm.exitState = Make<ExitStateObject>("asset.fsm.exit");
            // Leaving first needs all four conditions at once: slot 0 equal to 3, a quarter second
            // in the state, every completable component done, and variant 4, which the
            // AIVariantComponent baked below supplies. After the first two updates only completion
            // is still missing.
            first.transitions.Add(To(second,
                new FSMObjectCondition { conditionType = FSMConditionType.Parameter, parameterDesc = Slot(0), compareType = ECSCompareType.Equal, intValue = 3 },
                new FSMObjectCondition { conditionType = FSMConditionType.Duration, floatValue = 0.25f },
                new FSMObjectCondition { conditionType = FSMConditionType.Complete },
                new FSMObjectCondition { conditionType = FSMConditionType.Variant, variantId = 4 }));
            second.transitions.Add(To(fsm.exitState, new FSMObjectCondition { conditionType = FSMConditionType.Duration, floatValue = 0.25f }));
            var host   = AssetHost();
            var entity = Bake(host, fsm, null, new AIVariantComponent { component = new AIVariantSharedComp { variantId = 4 } });

            host.Update(2);
            Assert.True(host.Has<Idle>(entity) && host.Has<Chore>(entity) && host.Has<Run>(entity));
            // machines[0] is the entity's own machine and machines[1] the child opened by first.
            var machines = host.Controller(entity).machines;
            Assert.Equal(3, machines[0].parameters[0].AsInt());
            Assert.Equal(0, machines[0].parameters[1].AsInt());
            Assert.Equal(9, machines[1].parameters[0].AsInt());

            // Completing Chore supplies the last condition; the next update leaves first, removing
            // its components and closing the child, which takes Run with it.
            host.Complete<Chore>(entity);
            host.Update();
            Assert.True(host.Has<Walk>(entity));
            Assert.False(host.Has<Idle>(entity) || host.Has<Chore>(entity) || host.Has<Run>(entity));
            // second's 0.25-second Duration condition is met after one update, so the machine
            // moves to the exit state and Walk goes.
            host.Update();
            Assert.False(host.Has<Walk>(entity));
            Assert.True(host.Controller(entity).machines[0].stateId.isExitState);
        }

        [Fact]
        public void AUtilityAssetWithEveryConsiderationRegistersAndRuns()
        {
            // Global database parameters read by the walk evaluator; their values are set once the
            // host exists.
            var number  = ECSParameterIdDatabase.Register("asset.float", ECSParameterValueType.Float, ECSParameterKeyType.Global);
            var flag    = ECSParameterIdDatabase.Register("asset.bool", ECSParameterValueType.Bool, ECSParameterKeyType.Global);
            var trigger = ECSParameterIdDatabase.Register("asset.trigger", ECSParameterValueType.Trigger, ECSParameterKeyType.Global);
            var utility = Make<UtilityObject>("asset.utility");
            // Slot 0 is never set, so it stays 0 and meets the equality check below; only run sets
            // slot 1, to 4; walk's param set names slot 2, the time parameter.
            utility.parameter0 = new MachineObjectParameter("zero") { parameterType = ECSParameterValueType.Int };
            utility.parameter1 = new MachineObjectParameter("level") { parameterType = ECSParameterValueType.Int };
            utility.parameter2 = new MachineObjectParameter("since") { isTimeParameter = true };
            var walk = State<UtilityStateObject>("asset.utility.walk", new WalkObject());
            walk.paramSets.Add(new StateObjectParamSet { index = 2 });
            var run = State<UtilityStateObject>("asset.utility.run", new RunObject());
            run.paramSets.Add(new StateObjectParamSet { index = 1, intValue = 4 });
            utility.states.Add(walk);
            utility.states.Add(run);
            utility.exitState = Make<ExitStateObject>("asset.utility.exit");
            // top is the starting decider; nested is reached only through top's second evaluator,
            // whose result is a decider rather than a state.
            var top    = Make<UtilityDeciderObject>("asset.utility.top");
            var nested = Make<UtilityDeciderObject>("asset.utility.nested");
            utility.deciders.Add(top);
            utility.deciders.Add(nested);
            utility.startingDecider = top;
            // Linear from 0 to 1, so every curve consideration below scores its normalised input
            // unchanged.
            var line = AnimationCurve.Linear(0, 0, 1, 1);
            UtilityEvaluatorObject Evaluator(UtilityDeciderObject decider, NodeObjectBase result, float weight, params UtilityObjectConsideration[] considerations)
            {
                var evaluator = ScriptableObject.CreateInstance<UtilityEvaluatorObject>();
                evaluator.result = result;
                evaluator.weight = weight;
                evaluator.considerations.AddRange(considerations);
                decider.evaluators.Add(evaluator);
                return evaluator;
            }

            // Every consideration of the first evaluator scores 1 as long as the fields map right.
            Evaluator(top, walk, 1,
                new UtilityObjectConsideration { parameterDesc = Slot(0), evaluationType = UtilityConsiderationEvaluationType.Equality, intCompare = 0, score2 = 1 },
                new UtilityObjectConsideration { parameterDesc = Database("asset.float"), minFloat = 0, maxFloat = 2, curve = line },
                new UtilityObjectConsideration { parameterDesc = Database("asset.bool"), score2 = 1 },
                new UtilityObjectConsideration { parameterDesc = Database("asset.trigger"), score1 = 1 },
                new UtilityObjectConsideration { type = UtilityConsiderationType.Variant, score2 = 1 },
                new UtilityObjectConsideration { type = UtilityConsiderationType.Random, score1 = 1, score2 = 1 });
            // Worth 2 per second spent walking, so it wins after more than half a second.
            Evaluator(top, nested, 2, new UtilityObjectConsideration { type = UtilityConsiderationType.Duration, targetState = walk, maxDuration = 1, curve = line });
            // Under nested, run's first consideration grows with the time since slot 2 was set on
            // entering walk, reaching 1 at 0.75 seconds.
            Evaluator(nested, run, 1,
                new UtilityObjectConsideration { parameterDesc = Slot(2), maxDuration = 0.75f, curve = line },
                new UtilityObjectConsideration { type = UtilityConsiderationType.Complete, targetState = run, missingScore = 1 });
            // Exit scores 0 while slot 1 is 0; once run sets it to 4 the curve reads 1, and the
            // weight of 3 beats walk's 1 and the 2 the nested branch reaches at one second.
            Evaluator(top, utility.exitState, 3,
                new UtilityObjectConsideration { parameterDesc = Slot(1), evaluationType = UtilityConsiderationEvaluationType.Curve, minInt = 0, maxInt = 4, curve = line });
            var host = AssetHost();
            var parameters = host.world.GetSystem<ParameterSystem>();
            // Float parameters hold the float's bits in paramValue; 2 equals maxFloat, so that
            // consideration reads the top of its curve. The bool is set and the trigger left
            // unset, matching the score2 and score1 that each of them gives as 1.
            parameters.SetGlobalParameter(number, new ECSParameter { paramValue = BitConverter.SingleToInt32Bits(2f) });
            parameters.SetGlobalParameter(flag, new ECSParameter { paramValue = 1 });
            parameters.SetGlobalParameter(trigger, new ECSParameter { paramValue = 0 });
            var entity = Bake(host, utility);

            // By the fourth update walk has lasted more than half a second, so the nested branch
            // outscores walk's 1 and run is chosen.
            host.Update(3);
            Assert.True(host.Has<Walk>(entity));
            host.Update();
            Assert.True(host.Has<Run>(entity));
            Assert.False(host.Has<Walk>(entity));
            // Run set slot 1 to 4 on entry, so the exit evaluator now wins.
            host.Update();
            Assert.False(host.Has<Run>(entity));
            Assert.True(host.Controller(entity).machines[0].stateId.isExitState);
        }

        [Fact]
        public void AnOverrideOpensItsChildInsteadOfTheStatesOwnOrNone()
        {
            // One FSM is baked three times: with no overrides, with an override that swaps the
            // state's child, and with an override that names the state but gives no child.
            var fsm   = Make<FSMObject>("asset.override.fsm");
            var state = State<FSMStateObject>("asset.override.state", new IdleObject());
            state.childMachine = Single("asset.override.own", new RunObject());
            fsm.states.Add(state);
            var replace = Make<AIOverridesObject>("asset.override.replace");
            replace.overrides.Add(new AIOverridesObject.Override { state = state, overrideChild = Single("asset.override.other", new RestObject()) });
            var none = Make<AIOverridesObject>("asset.override.none");
            none.overrides.Add(new AIOverridesObject.Override { state = state });
            var host     = AssetHost();
            var own      = Bake(host, fsm);
            var replaced = Bake(host, fsm, replace);
            var without  = Bake(host, fsm, none);

            host.Update(2);
            Assert.True(host.Has<Run>(own) && !host.Has<Rest>(own));
            Assert.True(host.Has<Rest>(replaced) && !host.Has<Run>(replaced));
            // The override without a child leaves the state running with no child at all while
            // keeping its own Idle.
            Assert.False(host.Has<Rest>(without) || host.Has<Run>(without));
            Assert.True(host.Has<Idle>(without));
        }

        [Fact]
        public void VariantAndAdditionalParameterComponentsBakeOntoTheEntity()
        {
            var fsm   = Make<FSMObject>("asset.variant.fsm");
            var first = State<FSMStateObject>("asset.variant.first");
            var next  = State<FSMStateObject>("asset.variant.next", new WalkObject());
            // first holds no components, so Walk on an entity shows only that the variant
            // transition fired.
            first.transitions.Add(To(next, new FSMObjectCondition { conditionType = FSMConditionType.Variant, variantId = 2 }));
            fsm.states.Add(first);
            fsm.states.Add(next);
            var host    = AssetHost();
            // Only the matching entity also gets the additional-parameters behaviour, baked into
            // an AIAdditionalMachineParametersComp.
            var match   = Bake(host, fsm, null, new AIVariantComponent { component = new AIVariantSharedComp { variantId = 2 } }, new AIAdditionalMachineParametersComponent());
            var another = Bake(host, fsm, null, new AIVariantComponent { component = new AIVariantSharedComp { variantId = 3 } });

            host.Update(2);
            Assert.True(host.Has<AIAdditionalMachineParametersComp>(match));
            Assert.Equal(1, host.world.entityManager.GetComponent<AIAdditionalMachineParametersComp>(match).parameters.Count);
            Assert.True(host.Has<Walk>(match));
            Assert.False(host.Has<Walk>(another));
        }

        [Fact]
        public void FailingAndMissingAssetsAreLoggedWhileTheOthersStillRegister()
        {
            // broken differs from good by a transition to a state that is registered but not among
            // broken's states; the test expects an exception logged under broken's name.
            var broken = Make<FSMObject>("asset.error.broken");
            var state  = State<FSMStateObject>("asset.error.state");
            state.transitions.Add(To(State<FSMStateObject>("asset.error.elsewhere")));
            broken.states.Add(state);
            var good       = Single("asset.error.good", new IdleObject());
            // Created without Make, so it never reaches the registries.
            var unregistered = ScriptableObject.CreateInstance<FSMObject>();
            unregistered.name = "asset.error.unregistered";
            var errors   = new StringWriter();
            // Console.Error is captured from before the host exists, so anything logged while
            // building the host, baking and updating is kept; the finally restores the previous
            // writer even when an assertion fails.
            var previous = Console.Error;
            Console.SetError(errors);
            try
            {
                var host   = AssetHost();
                var entity = Bake(host, good);
                // An unregistered machine yields no description; baking it still gives a
                // controller, but one without a starting machine.
                Assert.Null(unregistered.GetDesc());
                var orphan = Bake(host, unregistered);
                host.Update();

                Assert.True(host.Has<Idle>(entity));
                Assert.False(host.Controller(orphan).HasStartingMachine());
            }
            finally
            {
                Console.SetError(previous);
            }

            Assert.Contains("Exception processing AI asset asset.error.broken", errors.ToString());
            Assert.Contains("AI Machine isn't in Assets! Add to addressables! (asset.error.unregistered)", errors.ToString());
            Assert.DoesNotContain("asset.error.good", errors.ToString());
        }

        [Fact]
        public void InitializeAsyncRunsToItsEnd()
        {
            // Runs the coroutine as Unity would: a yielded IEnumerator is pushed and run to its
            // end before its parent resumes. Each MoveNext call counts, including the final false
            // one that pops a routine.
            var routines = new System.Collections.Generic.Stack<IEnumerator>();
            routines.Push(AIManager.InitializeAsync());
            int steps = 0;
            while (routines.Count > 0)
            {
                if (!routines.Peek().MoveNext())
                    routines.Pop();
                else if (routines.Peek().Current is IEnumerator nested)
                    routines.Push(nested);
                steps++;
            }

            Assert.Equal(5, steps);
        }
    }
}

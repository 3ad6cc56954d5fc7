/*
 * Shared test fixture for the AI tests. It defines small state component structs and a Host class
 * that owns an ECSWorld and an AIManager and lets a caller create systems before the world starts.
 * Host spawns entities carrying an AIControllerComp set to a starting machine, advances frames and
 * reads components back. Static helpers build state, transition, condition, evaluator and
 * consideration descriptions so the tests stay short.
 */
using BRANETEC;
using GGECS;
using GGECS.Parameters;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRANETEC.Tests
{
    public struct Idle : IAIStateComp { public int value; }
    public struct Walk : IAIStateComp { public int value; }
    public struct Run : IAIStateComp { public int value; }
    public struct Rest : IAIStateComp { public int value; }
    /// <summary>
    /// Completable components are what SetCompleted receives in Complete&lt;T&gt; and in the sticky
    /// utility test.
    /// </summary>
    public struct Chore : IAICompletableStateComp { public int progress; public AICompleteFor completeFor { get; set; } }
    public struct Errand : IAICompletableStateComp { public AICompleteFor completeFor { get; set; } }

    /// <summary>
    /// Does the host's part: a started world with an AI manager, and entities that run a machine.
    /// </summary>
    class Host
    {
        public readonly ECSWorld world = new ECSWorld();
        public readonly AIManager ai;

        public Host(float deltaTime = 0.25f, System.Action<Host> beforeStart = null)
        {
            // Each ai.Update advances machine time by this fixed deltaTime; the tests count
            // seconds as frames times 0.25.
            ai = new AIManager(world, deltaTime, false);
            // Runs before world.Start; this is where tests create their own systems, such as the
            // enter/exit reaction systems.
            beforeStart?.Invoke(this);
            world.Start();
        }

        /// <summary>
        /// For a world and manager built elsewhere; the world is started at once, with no callback
        /// step in between.
        /// </summary>
        public Host(ECSWorld world, AIManager ai)
        {
            this.world = world;
            this.ai    = ai;
            world.Start();
        }

        public ECSEntity Spawn(FSMId id)
        {
            var controller = new AIControllerComp();
            controller.SetStartingMachine(id);
            return Spawn(controller);
        }

        public ECSEntity Spawn(UtilityId id)
        {
            var controller = new AIControllerComp();
            controller.SetStartingMachine(id);
            return Spawn(controller);
        }

        /// <summary>
        /// Both machine-id overloads end here: a new entity with only the controller component,
        /// which later ai.Update calls pick up.
        /// </summary>
        public ECSEntity Spawn(AIControllerComp controller)
        {
            var entity = world.entityManager.CreateEntity();
            world.entityManager.SetComponent(entity, controller);
            return entity;
        }

        public void Update(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                ai.Update();
        }

        public bool Has<T>(ECSEntity entity) where T : struct => world.entityManager.HasComponent<T>(entity);
        public AIControllerComp Controller(ECSEntity entity) => world.entityManager.GetComponent<AIControllerComp>(entity);

        public static StateDesc State<T>(int id, T comp) where T : struct, IAIStateComp
        {
            var state = new StateDesc(id);
            state.AddStateComponent(comp);
            return state;
        }

        /// <summary>
        /// A single Duration condition: the transition passes once the machine has spent at least
        /// seconds in its current state, as FSMTests shows with 0.25 and 0.5.
        /// </summary>
        public static FSMDescTransition After(float seconds)
        {
            var condition = new FSMDescCondition { conditionType = FSMConditionType.Duration };
            condition.SetFloat(seconds);
            return When(condition);
        }

        public static FSMDescTransition When(params FSMDescCondition[] conditions)
        {
            // All conditions go on one transition; in ParameterTests a single failing int
            // condition is enough to hold such a transition back.
            var transition = new FSMDescTransition();
            foreach (var condition in conditions)
                transition.AddCondition(condition);
            return transition;
        }

        public static UtilityDescEvaluator Evaluator(params UtilityDescConsideration[] considerations)
        {
            var evaluator = new UtilityDescEvaluator();
            foreach (var consideration in considerations)
                evaluator.AddConsideration(consideration);
            return evaluator;
        }

        /// <summary>
        /// Scores equalsScore when the database parameter equals value, else doesNotEqualsScore.
        /// </summary>
        public static UtilityDescIntEqualityConsideration IntEquals(string name, int value, float equalsScore = 1, float doesNotEqualsScore = 0)
        {
            // missingScore equals doesNotEqualsScore, so an unset parameter scores the same as a
            // mismatch.
            return new UtilityDescIntEqualityConsideration
            {
                parameterDesc      = new ParameterDesc { parameterName = name },
                value              = value,
                equalsScore        = equalsScore,
                doesNotEqualsScore = doesNotEqualsScore,
                missingScore       = doesNotEqualsScore
            };
        }

        /// <summary>
        /// What a game system does when a completable component's work is done.
        /// </summary>
        public void Complete<T>(ECSEntity entity) where T : struct, IAICompletableStateComp
        {
            // The same steps the sticky utility test spells out inline: read the controller, mark
            // T's current value completed, then write the controller back.
            var controller = Controller(entity);
            controller.SetCompleted(world.entityManager.GetComponent<T>(entity));
            world.entityManager.SetComponent(entity, controller);
        }

        public void SetGlobal(ECSParameterId id, int value)
        {
            var parameter = new ECSParameter();
            parameter.SetInt(value);
            world.GetSystem<ParameterSystem>().SetGlobalParameter(id, parameter);
        }

        /// <summary>
        /// A parameter condition on machine slot index, or on a database name.
        /// </summary>
        public static FSMDescCondition Param(int index, ECSCompareType compareType, string name = null)
        {
            // With no name, the condition reads machine slot index with an empty parameter name.
            // With a name, it is a database parameter, and machineIndex is still set to index.
            return new FSMDescCondition
            {
                conditionType = FSMConditionType.Parameter,
                compareType   = compareType,
                parameterDesc = new ParameterDesc { isDatabaseParameter = name != null, parameterName = name ?? "", machineIndex = index }
            };
        }
    }
}

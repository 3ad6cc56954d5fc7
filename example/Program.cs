// The host's part, as a game hosting the library does it: a world with the AI manager, a game
// system that prints state enters and exits, one FSM (guards) and one utility machine (villagers)
// built in code, a few entities, and frames run with the "alarm" parameter taken from the command
// line.
//   dotnet run --project example -- [FRAMES=12] [ALARM=0]
using System;
using BRANETEC;
using GGECS;
using GGECS.Parameters;
using GGECS.Systems;
using Unity.Jobs;

/// <summary>
/// Empty marker components, one per state: the first three tag the guards' states and the last
/// three the villagers' states, and PrintStateChanges prints them by type name when an entity
/// enters or leaves one.
/// </summary>
struct Patrol : IAIStateComp { }
struct Chase : IAIStateComp { }
struct Flee : IAIStateComp { }
struct Wander : IAIStateComp { }
struct Loiter : IAIStateComp { }
struct Hide : IAIStateComp { }

/// <summary>
/// Print job for entities that entered state T; frame is copied in when Entered builds the job, so
/// the job prints the counter as it stood at that moment.
/// </summary>
struct PrintEnter<T> : IJobForStateEnters<T> where T : struct, IAIStateBase
{
    public int frame;

    public void Execute(ECSEntity entity, ref T state, int index) => Console.WriteLine($"frame {frame}: entity {entity.index} entered {typeof(T).Name}");
}

/// <summary>
/// Unlike PrintEnter, this job receives the state by value rather than by ref, so it can read the
/// component being left but cannot change it.
/// </summary>
struct PrintExit<T> : IJobForStateExits<T> where T : struct, IAIStateBase
{
    public int frame;

    public void Execute(ECSEntity entity, T state, int index) => Console.WriteLine($"frame {frame}: entity {entity.index} left {typeof(T).Name}");
}

/// <summary>
/// Prints, for each entity, the state component it entered or left; exits come first each frame.
/// </summary>
class PrintStateChanges : ComponentSystem, IAIEnterExitStateSystem
{
    /// <summary>
    /// Starts at -1 because only OnExited advances it, and it does so before scheduling, so its
    /// first call prints frame 0; OnEntered reads the counter unchanged, so its lines carry the
    /// number set by the last OnExited call, or -1 if none has run yet.
    /// </summary>
    int _frame = -1;

    public bool completeAllEnterExitDependencies => false;

    /// <summary>
    /// Left empty because both print jobs are built afresh in every OnEntered and OnExited call, so
    /// there is nothing to cache.
    /// </summary>
    public void BuildCachedEnterExitJobDatas(StateEnters enters, StateExits exits) { }

    /// <summary>
    /// Passes handle as the dependency of one PrintEnter&lt;T&gt; and returns the handle that
    /// Schedule gives back. OnEntered and OnExited feed each result into the next call, so the six
    /// jobs form one chain.
    /// </summary>
    JobHandle Entered<T>(StateEnters enters, JobHandle handle) where T : struct, IAIStateBase
        => new PrintEnter<T> { frame = _frame }.Schedule<PrintEnter<T>, T>(enters, handle);

    JobHandle Exited<T>(StateExits exits, JobHandle handle) where T : struct, IAIStateBase
        => new PrintExit<T> { frame = _frame }.Schedule<PrintExit<T>, T>(exits, handle);

    /// <summary>
    /// Only these six state types are scheduled. A new state component needs a line here and a line
    /// in OnExited, or its enters and exits are never printed.
    /// </summary>
    public JobHandle OnEntered(StateEnters enters, JobHandle handle)
    {
        handle = Entered<Patrol>(enters, handle);
        handle = Entered<Chase>(enters, handle);
        handle = Entered<Flee>(enters, handle);
        handle = Entered<Wander>(enters, handle);
        handle = Entered<Loiter>(enters, handle);
        return Entered<Hide>(enters, handle);
    }

    public JobHandle OnExited(StateExits exits, JobHandle handle)
    {
        // Advances once per OnExited call, which makes this method the only frame clock the
        // printed lines use.
        _frame++;
        handle = Exited<Patrol>(exits, handle);
        handle = Exited<Chase>(exits, handle);
        handle = Exited<Flee>(exits, handle);
        handle = Exited<Wander>(exits, handle);
        handle = Exited<Loiter>(exits, handle);
        return Exited<Hide>(exits, handle);
    }
}

static class Program
{
    /// <summary>
    /// Builds a state with the given id and exactly one state component. The guards use ids 1 to 3
    /// and the villagers use 11 to 13.
    /// </summary>
    static StateDesc State<T>(int id, T comp) where T : struct, IAIStateComp
    {
        var state = new StateDesc(id);
        state.AddStateComponent(comp);
        return state;
    }

    /// <summary>
    /// Wraps a single condition in a transition. After and the alarm check in Guards both go
    /// through this.
    /// </summary>
    static FSMDescTransition When(FSMDescCondition condition)
    {
        var transition = new FSMDescTransition();
        transition.AddCondition(condition);
        return transition;
    }

    /// <summary>
    /// Builds a Duration condition holding the time in seconds as a float. For example, After(1f)
    /// gives the chase-to-flee step and After(0.5f) gives the flee-to-exit step.
    /// </summary>
    static FSMDescTransition After(float seconds)
    {
        var condition = new FSMDescCondition { conditionType = FSMConditionType.Duration };
        condition.SetFloat(seconds);
        return When(condition);
    }

    /// <summary>
    /// Guards patrol until the alarm is raised, chase for a second, flee for half a second and stop.
    /// </summary>
    static FSMDesc Guards()
    {
        var fsm    = new FSMDesc(1);
        var patrol = State(1, new Patrol());
        var chase  = State(2, new Chase());
        var flee   = State(3, new Flee());
        // The exit state comes from StateDesc rather than State, and it is added like the others
        // so that flee has a target for its last transition.
        var exit   = StateDesc.GetExitState();
        fsm.AddState(patrol);
        fsm.AddState(chase);
        fsm.AddState(flee);
        fsm.AddState(exit);
        // Compares the "alarm" parameter with 1 using GreaterEqual. The name given here must match
        // the one Main registers, or the condition has no parameter to read.
        var alarm = new FSMDescCondition { conditionType = FSMConditionType.Parameter, compareType = ECSCompareType.GreaterEqual };
        alarm.parameterDesc.parameterName = "alarm";
        alarm.SetInt(1);
        fsm.AddTransition(When(alarm), patrol, chase);
        fsm.AddTransition(After(1f), chase, flee);
        fsm.AddTransition(After(0.5f), flee, exit);
        return fsm;
    }

    /// <summary>
    /// Villagers wander or loiter at random, and hide while the alarm is raised.
    /// </summary>
    static UtilityDesc Villagers()
    {
        var utility = new UtilityDesc(2);
        var decider = new UtilityDescDecider();
        utility.AddDecider(decider);
        var wander = State(11, new Wander());
        var loiter = State(12, new Loiter());
        var hide   = State(13, new Hide());
        utility.AddState(wander);
        utility.AddState(loiter);
        utility.AddState(hide);
        // Each of wander and loiter gets its own evaluator, with a random score capped at 0.8.
        // That cap is below the 0.9 that hide's evaluator gives whenever the alarm is not 0.
        foreach (var state in new[] { wander, loiter })
        {
            var evaluator = new UtilityDescEvaluator();
            evaluator.AddConsideration(new UtilityDescRandomConsideration { minValue = 0, maxValue = 0.8f });
            utility.AddEvaluator(evaluator, decider, state);
        }

        var alarmed = new UtilityDescEvaluator();
        // Only an alarm of 0 scores 0 here. Any other value, negative ones included, scores 0.9,
        // whereas the guards' condition compares against 1.
        alarmed.AddConsideration(new UtilityDescIntEqualityConsideration { value = 0, equalsScore = 0, doesNotEqualsScore = 0.9f, parameterDesc = new ParameterDesc { parameterName = "alarm" } });
        utility.AddEvaluator(alarmed, decider, hide);
        return utility;
    }

    static void Main(string[] args)
    {
        // Arguments are positional: the alarm can only be given after a frame count. int.Parse
        // throws on text that is not a number, and a frame count of 0 or less runs no frames.
        int frames = args.Length > 0 ? int.Parse(args[0]) : 12;
        int alarm  = args.Length > 1 ? int.Parse(args[1]) : 0;

        // Registered as a global int under the same "alarm" name that Guards and Villagers look
        // up. The returned id is what Main later uses to set the value.
        var alarmId = ECSParameterIdDatabase.Register("alarm", ECSParameterValueType.Int, ECSParameterKeyType.Global);
        var world   = new ECSWorld();
        var ai      = new AIManager(world, 0.25f, false);
        world.CreateSystem<PrintStateChanges>();
        world.Start();

        var guards    = ai.AddFSM(Guards());
        var villagers = ai.AddUtility(Villagers());
        // Entities 0 and 1 start in the guards' machine, and entities 2 and 3 start in the
        // villagers' machine.
        for (int i = 0; i < 4; i++)
        {
            var controller = new AIControllerComp();
            if (i < 2)
                controller.SetStartingMachine(guards);
            else
                controller.SetStartingMachine(villagers);
            world.entityManager.SetComponent(world.entityManager.CreateEntity(), controller);
        }

        // Set once, before the first frame, so every frame runs with the same alarm value. A run
        // never raises or clears the alarm partway through.
        var value = new ECSParameter();
        value.SetInt(alarm);
        world.GetSystem<ParameterSystem>().SetGlobalParameter(alarmId, value);
        // Each ai.Update call is one frame. With the default 12 frames and alarm 0, the guards
        // have no reason to leave patrol.
        for (int frame = 0; frame < frames; frame++)
            ai.Update();
    }
}

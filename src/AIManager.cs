/*
 * Sets up the AI systems inside an ECS world and drives them each frame. The constructor creates
 * the database, enter/exit, parameter and reset systems, and places the time, state transition and
 * enter/exit systems in one update group. Update runs parameters first, then the group and state
 * exits, then the world's entity command system, then state enters. UpdateExits therefore runs
 * before the entity command system updates and UpdateEnters runs after it. Machine descriptions
 * are registered through the database system, and asset loading is set up statically.
 */
using System.Collections;
using Unity.Jobs;
using GGECS;
using GGECS.Systems;
using GGUtil;

namespace BRANETEC
{
    public class AIManager
    {
        ECSWorld _world                          = default;
        SystemGroup              _updateGroup       = default;
        AIDatabaseSystem         _databaseSystem    = default;
        AIOnEnterExitStateSystem _enterExitSystem   = default;
        GGECS.Parameters.ParameterSystem _parameterSystem = default;
        AIResetSystem            _resetSystem       = default;

        public AIManager(ECSWorld world, float deltaTime, bool useAssets)
        {
            _world = world;

            _databaseSystem  = _world.CreateSystem<AIDatabaseSystem>();
            _enterExitSystem = _world.CreateSystem<AIOnEnterExitStateSystem>();
            _parameterSystem = _world.GetOrCreateSystem<GGECS.Parameters.ParameterSystem>();
            _resetSystem     = _world.GetOrCreateSystem<AIResetSystem>();

            _updateGroup = world.CreateSystem<AIUpdateGroup>();

            // deltaTime is handed to the time system when it is created, so it is fixed for the
            // life of this manager.
            _updateGroup.AddSystem(_world.CreateSystem<AITimeSystem>(deltaTime));
            _updateGroup.AddSystem(_world.CreateSystem<AIStateTransitionSystem>());
            _updateGroup.AddSystem(_enterExitSystem);

            if (useAssets)
            {
                _world.CreateSystem<Unity.AIAddFromAssetsSystem>();
            }
        }

        public void PreEntityCmdSystemUpdate()
        {
            _updateGroup.Update();
            _enterExitSystem.UpdateExits();
        }

        public void PostEntityCmdSystemUpdate()
        {
            _enterExitSystem.UpdateEnters();
        }

        /// <summary>
        /// Callers that run the entity command system themselves can call the Pre and Post methods
        /// around it instead, keeping the same order.
        /// </summary>
        public void Update()
        {
            _parameterSystem.Update();
            PreEntityCmdSystemUpdate();
            _world.entityCmdSystem.Update();
            PostEntityCmdSystemUpdate();
        }

        /// <summary>
        /// Forwards the delegate to every system in the world that implements IAISystem, including
        /// systems that were not created here.
        /// </summary>
        public void SetCreateSimActiveEntityQueryDelegate(CreateEntityQueryDelegate createEntityQuery)
        {
            foreach (var system in _world.GetSystems<IAISystem>())
            {
                system.SetCreateSimActiveEntityQueryDelegate(createEntityQuery);
            }
        }

        #region Database

        public FSMId AddFSM(FSMDesc desc)
        {
            return _databaseSystem.AddFSM(desc);
        }

        public UtilityId AddUtility(UtilityDesc desc)
        {
            return _databaseSystem.AddUtilityMachine(desc);
        }

        #endregion

        public JobHandle ScheduleResetAllAIs(JobHandle handle)
        {
            return _resetSystem.ScheduleReset(handle);
        }

        static AIManager()
        {
            AssetsLoadSettings.subassetToMainAssetTypeMap.Add(typeof(Unity.StateObjectBase), typeof(Unity.AIObject));
        }

        public static IEnumerator InitializeAsync()
        {
            yield return Assets<Unity.AIObject>.InitializeAsync("AI Objects", "assetDB");
            yield return Assets<Unity.StateObjectBase>.InitializeAsync("AI States", "assetDB");
        }

        class AIUpdateGroup : SystemGroup
        {

        }
    }
}

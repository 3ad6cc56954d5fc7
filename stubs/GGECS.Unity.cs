// Stand-in for the in-house ECS framework's engine side (GGECS.Unity): component behaviours that
// bake components onto an entity, and the host call that turns behaviours into an entity.
using UnityEngine;

namespace GGECS.Unity
{
    public abstract class ECSComponentBehaviourBase : Object
    {
        protected virtual void InspectorUpdateBehaviour(ECSWorld world, ECSEntity entity) { }
        protected virtual void InspectorUpdateEntity(ECSWorld world, ECSEntity entity) { }
        protected virtual void EditorRuntimeMonoBehaviourAdded(ECSWorld world, ECSEntity entity) { }
        protected virtual void EditorRuntimeMonoBehaviourRemoved(ECSWorld world, ECSEntity entity) { }

        public abstract void UpdateArchetypeDesc(ECSWorld world, EntityArchetypeDesc desc);
        public abstract void UpdateCreateEntityDesc(ECSWorld world, NativeCreateEntityDesc desc);

        /// <summary>
        /// Host call: builds one entity from the behaviours, as the engine bakes a game object.
        /// </summary>
        public static ECSEntity CreateEntity(ECSWorld world, params ECSComponentBehaviourBase[] behaviours)
        {
            var archetype = new EntityArchetypeDesc();
            foreach (var behaviour in behaviours)
                behaviour.UpdateArchetypeDesc(world, archetype);

            var desc = new NativeCreateEntityDesc(archetype);
            foreach (var behaviour in behaviours)
                behaviour.UpdateCreateEntityDesc(world, desc);

            return world.entityManager.CreateEntity(desc);
        }
    }

    /// <summary>
    /// Bakes the component as set in the inspector.
    /// </summary>
    public abstract class ECSSerializedBehaviourBase<T> : ECSComponentBehaviourBase where T : struct
    {
        public T component;

        public override void UpdateArchetypeDesc(ECSWorld world, EntityArchetypeDesc desc) => desc.AddComp<T>();
        public override void UpdateCreateEntityDesc(ECSWorld world, NativeCreateEntityDesc desc) => desc.SetComponentData(component);
    }

    public class ECSSerializedComponentBehaviour<T> : ECSSerializedBehaviourBase<T> where T : struct, IECSComponent { }

    public class ECSSerializedSharedComponentBehaviour<T> : ECSSerializedBehaviourBase<T> where T : struct, IECSSharedComponent { }
}

/*
 * Authoring component that adds AIControllerComp to an entity and fills it with the assigned
 * machine and overrides. UpdateArchetypeDesc registers the component type. UpdateCreateEntityDesc
 * adds the component and writes its data only when the machine asset resolves in the AIObject
 * registry. The inspector and editor runtime hooks do nothing.
 */
using GGECS.Unity;
using UnityEngine;
using GGUtil;

namespace BRANETEC.Unity
{
    public class AIControllerComponent : ECSComponentBehaviourBase
    {
        [CreateAssetButton(typeof(FSMObject), "F", typeof(UtilityObject), "U")]
        public AIMachineObject machine;
        
        [CreateAssetButton(typeof(AIOverridesObject))] 
        public AIOverridesObject overrides;

        protected override void InspectorUpdateBehaviour(GGECS.ECSWorld world, GGECS.ECSEntity entity)
        {
            return;
        }
        
        protected override void InspectorUpdateEntity(GGECS.ECSWorld world, GGECS.ECSEntity entity)
        {
            return;
        }

        public override void UpdateArchetypeDesc(GGECS.ECSWorld world, GGECS.EntityArchetypeDesc desc)
        {
            desc.AddComp<AIControllerComp>();
        }

        public override void UpdateCreateEntityDesc(GGECS.ECSWorld world, GGECS.NativeCreateEntityDesc desc)
        {
            // The component joins the archetype even when no machine is set or the lookup fails;
            // in those cases no component data is written here.
            desc.AddToArchetype<AIControllerComp>();

            if (machine != null)
            {
                AssetHandle<AIObject> aiHandle;
                 
                if (Assets<AIObject>.TryGet(machine, out aiHandle))
                {
                    var control = default(AIControllerComp);
                    // The registry handle id becomes the runtime machine id, so the asset must be
                    // registered for the entity to get a machine.
                    int machineId = aiHandle.id;
                    // The id type follows the asset's runtime class. A machine that is neither an
                    // FSMObject nor a UtilityObject leaves the starting machine unset while the
                    // data is still written.
                    if (machine is FSMObject)
                    {
                        control.SetStartingMachine(new FSMId(machineId));
                    }
                    else if (machine is UtilityObject)
                    {
                        control.SetStartingMachine(new UtilityId(machineId));
                    }

                    if (overrides != null)
                    {
                        // Overrides are looked up in the same AIObject registry as the machine. A
                        // failed lookup only logs; the component is still written with its
                        // starting machine.
                        if (Assets<AIObject>.TryGet(overrides, out var overrideHandle))
                        {
                            control.SetOverrides(new AIOverrideId(overrideHandle.id));
                        }
                        else
                        {
                            Debug.LogError($"AI Overrides isn't in Assets! Add to addressables! ({overrides.name})", overrides);
                        }
                    } 

                    desc.SetComponentData(control);
                }
                else
                {
                    Debug.LogError($"AI Machine isn't in Assets! Add to addressables! ({machine.name})", machine);
                }
            }
        }

        protected override void EditorRuntimeMonoBehaviourAdded(GGECS.ECSWorld world, GGECS.ECSEntity entity)
        {
            return;
        }

        protected override void EditorRuntimeMonoBehaviourRemoved(GGECS.ECSWorld world, GGECS.ECSEntity entity)
        {
            return;
        }
        
    }
}

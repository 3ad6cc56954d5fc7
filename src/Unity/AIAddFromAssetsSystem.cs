/*
 * At world start, turns every registered AI asset into its description and registers that
 * description with the AI database by type: FSM, utility machine or override.
 */
using GGECS.Systems;
using GGUtil;
using System;
using Unity.Jobs;
using UnityEngine;

namespace BRANETEC.Unity
{
    class AIAddFromAssetsSystem : JobComponentSystem
    {
        protected override void OnStart()
        {
            AIDatabaseSystem aiDatabase = world.GetSystem<AIDatabaseSystem>();

            // A null or unrecognised description matches none of the type tests and is skipped
            // silently; an exception from one asset is logged against that asset and the loop
            // moves on to the next.
            foreach (AssetItem<AIObject> item in Assets<AIObject>.GetAssets())
            {
                try
                {
                    object obj = item.asset.GetGenericDesc();
                    if (obj is FSMDesc fsm)
                        aiDatabase.AddFSM(fsm);
                    else if (obj is UtilityDesc utilityM)
                        aiDatabase.AddUtilityMachine(utilityM);
                    else if (obj is OverrideDesc over)
                        aiDatabase.AddOverride(over);
                }
                catch(Exception e)
                {
                    Debug.LogError("Exception processing AI asset " + item.asset.name, item.asset);
                    Debug.LogException(e);
                }
            }
        }
    }
}

/*
 * Utility state node whose sticky score is copied into its built state description.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace BRANETEC.Unity
{
    public class UtilityStateObject : StateObjectBase
    {
        [Space] public float stickyScore;
    }
}

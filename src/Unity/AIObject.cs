/*
 * Base asset for AI machines that returns the machine's built description as an untyped object.
 */
using UnityEngine;

namespace BRANETEC.Unity
{
    public abstract class AIObject : ScriptableObject
    {
        public abstract object GetGenericDesc();
    }
}

/*
 * Small value types for the AI runtime. FSMId wraps an integer in which 0 means invalid, so a
 * default-constructed id is invalid. StateComps holds a state's component data along with a
 * starting completion mask and releases that data when disposed.
 */
using GGECS;
using GGUtil.Misc;
using GGECS.Parameters;
using GGECS.Unity;
using UnityEngine;
using Sirenix.OdinInspector;
using System;

namespace BRANETEC
{
    public struct FSMId : IEquatable<FSMId>
    {
        internal readonly int id;

        internal const int INVALID_ID = 0;

        public static FSMId invalid => new(INVALID_ID);

        public bool isValid => id != INVALID_ID;

        public FSMId(int id)
        {
            this.id = id;
        }

        public bool Equals(FSMId other)
        {
            return id == other.id;
        }

        public override bool Equals(object obj)
        {
            if (obj is FSMId key)
            {
                return Equals(key);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        public override string ToString()
        {
            return $"Id: {id}";
        }
    }

    internal struct StateComps : IDisposable
    {
        public int startingCompleteMask;
        public ValueTypeList8<ComponentData> comps;

        /// <summary>
        /// A state whose starting mask already equals AIGlobal.STATE_COMPLETE is not completable.
        /// </summary>
        public bool isCompletable => startingCompleteMask != AIGlobal.STATE_COMPLETE;

        /// <summary>
        /// Disposes each held ComponentData in list order.
        /// </summary>
        public void Dispose()
        {
            int compCount = comps.Count;
            for(int i = 0; i < compCount; i++)
            {
                comps[i].Dispose();
            }
        }
    }
}

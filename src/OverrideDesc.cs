/*
 * Describes override sets. AIOverrideId is a value-equal int handle, and OverrideDesc collects
 * entries that pair a state id with an FSM or utility machine id.
 */
namespace BRANETEC
{
    using System;
    using System.Collections.Generic;
    using GGECS;
    using GGECS.Parameters;
    using GGUtil.Serialization;
    using global::Unity.Mathematics;

    public struct AIOverrideId : IEquatable<AIOverrideId>
    {
        internal readonly int id;
        /// <summary>
        /// Because 0 is the invalid id, default(AIOverrideId) is invalid as well.
        /// </summary>
        internal const int INVALID_ID = 0;

        public AIOverrideId(int id)
        {
            this.id = id;
        }

        public static AIOverrideId invalid => new AIOverrideId(INVALID_ID);
        public bool isValid => id != INVALID_ID;
        
        /// <summary>
        /// Equality and hash depend only on id, so ids built from the same int are interchangeable
        /// as keys.
        /// </summary>
        public bool Equals(AIOverrideId other)
        {
            return id == other.id;
        }

        public override bool Equals(object obj)
        {
            return obj is AIOverrideId other && Equals(other);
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
    
    public class OverrideDesc
    {
        internal AIOverrideId id;
        /// <summary>
        /// Entries are appended in call order with no check for a state being added twice.
        /// </summary>
        internal List<OverrideEntry> entries = new List<OverrideEntry>();

        public OverrideDesc(int id)
        {
            this.id = new AIOverrideId(id);
        }

        public void Add(AIStateId stateId, FSMId fsmId)
        {
            var entry = new OverrideEntry();

            entry.stateId = stateId;
            entry.fsmId = fsmId;

            entries.Add(entry);
        }

        public void Add(AIStateId stateId, UtilityId utilityId)
        {
            var entry = new OverrideEntry();

            entry.stateId = stateId;
            entry.utilityId = utilityId;

            entries.Add(entry);
        }

        /// <summary>
        /// Both machine ids are left at their defaults.
        /// </summary>
        public void AddInvalid(AIStateId stateId)
        {
            var entry = new OverrideEntry();

            entry.stateId = stateId;

            entries.Add(entry);
        }

        /// <summary>
        /// A machineDesc that is neither FSMDesc nor UtilityDesc produces an entry like AddInvalid.
        /// </summary>
        public void Add(StateDesc stateDesc, MachineDesc machineDesc)
        {
            var entry = new OverrideEntry();
            entry.stateId = stateDesc.id;

            if (machineDesc is FSMDesc fsmDesc)
            {
                entry.fsmId = fsmDesc.id;
            }
            else if (machineDesc is UtilityDesc utilityDesc)
            {
                entry.utilityId = utilityDesc.id;
            }

            entries.Add(entry);
        }
    }
}

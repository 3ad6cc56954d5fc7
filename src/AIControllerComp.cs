/*
 * Holds the list of machines an AI controller runs, plus an override id set by SetOverrides.
 * SetStartingMachine appends an entry that starts in the enter state, for either an FSM or a
 * utility machine. SetCompleted records that a state component has completed by OR-ing its bit
 * into the completion mask of the matching machine. AIControlledMachine carries each entry's
 * state, completion bits, child status, running time and parameters.
 */
using System;
using Unity.Collections;
using GGECS;
using GGECS.Parameters;
using GGUtil.Misc;

namespace BRANETEC
{
    public struct AIControllerComp : IECSComponent
    {
        /// <summary>
        /// Entries keep the order of SetStartingMachine calls and are searched by linear scan.
        /// </summary>
        internal ValueTypeList4<AIControlledMachine> machines;
        internal AIOverrideId                        overrideId;

        /// <summary>
        /// Finds the first machine whose current state equals completeFor.id, ORs completeFor.mask
        /// into its mask and writes the local back, because the local is a struct copy and the
        /// change would otherwise be lost. For example, mask 0b001 with completeFor.mask 4 becomes
        /// 0b101. Throws ArgumentException when no machine is in that state.
        /// </summary>
        public void SetCompleted<T>(T stateComp) where T : IAICompletableStateComp
        {
            var machinesCount = machines.Count;
            var completeFor   = stateComp.completeFor;

            for (int i = 0; i < machinesCount; i++)
            {
                var machine = machines[i];

                if (machine.stateId.Equals(completeFor.id))
                {
                    machine.stateCompleteMask |= completeFor.mask;
                    machines[i]               =  machine;
                    return;
                }
            }

            throw new ArgumentException();
        }

        public bool HasStartingMachine()
        {
            return machines.Count > 0;
        }

        /// <summary>
        /// Each call appends another entry rather than replacing an earlier one.
        /// </summary>
        public void SetStartingMachine(FSMId id)
        {
            AIControlledMachine machine = default;
            machine.machine.fsmId    = id;
            machine.stateId          = AIStateId.enter;

            machines.Add(machine);
        }

        public void SetOverrides(AIOverrideId id)
        {
            this.overrideId = id;
        }

        public void SetStartingMachine(UtilityId id)
        {
            AIControlledMachine machine = default;
            machine.machine.utilityId = id;
            machine.stateId           = AIStateId.enter;

            machines.Add(machine);
        }
    }

    struct AIControlledMachine
    {
        public AIStateId                    stateId;
        public int                          stateCompleteMask;

        public bool                         childCompletable;
        public bool                         childComplete;
        public bool                         isControllerComplete { get { return stateId.isExitState; } }
        public bool                         isComplete           { get { return stateCompleteMask == AIGlobal.STATE_COMPLETE && (!childCompletable || childComplete); } }
        private short                       __padding0;

        public AIMachine                    machine;
        public float                        durationRunning;
        public ValueTypeArray4<ECSParameter> parameters;

        public bool                         IsFSM()                          { return machine.IsFSM(); }
        public bool                         IsUtilityMachine()               { return machine.IsUtilityMachine(); }
        public bool                         IsValidMachine()                 { return machine.IsValidMachine(); }
        public FSMId                        GetFSMId()                       { return machine.GetFSMId(); }
        public UtilityId                    GetUtilityId()                   { return machine.GetUtilityId(); }
    }
}

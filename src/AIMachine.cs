/*
 * Identifies a machine as an FSM, a utility machine or neither by comparing each id with its
 * invalid value; a machine counts as valid when either id is set.
 */
namespace BRANETEC
{
    /// <summary>
    /// Machines can be FSMs or Utility machines.
    /// </summary>
    internal struct AIMachine
    {
        public FSMId fsmId;
        public UtilityId utilityId;


        public bool IsFSM()               { return !fsmId.Equals(FSMId.invalid); }
        public bool IsUtilityMachine()    { return !utilityId.Equals(UtilityId.invalid); }
        public bool IsValidMachine()      { return IsFSM() || IsUtilityMachine(); }

        public FSMId GetFSMId()           { return fsmId; }
        public UtilityId GetUtilityId()   { return utilityId; }
    }
}

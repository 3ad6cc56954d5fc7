/*
 * Record tying a state id to an FSM id and a utility id.
 */
namespace BRANETEC
{
    struct OverrideEntry
    {
        public AIStateId stateId;
        public FSMId fsmId;
        public UtilityId utilityId;
    }
}

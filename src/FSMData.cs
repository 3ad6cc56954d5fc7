/*
 * Holds a state machine's starting state, its parameter type table and a completability flag.
 */
namespace BRANETEC
{
    struct FSMData
    {
        public AIStateId startingState;
        public MachineParameterTypes parameters;
        public bool isCompletable;
    }
}

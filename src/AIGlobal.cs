/*
 * Shared counts of machine parameter slots, a completion state constant, and the two parameter
 * kinds.
 */
namespace BRANETEC
{
    static class AIGlobal
    {
        public const int SHORT_MACHINE_PARAMS_COUNT = 4;
        public const int MACHINE_PARAMS_COUNT = 8;

        public const int STATE_COMPLETE = 255;
    }

    enum AIParameterType : byte
    {
        Parameter,
        Frame
    }
}

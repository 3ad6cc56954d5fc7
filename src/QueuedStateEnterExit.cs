/*
 * One queued enter or exit of a state component for an entity.
 */
using GGECS;

namespace BRANETEC
{
    struct QueuedStateEnterExit
    {
        public StateChange change;
        public AIStateCompId state;
        public ECSEntity entity;
    }
}

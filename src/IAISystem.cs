/*
 * Contract for systems that accept a factory for creating active-entity queries.
 */
using GGECS;

namespace BRANETEC
{
    interface IAISystem
    {
        void SetCreateSimActiveEntityQueryDelegate(CreateEntityQueryDelegate createEntityQuery);
    }
}

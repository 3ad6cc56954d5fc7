/*
 * Delegate for a parameterless factory that returns an entity query.
 */
using GGECS;

namespace BRANETEC
{
    public delegate EntityQueryBase CreateEntityQueryDelegate();
}

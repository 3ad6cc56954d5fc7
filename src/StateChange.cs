/*
 * Two-value enum that tells a state enter from a state exit.
 */
namespace BRANETEC
{
    public enum StateChange
    {
        Enter,
        Exit,
    }
}

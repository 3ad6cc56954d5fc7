/*
 * Lists four condition kinds: parameter, duration, completion and variant.
 */
namespace BRANETEC
{
    public enum FSMConditionType
    {
        Parameter,
        Duration,
        Complete,
        Variant,
    }
}

/*
 * The five consideration kinds: parameter, duration, random, completion and variant.
 */
namespace BRANETEC
{
    public enum UtilityConsiderationType
    {
        Parameter,
        Duration,
        Random,
        Complete,
        Variant,
    }
}

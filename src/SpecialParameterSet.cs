/*
 * Special modes for setting a parameter: none, random or increment.
 */
namespace BRANETEC
{
    enum SpecialParameterSet : byte
    {
        None,
        Random,
        Increment
    }
}

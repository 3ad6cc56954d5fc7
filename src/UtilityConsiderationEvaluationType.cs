/*
 * Chooses whether an integer consideration scores by equality or through a curve.
 */
namespace BRANETEC
{
    public enum UtilityConsiderationEvaluationType
    {
        Equality,
        Curve,
    }
}

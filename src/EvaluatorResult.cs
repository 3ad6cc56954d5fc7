/*
 * Lists three evaluation outcomes: a state, a decider or no result.
 */
namespace BRANETEC
{
    enum EvaluatorResult
    {
        State,
        Decider,
        NoResult,
    }
}

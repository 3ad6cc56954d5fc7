/*
 * Copies utility evaluation results into plain managed classes, one level at a time: transition to
 * deciders to evaluators. Each constructor walks its source array and builds a matching array of
 * copies. Consideration scores are converted with ToArray.
 */
using BRANETEC.Unity;
using GGECS;
using GGECS.Parameters;

namespace BRANETEC.Unity
{
    internal class SafeUtilityTransitionResult
    {
        public SafeUtilityDeciderResult[] deciderResults;

        public SafeUtilityTransitionResult(UtilityTransitionResult result)
        {
            // The array is sized to the source length, so decider order and indices match the
            // original result.
            deciderResults = new SafeUtilityDeciderResult[result.deciderResults.Length];
            for (int d = 0; d < result.deciderResults.Length; d++)
            {
                deciderResults[d] = new SafeUtilityDeciderResult(result.deciderResults[d]);
            }
        }
    }

    internal class SafeUtilityDeciderResult
    {
        public int winningEvaluatorIndex;
        public SafeUtilityEvaluatorResult[] evaluatorResults;
        public float threshold;

        public SafeUtilityDeciderResult(UtilityDeciderResult result)
        {
            winningEvaluatorIndex = result.winningEvaluatorIndex;
            // Evaluator entries keep their source order, so winningEvaluatorIndex refers to the
            // same evaluator in the copy.
            evaluatorResults = new SafeUtilityEvaluatorResult[result.evaluatorResults.Length];
            threshold = result.threshold;
            for (int d = 0; d < result.evaluatorResults.Length; d++)
            {
                evaluatorResults[d] = new SafeUtilityEvaluatorResult(result.evaluatorResults[d]);
            }
        }
    }

    internal class SafeUtilityEvaluatorResult
    {
        public float finalScore;
        public float[] considerationScores;

        public SafeUtilityEvaluatorResult(UtilityEvaluatorResult result)
        {
            finalScore = result.finalScore;
            considerationScores = result.considerationScores.ToArray();
        }
    }
}

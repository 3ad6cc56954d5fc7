using GGECS;

namespace BRANETEC
{
    /// <summary>
    /// State component that records when and how it was completed.
    /// </summary>
    public interface IAICompletableStateComp : IAIStateBase, IECSComponent
    {
        AICompleteFor completeFor { get; set; }
    }
}

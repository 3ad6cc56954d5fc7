/*
 * Wraps AIAdditionalMachineParametersComp in an ECSSerializedComponentBehaviour so it can be
 * attached as a behaviour.
 */
namespace BRANETEC
{
    using GGECS.Unity;

    public class AIAdditionalMachineParametersComponent : ECSSerializedComponentBehaviour<AIAdditionalMachineParametersComp>
    {
    }
}

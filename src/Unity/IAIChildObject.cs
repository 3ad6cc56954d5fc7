/*
 * Contract for editor objects that can report their parent AI machine.
 */
namespace BRANETEC.Unity
{
    public interface IAIChildObject
    {
        AIMachineObject GetAIParent();
    }
}

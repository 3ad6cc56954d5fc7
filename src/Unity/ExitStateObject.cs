/*
 * Empty node marking an FSM exit, which FSMObject maps to StateDesc.GetExitState().
 */
namespace BRANETEC.Unity
{
    internal class ExitStateObject : NodeObjectBase
    {
        
    }
}

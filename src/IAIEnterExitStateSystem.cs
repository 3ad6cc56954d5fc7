/*
 * Contract for systems that schedule work on state enters and exits from a job handle, build
 * cached job data, and may require completing all dependencies.
 */
using Unity.Jobs;

namespace BRANETEC
{
    public interface IAIEnterExitStateSystem
    {
        bool completeAllEnterExitDependencies { get; }

        JobHandle OnEntered(StateEnters enters, JobHandle handle);
        JobHandle OnExited(StateExits exits, JobHandle handle);

        void BuildCachedEnterExitJobDatas(StateEnters enters, StateExits exits);
    }
}

/*
 * FSM state asset that adds outgoing transitions, which FSMObject converts after all states are
 * described.
 */
using System.Collections.Generic;

namespace BRANETEC.Unity
{
    internal class FSMStateObject : StateObjectBase
    {
        public List<FSMTransitionObject> transitions = new List<FSMTransitionObject>();
    }
}

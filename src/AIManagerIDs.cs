/*
 * Value-type ids for AI states and state components, compared by their wrapped value. AIStateId
 * reserves zero as invalid and the two highest int values for the enter and exit pseudo-states.
 */
using GGECS;

namespace BRANETEC
{
    public struct AIStateId : System.IEquatable<AIStateId>
    {
        internal int id;

        /// <summary>
        /// Enter and exit sit at the top of the int range, so ordinary state ids from 1 to
        /// int.MaxValue - 2 never collide with them.
        /// </summary>
        internal const int ENTER_STATE_ID = int.MaxValue - 1;
        internal const int EXIT_STATE_ID  = int.MaxValue;
        /// <summary>
        /// Zero is invalid, so a default AIStateId is invalid.
        /// </summary>
        internal const int INVALID_ID     = 0;

        public bool isEnterState => id == ENTER_STATE_ID;
        public bool isExitState  => id == EXIT_STATE_ID;
        public bool isValid      => id != INVALID_ID;

        public static AIStateId invalid { get { return new AIStateId(INVALID_ID); } }
        public static AIStateId enter   { get { return new AIStateId(ENTER_STATE_ID); } }
        public static AIStateId exit    { get { return new AIStateId(EXIT_STATE_ID); } }

        public AIStateId(int id)
        {
            this.id = id;
        }

        public bool Equals(AIStateId other) => id == other.id;
        public override bool Equals(object obj) => (obj is AIStateId stateId) && Equals(stateId);

        public override int GetHashCode() => id.GetHashCode();

        /// <summary>
        /// Reports the pseudo-states by name; otherwise the number is printed, for example id 5
        /// prints "Id: 5".
        /// </summary>
        public override string ToString()
        {
            if(isEnterState)
                return $"Id: ENTER";
            if(isExitState)
                return $"Id: EXIT";

            return $"Id: {id}";
        }
    }

    internal struct AIStateCompId : System.IEquatable<AIStateCompId>
    {
        public readonly ECSComponentId compId;

        public bool isValid => compId.isValid;

        public AIStateCompId(ECSComponentId stateCompId)
        {
            this.compId = stateCompId;
        }

        public bool Equals(AIStateCompId other) => compId.Equals(other.compId);
        public override bool Equals(object obj) => (obj is AIStateCompId stateCompId) && Equals(stateCompId);

        public override int GetHashCode() => compId.GetHashCode();
    }
}

/*
 * Identifies a parameter an AI reads: either a slot in the machine's own parameter array or an
 * entry in the ECS parameter database. A nonzero machineId marks a machine slot and stores that
 * slot's index plus one, so the zero default, which invalid also returns, counts as a database id.
 */
using GGECS.Parameters;

namespace BRANETEC
{
    internal struct AIParameterId : System.IEquatable<AIParameterId>
    {
        public ushort machineId;//Machine id is not zero based.
        public ECSParameterId parameterId;

        public bool isMachineParameter => machineId > 0;

        public static AIParameterId invalid => default;

        public static AIParameterId CreateMachineAIParameterId(ushort index)
        {
            return new AIParameterId()
            {
                machineId = (ushort)(index + 1)//This creates a one based machine id.
            };
        }

        public static AIParameterId CreateDatabaseAIParameterId(ECSParameterId id)
        {
            return new AIParameterId()
            {
                parameterId = id
            };
        }

        public bool Equals(AIParameterId other)
        {
            return machineId == other.machineId && parameterId.Equals(other.parameterId);
        }

        public override bool Equals(object obj)
        {
            if (obj is AIParameterId id)
            {
                return Equals(id);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Equals compares both fields, but the hash uses only the field that applies to the
            // kind of id, so equal ids still hash alike.
            return isMachineParameter ? machineId.GetHashCode() : parameterId.GetHashCode();
        }

        public int GetMachineParameterIndex()
        {
            // Reverses the plus one, so index 2 becomes machineId 3 and maps back to 2; on a
            // database id this yields -1.
            return machineId - 1;
        }
    }
}

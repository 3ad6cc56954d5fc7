namespace BRANETEC
{
    /// <summary>
    /// Completion record naming a state and a mask.
    /// </summary>
    public struct AICompleteFor
    {
        internal AIStateId id;

        internal int mask;
    }
}

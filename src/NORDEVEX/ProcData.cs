namespace NORDEVEX
{
    /// <summary>
    /// Status effect an attack may put on what it hits: with the given chance, for duration
    /// seconds, at value. useProcHandler also reports the hit back as a ProcPoint.
    /// </summary>
    public struct ProcData
    {
        public bool useProcHandler;
        public StatusEffectID statusEffectID;
        public float chance;
        public float duration;
        public float value;
        public float indicatorParameter;
    }
}

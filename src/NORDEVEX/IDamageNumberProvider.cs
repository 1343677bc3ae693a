namespace NORDEVEX
{
    /// <summary>
    /// Pop-up numbers over the hero: heals, dodges and nullified hits.
    /// </summary>
    public interface IDamageNumberProvider
    {
        void SpawnHealthNumber(float value);
        void SpawnDodgedText();
        void SpawnNullifiedNumber(float value);
    }
}

namespace NORDEVEX
{
    /// <summary>
    /// A runtime bonus set by a character perk of the given type. Entries with isPerk can be left
    /// out of the bonus sum.
    /// </summary>
    public class BonusPowerUpRuntimeCharacterPerkType : BonusPowerUpRuntimeType
    {
        public bool isPerk;
        public CharacterPerk.PerkType perkType;

        public BonusPowerUpRuntimeCharacterPerkType(bool isPerk, CharacterPerk.PerkType perkType)
        {
            this.isPerk = isPerk;
            this.perkType = perkType;
        }

        public override bool Equals(object obj)
        {
            return obj is BonusPowerUpRuntimeCharacterPerkType other && other.isPerk == isPerk && other.perkType.Equals(perkType);
        }

        public override int GetHashCode()
        {
            return (isPerk ? 1 : 0) ^ (perkType.GetHashCode() << 1);
        }
    }
}

/*
 * Holds per-combatant stat modifiers whose defaults are neutral values: zero offsets and a speed
 * multiplier of 1. Reset restores every public instance field by copying it from one shared
 * default instance through reflection.
 */
using System.Reflection;

namespace NORDEVEX
{
  public class CombatStatModifiers
  {
    /// <summary>
    /// Reset relies on this shared instance keeping its initial values; writing to it would change
    /// what every Reset restores.
    /// </summary>
    private static CombatStatModifiers _DefaultValue = null;

    public bool isOutOfExistence = false;
    public float modHitChance = 0.0f;
    public float modDodgeChance = 0.0f;
    public float modSpeedMultiplier = 1.0f;
    public float modSpeedAttackPercentage = 0.0f;
    public float modAttackDamagePercentageBonus = 0.0f;
    public float modArmor = 0.0f;
    public float modArmorPercentage = 0.0f;
    public float modAttackDamagePercentageReduction= 0.0f;
    public float modAttackDamagePercentageTaken = 0.0f;
    public float modLifeSteal = 0.0f;


    public static CombatStatModifiers DefaultValue()
    {
      if(_DefaultValue == null)
      {
        _DefaultValue = new CombatStatModifiers();
      }
      return _DefaultValue;
    }

    public void Reset()
    {
      // GetFields without flags returns public fields only, so the private static cache is never
      // copied.
      FieldInfo[] fields = this.GetType().GetFields();
      CombatStatModifiers defaultValue = CombatStatModifiers.DefaultValue();
      for(int i=0; i<fields.Length; i++)
      {
        fields[i].SetValue(this, fields[i].GetValue(defaultValue));
      }
    }
  }
}

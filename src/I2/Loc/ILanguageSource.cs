/*
 * Interface exposing a settable LanguageSourceData through one property.
 */
namespace I2.Loc
{
    public interface ILanguageSource { LanguageSourceData SourceData { get; set; } }
}

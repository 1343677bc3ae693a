// Stand-in for Unity.VisualScripting.Sequence: the visual-scripting sequence unit, which the game names in one unused field.
namespace Unity.VisualScripting
{
    public class Sequence
    {
    }
}

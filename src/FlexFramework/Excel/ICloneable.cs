/*
 * Copy interface limited to reference types, offering deep and shallow clones of the same type.
 */
namespace FlexFramework.Excel
{
    public interface ICloneable<T> where T : class
    {
        T DeepClone();
        T ShallowClone();
    }
}

/*
 * Four interfaces that build objects from data. The row forms return one object per Row, and the
 * table forms return a sequence for a whole Table. The generic forms fix the result type T.
 */
using System.Collections.Generic;

namespace FlexFramework.Excel
{
    public interface IGenerator
    {
        object Instantiate(Row row);
    }

    public interface ITableGenerator
    {
        IEnumerable<object> Instantiate(Table table);
    }

    public interface IGenerator<T>
    {
        T Instantiate(Row row);
    }

    public interface ITableGenerator<T>
    {
        IEnumerable<T> Instantiate(Table table);
    }
}

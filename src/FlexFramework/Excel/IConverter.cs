/*
 * Interface that turns a string into an object and reports the Type it produces.
 */
using System;

namespace FlexFramework.Excel
{
    public interface IConverter
    {
        object Convert(string input);

        Type Type { get; }
    }
}

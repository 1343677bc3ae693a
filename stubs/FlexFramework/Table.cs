// Stand-in for FlexFramework.Excel's Table and Row: a sheet and one of its rows, which the first-commit generator interfaces name (src reads no table).
namespace FlexFramework.Excel
{
    public class Table
    {
    }

    public class Row
    {
    }
}

/*
 * One table column, as filled from a column-query row by DBObjectFactory.BuildColumnFromRow.
 */
namespace Evdanix.Common.DBReflector
{
    public interface IColumn
    {
        string Name { get; set; }
        bool IsNullable { get; set; }
        string TableName { get; set; }
        int OrdinalPosition { get; set; }
        string DataType { get; set; }
        int CharacterMaxLength { get; set; }
        bool IsPrimaryKey { get; set; }
    }
}

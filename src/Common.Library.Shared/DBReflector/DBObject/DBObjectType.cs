namespace Evdanix.Common.DBReflector
{
    /// <summary>
    /// Specifies what type of database a db object is
    /// </summary>
    public enum DBObjectType { Table, Procedure, Function, View, Other}
}

using System.Data;

namespace GarletorUtils.Structs
{
    /// <summary>One SQL parameter. A struct: callers change and add one variable more than once.</summary>
    public struct DBParam
    {
        public string Name { get; set; }
        public DbType DBType { get; set; }
        public object Value { get; set; }
    }
}

// Stand-in for SQLiteNetExtensions (not served here): the relationship attributes that the models use.
// They derive from SQLite.IgnoreAttribute, so sqlite-net makes no column for a relationship property.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType) { ForeignType = foreignType; }
        public Type ForeignType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
        public bool ReadOnly { get; set; }
        public bool Has(CascadeOperation operation) => (CascadeOperations & operation) == operation;
    }

    public class ManyToOneAttribute : RelationshipAttribute { }

    public class OneToManyAttribute : RelationshipAttribute { }

    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType) { IntermediateType = intermediateType; }
        public Type IntermediateType { get; }
    }
}

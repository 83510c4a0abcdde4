// Stand-in for the SQLiteNetExtensions package (not served here): only the ForeignKey attribute
// that the Model's entities carry. As in the package, a foreign key column is also indexed.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; private set; }
    }
}

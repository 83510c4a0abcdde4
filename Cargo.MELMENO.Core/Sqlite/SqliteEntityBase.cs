using SQLite;

namespace Cargo.MELMENO.Core.Sqlite
{
    /// <summary>
    /// Base of every stored entity: an auto-increment key that SQLite assigns on insert.
    /// </summary>
    public abstract class SqliteEntityBase
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
    }
}

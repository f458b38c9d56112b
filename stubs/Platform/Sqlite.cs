// Stand-in for SQLite.Net-PCL, SQLite.Net.Async-PCL, SQLite.Net.Platform.XamarinAndroid, SQLiteNetExtensions and
// SQLiteNetExtensions.Async: the members the app calls, handing the storage on to the served sqlite-net-pcl.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteAsyncConnection = SQLite.Net.Async.SQLiteAsyncConnection;
using SQLiteConnectionWithLock = SQLite.Net.SQLiteConnectionWithLock;
using SQLiteNetExtensions.Attributes;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Marks the key. sqlite-net knows only its own attribute, so every type is mapped with
    /// CreateFlags.ImplicitPK, which makes the property named Id the key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    /// <summary>
    /// The platform object is empty, and SQLiteConnectionWithLock ignores it; the served sqlite-net
    /// opens the database file itself.
    /// </summary>
    public class SQLitePlatformAndroid { }
}

namespace SQLite.Net
{
    public class SQLiteConnectionString
    {
        public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks)
        {
            DatabasePath = databasePath;
            StoreDateTimeAsTicks = storeDateTimeAsTicks;
        }

        public string DatabasePath { get; }
        public bool StoreDateTimeAsTicks { get; }
    }

    public class SQLiteConnectionWithLock : SQLiteConnection
    {
        public SQLiteConnectionWithLock(Platform.XamarinAndroid.SQLitePlatformAndroid platform, SQLiteConnectionString connectionString)
            : base(connectionString.DatabasePath, connectionString.StoreDateTimeAsTicks) { }

        /// <summary>The type's mapping, with Id as the key.</summary>
        public TableMapping Map(Type type) => GetMapping(type, CreateFlags.ImplicitPK);
    }
}

namespace SQLite.Net.Async
{
    public class SQLiteAsyncConnection
    {
        /// <summary>
        /// One static lock serializes every SQLiteAsyncConnection in the process, and Run executes
        /// the operation on the caller's thread, so each returned task is already complete;
        /// SQLite.Net.Async runs the work on a background task instead.
        /// </summary>
        static readonly object Lock = new object();
        readonly Func<SQLiteConnectionWithLock> connectionFactory;
        SQLiteConnectionWithLock connection;

        public SQLiteAsyncConnection(Func<SQLiteConnectionWithLock> connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>Runs one operation under the lock, the type mapped first; a failure comes back in the task.</summary>
        internal Task<T> Run<T>(Type type, Func<SQLiteConnectionWithLock, T> operation)
        {
            try
            {
                lock (Lock)
                {
                    connection = connection ?? connectionFactory();
                    if (type != null)
                        connection.Map(type);
                    return Task.FromResult(operation(connection));
                }
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        public AsyncTableQuery<T> Table<T>() where T : new() => new AsyncTableQuery<T>(this, query => query);
        public Task<T> GetAsync<T>(object pk) where T : new() => Run(typeof(T), c => c.Get<T>(pk));
        public Task<int> InsertAsync(object item) => Run(item.GetType(), c => c.Insert(item));
        public Task<int> InsertAllAsync<T>(IEnumerable<T> items) => Run(typeof(T), c => c.InsertAll(items));
        public Task<int> UpdateAsync(object item) => Run(item.GetType(), c => c.Update(item));
        public Task<int> DeleteAllAsync<T>() => Run(typeof(T), c => c.DeleteAll<T>());
        public Task<int> DropTableAsync<T>() where T : new() => Run(typeof(T), c => c.DropTable<T>());
        public Task<CreateTableResult> CreateTableAsync<T>() where T : new() => Run(typeof(T), c => c.CreateTable<T>(CreateFlags.ImplicitPK));
        public Task<CreateTablesResult> CreateTablesAsync(params Type[] types) => Run(null, c => c.CreateTables(CreateFlags.ImplicitPK, types));
    }

    /// <summary>
    /// Only ordering and ToListAsync are offered here; the library's AsyncTableQuery has more, such
    /// as Where, Take and Skip.
    /// </summary>
    public class AsyncTableQuery<T> where T : new()
    {
        readonly SQLiteAsyncConnection db;
        readonly Func<TableQuery<T>, TableQuery<T>> query;

        internal AsyncTableQuery(SQLiteAsyncConnection db, Func<TableQuery<T>, TableQuery<T>> query)
        {
            this.db = db;
            this.query = query;
        }

        public AsyncTableQuery<T> OrderBy<U>(Expression<Func<T, U>> key) => new AsyncTableQuery<T>(db, q => query(q).OrderBy(key));
        public AsyncTableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> key) => new AsyncTableQuery<T>(db, q => query(q).OrderByDescending(key));
        public Task<List<T>> ToListAsync() => db.Run(typeof(T), c => query(c.Table<T>()).ToList());
    }
}

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Only All exists here, and nothing shown reads CascadeOperations: GetChildren with recursive
    /// follows every relationship, while SQLiteNetExtensions also has CascadeRead, CascadeInsert
    /// and CascadeDelete and cascades only where those are set.
    /// </summary>
    public enum CascadeOperation { All }

    /// <summary>A list filled from other tables; sqlite-net ignores it as a column.</summary>
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>The children hold a [ForeignKey] to this type.</summary>
    public class OneToManyAttribute : RelationshipAttribute { }

    /// <summary>Rows of the link type hold a [ForeignKey] to each side.</summary>
    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType)
        {
            IntermediateType = intermediateType;
        }

        public Type IntermediateType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static T GetWithChildren<T>(this SQLiteConnectionWithLock connection, object pk, bool recursive = false) where T : new()
        {
            var item = connection.Get<T>(pk);
            connection.GetChildren(item, recursive);
            return item;
        }

        public static List<T> GetAllWithChildren<T>(this SQLiteConnectionWithLock connection, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var query = connection.Table<T>();
            var items = (filter == null ? query : query.Where(filter)).ToList();
            foreach (var item in items)
                connection.GetChildren(item, recursive);
            return items;
        }

        /// <summary>Fills the item's relationship lists; recursive goes on into the children's lists.</summary>
        public static void GetChildren(this SQLiteConnectionWithLock connection, object item, bool recursive)
        {
            var key = connection.Map(item.GetType()).PK?.GetValue(item);
            foreach (var property in Relationships(item.GetType()))
            {
                var childType = property.PropertyType.GetGenericArguments()[0];
                var childMap = connection.Map(childType);
                var link = property.GetCustomAttribute<ManyToManyAttribute>()?.IntermediateType;
                var children = link == null
                    ? Rows(connection, childType, ForeignKey(childType, item.GetType()), key)
                    : Rows(connection, link, ForeignKey(link, item.GetType()), key)
                        .Select(row => connection.Find(ForeignKey(link, childType).GetValue(row), childMap))
                        .Where(child => child != null);
                var list = (IList)Activator.CreateInstance(property.PropertyType);
                foreach (var child in children)
                {
                    list.Add(child);
                    if (recursive)
                        connection.GetChildren(child, true);
                }
                property.SetValue(item, list);
            }
        }

        internal static IEnumerable<PropertyInfo> Relationships(Type type) =>
            type.GetProperties().Where(p => p.IsDefined(typeof(RelationshipAttribute)));

        /// <summary>The property of owner that holds the key of target.</summary>
        internal static PropertyInfo ForeignKey(Type owner, Type target) =>
            owner.GetProperties().First(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == target);

        static List<object> Rows(SQLiteConnectionWithLock connection, Type type, PropertyInfo foreignKey, object key)
        {
            var map = connection.Map(type);
            return connection.Query(map, $"select * from [{map.TableName}] where [{foreignKey.Name}] = ?", key);
        }
    }

    public static class WriteOperations
    {
        public static void InsertOrReplaceAllWithChildren(this SQLiteConnectionWithLock connection, IEnumerable elements, bool recursive = false)
        {
            connection.RunInTransaction(() =>
            {
                foreach (var element in elements)
                    InsertOrReplaceWithChildren(connection, element, recursive);
            });
        }

        /// <summary>
        /// Writes the item and its relationships: the children's foreign keys and the link rows. Only
        /// recursive writes the children themselves, with their own relationships.
        /// </summary>
        static void InsertOrReplaceWithChildren(SQLiteConnectionWithLock connection, object item, bool recursive)
        {
            var type = item.GetType();
            var key = connection.Map(type).PK.GetValue(item);
            connection.InsertOrReplace(item, type);
            foreach (var property in ReadOperations.Relationships(type))
            {
                var childType = property.PropertyType.GetGenericArguments()[0];
                var childMap = connection.Map(childType);
                var children = ((IEnumerable)property.GetValue(item) ?? new object[0]).Cast<object>().ToList();
                var link = property.GetCustomAttribute<ManyToManyAttribute>()?.IntermediateType;
                if (link == null)
                {
                    var foreignKey = ReadOperations.ForeignKey(childType, type);
                    foreach (var child in children)
                    {
                        foreignKey.SetValue(child, key);
                        if (recursive)
                            InsertOrReplaceWithChildren(connection, child, true);
                        else
                            connection.Execute($"update [{childMap.TableName}] set [{foreignKey.Name}] = ? where [{childMap.PK.Name}] = ?", key, childMap.PK.GetValue(child));
                    }
                }
                else
                {
                    var parentKey = ReadOperations.ForeignKey(link, type);
                    var childKey = ReadOperations.ForeignKey(link, childType);
                    connection.Execute($"delete from [{connection.Map(link).TableName}] where [{parentKey.Name}] = ?", key);
                    foreach (var child in children)
                    {
                        if (recursive)
                            InsertOrReplaceWithChildren(connection, child, true);
                        var row = Activator.CreateInstance(link);
                        parentKey.SetValue(row, key);
                        childKey.SetValue(row, childMap.PK.GetValue(child));
                        connection.Insert(row);
                    }
                }
            }
        }
    }
}

namespace SQLiteNetExtensionsAsync.Extensions
{
    using SQLiteNetExtensions.Extensions;

    public static class AsyncExtensions
    {
        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection db, object pk, bool recursive = false) where T : new() =>
            db.Run(typeof(T), c => c.GetWithChildren<T>(pk, recursive));

        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection db, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new() =>
            db.Run(typeof(T), c => c.GetAllWithChildren(filter, recursive));

        public static Task InsertOrReplaceAllWithChildrenAsync(this SQLiteAsyncConnection db, IEnumerable elements, bool recursive = false) =>
            db.Run(null, c =>
            {
                c.InsertOrReplaceAllWithChildren(elements, recursive);
                return 0;
            });
    }
}

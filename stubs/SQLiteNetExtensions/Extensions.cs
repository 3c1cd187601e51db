// Stand-in for SQLiteNetExtensionsAsync (not served here): reads and writes the relationships that the
// attributes describe, recursively and without cycles, on the async connection's locked sync connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection connection, Expression<Func<T, bool>> filter = null) where T : new()
        {
            return Relations.Run(connection, conn =>
            {
                var query = conn.Table<T>();
                var items = (filter == null ? query : query.Where(filter)).ToList();
                foreach (var item in items)
                    Relations.ReadChildren(conn, item, new HashSet<Type>());
                return items;
            });
        }

        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection connection, object primaryKey) where T : new()
        {
            return Relations.Run(connection, conn =>
            {
                // A missing key gives null here, unlike the library's GetWithChildrenAsync, which
                // uses Get and throws when no row has that key.
                var item = conn.Find<T>(primaryKey);
                if (item != null)
                    Relations.ReadChildren(conn, item, new HashSet<Type>());
                return item;
            });
        }
    }

    public static class WriteOperations
    {
        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection connection, object element)
        {
            return InsertOrReplaceAllWithChildrenAsync(connection, new[] { element });
        }

        public static Task InsertOrReplaceAllWithChildrenAsync(this SQLiteAsyncConnection connection, IEnumerable elements)
        {
            // No transaction of its own: the app's transactions run on the same shared connection.
            return Relations.Run(connection, conn =>
            {
                foreach (var element in elements)
                    Relations.WriteWithChildren(conn, element, new HashSet<Type>());
                return true;
            });
        }
    }

    static class Relations
    {
        public static Task<TResult> Run<TResult>(SQLiteAsyncConnection connection, Func<SQLiteConnection, TResult> work)
        {
            return Task.Run(() =>
            {
                var conn = connection.GetConnection();
                using (conn.Lock())
                    return work(conn);
            });
        }

        static IEnumerable<(PropertyInfo Property, RelationshipAttribute Relation, Type Target)> RelationsOf(Type type) =>
            type.GetProperties()
                .Select(p => (Property: p, Relation: p.GetCustomAttribute<RelationshipAttribute>()))
                .Where(r => r.Relation != null)
                .Select(r => (r.Property, r.Relation, r.Property.PropertyType.IsGenericType ? r.Property.PropertyType.GetGenericArguments()[0] : r.Property.PropertyType));

        static PropertyInfo ForeignKey(Type owner, Type target) =>
            owner.GetProperties().First(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == target);

        static string Column(SQLiteConnection conn, Type type, PropertyInfo property) =>
            conn.GetMapping(type).FindColumnWithPropertyName(property.Name).Name;

        static object PrimaryKey(SQLiteConnection conn, object element) =>
            conn.GetMapping(element.GetType()).PK.GetValue(element);

        public static void ReadChildren(SQLiteConnection conn, object element, HashSet<Type> path)
        {
            var type = element.GetType();
            path = new HashSet<Type>(path) { type };
            foreach (var (property, relation, target) in RelationsOf(type))
            {
                // Relations without CascadeRead are never loaded here, not even on the first
                // level, and the others are always followed recursively. The library loads every
                // relation of the element and follows CascadeRead ones only when a recursive flag
                // is passed, which this stub's methods do not take.
                if (!relation.Has(CascadeOperation.CascadeRead) || path.Contains(target))
                    continue;
                var map = conn.GetMapping(target);
                List<object> children;
                if (relation is ManyToOneAttribute)
                {
                    var child = conn.Find(ForeignKey(type, target).GetValue(element), map);
                    children = child == null ? new List<object>() : new List<object> { child };
                }
                else if (relation is ManyToManyAttribute manyToMany)
                {
                    var join = manyToMany.IntermediateType;
                    var joinTable = conn.GetMapping(join).TableName;
                    children = conn.Query(map, $"SELECT c.* FROM \"{map.TableName}\" c JOIN \"{joinTable}\" j ON c.\"{map.PK.Name}\" = j.\"{Column(conn, join, ForeignKey(join, target))}\" WHERE j.\"{Column(conn, join, ForeignKey(join, type))}\" = ?", PrimaryKey(conn, element));
                }
                else
                {
                    children = conn.Query(map, $"SELECT * FROM \"{map.TableName}\" WHERE \"{Column(conn, target, ForeignKey(target, type))}\" = ?", PrimaryKey(conn, element));
                }
                foreach (var child in children)
                    ReadChildren(conn, child, path);
                if (relation is ManyToOneAttribute)
                {
                    property.SetValue(element, children.FirstOrDefault());
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(property.PropertyType);
                    children.ForEach(c => list.Add(c));
                    property.SetValue(element, list);
                }
            }
        }

        public static void WriteWithChildren(SQLiteConnection conn, object element, HashSet<Type> path)
        {
            var type = element.GetType();
            path = new HashSet<Type>(path) { type };
            // Likewise only CascadeInsert relations are written, and always recursively. The
            // library's write methods take a recursive flag and, even without it, update the
            // element's foreign keys and intermediate rows for every relation that is not
            // read-only.
            var cascades = RelationsOf(type)
                .Where(r => r.Relation.Has(CascadeOperation.CascadeInsert) && !r.Relation.ReadOnly && !path.Contains(r.Target) && r.Property.GetValue(element) != null)
                .ToList();
            foreach (var (property, _, target) in cascades.Where(r => r.Relation is ManyToOneAttribute))
            {
                var child = property.GetValue(element);
                WriteWithChildren(conn, child, path);
                ForeignKey(type, target).SetValue(element, PrimaryKey(conn, child));
            }
            conn.InsertOrReplace(element, type);
            foreach (var (property, relation, target) in cascades.Where(r => r.Relation is ManyToManyAttribute))
            {
                var join = ((ManyToManyAttribute)relation).IntermediateType;
                var ownerKey = ForeignKey(join, type);
                var childKey = ForeignKey(join, target);
                conn.Execute($"DELETE FROM \"{conn.GetMapping(join).TableName}\" WHERE \"{Column(conn, join, ownerKey)}\" = ?", PrimaryKey(conn, element));
                foreach (var child in (IEnumerable)property.GetValue(element))
                {
                    WriteWithChildren(conn, child, path);
                    var row = Activator.CreateInstance(join);
                    ownerKey.SetValue(row, PrimaryKey(conn, element));
                    childKey.SetValue(row, PrimaryKey(conn, child));
                    conn.Insert(row, join);
                }
            }
        }
    }
}

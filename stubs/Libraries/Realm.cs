// Stand-in for Realm (namespace Realms), which NuGet doesn't serve here: only the members the app
// calls. Objects are kept by their [PrimaryKey] as JSON in one file, default.realm, in the app's
// data folder (LocalApplicationData, which XDG_DATA_HOME moves).
namespace Realms
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class RealmObject
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    public class RealmConfiguration
    {
        public ulong SchemaVersion { get; set; }

        internal string DatabasePath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "default.realm");
    }

    public class Realm : IDisposable
    {
        private readonly string path;

        // Every type's objects by primary key, as the file holds them; a write works on a copy.
        private JObject pending;

        private Realm(string path)
        {
            this.path = path;
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            return new Realm(config.DatabasePath);
        }

        public IQueryable<T> All<T>() where T : RealmObject
        {
            var objects = (JObject)Load()[typeof(T).FullName] ?? new JObject();
            return objects.Properties().Select(p => p.Value.ToObject<T>()).ToList().AsQueryable();
        }

        public Transaction BeginWrite()
        {
            pending = Load();
            return new Transaction(this);
        }

        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        public void Add(RealmObject obj, bool update)
        {
            var type = obj.GetType();
            var key = type.GetProperties().First(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null)
                          .GetValue(obj).ToString();
            var objects = (JObject)pending[type.FullName] ?? (JObject)(pending[type.FullName] = new JObject());
            if (!update && objects[key] != null)
                throw new InvalidOperationException($"A {type.Name} with primary key {key} is stored already.");
            objects[key] = JObject.FromObject(obj);
        }

        public void RemoveAll()
        {
            pending.RemoveAll();
        }

        private JObject Load()
        {
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        internal void Commit()
        {
            File.WriteAllText(path, pending.ToString(Formatting.Indented));
        }

        internal void EndWrite()
        {
            pending = null;
        }

        // The file is read and written whole on each call, so an instance holds nothing open.
        public void Dispose()
        {
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Realm realm;

        internal Transaction(Realm realm)
        {
            this.realm = realm;
        }

        public void Commit()
        {
            realm.Commit();
        }

        public void Dispose()
        {
            realm.EndWrite();
        }
    }
}

/*
 * Opens a Realm database using the default configuration with schema version 1.
 */
namespace BriroVex.Helpers
{
    using BriroVex.Models;
    using Realms;

    class LocalStorage
    {
        public static Realm GetRealmInstance()
        {
            var config = new RealmConfiguration();
            config.SchemaVersion = 1;
            return Realm.GetInstance(config);
        }
    }
}

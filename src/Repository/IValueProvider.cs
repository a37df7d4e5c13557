/*
 * Stores and loads string values by key; Delete takes no key.
 */
namespace NorvoNia.Repository
{
    public interface IValueProvider
    {
        string Load(string key);

        void Save(string key, string value);

        void Delete();
    }
}

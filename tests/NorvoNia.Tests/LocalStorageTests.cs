/*
 * Checks that LocalStorage.Instance writes its values to disk and reads them back, and that
 * loading a file holding a type outside the permitted ones leaves the current values untouched.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Xunit;

namespace NorvoNia.Tests
{
    public class LocalStorageTests
    {
        [Fact]
        public void SavedValuesComeBackFromDisk()
        {
            var storage = LocalStorage.Instance;
            storage["install_id"] = "install-1";
            storage["user"] = TestData.User(true, "2026-01-01 00:00:00 UTC", "2026-02-01 00:00:00 UTC", null);
            storage.Save();
            // Waits for the save to land, then changes install_id, so only a real reload can bring
            // install-1 back.
            System.Threading.Thread.Sleep(500);
            storage["install_id"] = "changed";

            storage.LoadFromDisk();

            Assert.Equal("install-1", storage["install_id"]);
            Assert.True(storage.UserFlags.IsPremium);
        }

        [Fact]
        public void BinderRefusesTypeOutsideAllowedOnes()
        {
            string path = Path.GetTempFileName();
            using (var stream = File.Create(path))
            {
                // The StringBuilder inside the dictionary is the type the binder has to refuse.
                new BinaryFormatter().Serialize(stream, new Dictionary<string, object> { { "text", new StringBuilder("not allowed") } });
            }
            LocalStorage.Instance["marker"] = "kept";

            LocalStorage.Instance.LoadFromPath(path);

            // The refused file is expected to change nothing, so the marker set before loading is
            // still there.
            Assert.Equal("kept", LocalStorage.Instance["marker"]);
            File.Delete(path);
        }
    }
}

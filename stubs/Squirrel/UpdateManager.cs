// Stand-in for the Squirrel installer/updater library, which is not served: it reads the release list
// at the update URL and fetches a newer package, but installs nothing.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Squirrel
{
    /// <summary>
    /// One line of a RELEASES file: "SHA1 Name-1.2.3-full.nupkg size".
    /// </summary>
    public class ReleaseEntry
    {
        public string SHA1 { get; private set; }
        public string Filename { get; private set; }
        public long Filesize { get; private set; }
        public Version Version { get; private set; }

        public static ReleaseEntry ParseReleaseEntry(string line)
        {
            string[] parts = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                throw new FormatException("Invalid release entry: " + line);
            string name = Path.GetFileNameWithoutExtension(parts[1]);
            string[] nameParts = name.Split('-');
            return new ReleaseEntry
            {
                SHA1 = parts[0],
                Filename = parts[1],
                Filesize = long.Parse(parts[2]),
                Version = new Version(nameParts.First(part => part.Length > 0 && char.IsDigit(part[0])))
            };
        }
    }

    public class UpdateManager : IDisposable
    {
        private readonly string updateUrl;

        public UpdateManager(string urlOrPath)
        {
            updateUrl = urlOrPath.TrimEnd('/');
        }

        /// <summary>
        /// Finds the newest release in the release list. When it is newer than the running version
        /// its package is downloaded beside the program and its entry returned; otherwise null.
        /// </summary>
        public Task<ReleaseEntry> UpdateApp()
        {
            return Task.Run(() =>
            {
                using (var client = new WebClient())
                {
                    ReleaseEntry newest = client.DownloadString(updateUrl + "/RELEASES")
                        .Split('\n')
                        .Where(line => line.Trim().Length > 0)
                        .Select(ReleaseEntry.ParseReleaseEntry)
                        .OrderByDescending(entry => entry.Version)
                        .FirstOrDefault();
                    Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                    if (newest == null || newest.Version <= program.GetName().Version)
                        return null;
                    string packages = Path.Combine(Path.GetDirectoryName(program.Location), "packages");
                    Directory.CreateDirectory(packages);
                    client.DownloadFile(updateUrl + "/" + newest.Filename, Path.Combine(packages, newest.Filename));
                    return newest;
                }
            });
        }

        public void Dispose()
        {
        }
    }
}

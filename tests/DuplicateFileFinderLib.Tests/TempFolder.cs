using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace DuplicateFileFinderLib.Tests
{
    /// <summary>
    /// Gives each test a temporary folder of its own, removed when the test ends.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "dff-" + Guid.NewGuid().ToString("N"));

        protected TempFolder()
        {
            Directory.CreateDirectory(Root);
        }

        protected string Write(string path, string content)
        {
            string full = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, content);
            return full;
        }

        /// <summary>
        /// A finder over the given folders below Root, set up as MainWindow's scan sets it up.
        /// </summary>
        protected DuplicateFileFinder Finder(params string[] roots)
        {
            var finder = new DuplicateFileFinder();
            foreach (string root in roots)
            {
                finder.Roots.Add(new DirectoryInfo(Path.Combine(Root, root)));
            }
            return finder;
        }

        protected string Relative(string path)
        {
            return Path.GetRelativePath(Root, path).Replace('\\', '/');
        }

        /// <summary>
        /// The groups as their members' paths joined by spaces, after checking that each group
        /// has exactly one row left unmarked.
        /// </summary>
        protected string[] Groups(IEnumerable<ResultFileModel> rows)
        {
            return rows.GroupBy(n => n.Grup)
                .Select(g =>
                {
                    Assert.Single(g, n => !n.Selected);
                    return string.Join(" ", g.Select(n => Relative(n.FileName)).OrderBy(n => n, StringComparer.Ordinal));
                })
                .OrderBy(n => n, StringComparer.Ordinal)
                .ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}

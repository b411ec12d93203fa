/*
 * Gives each test fresh temp folders, since xunit builds a new instance per test: source holds
 * a.txt containing "new", and destination sits beside it.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every call appends to the same log file, so these tests stay in one class, which xunit runs
    /// one test at a time.
    /// </summary>
    public class FileOperationTests
    {
        private readonly FileOperation.FileOperation operation = new FileOperation.FileOperation();
        private readonly string source = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "source")).FullName;
        private readonly string destination;

        public FileOperationTests()
        {
            // Field initialisers run before the constructor, so source already exists here. The
            // ".." puts destination beside it under the same GUID folder, and FullName resolves
            // the ".." so the path matches the log text checked later.
            destination = Directory.CreateDirectory(Path.Combine(source, "..", "destination")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "new");
        }

        [Fact]
        public void CopiesFile()
        {
            operation.CopyFile(source, "a.txt", destination);
            Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "a.txt")));
        }

        [Fact]
        public void RemovesFileByFolderAndNameOrByPath()
        {
            string file = Path.Combine(source, "a.txt");
            // RemoveFile returns how many files it deleted: 1 here, and 0 below once a.txt is
            // gone. With a null name, the first argument is taken as the file's full path.
            Assert.Equal(1, operation.RemoveFile(source, "a.txt"));
            Assert.False(File.Exists(file));
            File.WriteAllText(file, "");
            Assert.Equal(1, operation.RemoveFile(file, null));
            Assert.False(File.Exists(file));
            Assert.Equal(0, operation.RemoveFile(source, "a.txt"));
        }

        [Fact]
        public void ReplacesFileKeepingItsAttributes()
        {
            string replaced = Path.Combine(destination, "a.txt");
            File.WriteAllText(replaced, "old");
            File.SetAttributes(replaced, FileAttributes.ReadOnly);
            operation.ReplaceFile(source, "a.txt", destination);
            Assert.Equal("new", File.ReadAllText(replaced));
            Assert.True(new FileInfo(replaced).IsReadOnly);

            // With a fourth argument, the file is read from source under that name and written to
            // destination under the second name. A missing source file throws and leaves the
            // earlier copy as it was.
            Assert.ThrowsAny<IOException>(() => operation.ReplaceFile(source, "a.txt", destination, "missing.txt"));
            Assert.Equal("new", File.ReadAllText(replaced));

            operation.ReplaceFile(source, "b.txt", destination, "a.txt");
            Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "b.txt")));
        }

        [Fact]
        public void RemovesDirectoryAndLogsIt()
        {
            Directory.CreateDirectory(Path.Combine(destination, "sub"));
            File.WriteAllText(Path.Combine(destination, "sub", "c.txt"), "");
            Assert.True(operation.RemoveDirectory(destination));
            Assert.False(Directory.Exists(destination));
            string[] log = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileOperation.log"));
            // The last log line must end with RemoveDirectory's message, character for character,
            // followed by the folder's full path.
            Assert.EndsWith(" Delete Direcotry " + destination + " is true", log[log.Length - 1]);
        }

        [Fact]
        public void MatchesFileBelowFolder()
        {
            Directory.CreateDirectory(Path.Combine(destination, "sub"));
            File.WriteAllText(Path.Combine(destination, "sub", "report-1.log"), "");
            // The name is a regular expression that is also searched in subfolders. A match
            // returns the full path, and no match returns an empty string.
            Assert.Equal(Path.Combine(destination, "sub", "report-1.log"), operation.MatchFile(destination, "^report-[0-9]+\\.log$"));
            Assert.Equal("", operation.MatchFile(destination, "^missing$"));
        }
    }
}

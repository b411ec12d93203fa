// Stand-in for the COM interop of Windows Script Host (IWshRuntimeLibrary), which is not here:
// only the members that DORSALIOManifest calls. A shortcut is saved as a plain text file.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        /// <summary>
        /// Starts nothing: there is no Windows shell to run the command in.
        /// </summary>
        public void Run(string Command)
        {
        }

        public IWshShortcut CreateShortcut(string PathLink)
        {
            return new IWshShortcut(PathLink);
        }
    }

    public class IWshShortcut
    {
        private readonly string _fullName;

        public IWshShortcut(string fullName)
        {
            _fullName = fullName;
        }

        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }
        public int WindowStyle { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Writes the target, working folder, window style and description, one to a line.
        /// </summary>
        public void Save()
        {
            File.WriteAllLines(_fullName, new[] { TargetPath, WorkingDirectory, WindowStyle.ToString(), Description });
        }
    }
}

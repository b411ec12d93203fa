/*
 * Parses one manifest file and prints its identity, files, shortcuts and scheduled tasks. It then
 * writes the CSV report into the output folder and creates the shortcuts marked for adding.
 * Parsing must come first, since every later step reads what parseFile fills in.
 */
using System;
using DORSALIO.Manifest;
using Microsoft.Win32.TaskScheduler;

namespace ManifestExample
{
    class Program
    {
        // ManifestExample.exe <manifest.xml> <output folder>
        static void Main(string[] args)
        {
            DORSALIOManifest manifest = new DORSALIOManifest();
            manifest.parseFile(args[0]);

            DORSALIOIdentity identity = manifest.DORSALIOIdentity;
            Console.WriteLine("identity: {0} {1} {2} {3}", identity.Name, identity.Version, identity.ProcessorArchitecture, identity.Language);
            // A section missing from the manifest can leave its array null, so an empty array
            // takes its place and the loop runs no times.
            DORSALIOManifestFile[] files = manifest.DORSALIOManifestFiles ?? new DORSALIOManifestFile[0];
            foreach (DORSALIOManifestFile file in files)
            {
                Console.WriteLine("file: {0} -> {1} ({2})", file.Name, string.Join("; ", file.Destinations), file.FileOperation);
            }
            DORSALIOManifestShortcut[] shortcuts = manifest.DORSALIOManifestShortcuts ?? new DORSALIOManifestShortcut[0];
            foreach (DORSALIOManifestShortcut shortcut in shortcuts)
            {
                Console.WriteLine("shortcut: {0} -> {1} ({2})", shortcut.ShortcutFile, shortcut.TargetFile, shortcut.Operation);
            }
            foreach (TaskDefinition task in manifest.DORSALIOManifestTaskSchedulers ?? new TaskDefinition[0])
            {
                Console.WriteLine("task: {0}", task.XmlText);
            }

            // The report is named after the identity's name and gets one row per file destination.
            DORSALIOManifestHelper.toCsvFile(manifest, args[1]);
            foreach (DORSALIOManifestShortcut shortcut in shortcuts)
            {
                // Shortcuts with any other operation are listed above but not created.
                if (shortcut.Operation == FileOperation.Add)
                {
                    DORSALIOManifestHelper.createShortcut(shortcut);
                }
            }
        }
    }
}

/*
 * Loads an XML install manifest (identity, files to add or delete, shortcuts and scheduled tasks)
 * into a DORSALIOManifest, and offers static helpers that build a Windows shortcut from a shortcut
 * entry and export file entries to CSV. parseFile(string) or parseXmlString feeds parse, which
 * reads manifestVersion from the root element, makes sure handlers are in the Parsers map, then
 * dispatches each direct child of the root to the handler keyed by its local name. The default
 * handlers each overwrite one property of the manifest. Child names with no handler are skipped.
 * Scheduled tasks are turned into TaskDefinition objects through a temporary file.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using IWshRuntimeLibrary;
using System.IO;
using System.Security.Cryptography;

namespace DORSALIO.Manifest
{
    public enum ProcessorArchitecture { X86, Amd64, Unknown }
    /// <summary>
    /// Shared by files and shortcuts. The text is matched case-sensitively, so only "add" and
    /// "delete" map to Add and Delete, and any other value, such as "Add", becomes Unknown.
    /// </summary>
    public enum FileOperation { Add, Delete, Unknown }

    /// <summary>
    /// Filled by parseIdentity from attributes of the dorsalioIdentity element. Version stays null
    /// when no version attribute is present.
    /// </summary>
    public class DORSALIOIdentity
    {
        public string Name { get; set; }
        public System.Version Version { get; set; }
        public ProcessorArchitecture ProcessorArchitecture { get; set; } = ProcessorArchitecture.Amd64;
        /// <summary>
        /// Kept when the identity element has no language attribute, because parseIdentity starts
        /// from a new instance.
        /// </summary>
        public string Language { get; set; } = "zh-cn";
    }

    /// <summary>
    /// Holds the result of parsing. Each section property stays null until its element is seen.
    /// Parsing again on the same instance keeps any section and ManifestVersion that the new
    /// document does not supply.
    /// </summary>
    public class DORSALIOManifest
    {
        public DORSALIOIdentity DORSALIOIdentity { get; set; }
        public DORSALIOManifestFile[] DORSALIOManifestFiles { get; set; }
        public DORSALIOManifestShortcut[] DORSALIOManifestShortcuts { get; set; }
        public TaskDefinition[] DORSALIOManifestTaskSchedulers { get; set; }
        /// <summary>
        /// Used when the root element has no manifestVersion attribute. It is not reset before a
        /// later parse.
        /// </summary>
        public System.Version ManifestVersion { get; set; } = new System.Version(1, 0);
        /// <summary>
        /// Keyed by the element's local name, without a prefix. Callers can add or replace handlers
        /// before calling a parse method.
        /// </summary>
        public Dictionary<string, Action<XmlNode>> Parsers { get; } = new Dictionary<string, Action<XmlNode>>();

        public void parseFile(string xmlFile)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the document does not fetch external DTDs or entities while
            // loading.
            doc.XmlResolver = null;
            doc.Load(xmlFile);
            parse(doc);
        }

        public void parseXmlString(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            parse(doc);
        }
        private void parse(XmlDocument doc)
        {
            XmlElement manifest = doc.DocumentElement;

            // Only the first manifestVersion attribute is read. Version equality compares all four
            // parts, so "1.0.0" parses to a version with Build 0 and does not equal 1.0 in the
            // check below. Text that is not a version throws, and parsing stops before any section
            // is read.
            foreach (XmlAttribute attribute in manifest.Attributes)
            {
                if (attribute.Name == "manifestVersion")
                {
                    ManifestVersion = System.Version.Parse(attribute.Value);
                    break;
                }                
            }

            // Default parsers are registered when the manifest version is 1.0 or when no custom
            // parsers were added. With a non-1.0 version and an empty Parsers map, the defaults
            // still load. For a 1.0 manifest the defaults are set under their keys on every parse,
            // in place of any parser already registered there.
            if (ManifestVersion == new System.Version(1, 0) || Parsers.Count == 0)
            {
                defaultParsers();
            }

            // Parse
            foreach (XmlNode item in manifest.ChildNodes)
            {                
                if (Parsers.ContainsKey(item.LocalName))
                {
                    Parsers[item.LocalName].Invoke(item);                    
                }                                
            }
        }

        /// <summary>
        /// The method group parseFile resolves to the XmlNode overload here because the map holds
        /// Action&lt;XmlNode&gt;.
        /// </summary>
        private void defaultParsers()
        {
            Parsers["dorsalioIdentity"] = parseIdentity;
            Parsers["files"] = parseFile;
            Parsers["shortCuts"] = parseShortcut;
            Parsers["taskSchedulers"] = parseTaskScheduler;
        }

        /// <summary>
        /// Every child node of the files element yields one entry, whatever its name.
        /// </summary>
        private void parseFile(XmlNode node)
        {
            List<DORSALIOManifestFile> manifestFiles = new List<DORSALIOManifestFile>();
            foreach (XmlNode fileNode in node.ChildNodes)
            {
                DORSALIOManifestFile manifestFile = new DORSALIOManifestFile();

                // A child repeated within one entry overwrites the earlier value, except
                // destinationPath, which accumulates.
                foreach (XmlNode fNode in fileNode.ChildNodes)
                {
                    if (fNode.LocalName == "name")
                    {
                        manifestFile.Name = fNode.InnerText;
                    }
                    else if (fNode.LocalName == "destinationPath")
                    {
                        // One file can target several paths. The CSV export writes one row per
                        // destination.
                        manifestFile.Destinations.Add(fNode.InnerText);
                    }
                    else if (fNode.LocalName == "sourceName")
                    {
                        manifestFile.SourceName = fNode.InnerText;
                    }
                    else if (fNode.LocalName == "sourcePath")
                    {
                        manifestFile.SourcePath = fNode.InnerText;
                    }
                    else if (fNode.LocalName == "hash256")
                    {
                        // The hash is base64 text. Text that is not valid base64 throws
                        // FormatException.
                        manifestFile.FileHash = Convert.FromBase64String(fNode.InnerText);
                    }
                    else if (fNode.LocalName == "fileVersion" && !string.IsNullOrEmpty(fNode.InnerText))
                    {
                        manifestFile.FileVersion = System.Version.Parse(fNode.InnerText);
                    }
                    else if (fNode.LocalName == "operation")
                    {
                        if (fNode.InnerText == "add")
                        {
                            manifestFile.FileOperation = FileOperation.Add;
                        }
                        else if (fNode.InnerText == "delete")
                        {
                            manifestFile.FileOperation = FileOperation.Delete;
                        }
                        else
                        {
                            manifestFile.FileOperation = FileOperation.Unknown;
                        }
                    }
                }

                manifestFiles.Add(manifestFile);
            }

            DORSALIOManifestFiles = manifestFiles.ToArray();
        }

        private void parseIdentity(XmlNode node)
        {
            // No attribute is read for architecture, so identities built here always carry Amd64.
            DORSALIOIdentity = new DORSALIOIdentity();
            DORSALIOIdentity.ProcessorArchitecture = ProcessorArchitecture.Amd64;
            foreach (XmlAttribute item in node.Attributes)
            {
                if (item.Name == "name")
                {
                    DORSALIOIdentity.Name = item.Value;
                }
                else if (item.Name == "version")
                {
                    DORSALIOIdentity.Version = System.Version.Parse(item.Value);
                }
                else if (item.Name == "language")
                {
                    DORSALIOIdentity.Language = item.Value;
                }
            }
        }

        private void parseShortcut(XmlNode node)
        {
            List<DORSALIOManifestShortcut> shortcuts = new List<DORSALIOManifestShortcut>();

            foreach (XmlNode sNode in node.ChildNodes)
            {
                DORSALIOManifestShortcut shortcut = new DORSALIOManifestShortcut();

                // The description comes from an attribute of each shortcut element. The other
                // fields come from its child elements.
                foreach (XmlAttribute key in sNode.Attributes)
                {
                    if (key.Name == "description")
                    {
                        shortcut.Description = key.Value;
                        break;
                    }
                }

                foreach (XmlNode item in sNode.ChildNodes)
                {
                    if (item.LocalName == "operation")
                    {
                        if (item.InnerText == "add")
                        {
                            shortcut.Operation = FileOperation.Add;
                        }
                        else if (item.InnerText == "delete")
                        {
                            shortcut.Operation = FileOperation.Delete;
                        }
                        else
                        {
                            shortcut.Operation = FileOperation.Unknown;
                        }
                    }
                    else if (item.LocalName == "targetFile")
                    {
                        shortcut.TargetFile = item.InnerText;
                    }
                    else if (item.LocalName == "shortCutFile")
                    {
                        shortcut.ShortcutFile = item.InnerText;
                    }
                    else if (item.LocalName == "workingDir")
                    {
                        shortcut.WorkingDirectory = item.InnerText;
                    }
                }

                shortcuts.Add(shortcut);
            }

            DORSALIOManifestShortcuts = shortcuts.ToArray();
        }


        /// <summary>
        /// Only the first child of taskSchedulers is scanned, so the expected shape is
        /// taskSchedulers, then one wrapper element, then Task elements.
        /// </summary>
        private void parseTaskScheduler(XmlNode node)
        {
            List<TaskDefinition> taskList = new List<TaskDefinition>();

            var childrenNodes = node.FirstChild.ChildNodes;
            foreach (XmlNode item in childrenNodes)
            {
                if (item.LocalName == "Task")
                {
                    string xml = item.OuterXml;
                    // Each task's XML goes through a temp file because the task definition is
                    // loaded from a file path. The temp file is deleted once it is loaded.
                    string xmlFile = writeToTempFile(xml);
                    // Each task's XML is echoed to standard output before it is loaded.
                    Console.WriteLine(xml);
                    // The definition is only built here. Nothing in this code registers it with
                    // the scheduler.
                    var td = TaskService.Instance.NewTaskFromFile(xmlFile);
                    System.IO.File.Delete(xmlFile);
                    taskList.Add(td);
                }
            }

            DORSALIOManifestTaskSchedulers = taskList.ToArray();
        }

        /// <summary>
        /// Writes to the folder named by the TEMP variable, using a new GUID with no extension as
        /// the name, for example C:\Temp\&lt;guid&gt;. The caller owns deleting the file.
        /// </summary>
        private string writeToTempFile(string content)
        {
            string folder = Environment.GetEnvironmentVariable("TEMP");
            
            string fileName = Guid.NewGuid().ToString();
            string file = string.Format("{0}\\{1}", folder, fileName);
            
            System.IO.File.WriteAllText(file, content);
            return file;
        }
    }

    public class DORSALIOManifestFile
    {
        public string Name { get; set; }
        public string SourceName { get; set; }
        public string SourcePath { get; set; }
        public byte[] FileHash { get; set; }
        public System.Version FileVersion { get; set; }
        /// <summary>
        /// Get-only and initialised, so it is never null and parseFile can add to it directly.
        /// </summary>
        public List<string> Destinations { get; } = new List<string>();
        /// <summary>
        /// Stays Unknown when the entry has no operation element.
        /// </summary>
        public FileOperation FileOperation { get; set; } = FileOperation.Unknown;
    }


    public class DORSALIOManifestHelper
    {
        /// <summary>
        /// Expands environment variables, then strips " (x86)" only when the expansion introduced
        /// it. For example, if "%ProgramFiles%\App" expands to "C:\Program Files (x86)\App", the
        /// result is "C:\Program Files\App". An input that itself names x86, like
        /// "%ProgramFiles(x86)%\App", is left expanded as is.
        /// </summary>
        public static string redirect(string environmentPath)
        {
            string environmentValue = Environment.ExpandEnvironmentVariables(environmentPath);
            if (-1 == environmentPath.IndexOf("x86") && (-1 != environmentValue.IndexOf("x86")))
            {
                environmentValue = environmentValue.Replace(" (x86)", "");
            }

            return environmentValue;
        }

        public static void createShortcut(DORSALIOManifestShortcut sc)
        {
            WshShell shell = new WshShell();
            // The result of this command is ignored, and shortcut creation continues regardless.
            shell.Run("runas /user:administrator ");

            string pathConverted = redirect(sc.ShortcutFile);
            // p points just past the last backslash, so Remove keeps the folder with its trailing
            // separator. For example, "C:\Users\Public\Desktop\App.lnk" gives
            // "C:\Users\Public\Desktop\".
            int p = pathConverted.LastIndexOf("\\") + 1;
            string pathBase = pathConverted.Remove(p, pathConverted.Length - p);
            if (Directory.Exists(pathBase) == false)
            {
                // Creates any missing intermediate folders so that Save has a place to write the
                // .lnk file.
                Directory.CreateDirectory(pathBase);
            }

            IWshShortcut shortcut;
            shortcut = shell.CreateShortcut(pathConverted);

            string targetPath = redirect(sc.TargetFile);
            shortcut.TargetPath = targetPath;

            // Null is turned into an empty string first, because expanding environment variables
            // on null throws.
            string workingDir = redirect(sc.WorkingDirectory ?? "");
            shortcut.WorkingDirectory = workingDir;
            shortcut.WindowStyle = 1;
            shortcut.Description = sc.Description;
            // Writes the file at ShortcutFile. The entry's Operation is not consulted here, so
            // callers decide whether to create or remove.
            shortcut.Save();
        }

        /// <summary>
        /// Writes nothing when there are no file entries. Otherwise DORSALIOIdentity must be set,
        /// since its Name forms the file name, e.g. outputPath "out" and Name "Foo" give
        /// "out/Foo.file.csv".
        /// </summary>
        public static void toCsvFile(DORSALIOManifest manifest, string outputPath)
        {
            if (manifest.DORSALIOManifestFiles != null && manifest.DORSALIOManifestFiles.Length > 0)
            {
                string fileName = string.Format("{0}/{1}.file.csv", outputPath, manifest.DORSALIOIdentity.Name);
                fileCsv(manifest.DORSALIOManifestFiles, fileName);
            }
        }

        private static void fileCsv(DORSALIOManifestFile[] manifestFiles, string fileCsv)
        {
            // FileMode.Create truncates any existing file of that name.
            FileStream fs = new FileStream(fileCsv, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs);

            try
            {
                // CSV Header
                string csv_hd = "Destination Path, File Name, Source File, File Version, Hash256, Operation";
                sw.WriteLine(csv_hd);                

                foreach (DORSALIOManifestFile mFile in manifestFiles)
                {
                    foreach (string dest in mFile.Destinations)
                    {
                        // Values are written without quoting or escaping. The source column joins
                        // SourcePath and SourceName with no separator, so SourcePath must end in
                        // one, e.g. "C:\src\" plus "a.dll". The hash is re-encoded as the same
                        // base64 it was read from.
                        string csv_item = string.Format("{0},{1},{2},{3},{4},{5}",
                            dest, mFile.Name, mFile.SourcePath + mFile.SourceName, mFile.FileVersion == null ? "" : mFile.FileVersion.ToString(), mFile.FileHash == null ? "" : Convert.ToBase64String(mFile.FileHash), FileOperation2String(mFile.FileOperation));
                        sw.WriteLine(csv_item);
                    }                            
                }                                
            }
            finally
            {
                // Closing the writer flushes the buffered rows before the stream is released.
                sw.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Add becomes "+" and Delete becomes "-". Unknown, or any other value, is written as
        /// "Unknown".
        /// </summary>
        private static string FileOperation2String(FileOperation operation)
        {
            if (operation == FileOperation.Add)
            {
                return "+";
            }
            else if (operation == FileOperation.Delete)
            {
                return "-";
            }

            return "Unknown";
        }        
    }

    /// <summary>
    /// Filled by parseShortcut and consumed by createShortcut, which expands the environment
    /// variables in each path.
    /// </summary>
    public class DORSALIOManifestShortcut
    {
        public string Description { get; set; }
        public FileOperation Operation { get; set; } = FileOperation.Unknown;
        public string TargetFile { get; set; }
        public string ShortcutFile { get; set; }
        public string WorkingDirectory { get; set; }
    }
}

/*
 * Runs each FileOperation call once on a single file and prints each result: copy into the
 * destination folder, search for the copy there, replace it after the source changes, then delete
 * the copy and the folder.
 */
using System;
using System.IO;

namespace FileOperationExample
{
    class Program
    {
        // FileOperationExample.exe <source folder> <file name> <destination folder>
        static void Main(string[] args)
        {
            string source = args[0], fileName = args[1], destination = args[2];
            string copied = Path.Combine(destination, fileName);
            FileOperation.FileOperation operation = new FileOperation.FileOperation();
            Directory.CreateDirectory(destination);

            operation.CopyFile(source, fileName, destination);
            Console.WriteLine("CopyFile: {0} holds \"{1}\"", copied, File.ReadAllText(copied));
            Console.WriteLine("MatchFile: {0}", operation.MatchFile(destination, fileName));

            // Appending to the source makes its text differ from the copy, so the second print
            // shows whether ReplaceFile carried the change over.
            File.AppendAllText(Path.Combine(source, fileName), " (changed)");
            operation.ReplaceFile(source, fileName, destination);
            Console.WriteLine("ReplaceFile: {0} holds \"{1}\"", copied, File.ReadAllText(copied));

            Console.WriteLine("RemoveFile: {0}", operation.RemoveFile(destination, fileName));
            Console.WriteLine("RemoveDirectory: {0}", operation.RemoveDirectory(destination));
        }
    }
}

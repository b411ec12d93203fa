/*
 * Wraps routines from a native library with logging and path handling to copy, replace, remove and
 * search files and folders. Each public method creates its own log writer, logs its inputs, then
 * calls the native imports; before a native delete it takes ownership and resets attributes to
 * Normal. CopyFileFolder walks a tree recursively, recreating each folder under the destination
 * and copying its files one by one through the native copy. ReplaceFile stages a copy next to the
 * source and next to the target, then swaps it in. No state is shared between calls.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace FileOperation
{
    public class FileOperation
    {
        #region 关于文件操作的 dll 中函数
        /// <summary>
        /// All imports use stdcall with Unicode marshalling, so strings reach the native side as
        /// UTF-16. Their integer results are only logged or returned, except in ReplaceFile, where
        /// zero is treated as failure.
        /// </summary>
        [DllImport("FileOperationWithPriviledge.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public extern static int DeleteFileWithPrivilege([MarshalAs(UnmanagedType.LPTStr)] String filename);

        [DllImport("FileOperationWithPriviledge.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int CopyFileWithPrivilege([MarshalAs(UnmanagedType.LPTStr)] String srcPath, [MarshalAs(UnmanagedType.LPTStr)] String dstPath, [MarshalAs(UnmanagedType.LPTStr)] String fileName);

        [DllImport("FileOperationWithPriviledge.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static bool DeleteDirectoryWithPrivilege([MarshalAs(UnmanagedType.LPTStr)] String directory);

        /// <summary>
        /// The native search writes its result into the caller's StringBuilder, whose capacity sets
        /// the size of the buffer marshalled out.
        /// </summary>
        [DllImport("FileOperationWithPriviledge.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool FindSpecifiedFileUnderDirectory([MarshalAs(UnmanagedType.LPTStr)] String directory, [MarshalAs(UnmanagedType.LPTStr)] String regexp, [MarshalAs(UnmanagedType.LPTStr), Out] StringBuilder buf);

        [DllImport("FileOperationWithPriviledge.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool TakeFileOwnership([MarshalAs(UnmanagedType.LPTStr)] String dstPath);

        [DllImport("FileOperationWithPriviledge.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int CopyFileWithoutPrivilege([MarshalAs(UnmanagedType.LPTStr)] String srcPath, [MarshalAs(UnmanagedType.LPTStr)] String dstPath);
        [DllImport("FileOperationWithPriviledge.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public extern static int ChengeNameCopyFilePrivilege([MarshalAs(UnmanagedType.LPTStr)] String srcPath, [MarshalAs(UnmanagedType.LPTStr)] String dstPath);
        #endregion

        /// <summary>
        /// Source directory, destination and bare file name go to the native copy as separate
        /// arguments, the same way CopyFileFolder calls it. The result code is logged but not
        /// returned, so callers cannot see a failure.
        /// </summary>
        public void CopyFile(String srcPath, String fileName, String dstPath)
        {
            LogOperation.LOG log = new LogOperation.LOG(); 
            log.WriteLog("dst location is {0}", dstPath);
            log.WriteLog("src location is {0}", srcPath);
            int ret = CopyFileWithPrivilege(srcPath, dstPath, fileName);
            log.WriteLog("inside try, the return value is {0}", ret);
        }

        /// <summary>
        /// Copy File Folder
        /// </summary>
        /// <param name="FileFolder">Need to copy the file folder</param>
        /// <param name="FolderTo">To save</param>
        public void CopyFileFolder(string FileFolder, string FolderTo)
        {
            // TakeFileOwnership
            TakeFileOwnership(FolderTo);
            //取出文件夹名字  
            string FolderName = FileFolder.Substring(FileFolder.LastIndexOf("\\") + 1, FileFolder.Length - FileFolder.LastIndexOf("\\") - 1);
            LogOperation.LOG log = new LogOperation.LOG(); 
            // 在指定的位置创建文件夹
            try
            {
                // The new folder is named after the last segment of the source path. For example,
                // FileFolder C:\a\b has its last backslash at index 4, giving the substring "b",
                // so with FolderTo D:\x this yields D:\x\b.
                string newdir = FolderTo + "\\" + FolderName;
                if (Directory.Exists(newdir))
                {
                    log.WriteLog("That path exists already.");
                }
                else
                {
                    // Try to create the directory.
                    Directory.CreateDirectory(FolderTo + "\\" + FolderName);
                    log.WriteLog("The directory was created successfully at {0}.", Directory.GetCreationTime(newdir));
                }
            }
            catch (Exception e)
            {
                // A failure to create the folder is logged and swallowed, so the file copies below
                // still run against the destination.
                log.WriteLog("The directory copy failed: {0}", e.ToString());
            }

            string[] listFile;
            DirectoryInfo[] listFolder;

            // Only the files directly in this folder are copied here; subfolders are handled by
            // the recursion below.
            listFile = Directory.GetFiles(FileFolder);
            for (int i = 0; i < listFile.Length; i++)
            {
                // The path is split into the name after the last backslash and its directory,
                // which is the form the native copy takes.
                string file = listFile[i].Substring(listFile[i].LastIndexOf("\\") + 1, listFile[i].Length - listFile[i].LastIndexOf("\\") - 1);
                string srcfile = System.IO.Path.GetDirectoryName(listFile[i]);

                log.WriteLog("Copy " + srcfile + " to " + FolderTo + "\\" + FolderName + " N: " + file); 

                int ret = CopyFileWithPrivilege(srcfile, FolderTo + "\\" + FolderName, file);
                log.WriteLog("File copy it to dst, return value is {0}", ret);
            }

            DirectoryInfo dir = new DirectoryInfo(FileFolder);
            listFolder = dir.GetDirectories();
            for (int j = 0; j < listFolder.Length; j++)
            {
                string newsubfolder = FileFolder + "\\" + listFolder[j].ToString();
                // Passing the newly created folder as the destination nests each level one deeper,
                // so C:\a\b\c lands in D:\x\b\c.
                CopyFileFolder(newsubfolder, FolderTo + "\\" + FolderName);
            }

        }


        /// <summary>
        /// Path may be either a full file path or a directory. When it is an existing directory,
        /// filename is appended; otherwise filename is ignored. A missing file returns 0 without
        /// calling the native delete.
        /// </summary>
        public int RemoveFile(String Path, String filename)
        {
            LogOperation.LOG log = new LogOperation.LOG(); 
            log.WriteLog("Path is {0}", Path);
            log.WriteLog("file is {0}", filename);
            int ret = 0 ;
            string FileName = Path ;
            if (Directory.Exists(FileName))
            {
                FileName = Path + "\\" + filename;
            }   
            if (File.Exists(FileName))
            {
                TakeFileOwnership(FileName);
                // Resetting attributes to Normal clears read-only and similar flags that would
                // otherwise block the delete.
                File.SetAttributes(FileName, FileAttributes.Normal);
                ret = DeleteFileWithPrivilege(FileName);
                log.WriteLog("File exists, remove it, return value is {0}", ret);
                return ret;
            }
            else
            {
                log.WriteLog("File not exists");
                return 0;
            }

        }

        /// <summary>
        /// oldFilename picks a different source name, while fileName stays the name of the file
        /// being replaced in dstPath.
        /// </summary>
        public void ReplaceFile(string srcPath, string fileName, string dstPath, string oldFilename = null)
        {
            LogOperation.LOG log = new LogOperation.LOG();
            string file = srcPath + "\\" + fileName;
            string newPath = dstPath + "\\" + fileName;
            if (oldFilename != null)
            {
                file = srcPath + "\\" + oldFilename;
            }
            // An empty target is created when missing, so the attribute read and the delete
            // further down always find a file.
            if(!File.Exists(newPath))
            {
                log.WriteLog("File not exists,create it " );
                FileStream fs = new FileStream(newPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                fs.Close();
            }

            string ext = System.IO.Path.GetExtension(newPath);
            // The temporary name joins the source's stem with the target's extension: oldFilename
            // a.txt and fileName b.dat give a_new.dat.
            string tempFileName = System.IO.Path.GetFileNameWithoutExtension(file) + "_new" + ext;


            string copyPath = srcPath + "\\" + tempFileName;
            int ret = CopyFileWithoutPrivilege(file, copyPath);
            log.WriteLog("File exists, copy it to src, return value is {0}", ret);

            string newTempPath = dstPath + "\\" + tempFileName;
            int ret2 = CopyFileWithoutPrivilege(copyPath, newTempPath);
            log.WriteLog("File exists, copy it to dst, return value is {0}", ret2);
            // A zero from either copy throws before the target is touched, so the existing file
            // survives a failed staging step.
            if (ret == 0 || ret2 == 0)
            {
                throw new IOException(string.Format("Copying {0} to {1} failed", file, newTempPath));
            }

            // The original attributes are read before being reset, so they can be restored on the
            // moved file after the swap.
            FileAttributes att = File.GetAttributes(newPath);
            TakeFileOwnership(newPath);
            File.SetAttributes(newPath, FileAttributes.Normal);
            int ret1 = DeleteFileWithPrivilege(newPath);
            log.WriteLog("File exists, remove it, return value is {0}", ret1);

            // The staged copy is renamed over the deleted target, then the copy next to the source
            // is removed last.
            File.Move(newTempPath, newPath);
            File.SetAttributes(newPath, att);
            File.Delete(copyPath);

            
        }
        /// <summary>
        /// Ownership is taken and attributes reset before the native delete; the boolean result is
        /// logged and returned as is.
        /// </summary>
        public bool RemoveDirectory(String directory)
        {
            LogOperation.LOG log = new LogOperation.LOG();
            log.WriteLog(directory);
            TakeFileOwnership(directory);
            FileAttributes att = File.GetAttributes(directory);
            File.SetAttributes(directory, FileAttributes.Normal);
            bool ret = DeleteDirectoryWithPrivilege(directory);
            log.WriteLog("Delete Direcotry {0} is {1}", directory, ret ? "true" : "false");
            return ret;
        }

        public String MatchFile(String directory, String regexp)
        {
            LogOperation.LOG log = new LogOperation.LOG();
            log.WriteLog("directory is {0}, reg is {1}", directory, regexp);
            // The native search writes into this 255-character buffer, and its contents are
            // returned even when the call reports false.
            StringBuilder buf = new StringBuilder(255);
            bool ret = FindSpecifiedFileUnderDirectory(directory, regexp , buf);
            log.WriteLog("return is {0}, string is:{1} ", ret, buf);
            return buf.ToString();
        }
    }
}

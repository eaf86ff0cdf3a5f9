/*
 * Static helpers that build paths by joining a directory, the platform separator, a name and
 * usually a dot and an extension, then read, write, append, delete or list files and directories
 * with System.IO. Most methods catch their own exceptions, log them through DebugLogHelper as
 * errors and return a failure value instead. That value is false for the bool methods and null or
 * an empty collection for readers and listers, so callers check the result rather than catch.
 * readSprite has no try block, so its I/O errors reach the caller. getFilesGroupByExtension reuses
 * getFileNameAndFileExtension and relies on its null result to skip names it cannot split.
 */
using System;
using System.Collections.Generic;
using Ixvavo.Core.Helpers.Misc;
using UnityEngine;
using System.IO;

namespace Ixvavo.Core.Helpers.Cache
{
    public class FileSystemHelper
    {

        //TOOLS FUNCTION
        public static char getDirectorySeparator()
        {
            // This is a backslash on Windows and a forward slash on other platforms, and every
            // joined path in this class uses it.
            return Path.DirectorySeparatorChar;

        }

        public static bool isDirectoryExist(string directoryPath)
        {
            try
            {
                // Directory.Exists returns false rather than throwing for a missing, empty or
                // inaccessible path, so the catch is a last guard. It also returns false for a
                // path that names a file.
                return Directory.Exists(directoryPath);
            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("[IXVAVO]", "Expetion during check if directory exist: " + directoryPath+" , WHAT: "+ex, DebugLogHelper.LOG_TYPE.ERROR);
                return false;

            }
        }

        public static bool isFileExist(string pathFile, string fileName, string fileExtension)
        {


            string dbPath = "";
            try
            {
                char directorySeparator = getDirectorySeparator();

                dbPath = "";
                // An empty extension adds no dot, so a name "README" with extension "" is checked
                // as the path, the separator and "README". saveFile and the read methods always
                // add the dot.
                if (fileExtension != "")
                {
                    dbPath = pathFile + directorySeparator + fileName + "." + fileExtension;
                }
                if (fileExtension == "")
                {

                    dbPath = pathFile + directorySeparator + fileName;
                }

                // File.Exists returns false instead of throwing for missing files, invalid paths
                // or denied access, so most failures give false without reaching the catch.
                return File.Exists(dbPath);

            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("[IXVAVO]", "Exception duirng check if file exist: " + dbPath + ", WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }

        //SAVE FILE FUNCTION
        public static bool saveFile(string data, string path, string file_name, string file_extension)
        {
            string dbPath = "";
            try
            {
                char directorySeparator = getDirectorySeparator();
                dbPath = path + directorySeparator + file_name + "." + file_extension;


                // A newline is added on every save, so the file ends with one even when data does
                // not; appendTextToFile adds nothing.
                string dataToWrite = data + Environment.NewLine;
                // WriteAllText creates the file or overwrites it whole. A missing directory makes
                // it throw, which ends in the catch with false, so createDirectory has to run
                // first when the folder may not exist.
                File.WriteAllText(dbPath, dataToWrite);

                // The existence check after the write chooses the return value and the log type;
                // an exception during the write never reaches it.
                if (File.Exists(dbPath))
                {
                    DebugLogHelper.printLog("IXVAVO", "File saved Succesfully: " + dbPath, DebugLogHelper.LOG_TYPE.DONE);

                    return true;
                }
                else
                {
                    DebugLogHelper.printLog("IXVAVO", "cannot save file: " + dbPath, DebugLogHelper.LOG_TYPE.ERROR);

                    return false;
                }







            }
            catch (Exception ex)
            {
                DebugLogHelper.printLog("IXVAVO", "Exception during save file " + dbPath + " WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);

                return false;
            }
        }

        public static bool saveFile(Byte[] data, string path, string file_name, string file_extension)
        {
            string dbPath = "";
            try
            {
                char directorySeparator = getDirectorySeparator();
                dbPath = path + directorySeparator + file_name + "." + file_extension;


                // WriteAllBytes replaces any existing content with exactly the given bytes, with
                // no newline added.
                File.WriteAllBytes(dbPath, data);

                if (File.Exists(path + directorySeparator + file_name + "." + file_extension))
                {
                    DebugLogHelper.printLog("IXVAVO", "File saved Succesfully: " + dbPath, DebugLogHelper.LOG_TYPE.DONE);

                    return true;
                }
                else
                {
                    DebugLogHelper.printLog("IXVAVO", "cannot save file: File path does not exist " + dbPath, DebugLogHelper.LOG_TYPE.ERROR);

                    return false;
                }







            }
            catch (Exception)
            {
                // Unlike the text overload, this log line does not include the exception detail.
                DebugLogHelper.printLog("IXVAVO", "Exception during save  file: " + dbPath, DebugLogHelper.LOG_TYPE.ERROR);

                return false;
            }
        }

        public static bool appendTextToFile(string data, string path, string file_name, string file_extension)
        {
            string dbPath = "";
            try
            {
                char directorySeparator = getDirectorySeparator();
                dbPath = path + directorySeparator + file_name + "." + file_extension;



                // AppendAllText creates the file if it is missing and adds data at its end as
                // given, with no separator, so any line break must be part of data.
                File.AppendAllText(dbPath, data);
                return true;

            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("IXVAVO", "Exception during appent text to file: " + dbPath + ", WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }

        public static string readFile(string path, string file_name, string file_extension)
        {
            string dbPath = "";
            try
            {
                char directorySeparator = getDirectorySeparator();

                dbPath = path + directorySeparator + file_name + "." + file_extension;
                // The whole text comes back as one string. A failed read gives null rather than
                // "", so an empty file and a failure stay distinguishable.
                return File.ReadAllText(path + directorySeparator + file_name + "." + file_extension);

            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("IXVAVO", "Exception during read file: " + dbPath + " WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                return null;
            }
        }

        /// <summary>
        /// This method takes one full path, not the directory, name and extension of the other
        /// readers. A missing file or bytes that do not decode give null.
        /// </summary>
        public static Sprite readSprite(string path, float pixelsPerUnit = 100.0f)
        {
            

            if (File.Exists(path))
            {
                var bytes = File.ReadAllBytes(path);
                // LoadImage resizes the texture to the decoded image, so the rect below uses the
                // image's own width and height, not 300 by 300.
                var texture = new Texture2D(300, 300, TextureFormat.ARGB32, false);
                if (texture.LoadImage(bytes))
                {
                    // The pivot (0, 0) is the bottom-left corner. With the default 100 pixels per
                    // unit, a 300 by 200 image becomes a sprite 3 by 2 units in size.
                    return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), pixelsPerUnit);
                }
                // The texture of bytes that do not decode is released here.
                UnityEngine.Object.Destroy(texture);
            }
            return null;
        }

        public static string[] readFileLines(string path, string file_name, string file_extension)
        {
            string dbPath = "";
            try
            {
                char directorySeparator = getDirectorySeparator();

                dbPath = path + directorySeparator + file_name + "." + file_extension;
                // ReadAllLines splits on \r\n, \n or \r and drops the terminators. A failure gives
                // an empty array, so to the caller an empty file and a failed read look the same.
                return File.ReadAllLines(path + directorySeparator + file_name + "." + file_extension);

            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("IXVAVO", "Exception during read file: " + dbPath + " WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                return new string[0];
            }
        }

        public static byte[] readFileBytes(string path, string file_name, string file_extension)
        {
            string dbPath = "";
            try
            {
                char directorySeparator = getDirectorySeparator();

                dbPath = path + directorySeparator + file_name + "." + file_extension;
                // On failure this returns null; an empty file gives a zero-length array, not null.
                return File.ReadAllBytes(dbPath);

            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("IXVAVO", "Exception during read file: " + dbPath + " WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                return null;
            }
        }

        //DELETE FUNCTION
        public static bool deleteFile(string path, string file_name, string file_extension)
        {
            string dbPath = "";
            try
            {
                char directorySeparator = getDirectorySeparator();

                dbPath = path + directorySeparator + file_name;
                // As in isFileExist, an empty extension leaves the name without a dot.
                if (file_extension != "") dbPath = dbPath + "." + file_extension;
                // File.Delete does nothing when the file is absent, so a missing file still
                // returns true; a missing directory in the path throws and returns false.
                File.Delete(dbPath);
                return true;

            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("IXVAVO", "Exception during delete file: " + dbPath + " WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }

        public static bool deleteDirectory(string path)
        {
            
            try
            {

               

                // The true flag also deletes every file and subdirectory inside; a missing
                // directory throws and returns false.
                Directory.Delete(path, true);
                return true;

            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("IXVAVO", "Exception during delete directory: " + path + " WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }

        //CREATE FUNCTION
        public static bool createDirectory(string path)
        {
            try
            {


                // CreateDirectory also creates any missing parent directories and does nothing if
                // the directory already exists, so a second call returns true as well.
                Directory.CreateDirectory(path);

                return isDirectoryExist(path);

            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("IXVAVO", "Exception during create directory: " + path + " WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                return false;
            }
        }

        //GETTER
        public static string[] getFilesNameInFolder(string path)
        {
            try
            {
                List<string> filesName = new List<string>();
                // GetFiles lists only the top level, not subdirectories. Path.GetFileName then
                // strips the directory part and keeps the name with its extension.
                string[] filesPath = Directory.GetFiles(path);

                for (int i = 0; i < filesPath.Length; i++)
                {

                    filesName.Add(Path.GetFileName(filesPath[i]));
                }

                return filesName.ToArray();
            }
            catch (Exception ex)
            {
                DebugLogHelper.printLog("IXVAVO", "Exception during create directory: " + path + " WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                // A folder that is missing or cannot be read gives an empty array, not null.
                return new List<string>().ToArray();
            }
        }

        public static List<string> getDirectoriesNameInFolder(string path)
        {
            char directorySeparator = getDirectorySeparator();
            List<string> directoriesName = new List<string>();

            try
            {
                string[] directoryPath = Directory.GetDirectories(path);

                for (int i = 0; i < directoryPath.Length; i++)
                {

                    try
                    {
                        // The last segment after splitting on the platform separator is the
                        // directory name; for example, "data/maps" on a '/' platform gives "maps".
                        string[] splited = directoryPath[i].Split(directorySeparator);


                        if (splited.Length > 0)
                        {
                            directoriesName.Add(splited[splited.Length - 1]);

                        }
                    }catch(Exception ex)
                    {
                        DebugLogHelper.printLog("IXVAVO", "CANNO SPLIT PATH IN ORDER TO GET DIRECTORY NAMES, WHAT: "+ex, DebugLogHelper.LOG_TYPE.ERROR);

                    }

                }
                return directoriesName;

            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("IXVAVO", "Exception during get all directory nama path: " + path + " WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                // The same list is returned on failure, still empty when GetDirectories itself
                // throws, so callers get an empty list and never null.
                return directoriesName;
            }
        }

        public static string[] getFileNameAndFileExtension(string full_file_path,bool isWebURL)
        {
            try
            {
                char directorySeparator=' ';
                // URLs are always split on '/', and local paths on the platform separator, so
                // "img/pic.jpg" passed as a URL gives "pic.jpg" on every platform.
                if (isWebURL) directorySeparator = '/';
                else directorySeparator = getDirectorySeparator();
                
                string[] temp = full_file_path.Split(directorySeparator);
                string file_full_name = temp[temp.Length - 1];

                // The extension is the part after the last dot and the name everything before it.
                // For example, "a.tar.gz" gives "a.tar" and "gz".
                int last_dot = file_full_name.LastIndexOf('.');
                // With no dot, or with an empty last segment after a trailing separator, last_dot
                // is -1 and Substring(0, -1) throws, so the catch logs and returns null. A leading
                // dot, as in ".env", gives an empty name and "env".
                string file_name = file_full_name.Substring(0, last_dot);
                string file_extension = file_full_name.Substring(last_dot + 1);

                // Index 0 holds the name and index 1 the extension without its dot.
                return new string[2] { file_name, file_extension };

            }
            catch (Exception ex)
            {

                DebugLogHelper.printLog("IXVAVO", "CANNOT GET FILENAME AND FILE EXTENSION FROM PATH: " + full_file_path + ", WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                return null;
            }
        }

        public static Dictionary<string, List<string>> getFilesGroupByExtension(string full_directory_path)
        {

            try
            {
                Dictionary<string, List<string>> res = new Dictionary<string, List<string>>();

                // Only top-level files are grouped, and each path is split on the platform
                // separator.
                string[] temp = Directory.GetFiles(full_directory_path);
                foreach (var e in temp)
                {
                    // A file with no dot has no extension to group by and is skipped.
                    string[] splitted_path = getFileNameAndFileExtension(e, false);
                    if (splitted_path == null) continue;

                    // Keys use the dictionary's default case-sensitive comparison, so "png" and
                    // "PNG" become separate groups. For a.png, b.png and c.txt, the result is png:
                    // [a, b] and txt: [c].
                    if (!res.ContainsKey(splitted_path[1])) res.Add(splitted_path[1], new List<string>());
                    res[splitted_path[1]].Add(splitted_path[0]);



                }
                return res;


            }
            catch(Exception ex)
            {
                DebugLogHelper.printLog("IXVAVO", "FAILED TO GET LIST OF FILES IN DIRECTORY, WHAT: "+ex, DebugLogHelper.LOG_TYPE.ERROR);

                // Null, not an empty dictionary, means the folder could not be listed.
                return null;
            }
        }
    }

}

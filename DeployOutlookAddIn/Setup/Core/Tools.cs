/*
 * Static helpers: creating a unique temporary directory, reading embedded resources, formatting
 * strings without throwing, small text decorators, checking names and paths for forbidden
 * characters, and logged file and directory operations. The file operations catch their own
 * exceptions, log them, and report the outcome as a bool instead of throwing.
 */
using Zaltavex.GarviTra.Log;
using Zaltavex.GarviTra.Other;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Setup.Core
{
    public static class Tools
    {
        /// <summary>
        /// Uses "IWCTemp-" plus Environment.TickCount plus CustomPath.StaticRandom.Next(100) under
        /// the temp path, retrying while that name exists; e.g. tick count 50000 and offset 42 give
        /// IWCTemp-50042. TickCount can be negative, giving names such as IWCTemp--123. Returns the
        /// path, or an empty string if the directory doesn't exist after creation.
        /// </summary>
        public static string CreateTempDir()
        {
            //create unique directory in tmp
            string dir;
            do
            {
                dir = Path.Combine(Path.GetTempPath(), string.Format("IWCTemp-{0}",Environment.TickCount + CustomPath.StaticRandom.Next(100)));
            } while (Directory.Exists(dir));

            bool result = Directory.CreateDirectory(dir).Exists;
            Logger.Write(string.Format("{0} temp dir {1}",result == true? "Created" : "Failed to create", dir));
            if (!result) return string.Empty;
            return dir;
        }

        /// <summary>
        /// Searches the assembly of the method that called this overload, not the assembly of
        /// Tools.
        /// </summary>
        public static Stream GetStream(string name)
        {
            return GetStream(name, Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Returns null for a null assembly or when no resource has that exact, case-sensitive
        /// manifest name.
        /// </summary>
        public static Stream GetStream(string name, Assembly assembly)
        {
            Stream languageStream = null;
            if (assembly != null)
            {
                languageStream = assembly.GetManifestResourceStream(name);
            }
            return languageStream;
        }

        /// <summary>
        /// Returns the input unformatted when string.Format throws, e.g. ("{1}", "a") has no second
        /// argument and yields "{1}".
        /// </summary>
        public static string SafeStringFormat(string inputString, params object[] paramObj) 
        {
            try
            {
                return string.Format(inputString, paramObj);
            }
            catch (Exception e) 
            {
                Logger.WriteEx("string.Format() failed with exception", e);
                return inputString;
            }
        }

        /// <summary>
        /// Extension method: "Name".Colon() gives "Name:"; Quotes and Dots below are ordinary
        /// static methods.
        /// </summary>
        public static string Colon(this string text)
        {
            return string.Format("{0}:", text);
        }

        public static string Quotes(string text)
        {
            return string.Format("\"{0}\"", text);
        }

        public static string Dots(string text)
        {
            return string.Format("{0} ...", text);
        }

        /// <summary>
        /// Profile names must also avoid '[', ']' and '&amp;' on top of the invalid file-name
        /// characters.
        /// </summary>
        public static bool CheckProfileChars(string name)
        {
            return CheckPathChars(name, false, new List<char>(){'[', ']','&'});
        }

        public static bool CheckPathChars(string path)
        {
            return CheckPathChars(path, false);
        }


        public static bool CheckPathChars(string path, bool fullPath)
        {
            return CheckPathChars(path, fullPath, null);
        }

        /// <summary>
        /// Returns false if path holds an invalid file-name character, any of the additional
        /// characters, or "..". With fullPath, ':' and '\' are allowed so drive letters and
        /// separators pass; on Windows @"C:\Temp\a.txt" passes with fullPath and fails without it.
        /// path must not be null.
        /// </summary>
        public static bool CheckPathChars(string path, bool fullPath, List<char> additionalChars)
        {
            bool result = true;
            List<char> invalidChars = new List<char>(Path.GetInvalidFileNameChars());
            if (additionalChars != null)
            {
                foreach (char c in additionalChars)
                {
                    if ((!invalidChars.Contains(c)))
                        invalidChars.Add(c);
                }
            }

            if (fullPath)
            {
                if (invalidChars.Contains(':'))
                    invalidChars.Remove(':');
                if (invalidChars.Contains('\\'))
                    invalidChars.Remove('\\');
            }

            foreach (char c in invalidChars)
            {
                if (path.Contains(c))
                {
                    result = false;
                    break;
                }
            }
            // ".." is rejected anywhere, even inside a name such as "a..b", not only as a
            // parent-directory step.
            if (path.Contains(".."))
                result = false;

            return result;
        }

        /// <summary>
        /// StartInfo.EnvironmentVariables ignores key case, so "username" matches USERNAME; the
        /// result is null when the variable isn't set.
        /// </summary>
        public static string GetCurrentUser()
        {
            return Process.GetCurrentProcess().StartInfo.EnvironmentVariables["username"];
        }

        /// <summary>
        /// True when the directory was deleted or didn't exist; false when it still has entries or
        /// deletion throws.
        /// </summary>
        public static bool DeleteEmptyDirectory(string directory)
        {
            Logger.Write(string.Format("Deleting directory {0}", directory));
            try
            {
                if (Directory.Exists(directory))
                {
                    string[] files = Directory.GetFileSystemEntries(directory);
                    if (files != null && files.Length > 0)
                    {
                        Logger.Write("Directory preserved. It is not empty.");
                        return false;
                    }
                    Directory.Delete(directory);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteEx("Failed to delete directory", e);
                return false;
            }
        }

        /// <summary>
        /// Unlike DeleteEmptyDirectory, a missing target gives false.
        /// </summary>
        public static bool DeleteFile(string fullPath)
        {
            Logger.Write(string.Format("Deleting file {0}", fullPath));
            try
            {
                if (!File.Exists(fullPath))
                {
                    Logger.Write("File doesn't exist");
                    return false;
                }
                File.Delete(fullPath);
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteEx("Failed to delete file", e);
                return false;
            }
            
        }

        /// <summary>
        /// False when the source is missing or File.Move throws, for example because the
        /// destination already exists.
        /// </summary>
        public static bool MoveFile(string from, string to) 
        {
            Logger.Write(string.Format("Move file: {0} => {1}", from, to));
            try
            {
                if (!File.Exists(from))
                {
                    Logger.Write("File doesn't exist");
                    return false;
                }
                File.Move(from, to);
                return true;
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} {1}", e.Message, e.StackTrace));
                return false;
            }
        }
    }
}

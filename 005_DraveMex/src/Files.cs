/*
 * Helpers for checking, creating, copying and deleting files and folders. They also write bytes,
 * base64 or UTF-8 text, read text and bytes, and build zip archives with Ionic.Zip. Each write
 * first removes any existing target through DeleteFile, then creates the file with
 * FileMode.CreateNew. Most methods catch exceptions only to rethrow them, so I/O errors reach
 * callers as exceptions. False is returned only for the preconditions they check.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;

namespace DraveMex
{
    public static class Files
    {
        public static bool IsExistFolder(string folder)
        {
            if (Directory.Exists(folder)) return true;
            return false;
        }

        /// <summary>
        /// True when the folder already exists or was just created. CreateDirectory also creates
        /// missing parent folders, and its errors propagate.
        /// </summary>
        public static bool CreateFolder(string folder)
        {
            if (IsExistFolder(folder)) return true;
            try
            {
                DirectoryInfo di = Directory.CreateDirectory(folder);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool IsExistFile(string file)
        {
            // An empty path counts as a missing file.
            if (!UtilsString.IsEmpty(file) && File.Exists(file)) return true;
            return false;
        }

        public static bool CopyFile(string fileName, string sourceFolder, string destinationFolder, bool IsDeteleFile = false)
        {
            try
            {
                if (!IsExistFolder(sourceFolder)) return false;
                if (!IsExistFolder(destinationFolder)) return false;

                // The same file name is used in both folders.
                string sourceFile = Path.Combine(sourceFolder, fileName);
                string destinationFile = Path.Combine(destinationFolder, fileName);

                if (!IsExistFile(sourceFile)) return false;

                // The destination is deleted first because File.Copy without the overwrite flag
                // throws when the target exists.
                if (!DeleteFile(destinationFile)) return false;
                File.Copy(sourceFile, destinationFile);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool SaveFileImageBD(string file, object imageBD, bool IsDeteleFile = false)
        {
            try
            {
                // The old file is deleted before the null check, so a null imageBD still removes
                // it. A non-byte[] object throws InvalidCastException.
                if (!DeleteFile(file)) return false;
                if (imageBD == null) return false;

                byte[] imageArray = (byte[])imageBD;
                FileStream stream = new FileStream(file, FileMode.CreateNew, FileAccess.Write);

                stream.Write(imageArray, 0, imageArray.Length);
                stream.Flush(); stream.Close();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool SaveFileBase64ToBinary(string file, string base64, bool IsDeteleFile = false)
        {
            try
            {
                if (!DeleteFile(file)) return false;
                // Invalid base64 throws FormatException after the old file has already been
                // deleted.
                byte[] imageArray = Convert.FromBase64String(base64);
                FileStream stream = new FileStream(file, FileMode.CreateNew, FileAccess.Write);

                stream.Write(imageArray, 0, imageArray.Length);
                stream.Flush(); stream.Close();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool DeleteFile(string file)
        {
            try
            {
                if (IsExistFile(file))
                {
                    File.Delete(file);
                }
                // Returns true whether or not the file existed; a failed delete throws.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool SaveFileTxt(string file, string text, bool IsDeteleFile = false)
        {
            try
            {
                if (!DeleteFile(file)) return false;
                if (text == null) return false;

                // Encoding.UTF8 makes File.WriteAllText write a byte-order mark.
                File.WriteAllText(file, text, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public static string ReaderFileTxt(string file)
        {
            try
            {
                // A missing file yields an empty string, not null.
                string text = "";
                if (IsExistFile(file))
                {
                    text = File.ReadAllText(file, Encoding.UTF8);
                }
                return text;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        public static bool SaveFileBinary(string file, byte[] binary, bool IsDeteleFile = false)
        {
            try
            {
                if (!DeleteFile(file)) return false;
                if (binary == null) return false;

                using (FileStream fs = new FileStream(file, FileMode.CreateNew, FileAccess.Write))
                {
                    fs.Write(binary, 0, binary.Length);
                    fs.Flush();
                    fs.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static FileStream ReaderFileStream(string file)
        {
            if (IsExistFile(file))
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    fs.Close();
                    return fs;
                }
            }
            else
            {
                return null;
            }

        }


        public static byte[] ReaderFileBinary(string file)
        {
            if (IsExistFile(file))
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader br = new BinaryReader(fs);
                    // The length is cast to int, and the whole file is read into a single array in
                    // one call.
                    byte[] readBinary = br.ReadBytes((int)fs.Length);
                    br.Close();
                    fs.Close();
                    return readBinary;
                }
            }
            else
            {
                return null;
            }

        }

        public static void ZipFolder(string files, string fileZip, string folder)
        {
            // files is a search pattern such as "*.xml", matched only in folder's top level.
            string[] filepaths = Directory.GetFiles(folder, files);
            using (ZipFile zip = new ZipFile())
            {
                // The second argument is the directory path inside the archive, so entries are
                // placed under a folder named after fileZip.
                zip.AddFiles(filepaths, fileZip);
                // Plain concatenation with no separator, so folder must end with one; "C:\out\" +
                // "a.zip" gives "C:\out\a.zip".
                zip.Save(folder + fileZip);
            }
        }

        public static void Zip(string file, string fileZip, string folder = "")
        {
            if (!UtilsString.IsEmpty(folder))
            {
                // The same prefix concatenation applies here, so folder must end with a separator.
                file = folder + file;
                fileZip = folder + fileZip;
            }

            using (ZipFile zip = new ZipFile())
            {
                if (File.Exists(file))
                {
                    try
                    {
                        // An empty archive path puts the file at the root of the zip.
                        zip.AddFile(file, "");
                    }
                    catch
                    {
                        throw;
                    }
                }
                else if (Directory.Exists(file))
                {
                    try
                    {
                        // A directory is stored under its own name inside the archive.
                        zip.AddDirectory(file, new DirectoryInfo(file).Name);
                    }
                    catch
                    {
                        throw;
                    }

                }
                try
                {
                    // The archive is saved even when file is neither an existing file nor a
                    // folder, giving an empty zip.
                    zip.Save(fileZip);
                }
                catch
                {
                    throw;

                }

            }

        }
    }
}

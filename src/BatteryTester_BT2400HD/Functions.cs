/*
 * Provides string encryption, creation of the application's save folders and escaping of path
 * separators. Encrypt takes its DES key and IV from the ENCRYPT_KEY constant through a static byte
 * array, so that constant is read once, when the class first initialises. The folder helpers
 * return the configured path when it exists or was just created, and null on an IOException, so
 * callers must check for null.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BatteryTester_BT2400HD;

namespace BatteryTester_BT2400HD
{
    class Functions
    {
        /// <summary>
        /// DES needs an 8-byte key, which is why ENCRYPT_KEY must be 8 ASCII characters;
        /// CreateEncryptor rejects other lengths.
        /// </summary>
        static byte[] bytesEncryptKey = Encoding.ASCII.GetBytes(Constance.ENCRYPT_KEY);

        /// <summary> 
        /// Encrypt the string which has been watermarked
        /// </summary> 
        /// <param name="originalString">original String</param> 
        /// <returns>Encrypted String</returns>
        public static string Encrypt(string originalString)
        {
            if (String.IsNullOrEmpty(originalString))
            {
                // Empty strings are rejected as well as null.
                throw new ArgumentNullException("The string which needs to be encrypted can not be null.");
            }
            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            // The same bytes serve as both key and IV, so equal inputs always give equal
            // ciphertext.
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateEncryptor(bytesEncryptKey, bytesEncryptKey), CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(cryptoStream);
            writer.Write(originalString);
            writer.Flush();
            // FlushFinalBlock pads and writes the last block; without it the end of the text would
            // be missing from the memory stream.
            cryptoStream.FlushFinalBlock();
            writer.Flush();
            // GetBuffer returns the whole backing array, which can be longer than the data, so
            // only the first Length bytes are encoded.
            return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
        }

        public static string createAppCopyFolder()
        {
            try
            {
                // The configured value is ".", which resolves against the current working
                // directory, so this branch normally returns at once.
                if (Directory.Exists(Constance.BATTERYTESTER_COPY_SAVE_FOLDER))
                {
                    return Constance.BATTERYTESTER_COPY_SAVE_FOLDER;
                }
                else
                {
                    DirectoryInfo di = Directory.CreateDirectory(Constance.BATTERYTESTER_COPY_SAVE_FOLDER);
                    // Unlike the save folder, this folder is left visible.
                    di.Attributes = FileAttributes.Directory;
                    return Constance.BATTERYTESTER_COPY_SAVE_FOLDER;
                }
            }
            catch (IOException e)
            {
                Console.WriteLine("BatteryTester | Functions | createApplicationFolder | create folder faile, folder name = " + Constance.BATTERYTESTER_COPY_SAVE_FOLDER + "reason = " + e.Message);
                return null;
            }
        }


        /// <summary> 
        /// Create application save folder
        /// </summary> 
        /// <returns>if folder has been created it will return the folder name(path) String</returns>
        public static string createApplicationFolder()
        {
            try
            {
                if (Directory.Exists(Constance.BATTERYTESTER_SAVE_FOLDER))
                {
                    return Constance.BATTERYTESTER_SAVE_FOLDER;
                }
                else
                {
                    DirectoryInfo di = Directory.CreateDirectory(Constance.BATTERYTESTER_SAVE_FOLDER);
                    // Only a newly created folder is marked hidden; an existing one keeps its
                    // attributes.
                    di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
                    return Constance.BATTERYTESTER_SAVE_FOLDER;
                }
            }
            catch (IOException e)
            {
                Console.WriteLine("BatteryTester | Functions | createApplicationFolder | create folder faile, folder name = " + Constance.BATTERYTESTER_SAVE_FOLDER + "reason = " + e.Message);
                return null;
            }
        }

        public static string EscapeToCssUrl(string sInput)
        {
            // Null yields an empty string instead of throwing.
            if (sInput == null)
                return string.Empty;
            // We need to replace the backslash symbology character with this one so it will display correctly in the Data Grid
            sInput = sInput.Replace(@"\", @"\\");
            // Forward slashes also become a doubled backslash, so "a/b" and "a\b" both come out as
            // "a\\b".
            sInput = sInput.Replace(@"/", @"\\");
            return sInput;
        }

    }
}

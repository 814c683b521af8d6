using System;
using System.Text;
using System.Runtime.InteropServices;	// DllImport
using System.IO;
using System.Collections.Specialized;	// NameValueCollection

namespace Ini
{
    public class IniFile
    {
        public string path;

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileSection
        (
            string appSection,			//Application name
            StringBuilder keyValues,	//Application Key decomposition
            int strSize,				//size of decompostor
            string filePath				//Ini file
        );

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString
        (
            string appSection,			//Application name
            string keyName,				//Application Key
            string defaultValue,		//default value to save in string builder if entry not found
            StringBuilder retValue,		// place to copy value into
            int strSize,				//size Stringbuilder
            string filePath				//Ini file
        );

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt
        (
            string appSection,			//Application name
            string keyName,				//Application Key
            int defaultValue,			//default value to save in string builder if entry not found
            string filePath				//Ini file
        );

        public int IniDoesSectionExist(string Section)
        {
            StringBuilder stringBuilder = new StringBuilder(255);

            // The API returns the number of characters copied, so 0 means the section is empty or
            // missing. Longer sections are cut to the 255-character buffer, but the result stays
            // non-zero.
            return GetPrivateProfileSection(Section, stringBuilder, 255, this.path); // if 0 section not found
        }

        public IniFile(string INIPath)
        {
            // A path containing a drive colon and backslash is taken as absolute. Anything else is
            // resolved against the current directory when the object is built, not when the file
            // is read.
            if (INIPath.Contains(":\\"))
                path = INIPath; // we can add ini file to current path do
            else
            {
                string path = System.IO.Directory.GetCurrentDirectory();
                path += "\\";
                path += INIPath;
                this.path = path;
            }
        }

        /// <summary>
        /// Read a string value
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public string IniReadString(string Section, string Key, string Default)
        {
            StringBuilder retValue = new StringBuilder(255);// dont think we were going to deal with big strings

            // Values longer than 254 characters are cut off, because the buffer has room for 255
            // characters including the terminator.
            GetPrivateProfileString(Section, Key, Default, retValue, 255, this.path);

            return retValue.ToString();
        }

        /// <summary>
        /// Read an integer value
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public int IniReadInt(string Section, string Key, int Default)
        {
            // If the key is missing, the Win32 call returns Default. Text that does not start with
            // digits reads as 0.
            return GetPrivateProfileInt(Section, Key, Default, this.path);
        }

        /// <summary>
        /// Read a LongInt Value
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public Int64 IniReadInt(string Section, string Key, Int64 Default)
        {
            StringBuilder value = new StringBuilder(255);

            string DefaultString = Default.ToString();
            GetPrivateProfileString(Section, Key, DefaultString, value, 255, this.path);
            // Convert.ToInt64 throws FormatException when the stored text is not a whole number.
            return Convert.ToInt64(value.ToString());
        }
    }
}

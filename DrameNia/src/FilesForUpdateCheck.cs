/*
 * Supplies the lists of files an update check compares against: one source scans the application
 * directory for given extensions plus DLLs in the ru-RU subfolder, the other reads names and full
 * paths from an addfiles.xml file. FileSourceFactory builds both from the application base
 * directory behind the IFilesForUpdateCheck interface.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace DrameNia
{
    class ObrizoDirFilesUpdateCheck : IFilesForUpdateCheck
    {
        private string _dir;
        private string[] _exts;

        private ObrizoDirFilesUpdateCheck(string dir, string[] ext)
        {
            _dir = dir;
            _exts = ext;
        }
        public ObrizoDirFilesUpdateCheck(string dir)
        {
            _dir = dir;
            // Entries are lower-case because each file's extension is lower-cased before the
            // Contains test.
            _exts = new[]
            {
                ".dll", ".exe", ".wll", ".lex", ".chm", ".bin"
            };
        }

        protected virtual string[] getFullFilepaths(string dir, string[] extArray)
        {
            // A missing folder gives an empty array instead of an exception; only top-level files
            // are scanned.
            if (!Directory.Exists(dir))
                return new string[0];
            return Directory
                .GetFiles(dir)
                .Where(
                    s => { var ext = Path.GetExtension(s).ToLower(); return extArray.Contains(ext); }
                )
                .ToArray();
        }

        protected virtual string[] getFilenames(string dir, string[] extArray)
        {
            if (!Directory.Exists(dir))
                return new string[0];
            return getFullFilepaths(dir, extArray)
                .Select(s => Path.GetFileName(s))
                .ToArray();
        }

        public string[] getFullFilepaths()
        {
            var result = getFullFilepaths(_dir, _exts);

            // Add lng dlls
            string[] lngDll = new string[0];
            foreach (var loc in new[] { "ru-RU" })
            {
                // The culture name is appended straight to _dir, so _dir must end with a
                // separator, as the base directory from the factory does.
                var replaceDir = _dir + loc;
                var dll = new[] { ".dll" };

                var resources = getFullFilepaths(replaceDir, dll);

                lngDll = lngDll.Concat(resources).ToArray();
            }
            result = result.Concat(lngDll).ToArray();
            // Distinct removes exact duplicate strings only.
            result = result.Distinct().ToArray();
            return result;
        }


        public string[] getFilenames()
        {
            // Covers the main folder only, not the ru-RU subfolder that getFullFilepaths adds.
            return getFilenames(_dir, _exts);
        }
    }

    class XmlExternalFilesUpdateCheck : IFilesForUpdateCheck
    {
        private string _xmlFilepath;
        private string[] _filenames;
        private string[] _fullFilepaths;

        private void parseXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched.
            doc.XmlResolver = null;
            doc.Load(path);
            XmlNodeList files = doc.SelectNodes("//files/file");
            _filenames = new string[files.Count];
            _fullFilepaths = new string[files.Count];
            int i = 0;
            foreach (XmlNode file in files)
            {
                // Each file element needs both "name" and "fullpath" attributes; a missing one
                // throws, which the constructor catches.
                _filenames[i] = file.Attributes.GetNamedItem("name").Value.ToLower();
                _fullFilepaths[i++] = file.Attributes.GetNamedItem("fullpath").Value.ToLower();
            }
        }

        public XmlExternalFilesUpdateCheck(string xmlFilepath)
        {
            try
            {
                _xmlFilepath = xmlFilepath;                
                parseXml(_xmlFilepath);
            }
            catch (Exception ex)
            {
                // Any load or parse failure leaves both lists empty, so callers never receive
                // null.
                _filenames = new string[0];
                _fullFilepaths = new string[0];
                FileProcessor.AddToLogFile("ObrizoExternalFiles" + ex.ToString());
            }
        }


        public string[] getFullFilepaths()
        {
            return _fullFilepaths;
        }

        public string[] getFilenames()
        {
            return _filenames;
        }
    }

    class FileSourceFactory
    {
        private const string _externalFilesName = "addfiles.xml";
        private static string _obrizoDir = AppDomain.CurrentDomain.BaseDirectory;

        public static IFilesForUpdateCheck getObrizoDirSource()
        {
            return new ObrizoDirFilesUpdateCheck(_obrizoDir);
        }

        public static IFilesForUpdateCheck getExternalFileSource()
        {
            return new XmlExternalFilesUpdateCheck(_obrizoDir + _externalFilesName);
        }
    }
}

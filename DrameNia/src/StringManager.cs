/*
 * Turns resource keys and installed file names into localized text. GetString appends the first
 * two letters of a culture name to a key and reads that entry from the application's resources.
 * GetUpdateDescription maps each file name to a component key and collects the keys in a set, so
 * each appears once. ProcessHash then localizes them through GetString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DrameNia
{
    class StringManager
    {
        /// <summary>
        /// Example: "NOUPDATE" with "en-US" reads "NOUPDATEen". A null or one-letter locale throws
        /// inside the try and yields the empty string, while a key absent from the resources yields
        /// null from ResourceManager.
        /// </summary>
        static public String GetString(String id, String locale)
        {
            String result = "";
            try
            {
                id += locale.Substring(0, 2);
                result = DrameNia.Properties.Resources.ResourceManager.GetString(id);
            }
            catch (Exception e)
            {
                // Do nothing
            }
            return result;
        }
        static public String[] GetUpdateDescription(String[] files, String locale)
        {
            HashSet<string> result = new HashSet<string>();
            foreach (string file in files)
            {
                // Matching is case-insensitive, and files of one component share a key:
                // gram_mod.dll and ORFOGR32.DLL together add "GRAM" once.
                switch(file.ToLower())
                {
                    case "gram_mod.dll":
                    case "orfogr32.dll":
                        result.Add("GRAM");
                        break;
                    case "thrunorm.lex":
                    case "orfoth32.dll":
                    case "thes_mod.dll":
                        result.Add("THES");
                        break;
                    case "inte32ml.dll":
                    case "inmr32ml.dll":
                    case "teachdialogs.dll":
                        result.Add("TEACH");
                        break;
                    case "grrunorm.lex":
                        result.Add("GRAMDIC");
                        break;
                    case "msproof6.dll":
                    case "msproof7.dll":
                    case "orfoproof.dll":
                    case "obrizo_stp_6.dll":
                        result.Add("MSOFFICE");
                        break;
                    case "orfoaddin2012.dll":
                    case "orfocalls.dll":
                    case "fnd_rplc.wll":
                    case "obrizo32ml.wll":
                    case "summy_32.wll":
                        result.Add("MSPANEL");
                        break;
                    case "orfosp3.dll":
                    case "insp32ml.dll":
                        result.Add("SPELL");
                        break;
                    case "orfohook32.dll":
                    case "orfohook64.dll":
                    case "orfoagent32.dll":
                    case "orfoagent64.dll":
                        result.Add("AGENT");
                        break;
                    case "orfosetup.exe":
                    case "orfosetup2.exe":
                        result.Add("SETUP");
                        break;
                    case "heritageclient.exe":
                    case "dictionaryserver.exe":
                    case "anton.lex":
                    case "dahl.lex":
                    case "etymol.lex":
                    case "geo.lex":
                    case "paron.lex":
                    case "synon.lex":
                    case "tolk.lex":
                        result.Add("RUCO");
                        break;
                    default:
                        // Names not listed here fall back to ProcessDefault.
                        ProcessDefault(file.ToLower(), ref result);
                        break;
                }
            }
            return ProcessHash(result, locale);
        }
        static private String[] ProcessHash(HashSet<string> result, String locale)
        {
            string[] updateDesc = result.ToArray();
            // Each localized string is written over its key in the same array; the set itself is
            // left unchanged.
            for (int i = 0; i < result.Count; i++)
                   updateDesc[i] = GetString(updateDesc[i], locale);
            return updateDesc;
        }
        static private void ProcessDefault(String file, ref HashSet<string> result)
        {
            // Example: "sprus.lex" and "main.bin" give "SPELLDIC", while "geo2.lex" gives
            // "ASSIST".
            if ((file.EndsWith(".lex") && (file.StartsWith("sp"))) || (file.EndsWith(".bin")))
                result.Add("SPELLDIC");
            else
                result.Add("ASSIST");
        }


    }
}

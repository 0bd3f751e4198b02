/*
 * String localization: ToolLocal.RS maps a language name to key/text pairs, filled by Compile from
 * .resw files or by InitFromJSON, and the ex extensions expose lookups as Translate and resolve
 * paths beside the running assembly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace wpfcoretest
{
    public static class ex
    {
        public static string GetAppPath(this string path)
        {
            return Path.Combine(new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().CodeBase.Replace("file:///", "")).Directory.FullName, path);
        }

        public static string Translate(this string str)
        {
            return ToolLocal.Get(str);
        }

        /// <summary>
        /// "Save".Translate("Btn_Save") gives "Save" when the lookup falls back to the key.
        /// </summary>
        public static string Translate(this string defaultText, string key)
        {
            var s = ToolLocal.Get(key);
            return s != key ? s : defaultText;
        }
    }

    public static class ToolLocal
    {
        public static Dictionary<string, Dictionary<string, string>> RS = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// For culture zh-CN it tries zh-CN, then zh. A result equal to the key counts as missing;
        /// any exception also returns the key.
        /// </summary>
        public static string Get(string key)
        {
            try
            {
                var preferedLanguage = CultureInfo.CurrentCulture.Name;
                var s = Get(preferedLanguage, key);

                if (s != key)
                {
                    return s;
                }
                else if (preferedLanguage.Contains('-'))
                {
                    var k = Get(preferedLanguage.Split('-').FirstOrDefault(), key);
                    if (k != key)
                    {
                        return k;
                    }
                }
            }
            catch (Exception)
            {
            }

            return key;
        }

        /// <summary>
        /// An absent language or key, or a null value or one rejected by IsNotEmptyItems, returns
        /// key.
        /// </summary>
        public static string Get(string lang, string key)
        {
            if (RS.ContainsKey(lang))
            {
                var d = RS[lang];
                if (d.ContainsKey(key))
                {
                    var s = d[key];
                    if (s != null && s.IsNotEmptyItems())
                    {
                        return s;
                    }
                }
            }
            return key;
        }

        /// <summary>
        /// Each subdirectory of basePath beside the assembly is a language named after the folder;
        /// its first .resw file's data elements become name to trimmed text. Duplicate names, or a
        /// language already in RS, throw. Returns RS as JSON.
        /// </summary>
        public static string Compile(string basePath)
        {
            foreach (var dir in Directory.GetDirectories(basePath.GetAppPath()))
            {
                var file = Directory.GetFiles(dir)?.FirstOrDefault(c => new FileInfo(c).Extension == ".resw");
                string xml = File.ReadAllText(file);
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(xml);
                var rootNode = xmlDoc.ChildNodes.OfType<XmlElement>().LastOrDefault();
                var keyValues = rootNode?.ChildNodes.OfType<XmlElement>().Where(c => c.Name == "data").Select(c =>
                {
                    return new KeyValuePair<string, string>(c.GetAttribute("name"), c.InnerText.Trim());
                });
                var keyValuePairs = keyValues.ToDictionary(c => c.Key, c => c.Value);
                RS.Add(new DirectoryInfo(dir).Name, keyValuePairs);
            }
            return RS.ToJSONString();
        }

        public static void InitFromJSON(string path)
        {
            RS = File.ReadAllText(path).FromJSONObject<Dictionary<string, Dictionary<string, string>>>();
        }
    }
}

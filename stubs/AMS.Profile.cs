// STAND-IN for AMS.Profile, a small third-party library for reading settings from a profile file,
// which no package registry serves. Written from its callers in ClassLibTableLayout.cs: a Profile
// named by its file (Name) answers GetValue(section, entry, default), and Xml reads the file as
//   <profile><section name="..."><entry name="...">value</entry></section></profile>
// A missing file, section or entry, or a value that is not a number where one is asked for,
// gives the default.
using System.IO;
using System.Xml;

namespace AMS.Profile
{
    public abstract class Profile
    {
        public string Name;

        /// <summary>The entry's text, or null when the file, section or entry is missing.</summary>
        protected abstract string GetText(string szSection, string szEntry);

        public string GetValue(string szSection, string szEntry, string szDefault)
        {
            string szValue = GetText(szSection, szEntry);
            return szValue == null ? szDefault : szValue;
        }

        public int GetValue(string szSection, string szEntry, int iDefault)
        {
            int iValue;
            return int.TryParse(GetText(szSection, szEntry), out iValue) ? iValue : iDefault;
        }
    }

    public class Xml : Profile
    {
        protected override string GetText(string szSection, string szEntry)
        {
            string szPath = Path.GetFullPath(Name);
            if (!File.Exists(szPath)) return null;

            XmlDocument doc = new XmlDocument();
            using (FileStream stream = File.OpenRead(szPath)) doc.Load(stream);
            foreach (XmlElement section in doc.DocumentElement.SelectNodes("section"))
            {
                if (section.GetAttribute("name") != szSection) continue;
                foreach (XmlElement entry in section.SelectNodes("entry"))
                    if (entry.GetAttribute("name") == szEntry) return entry.InnerText;
            }
            return null;
        }
    }
}

/*
 * Stores string settings as child elements of a campaign root in an XML file in the user's roaming
 * AppData folder. Load and Save each reopen the file, so every call sees what the last Save wrote.
 * A missing file or key loads as null, and Delete removes the whole file.
 */
using System.IO;
using System.Xml;
using NorvoNia.Logging;


namespace NorvoNia.Repository
{
    public class AppDataValueProvider : IValueProvider
    {

        public string Load(string key)
        {
            // Holds every key as a child element of the root in AppData\NorvoNia\campaign.xml.
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "NorvoNia\\campaign.xml");

            XmlDocument oDoc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced in the file are not fetched.
            oDoc.XmlResolver = null;
            if (File.Exists(path))
            {
                oDoc.Load(path);

                // The key is used as an XPath relative to the root, so a plain name like Campaign
                // selects the first child element with that name.
                XmlNode oNode = oDoc.DocumentElement.SelectSingleNode(key);

                if (oNode != null)
                {
                    return oNode.InnerText;
                }
            
            }
            return null;
        }

        public void Save(string key, string value)
        {
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),"NorvoNia");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            
            var filename = Path.Combine(path,"campaign.xml");

            XmlDocument oDoc = new XmlDocument();
            oDoc.XmlResolver = null;
            if (File.Exists(filename))
            {
                oDoc.Load(filename);
            }
            else {
                // A missing file starts as an empty campaign root; the file is only written by the
                // Save call below.
                oDoc.LoadXml("<campaign></campaign>");
            }

            XmlNode oNode = oDoc.DocumentElement.SelectSingleNode(key);

            if(oNode==null)
            {
                // The key becomes an element name, so it must be a valid XML name or CreateElement
                // throws.
                oNode = oDoc.CreateElement(key);
                oDoc.DocumentElement.AppendChild(oNode);
            }

            oNode.InnerText = value;
            // The whole document is rewritten on every save.
            oDoc.Save(filename);
        }

        public void Delete()
        {
            var filename = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "NorvoNia"), "campaign.xml");

            try
            {
                // File.Delete does not throw for a file that does not exist, so the catch only
                // sees failures such as a locked file or missing permission.
                File.Delete(filename);
            }
            catch {
                ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "Info", "Campaign.xml could not be deleted.");
            }
        }
    }
}

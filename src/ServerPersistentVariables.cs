/*
 * Loads and saves this object as an XML file, serverVariables.txt, in the folder above the data
 * folder. Load always returns an instance, falling back to a new one, and Save overwrites the file
 * with the current values.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using UnityEngine;

public class ServerPersistentVariables
{
    private ServerPersistentVariables()
    {
    }

    private static string Path
    {
        get
        {
            return string.Format("{0}/../serverVariables.txt", Application.dataPath);
        }
    }

    /// <summary>
    /// Returns the deserialized object when the file exists and parses. A missing file, or any
    /// exception (which is also logged), gives a new instance instead.
    /// </summary>
    public static ServerPersistentVariables Load()
    {
        try
        {
            string path = Path;
            if (File.Exists(path))
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Open))
                {
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // With a null XmlResolver, the reader does not fetch external entities or DTDs
                    // named in the file.
                    readerSettings.XmlResolver = null;
                    using (XmlReader xmlReader = XmlReader.Create(fileStream, readerSettings))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(ServerPersistentVariables));
                        return xmlSerializer.Deserialize(xmlReader) as ServerPersistentVariables;
                    }
                }
            }
        }
        catch (Exception)
        {
            Debug.LogError("Failed to load Server Persistent Variables");
        }
        return new ServerPersistentVariables();
    }

    public void Save()
    {
        try
        {
            // FileMode.Create truncates any existing file, and UnicodeEncoding writes the XML as
            // UTF-16.
            XmlTextWriter xmlTextWriter = new XmlTextWriter(File.Open(Path, FileMode.Create), new UnicodeEncoding());
            xmlTextWriter.Formatting = Formatting.Indented;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ServerPersistentVariables));
            xmlSerializer.Serialize(xmlTextWriter, this);
            xmlTextWriter.Close();
        }
        catch (Exception)
        {
            Debug.LogError("Failed to save Server Persistent Variables");
        }
    }
}

/*
 * Helpers and XML-shaped containers for world save data. The static class works out the data and
 * save folders, moves a save into a wipe backup and quits, copies a save to a timestamped autosave
 * backup, and checks the save folder for write access. Vector3Serializer and QuaternionSerializer
 * copy Unity math types into plain float fields that XmlSerializer can write.
 * StructureSerializationContainer keeps a growable pool of StructureAttachment objects, each
 * filled from a uLink BitStream, and GameWorldContainer groups structures and world objects under
 * one root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using uLink;
using UnityEngine;

namespace HurtworldSerialization
{
    public static class SerializationUtilities
    {
        public static readonly string ThreadSafeDataPath;

        /// <summary>
        /// Runs once, on first use of the class, and caches Application.dataPath so later members
        /// read the stored string instead of querying Unity again.
        /// </summary>
        static SerializationUtilities()
        {
            ThreadSafeDataPath = Application.dataPath;
        }

        public static string FullGameExecutablePath
        {
            get
            {
                // Cuts off the last '/'-separated segment, so a data path of "/srv/game/Game_Data"
                // gives "/srv/game". With no '/' in the path, LastIndexOf returns -1 and Substring
                // throws.
                return ThreadSafeDataPath.Substring(0, ThreadSafeDataPath.LastIndexOf('/'));
            }
        }

        /// <summary>
        /// Moves filename.hwb into a WipeBackups folder beside the data folder, named by the
        /// current local minute, then quits. The wipe log line and the quit happen even when no
        /// save file was found.
        /// </summary>
        public static void DoWipe(string filename)
        {
            string fileToSave = filename + ".hwb";
            //Ensure backup folder exists
            string wipeBackupFolder = String.Format("{0}{1}..{1}WipeBackups{1}",  Application.dataPath,  Path.DirectorySeparatorChar);
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(wipeBackupFolder))
            {
                Directory.CreateDirectory(wipeBackupFolder);
            }

            DateTime time = DateTime.Now;
            // The fields are not zero-padded, and two wipes in the same minute give the same name;
            // File.Move then throws because the target already exists.
            string timestamp = String.Format("{0}-{1}-{2}_{3}-{4}", time.Year, time.Month, time.Day, time.Hour, time.Minute);
            if(File.Exists(fileToSave)) 
            {
                File.Move(fileToSave, string.Format("{0}{1}_wipeBackup.hwb", wipeBackupFolder, timestamp));
            }
            else 
            {
                Debug.LogError("Failed to find save at " + fileToSave);
            }
            Debug.Log("The server has been wiped. Your old saves are now in /WipeBackups/");

            // Application.Quit only requests shutdown, so execution continues to the return.
            Application.Quit();
            return;
        }

        /// <summary>
        /// Get the file path to where the save data should be. Assumes the format: full path with a / on the end
        /// </summary>
        public static string GetSavePath()
        {
            // A configured SavePath is returned unchanged, so it must already end with a
            // separator. An empty one falls back to the folder above the data folder, with '/'
            // appended.
            string path = Singleton<GameManager>.Instance.ServerConfig.SavePath;
            if (string.IsNullOrEmpty(path))
            {
                path = FullGameExecutablePath + "/";
            }
            return path;
        }

        /// <summary>
        /// Tests write access by creating, closing and deleting a .writeTemp file in the save
        /// folder. Any exception in that sequence is handed back through e with false; on success e
        /// is null.
        /// </summary>
        public static bool HasWritePermissionOnSaveDir(out Exception e)
        {
            string savepath = GetSavePath();
            FileStream stream;
            try
            {
                // GetSavePath already ends with a separator, so this path normally has a doubled
                // separator before the file name.
                var testFile = string.Format("{0}/.writeTemp", savepath);
                stream = File.Open(testFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                stream.Close();
                File.Delete(testFile);
            }
            catch (Exception exception)
            {
                e = exception;
                return false;
            }
            stream.Close();
            e = null;
            return true;
        }

        /// <summary>
        /// Copies filename.hwb into an AutosaveBackups folder relative to the process's current
        /// directory, adding a _year-month_day-hour-minute suffix. Unlike DoWipe, it leaves the
        /// original in place, and every exception becomes a log line.
        /// </summary>
        public static void Backup(string filename)
        {
            try
            {
                DateTime time = DateTime.Now;
                string timestamp = String.Format("_{0}-{1}_{2}-{3}-{4}", time.Year, time.Month, time.Day, time.Hour, time.Minute);
                if (!Directory.Exists("AutosaveBackups"))
                {
                    Directory.CreateDirectory("AutosaveBackups");
                    // Checks again after creating the folder, so a failed create ends the backup
                    // instead of reaching File.Copy.
                    if (!Directory.Exists("AutosaveBackups"))
                    {
                        Debug.Log("Couldn't create autosave backup folder, unable to save backup");
                        return;
                    }
                }
                if (File.Exists(filename + ".hwb"))
                {
                    // filename goes into the target path as given, so a name that contains folders
                    // needs matching subfolders under AutosaveBackups. Because File.Copy does not
                    // overwrite, a second backup in the same minute throws, and the catch below
                    // logs it.
                    File.Copy(filename + ".hwb", string.Format("AutosaveBackups{0}{1}{2}.hwb",Path.DirectorySeparatorChar, filename, timestamp));
                }
                else
                {
                    Debug.Log("Couldnt find data save");
                }
            }
            catch (Exception e)
            {
                Debug.Log("Saving backup failed " + e.Message + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Stores a Vector3 as three public floats, because XmlSerializer needs plain fields; V3 is
    /// excluded from the XML.
    /// </summary>
    [Serializable, XmlRoot("Vector3Serializer")]
    public struct Vector3Serializer
    {
        [XmlElement("x")] public float x;
        [XmlElement("y")] public float y;
        [XmlElement("z")] public float z;

        /// <summary>
        /// Sets this struct's fields and returns a copy of it. It therefore works both in place, as
        /// in the V3 setter, and chained after new, as in LoadFromStream.
        /// </summary>
        public Vector3Serializer Fill(Vector3 v3)
        {
            x = v3.x;
            y = v3.y;
            z = v3.z;

            return this;
        }

        [XmlIgnore]
        public Vector3 V3
        {
            get { return new Vector3(x, y, z); }
            set { Fill(value); }
        }
    }

    /// <summary>
    /// Stores all four quaternion components as raw floats; nothing normalizes them on the way in
    /// or out.
    /// </summary>
    [Serializable, XmlRoot("Vector3Serializer")]
    public struct QuaternionSerializer
    {
        [XmlElement("x")] public float x;
        [XmlElement("y")] public float y;
        [XmlElement("z")] public float z;
        [XmlElement("w")] public float w;

        public QuaternionSerializer Fill(Quaternion q)
        {
            x = q.x;
            y = q.y;
            z = q.z;
            w = q.w;

            return this;
        }

        [XmlIgnore]
        public Quaternion Q
        {
            get { return new Quaternion(x, y, z, w); }
            set { Fill(value); }
        }
    }

    /// <summary>
    /// One attachment of a structure. It can be saved as XML attributes and elements, or filled
    /// from a binary stream.
    /// </summary>
    public class StructureAttachment
    {
        [XmlAttribute("LocalAttachmentIndex")]
        public int LocalAttachmentIndex;

        [XmlElement("Position")]
        public Vector3Serializer Position;

        [XmlElement("Rotation")]
        public QuaternionSerializer Rotation;

        [XmlElement("Properties")]
        public AttachmentProperties Properties;

        [XmlAttribute("Identifier")]
        public ConstructionAttachmentIdentifier Identifier;

        [XmlAttribute("Type")]
        public ushort Type;

        public bool IsDirty;

        /// <summary>
        /// Reads in a fixed order that the writer must match: identifier, ushort type, position,
        /// rotation, one byte of index, then the dirty flag. Since the index comes from a single
        /// byte, only the values 0 to 255 can be loaded this way.
        /// </summary>
        public void LoadFromStream(BitStream loadStream)
        {
            this.Identifier = new ConstructionAttachmentIdentifier(loadStream);
            this.Type = loadStream.ReadUInt16();
            this.Position = new Vector3Serializer().Fill(loadStream.ReadVector3());
            this.Rotation = new QuaternionSerializer().Fill(loadStream.ReadQuaternion());
            this.LocalAttachmentIndex = (int)loadStream.ReadByte();
            this.IsDirty = loadStream.ReadBoolean();
        }
    }

    /// <summary>
    /// Saved form of a world object: a Guid string, per-component byte blobs keyed by type name,
    /// and the object's position and rotation.
    /// </summary>
    public class GameObjectSerializationContainer
    {
        [XmlAttribute("Guid")]
        public string Guid;

        [XmlArray("ComponentData")]
        public SerializationComponentCustomData[] ComponentData;

        [XmlArray("LastNetworkViewId")]
        public int LastNetworkViewId;

        [XmlElement("Position")] public Vector3Serializer Position = new Vector3Serializer();
        [XmlElement("Rotation")] public QuaternionSerializer Rotation = new QuaternionSerializer();
    }

    public class SerializationComponentCustomData
    {
        [XmlAttribute("ComponentType")]
        public string ComponentType;

        /// <summary>
        /// XmlSerializer writes a byte array in an attribute as base64 text.
        /// </summary>
        [XmlAttribute("Data")]
        public byte[] Data;
    }

    /// <summary>
    /// AttachmentCount is the number of live entries. Attachments can hold more objects left over
    /// from earlier loads, which are kept so they can be reused.
    /// </summary>
    public class StructureSerializationContainer
    {
        [XmlElement("Position")]
        public Vector3Serializer Position;

        [XmlElement("Rotation")]
        public QuaternionSerializer Rotation;

        [XmlArray("Attachments")]
        public List<StructureAttachment> Attachments;

        public int AttachmentCount;

        public int LastModified;

        public StructureSerializationContainer()
        {
            Attachments = new List<StructureAttachment>();
            Position = new Vector3Serializer();
            Rotation = new QuaternionSerializer();
        }

        /// <summary>
        /// Only rewinds the count. The old attachment objects stay in the list, and later
        /// AddAttachment calls overwrite them in order.
        /// </summary>
        public void Reset()
        {
            AttachmentCount = 0;
        }

        /// <summary>
        /// For example, after 5 attachments are loaded and Reset is called, three calls reuse
        /// entries 0 to 2 and leave entries 3 and 4 stale beyond AttachmentCount. A call made when
        /// the count equals the list size appends a new object instead.
        /// </summary>
        public StructureAttachment AddAttachment(BitStream loadstream)
        {
            StructureAttachment attachment;
            if (AttachmentCount >= Attachments.Count)
            {
                attachment = new StructureAttachment();
                Attachments.Add(attachment);
            }
            else
            {
                attachment = Attachments[AttachmentCount];
            }
            attachment.LoadFromStream(loadstream);
            AttachmentCount++;
            return attachment;
        }
    }

    /// <summary>
    /// Root object of a saved world, holding its creation timestamp, its structures and its world
    /// objects.
    /// </summary>
    public class GameWorldContainer
    {
        [XmlElement("CreationTimestamp")]
        public int CreationTimestamp;

        [XmlArray("Structures")]
        public StructureSerializationContainer[] Structures;

        [XmlArray("WorldObjects")]
        public GameObjectSerializationContainer[] WorldObjects;
    }
}

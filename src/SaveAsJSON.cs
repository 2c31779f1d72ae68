/*
 * Writes the target as pretty-printed JsonUtility JSON to the given path, creating or overwriting
 * the file.
 */
using System.IO;
using UnityEngine;

public class SaveAsJSON {
    public static void SaveToJSON(string path, Object target)
    {
        FileStream newFileStream = new FileStream(path, FileMode.Create);
        StreamWriter newStreamWriter = new StreamWriter(newFileStream);
        newStreamWriter.Write(JsonUtility.ToJson(target, true));
        newStreamWriter.Close();
    }
}

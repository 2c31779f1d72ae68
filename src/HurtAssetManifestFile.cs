/*
 * Lists asset records for one mod, together with the mod's workshop id and name. The list can be
 * written to a file as JSON, and each record with a loaded object can be registered in the runtime
 * asset database. Registration builds a text report of the records it skips.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using ParadoxNotion.Serialization;
using Steamworks;
using UnityEngine;

[Serializable]
[SDKScript(Full = true)]
public class HurtAssetManifestFile
{
    public ulong WorkshopId;
    public string ModName;

    [ContextMenuItem("Collect", "Collect")]
    public List<HurtAssetDatabaseRecord> Records = new List<HurtAssetDatabaseRecord>();

    HashSet<string> _assetBundleExclusions = new HashSet<string>();

    public void WriteHurtDBManifestFile(string path)
    {
        var resultJSON = JSONSerializer.Serialize(typeof(HurtAssetManifestFile), this, true);
        File.WriteAllText(path, resultJSON);
    }

    public void RegisterInDB()
    {
        var str = new StringBuilder("RegisterInDB:\n");
        for (var i = 0; i < Records.Count; i++)
        {
            var record = Records[i];
            if (record == null || record.Object == null)
            {
                if (record == null)
                    str.AppendLine($"Failed to load asset, record is null at {i}");
                else
                    str.AppendLine($"Failed to load asset, object in record is null! {record.Name}[{record.Type}] : {record.Guid}");
                continue;
            }

            // A proxy with a replacement target is only noted in the report; it is still
            // registered below.
            if (record.ReplacementTarget != null && record.IsProxy)
            {
                str.AppendLine("Proxy objects can't have replacement targets, ignoring " + record.Name + " " + record.Guid);
            }
            
            // Records without their own workshop name or id inherit this manifest's ModName and
            // WorkshopId; an id of zero counts as unset.
            record.ProxyWorkshopName = string.IsNullOrEmpty(record.ProxyWorkshopName) ? this.ModName : record.ProxyWorkshopName;
            if (record.ProxyWorkshopId == 0)
                record.ProxyWorkshopId = (long)WorkshopId;

            RuntimeHurtDB.Instance.RegisterAsset(record);
        }
        // The count uses Records.Count, so it includes the skipped records.
        str.Append($"Registered {Records.Count} asset records in HurtDB");
    }


}

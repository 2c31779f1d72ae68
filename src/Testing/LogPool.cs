/*
 * Samples ClassInstancePool instance counts every LogInterval seconds and rewrites a tab-separated
 * table under the persistent data path. The table has one row per pool name and one column per
 * sample time, and every sample is kept in memory for the life of the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Testing
{
    public class LogPool : Test.ITestCommand
    {
        public float LogInterval = 60;
        public string LogPath = "{0}_poolLogs.csv";

        public IEnumerator Execute(Test context, params object[] args)
        {
            // The file name is LogPath formatted with the start time as a UTC integer. It stays
            // fixed for the whole run, so each rewrite replaces the same file.
            var path = Application.persistentDataPath +
                       LogPath.SafeFormat(DateTimeX.ToUtcInt(System.DateTime.Now));

            Dictionary<string, Dictionary<int, int>> data = new Dictionary<string, Dictionary<int, int>>();

            List<int> timeHistory = new List<int>();

            context.Log("Initialized LogPool");

            // Starting at zero makes the first sample happen on the first frame.
            float nextTime = 0f;

            while (true)
            {
                // Time is rounded to whole seconds and used as the key for each sample.
                var t = Mathf.RoundToInt(Time.time);

                if (t < nextTime)
                {
                    context.Status = (nextTime - t) + "s until next log update";
                    yield return null;
                    continue;
                }

                nextTime = t + LogInterval;

                using (var fs = File.Open(path, FileMode.Create))
                {
                    var writer = new StreamWriter(fs);

                    var names = Singleton<ClassInstancePool>.Instance.DumpPoolNames();
                    // Names and counts are read as parallel arrays and paired by index.
                    var counts = Singleton<ClassInstancePool>.Instance.DumpPoolCountsRaw();

                    for (int i = 0; i < names.Length; i++)
                    {
                        var name = names[i];
                        var count = counts[i];

                        Dictionary<int, int> dict;

                        if (!data.TryGetValue(name, out dict))
                        {
                            dict = new Dictionary<int, int>();
                            data[name] = dict;
                        }

                        dict.Add(t, count);
                    }

                    writer.Write('\t');

                    // The header row is a leading tab for the name column, followed by each
                    // earlier sample time.
                    for (int i = 0; i < timeHistory.Count; i++)
                    {
                        writer.Write(timeHistory[i]);

                        writer.Write('\t');
                    }

                    writer.Write('\n');

                    foreach (var kvp in data)
                    {
                        int i;
                        writer.Write(kvp.Key);

                        writer.Write('\t');

                        for (i = 0; i < timeHistory.Count; i++)
                        {
                            int ct;
                            // A pool with no sample at a given time, such as one that first
                            // appeared later, is written as 0, because TryGetValue leaves ct at
                            // its default.
                            kvp.Value.TryGetValue(timeHistory[i], out ct);

                            writer.Write(ct);

                            writer.Write('\t');
                        }

                        writer.Write('\n');
                    }

                    writer.Close();
                }

                context.Log("Updated pool log at " + path);

                // The time is added after the write, so each file's columns run up to the previous
                // sample, and this sample's counts first appear in the next rewrite.
                timeHistory.Add(t);
            }
        }
    }
}

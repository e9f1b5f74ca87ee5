/*
 * Keeps a count per page id and object id, stored as a tab-separated text file. Open remembers the
 * file name and loads any existing counts. Increment and GetCount work only on the in-memory
 * dictionary. Flush rewrites the whole file, and Close flushes and then sets the dictionary to
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PelteMex.LWData {
public class UsageCounts {
    Dictionary<string, int> _usage;
    string _filename;

    public string Filename { get { return _filename; } }

    public UsageCounts() {
        _usage = new Dictionary<string, int>();
        _filename = null;
    }

    public void Open (string fname) {
        _filename = fname;
        if (File.Exists(fname)) {
            Load (fname);
        }
    }

    void Load (string fname) {
        StreamReader r = null;
        try {
            r = new StreamReader (fname, true);
            string line;
            while ((line = r.ReadLine()) != null) {
                string[] w = line.Split ('\t');
                // A line needs exactly one tab and a non-empty key. A repeated key keeps its first
                // count, and zero, negative or unparsable counts (ParseCount gives -1) are
                // dropped.
                if (w.Length == 2 && w[0].Length > 0 && !_usage.ContainsKey (w[0])) {
                    int c = ParseCount (w[1]);
                    if (c > 0) {
                        _usage.Add (w[0], c);
                    }
                }
            }
        }
        catch (IOException) {
            // A read error throws away everything loaded so far, leaving an empty table rather
            // than a partial one.
            _usage.Clear();
            return;
        }
        finally {
            if (r != null) {
                r.Close();
            }
        }
    }
    
    int ParseCount (string p) {
        try {
            return int.Parse (p);
        }
        catch (FormatException) {
            return -1;
        }
        catch (OverflowException) {
            return -1;
        }
    }
    
    public void Close() {
        Flush();
        _usage = null;
    }
    
    public void Flush() {
        // Until Open sets a file name, Flush writes nothing.
        if (_filename == null) {
            return;
        }
        StreamWriter w = null;
        try {
            // Passing false overwrites the file, so each Flush writes the full current table.
            w = new StreamWriter (_filename, false, Encoding.ASCII);
            if (w == null) {
                return;
            }
            foreach (var entry in _usage) {
                if (entry.Key != null) {
                    w.WriteLine (entry.Key + "\t" + entry.Value.ToString());
                }
            }
        }
        catch (IOException) {
            return;
        }
        finally {
            if (w != null) {
                w.Close();
            }
        }
    }
    
    public void Clear() {
        _usage.Clear();
    }
    
    public void Increment (int pageId, string objectId) {
        string key = MakeId (pageId, objectId);
        int c;
        if (_usage.TryGetValue (key, out c)) {
            ++c;
            // Removing and then adding stores the incremented value under the same key.
            _usage.Remove (key);
        } else {
            c = 1;
        }
        _usage.Add (key, c);
    }
    
    public int GetCount (int pageId, string objectId) {
        string key = MakeId (pageId, objectId);
        int c;
        if (!_usage.TryGetValue (key, out c)) {
            return 0;
        }
        return c;
    }
    
    string MakeId (int pageId, string objectId) {
        // For example, page 3 and object "a" give the key "3::a".
        return pageId.ToString() + "::" + objectId;
    }

}
}

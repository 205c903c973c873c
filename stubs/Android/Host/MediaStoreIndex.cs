// The device's media provider: images and videos under DCIM (and Pictures, Movies, Download) plus the files
// inserted through the ContentResolver, with ids kept across runs in <device>/Android/.mediastore.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Android.StandIn
{
    public static class MediaStoreIndex
    {
        public const int TypeImage = 1, TypeVideo = 3;
        static readonly string[] Roots = { "DCIM", "Pictures", "Movies", "Download" };
        static readonly object Gate = new();

        sealed class Entry
        {
            public long Id;
            public string Path;
            public long DateAdded;
        }

        static string IndexFile => System.IO.Path.Combine(Device.Dir("Android"), ".mediastore");

        public static int MediaTypeOf(string path)
        {
            var mime = MimeTypes.FromPath(path);
            return mime == null ? 0 : mime.StartsWith("video/") ? TypeVideo : TypeImage;
        }

        // ids are never reused (like the provider's autoincrement): the first line keeps the next one
        static long _next;

        static List<Entry> Load()
        {
            var list = new List<Entry>();
            _next = 1;
            if (File.Exists(IndexFile))
                foreach (var line in File.ReadAllLines(IndexFile))
                {
                    var p = line.Split('\t', 3);
                    if (p.Length == 2 && p[0] == "next") long.TryParse(p[1], out _next);
                    else if (p.Length == 3 && long.TryParse(p[0], out var id) && long.TryParse(p[1], out var added))
                        list.Add(new Entry { Id = id, DateAdded = added, Path = p[2] });
                }
            if (list.Count > 0) _next = Math.Max(_next, list.Max(e => e.Id) + 1);
            return list;
        }

        static void Save(List<Entry> list) =>
            File.WriteAllLines(IndexFile, list.Select(e => e.Id + "\t" + e.DateAdded + "\t" + e.Path).Prepend("next\t" + _next));

        /// <summary>Scans the storage and returns the current rows (one per existing media file).</summary>
        static List<Entry> Scan()
        {
            var list = Load();
            var changed = list.RemoveAll(e => !File.Exists(e.Path)) > 0;
            var known = new HashSet<string>(list.Select(e => e.Path));
            foreach (var root in Roots)
            {
                var dir = System.IO.Path.Combine(Device.Root, root);
                if (!Directory.Exists(dir)) continue;
                foreach (var f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
                {
                    if (known.Contains(f) || MediaTypeOf(f) == 0 || System.IO.Path.GetFileName(f).StartsWith(".")) continue;
                    list.Add(new Entry { Id = _next++, Path = f, DateAdded = new DateTimeOffset(File.GetLastWriteTimeUtc(f)).ToUnixTimeSeconds() });
                    changed = true;
                }
            }
            if (changed) Save(list);
            return list;
        }

        /// <summary>Adds a file to the index (MediaStore insert); returns its id.</summary>
        public static long Add(string path)
        {
            path = System.IO.Path.GetFullPath(path);
            lock (Gate)
            {
                var list = Scan();
                var e = list.FirstOrDefault(x => x.Path == path);
                if (e != null) return e.Id;
                e = new Entry { Id = _next++, Path = path, DateAdded = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
                list.Add(e);
                Save(list);
                return e.Id;
            }
        }

        public static string PathOf(long id)
        {
            lock (Gate) return Scan().FirstOrDefault(e => e.Id == id)?.Path;
        }

        static int JavaHash(string s)
        {
            int h = 0;
            foreach (var c in s) h = unchecked(31 * h + c);
            return h;
        }

        static Dictionary<string, object> Row(Entry e)
        {
            var info = new FileInfo(e.Path);
            var type = MediaTypeOf(e.Path);
            var folder = info.DirectoryName;
            long modified = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeSeconds();
            long taken = modified * 1000;
            int orientation = 0, width = 0, height = 0;
            long duration = 0;
            if (type == TypeImage)
            {
                var exif = MediaFiles.ReadExif(e.Path);
                if (exif.TryGetValue("DateTimeOriginal", out var dto) &&
                    DateTime.TryParseExact(dto, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dt))
                    taken = new DateTimeOffset(dt).ToUnixTimeMilliseconds();
                if (exif.TryGetValue("Orientation", out var o))
                    orientation = o switch { "6" => 90, "3" => 180, "8" => 270, _ => 0 };
            }
            else
            {
                (width, height, duration) = MediaFiles.ReadVideo(e.Path);
            }
            return new Dictionary<string, object>
            {
                ["_id"] = e.Id, ["_data"] = e.Path, ["_display_name"] = info.Name, ["title"] = System.IO.Path.GetFileNameWithoutExtension(info.Name),
                ["bucket_id"] = JavaHash(folder.ToLowerInvariant()), ["bucket_display_name"] = System.IO.Path.GetFileName(folder),
                ["date_modified"] = modified, ["date_added"] = e.DateAdded, ["datetaken"] = taken, ["_size"] = info.Length,
                ["duration"] = duration, ["media_type"] = type, ["mime_type"] = MimeTypes.FromPath(e.Path), ["orientation"] = orientation,
                ["width"] = width, ["height"] = height, ["relative_path"] = System.IO.Path.GetRelativePath(Device.Root, folder) + "/",
            };
        }

        /// <summary>The rows of a MediaStore table matching a SQL-like selection ("a=1 OR b=?"), sorted.</summary>
        internal static List<Dictionary<string, object>> Select(int tableType, string downloadsOnly, string selection, string[] args, string sortOrder)
        {
            List<Entry> entries;
            lock (Gate) entries = Scan();
            var rows = entries.Select(Row).Where(r => tableType == 0 || (int)r["media_type"] == tableType);
            if (downloadsOnly != null) rows = rows.Where(r => ((string)r["_data"]).StartsWith(downloadsOnly));
            if (!string.IsNullOrWhiteSpace(selection)) rows = rows.Where(r => Matches(r, selection, args));
            var list = rows.ToList();
            if (!string.IsNullOrWhiteSpace(sortOrder))
            {
                IOrderedEnumerable<Dictionary<string, object>> sorted = null;
                foreach (var part in sortOrder.Split(','))
                {
                    // Each part must be a bare column with an optional DESC; an expression is
                    // taken as a column name, and a COLLATE clause is dropped and sorts ascending,
                    // where SQL would honour both.
                    var words = part.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var col = words[0];
                    var desc = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
                    Func<Dictionary<string, object>, object> key = r => r.TryGetValue(col, out var v) ? v : null;
                    var cmp = Comparer<object>.Create(Compare);
                    sorted = sorted == null
                        ? (desc ? list.OrderByDescending(key, cmp) : list.OrderBy(key, cmp))
                        : (desc ? sorted.ThenByDescending(key, cmp) : sorted.ThenBy(key, cmp));
                }
                list = sorted.ToList();
            }
            return list;
        }

        static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            // A string against a number compares their text; SQLite sorts any number before any
            // text instead.
            if (a is string || b is string) return string.CompareOrdinal(a.ToString(), b.ToString());
            return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
        }

        static bool Matches(Dictionary<string, object> row, string selection, string[] args)
        {
            int arg = 0;
            bool? result = null;
            string join = "OR";
            // Conditions are combined strictly left to right and parentheses are stripped, so "a=1
            // OR b=2 AND c=3" gives (a=1 OR b=2) AND c=3; SQL binds AND before OR.
            foreach (var token in Regex.Split(selection.Trim(), @"\s+(OR|AND)\s+", RegexOptions.IgnoreCase))
            {
                if (token.Equals("OR", StringComparison.OrdinalIgnoreCase) || token.Equals("AND", StringComparison.OrdinalIgnoreCase)) { join = token.ToUpperInvariant(); continue; }
                // Only comparisons of a column with one value are understood; LIKE, IN, IS NULL
                // and other SQL forms throw ArgumentException here.
                var m = Regex.Match(token.Trim().Trim('(', ')'), @"^(\w+)\s*(=|!=|<>|<=|>=|<|>)\s*(.+)$");
                if (!m.Success) throw new ArgumentException("unsupported selection: " + selection);
                var raw = m.Groups[3].Value.Trim();
                object value = raw == "?" ? args?[arg++] : raw.Trim('\'');
                row.TryGetValue(m.Groups[1].Value, out var actual);
                // A column missing from the row compares below any value, so it matches !=, < and
                // <=; in SQL a comparison with NULL is never true.
                int c = actual == null ? -1
                    : actual is string || !double.TryParse(value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
                        ? string.CompareOrdinal(Convert.ToString(actual, CultureInfo.InvariantCulture), value?.ToString())
                        : Convert.ToDouble(actual).CompareTo(d);
                bool ok = m.Groups[2].Value switch { "=" => c == 0, "!=" or "<>" => c != 0, "<" => c < 0, ">" => c > 0, "<=" => c <= 0, _ => c >= 0 };
                result = result == null ? ok : join == "AND" ? result.Value && ok : result.Value || ok;
            }
            return result ?? true;
        }

        internal static int Delete(int tableType, string selection, string[] args)
        {
            int n = 0;
            foreach (var r in Select(tableType, null, selection, args, null))
            {
                try { File.Delete((string)r["_data"]); n++; } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
            if (n > 0) lock (Gate) Scan();
            return n;
        }
    }
}

/*
 * Downloads the resource packs listed in a JSON manifest into the user packs folder, checks their
 * SHA-256 hashes and mounts them into the running project, optionally registering translations
 * they contain. SyncContent fetches the manifest on one HttpRequest, OnManifestCompleted turns its
 * "packs" array into a queue, and ProcessNextPack works through that queue. Packs already on disk
 * with a matching hash are mounted inline. Otherwise one download is started on a second
 * HttpRequest and the loop returns; OnDownloadCompleted verifies, renames and mounts the file,
 * then calls ProcessNextPack again. The _current* fields describe the single download in flight
 * and are polled each frame for progress, and every run ends with one SyncFinished signal.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Threading.Tasks;

public partial class UpdateManager : Node
{
    /// <summary>
    /// Created in _Ready; every downloaded pack and its temporary file live directly in this
    /// folder.
    /// </summary>
    private const string PacksDir = "user://packs";

    [Signal] public delegate void StatusChangedEventHandler(string text);
    /// <summary>
    /// totalDoneBytes covers finished packs plus the running download; totalBytes is the sum of the
    /// manifest's size_bytes values.
    /// </summary>
    [Signal] public delegate void ProgressEventHandler(long totalDoneBytes, long totalBytes);
    [Signal] public delegate void PackStartedEventHandler(string name);
    [Signal] public delegate void PackFinishedEventHandler(string name, bool ok);
    /// <summary>
    /// mounted holds file names such as "maps.pck" mounted during this run; every failure path
    /// sends an empty array.
    /// </summary>
    [Signal] public delegate void SyncFinishedEventHandler(bool success, string[] mounted);

    private HttpRequest _http;
    private HttpRequest _downHttp;
    /// <summary>
    /// Kept after parsing so ShaFor, IsRequiredInManifest and RegisterAllTranslations can look
    /// entries up by name after the queue has dropped them.
    /// </summary>
    private Godot.Collections.Dictionary _manifest = new Godot.Collections.Dictionary();

    public string ManifestUrl = "";
    public string MinAppVersion = "0.0.1";

    /// <summary>
    /// Cached packs add their manifest size_bytes to the done total, downloaded ones add their real
    /// file length, so done can differ from expected.
    /// </summary>
    private long _totalBytesExpected = 0;
    private long _totalBytesDone = 0;
    private string _currentDownloadTmpPath = "";
    private string _currentDownloadPath = "";
    /// <summary>
    /// Non-empty only while a download is in flight; _Process uses it to decide whether to poll
    /// progress.
    /// </summary>
    private string _currentPackName = "";
    private bool _currentWantsTr = false;

    private List<Godot.Collections.Dictionary> _packsQueue = new List<Godot.Collections.Dictionary>();
    /// <summary>
    /// Remembers translation paths already added so later mounts or syncs do not register the same
    /// resource twice.
    /// </summary>
    private Dictionary<string, bool> _registeredTrPaths = new Dictionary<string, bool>();
    /// <summary>
    /// Cleared at the start of each sync, so SyncFinished reports only this run's mounts.
    /// </summary>
    private HashSet<string> _mountedPacks = new HashSet<string>();

    public override void _Ready()
    {
        // The folder must exist before a download can write its .tmp file there.
        DirAccess.MakeDirRecursiveAbsolute(PacksDir);

        _http = new HttpRequest();
        AddChild(_http);
        _http.UseThreads = true;

        _downHttp = new HttpRequest();
        AddChild(_downHttp);
        _downHttp.UseThreads = true;
        // The download handler is attached once for the node's lifetime; the manifest handler is
        // attached per sync instead.
        _downHttp.RequestCompleted += OnDownloadCompleted;
    }

    public override void _Process(double delta)
    {
        // Fortschritt des laufenden Pack-Downloads abfragen
        if (_currentPackName != "")
        {
            // Polled every frame because progress is read from the request rather than pushed;
            // GetBodySize is -1 while the size is unknown, which OnDownloadProgress handles.
            OnDownloadProgress(_downHttp.GetDownloadedBytes(), _downHttp.GetBodySize());
        }
    }

    /// <summary>
    /// Resets totals and the mounted set but keeps _registeredTrPaths, so translations from an
    /// earlier sync are not added again.
    /// </summary>
    public void SyncContent(string manifestUrlIn, string minAppVer = "0.0.1")
    {
        ManifestUrl = manifestUrlIn;
        MinAppVersion = minAppVer;
        _totalBytesDone = 0;
        _totalBytesExpected = 0;
        _mountedPacks.Clear();

        EmitSignal(SignalName.StatusChanged, "Manifest laden …");

        string[] headers = new string[] { };
        Error err = _http.Request(ManifestUrl, headers, HttpClient.Method.Get);
        if (err != Error.Ok)
        {
            EmitSignal(SignalName.StatusChanged, "Manifest-Request fehlgeschlagen: " + err);
            EmitSignal(SignalName.SyncFinished, false, new string[] { });
            return;
        }

        // The handler removes itself on its first call, so repeated syncs do not stack manifest
        // handlers.
        _http.RequestCompleted += OnManifestCompleted;
    }

    private void OnManifestCompleted(long result, long responseCode, string[] headers, byte[] body)
    {
        // Unsubscribed before any check so every early return below also leaves no handler behind.
        _http.RequestCompleted -= OnManifestCompleted;

        if (responseCode != 200)
        {
            EmitSignal(SignalName.StatusChanged, "Manifest HTTP " + responseCode);
            EmitSignal(SignalName.SyncFinished, false, new string[] { });
            return;
        }

        // Anything that is not a JSON object, including an array or a parse failure, is rejected
        // below.
        Variant parsed = Json.ParseString(System.Text.Encoding.UTF8.GetString(body));
        if (parsed.VariantType != Variant.Type.Dictionary)
        {
            EmitSignal(SignalName.StatusChanged, "Manifest ungültig");
            EmitSignal(SignalName.SyncFinished, false, new string[] { });
            return;
        }

        _manifest = parsed.AsGodotDictionary();
        // Without a "packs" key the queue stays empty and ProcessNextPack reports success with an
        // empty list.
        Godot.Collections.Array packsArray = _manifest.ContainsKey("packs")
            ? _manifest["packs"].AsGodotArray()
            : new Godot.Collections.Array();

        _packsQueue.Clear();
        foreach (Variant v in packsArray)
        {
            _packsQueue.Add(v.AsGodotDictionary());
        }

        _totalBytesExpected = 0;
        foreach (Godot.Collections.Dictionary p in _packsQueue)
        {
            // Entries without size_bytes add 0; packs of 100 and 250 bytes give an expected total
            // of 350.
            _totalBytesExpected += p.ContainsKey("size_bytes") ? p["size_bytes"].AsInt64() : 0;
        }

        ProcessNextPack();
    }

    /// <summary>
    /// Handles the queue in order, one pack per iteration. Because the queue holds the only record
    /// of remaining packs, each later call from OnDownloadCompleted resumes where the previous one
    /// stopped.
    /// </summary>
    private async void ProcessNextPack()
    {
        while (_packsQueue.Count > 0)
        {
            Godot.Collections.Dictionary pack = _packsQueue[0];
            _packsQueue.RemoveAt(0);

            string name = pack.ContainsKey("name") ? pack["name"].AsString() : "";
            string url = pack.ContainsKey("url") ? pack["url"].AsString() : "";
            string sha = pack.ContainsKey("sha256") ? pack["sha256"].AsString() : "";
            // True only when the key is present and its value is true.
            bool required = pack.ContainsKey("required") && pack["required"].AsBool();

            // Translation handling is wanted when "translation" is true or "translations" is an
            // array, whatever that array contains.
            bool wantsTr = false;
            if (pack.ContainsKey("translation"))
            {
                if (pack["translation"].AsBool())
                {
                    wantsTr = true;
                }
            }
            if (pack.ContainsKey("translations"))
            {
                if (pack["translations"].VariantType == Variant.Type.Array)
                {
                    wantsTr = true;
                }
            }

            // Entries without a name or url, or whose name could leave the packs folder, are
            // skipped without a signal, even when marked required.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(url) || !IsPlainPackName(name))
            {
                continue;
            }

            string finalPath = PacksDir + "/" + name + ".pck";

            // Hash-Skip: Pack bereits vorhanden und Hash stimmt -> direkt mounten
            if (FileAccess.FileExists(finalPath) && VerifySha256(finalPath, sha))
            {
                // VerifySha256 accepts an empty expected hash, so an existing file for an entry
                // without sha256 is mounted without downloading.
                EmitSignal(SignalName.PackStarted, name);
                // The second argument lets files in this pack replace resources already mounted at
                // the same paths.
                bool mountedOk = ProjectSettings.LoadResourcePack(finalPath, true);
                EmitSignal(SignalName.PackFinished, name, mountedOk);
                if (mountedOk) _mountedPacks.Add(name + ".pck");
                _totalBytesDone += pack.ContainsKey("size_bytes") ? pack["size_bytes"].AsInt64() : 0;
                EmitSignal(SignalName.Progress, _totalBytesDone, Math.Max(_totalBytesExpected, 0));
                if (mountedOk && wantsTr)
                {
                    // Awaiting yields to the engine; the loop continues from here after the
                    // translation pass finishes.
                    await RegisterAllTranslations();
                }
                // A failed mount of an optional pack only moves on to the next entry.
                if (!mountedOk && required)
                {
                    EmitSignal(SignalName.StatusChanged, "Pack '" + name + "' konnte nicht gemountet werden.");
                    EmitSignal(SignalName.SyncFinished, false, new string[] { });
                    return;
                }
                continue;
            }

            // Download starten
            EmitSignal(SignalName.PackStarted, name);
            EmitSignal(SignalName.StatusChanged, "Lade " + name + " …");

            // Recorded before the request so OnDownloadCompleted and _Process know which pack and
            // paths belong to the response.
            _currentPackName = name;
            _currentDownloadPath = finalPath;
            _currentDownloadTmpPath = finalPath + ".tmp";
            _currentWantsTr = wantsTr;

            // The body is written to the .tmp file, leaving any existing .pck untouched until the
            // new one passes the hash check.
            _downHttp.DownloadFile = _currentDownloadTmpPath;

            Error err = _downHttp.Request(url, new string[] { }, HttpClient.Method.Get);
            if (err != Error.Ok)
            {
                EmitSignal(SignalName.PackFinished, name, false);
                if (required)
                {
                    EmitSignal(SignalName.StatusChanged, "Download-Fehler für " + name + " (" + err + ")");
                    EmitSignal(SignalName.SyncFinished, false, new string[] { });
                    return;
                }
                // optional -> weiter mit nächstem
                continue;
            }

            // Only one download runs at a time; the queue continues from OnDownloadCompleted.
            return; // Wird via OnDownloadCompleted fortgesetzt
        }

        // Queue abgearbeitet: gemeldet werden nur die in diesem Lauf gemounteten Packs
        List<string> mounted = new List<string>();
        using DirAccess dir = DirAccess.Open(PacksDir);
        // Only files both found in the folder and mounted this run are reported: with a.pck and
        // b.pck on disk and only a mounted, the array is ["a.pck"].
        if (dir != null)
        {
            dir.ListDirBegin();
            string entry = dir.GetNext();
            while (entry != "")
            {
                if (entry.EndsWith(".pck") && _mountedPacks.Contains(entry))
                {
                    mounted.Add(entry);
                }
                entry = dir.GetNext();
            }
        }
        EmitSignal(SignalName.SyncFinished, true, mounted.ToArray());
    }

    private void OnDownloadProgress(long downloaded, long total)
    {
        if (total > 0)
        {
            // 512 of 2048 bytes gives 25, shown as "(25%)".
            float pct = Mathf.Clamp(100.0f * downloaded / total, 0, 100);
            EmitSignal(SignalName.StatusChanged, "Lade … (" + (int)pct + "%)");
        }

        // With 350 bytes of finished packs and 100 bytes of the running download, 450 is reported.
        long cumulativeBytes = _totalBytesDone + Math.Max(downloaded, 0);
        EmitSignal(SignalName.Progress, cumulativeBytes, Math.Max(_totalBytesExpected, 0));
    }

    private async void OnDownloadCompleted(long result, long responseCode, string[] headers, byte[] body)
    {
        // Values are copied to locals before the fields are cleared, which stops _Process polling
        // and frees the fields for the next pack.
        int statusCode = (int)responseCode;
        string finalPath = _currentDownloadPath;
        string tmpPath = _currentDownloadTmpPath;
        string name = _currentPackName;

        // Globales Reset für nächsten Pack
        _currentDownloadPath = "";
        _currentDownloadTmpPath = "";
        _currentPackName = "";
        _downHttp.DownloadFile = "";

        // On any status other than 200 the partial .tmp file is removed; a required pack ends the
        // sync, an optional one lets the queue continue.
        if (statusCode != 200)
        {
            if (FileAccess.FileExists(tmpPath))
            {
                DirAccess.RemoveAbsolute(tmpPath);
            }
            EmitSignal(SignalName.PackFinished, name, false);
            EmitSignal(SignalName.StatusChanged, "HTTP " + statusCode + " bei " + name);

            // optional -> weiter mit nächstem; required -> Fehler
            if (IsRequiredInManifest(name))
            {
                EmitSignal(SignalName.SyncFinished, false, new string[] { });
            }
            else
            {
                ProcessNextPack();
            }
            return;
        }

        // If the request left no file but delivered a body, the body is written to the .tmp path
        // by hand.
        if (!FileAccess.FileExists(tmpPath) && body.Length > 0)
        {
            using (FileAccess f = FileAccess.Open(tmpPath, FileAccess.ModeFlags.Write))
            {
                if (f != null)
                {
                    f.StoreBuffer(body);
                }
            }
        }

        // Without a file there is nothing to verify, so the pack is reported as failed and the
        // queue continues.
        if (!FileAccess.FileExists(tmpPath))
        {
            EmitSignal(SignalName.PackFinished, name, false);
            EmitSignal(SignalName.StatusChanged, "Kein Download-File für " + name);
            ProcessNextPack();
            return;
        }

        // Looked up from the manifest by name, since the queue entry is gone; the temporary file
        // is checked before it replaces anything at the final path.
        string expectedHex = ShaFor(name);

        // Hash-Check des TMP-Files zuerst
        if (!VerifySha256(tmpPath, expectedHex))
        {
            EmitSignal(SignalName.PackFinished, name, false);
            EmitSignal(SignalName.StatusChanged, "Hash-Mismatch bei " + name);
            if (IsRequiredInManifest(name))
            {
                EmitSignal(SignalName.SyncFinished, false, new string[] { });
                return;
            }
            ProcessNextPack();
            return;
        }

        // Rename .tmp -> final .pck
        if (FileAccess.FileExists(finalPath))
        {
            // The old pack is deleted first so the verified download can take its name.
            DirAccess.RemoveAbsolute(finalPath);
        }
        DirAccess.RenameAbsolute(tmpPath, finalPath);

        // Totals aktualisieren
        long packBytes = 0;
        using (FileAccess f = FileAccess.Open(finalPath, FileAccess.ModeFlags.Read))
        {
            if (f != null)
            {
                // The real file length is counted here, not the manifest's size_bytes.
                packBytes = (long)f.GetLength();
            }
        }
        _totalBytesDone += Math.Max(packBytes, 0);
        EmitSignal(SignalName.Progress, _totalBytesDone, Math.Max(_totalBytesExpected, 0));

        // Mount
        bool mountedOk = ProjectSettings.LoadResourcePack(finalPath, true);
        // Mounted with replacement enabled, as for cached packs.
        EmitSignal(SignalName.PackFinished, name, mountedOk);
        if (mountedOk) _mountedPacks.Add(name + ".pck");

        // _currentWantsTr was not cleared with the other fields, so it still reflects this pack
        // and is reset only after use.
        if (mountedOk && _currentWantsTr)
        {
            await RegisterAllTranslations();
        }
        _currentWantsTr = false;

        if (!mountedOk && IsRequiredInManifest(name))
        {
            EmitSignal(SignalName.StatusChanged, "Mount fehlgeschlagen: " + name);
            EmitSignal(SignalName.SyncFinished, false, new string[] { });
            return;
        }

        // Successful packs and failed optional ones continue with the rest of the queue.
        ProcessNextPack();
    }

    private static bool IsPlainPackName(string name)
    {
        // "maps" passes; "a/b", "a\b", "." and ".." are rejected, keeping the built path inside
        // the packs folder.
        return name.IndexOfAny(new[] { '/', '\\' }) < 0 && name != "." && name != "..";
    }

    /// <summary>
    /// Returns the sha256 of the first entry with this name, or "" when none matches, which
    /// VerifySha256 treats as a pass.
    /// </summary>
    private string ShaFor(string name)
    {
        Godot.Collections.Array packsArray = _manifest.ContainsKey("packs")
            ? _manifest["packs"].AsGodotArray()
            : new Godot.Collections.Array();

        foreach (Variant v in packsArray)
        {
            Godot.Collections.Dictionary p = v.AsGodotDictionary();
            if (p.ContainsKey("name") && p["name"].AsString() == name)
            {
                return p.ContainsKey("sha256") ? p["sha256"].AsString() : "";
            }
        }
        return "";
    }

    /// <summary>
    /// First entry with this name decides; an unknown name counts as optional.
    /// </summary>
    private bool IsRequiredInManifest(string name)
    {
        Godot.Collections.Array packsArray = _manifest.ContainsKey("packs")
            ? _manifest["packs"].AsGodotArray()
            : new Godot.Collections.Array();

        foreach (Variant v in packsArray)
        {
            Godot.Collections.Dictionary p = v.AsGodotDictionary();
            if (p.ContainsKey("name") && p["name"].AsString() == name)
            {
                return p.ContainsKey("required") && p["required"].AsBool();
            }
        }
        return false;
    }

    /// <summary>
    /// An empty expected hash always passes; a missing file always fails. The whole file is read
    /// into memory and hashed in one update, and the hex comparison ignores case.
    /// </summary>
    private bool VerifySha256(string path, string expectedHex)
    {
        if (string.IsNullOrEmpty(expectedHex))
        {
            return true;
        }
        if (!FileAccess.FileExists(path))
        {
            return false;
        }

        // Hash-Computation via HashingContext
        byte[] buf = FileAccess.GetFileAsBytes(path);
        using (var hc = new HashingContext())
        {
            hc.Start(HashingContext.HashType.Sha256);
            hc.Update(buf);
            byte[] hash = hc.Finish();
            System.Text.StringBuilder sb = new System.Text.StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString().ToLower() == expectedHex.ToLower();
        }
    }

    /// <summary>
    /// Waits two frames after the mount, then walks the translations of every manifest entry, not
    /// only the pack just mounted; paths not yet loadable are skipped and not recorded, so a later
    /// call retries them.
    /// </summary>
    private async Task RegisterAllTranslations()
    {
        // Kurzer Frame-Ping, damit der Pack-Mount durch ist
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);

        // Reached only while processing entries from the manifest's "packs" array, so the key is
        // present here.
        Variant entry = _manifest["packs"];
        foreach (Variant v in entry.AsGodotArray())
        {
            Godot.Collections.Dictionary p = v.AsGodotDictionary();
            if (!p.ContainsKey("translations"))
            {
                continue;
            }
            entry = p["translations"];
            if (entry.VariantType != Variant.Type.Array)
            {
                continue;
            }
            foreach (Variant tv in entry.AsGodotArray())
            {
                string trPath = tv.AsString();
                if (_registeredTrPaths.ContainsKey(trPath))
                {
                    continue;
                }
                if (!ResourceLoader.Exists(trPath))
                {
                    continue;
                }

                Translation translation = ResourceLoader.Load<Translation>(trPath, null, ResourceLoader.CacheMode.Reuse);
                if (translation != null)
                {
                    if (string.IsNullOrEmpty(translation.Locale))
                    {
                        translation.Locale = System.IO.Path.GetFileNameWithoutExtension(trPath);
                    }
                    TranslationServer.AddTranslation(translation);
                    // Recorded only after a successful add, so a path whose load returned null is
                    // tried again next time.
                    _registeredTrPaths[trPath] = true;
                }
            }
        }

        // Anstoß, dass UI-Instanzen den neuen Translation-String auflösen
        TranslationServer.SetLocale(TranslationServer.GetLocale());
    }
}

/*
 * Runs a desktop launcher that finds a game client folder, brings data files up to date against a
 * website's file list and starts the client, with news and chat tabs beside it. Main loads
 * settings from an ini file next to the executable and handles two test switches that write their
 * results to a file. Otherwise it may replace itself with a downloaded, hash-checked copy through
 * a helper batch script, and then builds the window. Einstellungen is shared by every part and
 * saves each change by appending a key=value line. SpielSuche recognises client folders by the
 * executable's file version, Aktualisierung compares SHA-256 hashes with a JSON manifest, and the
 * window runs the update-and-start sequence on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Web;
using System.Web.Script.Serialization;

internal static class Programm
{
    [STAThread]
    private static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        // With CatchException, exceptions on the UI thread reach the handler below. It appends
        // each one with a sortable timestamp to a log beside the executable and swallows any
        // logging failure, so the handler itself cannot throw.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        Application.ThreadException += delegate(object o, ThreadExceptionEventArgs e)
        {
            try
            {
                File.AppendAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        "launcher-fehler.log"), DateTime.Now.ToString("s") + " " + e.Exception + Environment.NewLine);
            }
            catch { }
        };
        // ORs TLS 1.2 into the enabled protocols, keeping the ones already set. If the runtime
        // rejects this, startup carries on with the defaults.
        try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; }
        catch { }
        string ordner = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        Einstellungen cfg = Einstellungen.Laden(ordner);

        // The output path is args[1], and four lines are written to it: the fast search, the
        // thorough search with elapsed milliseconds, whether that find is a 3.3.5 build, and the
        // Pandaria search. A null result is written as "-".
        if (args.Length >= 2 && args[0] == "--suche-test")
        {
            DateTime zeit = DateTime.Now;
            string schnell = SpielSuche.Schnell(ordner, cfg.SpielOrdner);
            string gruendlich = SpielSuche.Gruendlich();
            File.WriteAllLines(args[1], new string[] { "schnell " + (schnell ?? "-"),
                        "gruendlich " + (gruendlich ?? "-") + "  (" + (int)(DateTime.Now - zeit).TotalMilliseconds + " ms)",
                        "335 " + (gruendlich != null && SpielSuche.Ist335(gruendlich)),
                        "pandaria " + (SpielSuche.PandariaSuchen(cfg.PandariaOrdner, ordner) ?? "-") });
            return;
        }
        // Runs the manifest check, downloads the listed files with a no-op progress callback and
        // checks again, so a working update ends with "danach fehlend 0". The Erlaubt probes are
        // recorded even when the download part failed.
        if (args.Length >= 2 && args[0] == "--update-test")
        {
            List<string> zeilen = new List<string>();
            try
            {
                bool abgelehnt;
                List<UpdateDatei> liste = Aktualisierung.Fehlend(ordner, cfg.Website, out abgelehnt);
                zeilen.Add("fehlend " + liste.Count);
                Aktualisierung.Laden(ordner, liste, delegate(long fertig, long gesamt, string datei) { });
                zeilen.Add("danach fehlend " + Aktualisierung.Fehlend(ordner, cfg.Website, out abgelehnt).Count);
            }
            catch (Exception ex)
            {
                zeilen.Add("FEHLER " + ex.Message);
            }
            zeilen.Add("erlaubt Data " + Aktualisierung.Erlaubt("Data/Patch-Y.MPQ") + ", exe " + Aktualisierung.Erlaubt("Data/boese.exe") +
                    ", weg " + Aktualisierung.Erlaubt("..\\Data\\x.mpq") + ", wow " + Aktualisierung.Erlaubt("wow.exe"));
            File.WriteAllLines(args[1], zeilen);
            return;
        }

        // Self-update runs only on a plain start. A true result means the helper script has been
        // launched, and this process must exit so the script can move its file.
        if (args.Length == 0 && SelbstUpdate(cfg)) return;

        // Falls back to the launcher's own folder when no client is found. Only a found folder
        // that differs from the saved one is written to the settings.
        string gameOrdner = SpielSuche.Schnell(ordner, cfg.SpielOrdner) ?? ordner;
        if (gameOrdner != ordner && cfg.SpielOrdner != gameOrdner) cfg.Merken("SpielOrdner", gameOrdner);
        Fenster fenster = new Fenster(gameOrdner, cfg);
        // --chat can be combined with other switches and starts polling before the window is
        // shown.
        if (Array.IndexOf(args, "--chat") >= 0) fenster.ChatStart();

        // Saves a screenshot to args[1] instead of running the message loop. A third argument
        // "news" shows the news tab, overriding the chat tab chosen above.
        if (args.Length >= 2 && args[0] == "--bild")
        {
            fenster.BildSpeichern(args[1], args.Length >= 3 && args[2] == "news");
            return;
        }
        VerknuepfungAnlegen(cfg);
        Application.Run(fenster);
    }
    /// <summary>
    /// Returns true only after a new copy has matched its published hash and the replacement script
    /// has been started. Any failure returns false, and the launcher then runs the current version.
    /// </summary>
    private static bool SelbstUpdate(Einstellungen cfg)
    {
        try
        {
            string datei = Assembly.GetExecutingAssembly().Location;
            string ordner = Path.GetDirectoryName(datei);
            if (File.Exists(Path.Combine(ordner, "kein-selbst-update.txt"))) return false;

            Dictionary<string, object> info;
            using (WebClient w = new WebClient())
            {
                w.Encoding = Encoding.UTF8;
                w.Headers[HttpRequestHeader.UserAgent] = "IXVATOR-Launcher";
                // The tick count makes each request URL unique, so no cache can serve an older
                // launcher.json.
                info = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(w.DownloadString(cfg.Website + "downloads/launcher/launcher.json?_=" + DateTime.Now.Ticks));
            }

            Version neu = new Version(Convert.ToString(info["version"]));
            Version alt = Assembly.GetExecutingAssembly().GetName().Version;
            if (neu <= alt) return false;
            string sha = Convert.ToString(info["sha256"]).ToLowerInvariant();
            // The version is recorded before the download starts, so each published version is
            // attempted at most once per settings file, whatever the outcome.
            if (cfg.SelbstUpdate == neu.ToString()) return false;

            cfg.Merken("SelbstUpdate", neu.ToString());
            string temp = datei + ".neu";
            HttpWebRequest anfrage = (HttpWebRequest)WebRequest.Create(cfg.Website + "downloads/" + Convert.ToString(info["datei"]) + "?v=" + neu);
            anfrage.UserAgent = "IXVATOR-Launcher";
            // This 30-second limit covers obtaining the response.
            anfrage.Timeout = 30000;
            using (WebResponse antwort = anfrage.GetResponse())
            using (Stream quelle = antwort.GetResponseStream())
            using (FileStream ziel = File.Create(temp))
                quelle.CopyTo(ziel);
            // Both hashes are lowercase hex, so a plain string comparison is enough.
            if (Aktualisierung.Pruefsumme(temp) != sha)
            {
                File.Delete(temp);
                return false;
            }

            string cmd = Path.Combine(Path.GetTempPath(), "elsaza-update.cmd");
            // The script pings three times, roughly two seconds, so this process can exit. It then
            // renames the running file to .alt, moves the new copy into place, restores .alt if
            // the new file is absent, and restarts the launcher. The script is written in the OEM
            // code page so cmd.exe reads non-ASCII path characters correctly.
            File.WriteAllText(cmd,
                    "@echo off\r\n"
                    + "ping 127.0.0.1 -n 3 >nul\r\n"
                    + "move /y \"" + datei + "\" \"" + datei + ".alt\" >nul\r\n"
                    + "move /y \"" + temp + "\" \"" + datei + "\" >nul\r\n"
                    + "if not exist \"" + datei + "\" move /y \"" + datei + ".alt\" \"" + datei + "\" >nul\r\n"
                    + "start \"\" \"" + datei + "\"\r\n", Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage));
            Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + cmd + "\"") { CreateNoWindow = true, UseShellExecute = false, WorkingDirectory = ordner });
            return true;
        }
        catch { return false; }
    }
    /// <summary>
    /// Creates the desktop shortcut at most once. The marker is stored when the shortcut already
    /// exists or was saved. If an exception occurs, no marker is written and the attempt repeats on
    /// the next start.
    /// </summary>
    private static void VerknuepfungAnlegen(Einstellungen cfg)
    {
        if (cfg.Verknuepfung == "1") return;
        try
        {
            string datei = Assembly.GetExecutingAssembly().Location;
            string desk = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string lnk = Path.Combine(desk, "IXVATOR Launcher.lnk");
            if (!File.Exists(lnk))
            {
                // Late binding to the WScript.Shell COM object avoids a compile-time reference to
                // it.
                Type t = Type.GetTypeFromProgID("WScript.Shell");
                object sh = Activator.CreateInstance(t);
                object o = t.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, sh, new object[] { lnk });
                Type k = o.GetType();
                k.InvokeMember("TargetPath", BindingFlags.SetProperty, null, o, new object[] { datei });
                k.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, o, new object[] { Path.GetDirectoryName(datei) });
                k.InvokeMember("IconLocation", BindingFlags.SetProperty, null, o, new object[] { datei + ",0" });
                k.InvokeMember("Description", BindingFlags.SetProperty, null, o, new object[] { "IXVATOR Launcher" });
                k.InvokeMember("Save", BindingFlags.InvokeMethod, null, o, null);
                // Releases both COM objects now instead of leaving them until finalization.
                Marshal.FinalReleaseComObject(o);
                Marshal.FinalReleaseComObject(sh);
            }
            cfg.Merken("Verknuepfung", "1");
        }
        catch { }
    }
}
/// <summary>
/// Settings are public string fields whose names match the ini keys exactly. Reflection maps each
/// line onto the field of the same name.
/// </summary>
internal sealed class Einstellungen
{
    public string SpielOrdner, PandariaOrdner, Website, SelbstUpdate, Verknuepfung;
    private string datei;

    public static Einstellungen Laden(string ordner)
    {
        Einstellungen cfg = new Einstellungen { datei = Path.Combine(ordner, "launcher.ini") };
        if (File.Exists(cfg.datei))
            foreach (string zeile in File.ReadAllLines(cfg.datei))
            {
                // The line is split at the first '=', so "A=b=c" gives key A with value "b=c".
                // Lines without '=' or with an empty key are skipped. Later lines overwrite
                // earlier ones, so the values appended by Merken win on the next load.
                int i = zeile.IndexOf('=');
                if (i > 0) cfg.Setzen(zeile.Substring(0, i), zeile.Substring(i + 1));
            }
        return cfg;
    }
    private void Setzen(string name, string wert)
    {
        // Only public fields match, so the private file path cannot be set from the file. Unknown
        // keys find no field and are ignored.
        typeof(Einstellungen).GetField(name)?.SetValue(this, wert);
    }
    public void Merken(string name, string wert)
    {
        Setzen(name, wert);
        // Appends instead of rewriting the file. The file grows with each change, but the last
        // entry for a key is the one that counts.
        File.AppendAllText(datei, name + "=" + wert + Environment.NewLine);
    }
}
internal static class SpielSuche
{
    private static FileVersionInfo Spiel(string ordner)
    {
        // A null or empty folder becomes an empty path, which File.Exists rejects, so callers can
        // pass null safely.
        string exe = string.IsNullOrEmpty(ordner) ? "" : Path.Combine(ordner, "Wow.exe");
        return File.Exists(exe) ? FileVersionInfo.GetVersionInfo(exe) : null;
    }
    public static string Schnell(string ordner, string gemerkt)
    {
        // Tries the saved folder first, then the launcher's folder, then its parent. The parent of
        // a drive root is null, which Spiel treats as not found.
        foreach (string o in new string[] { gemerkt, ordner, Path.GetDirectoryName(ordner) })
            if (Spiel(o) != null) return o;
        return null;
    }
    public static string Gruendlich()
    {
        // Reads the install path stored for 32-bit software. A missing key or value yields null.
        string pfad = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Blizzard Entertainment\World of Warcraft", "InstallPath", null) as string;
        if (Spiel(pfad) != null) return pfad;
        foreach (DriveInfo laufwerk in DriveInfo.GetDrives())
            if (laufwerk.DriveType == DriveType.Fixed && (pfad = Darunter(laufwerk.RootDirectory.FullName, 2)) != null) return pfad;
        return null;
    }
    /// <summary>
    /// At depth 2, each subfolder is tested and, if it is not a client, its children are tested at
    /// depth 1, but nothing deeper. So X:\A\Client is found, while X:\A\B\Client is not. An
    /// exception at a level abandons the rest of that level and returns null.
    /// </summary>
    private static string Darunter(string ordner, int tiefe)
    {
        try
        {
            foreach (string o in Directory.GetDirectories(ordner))
            {
                string fund = Spiel(o) != null ? o : tiefe > 1 ? Darunter(o, 1) : null;
                if (fund != null) return fund;
            }
        }
        catch { }
        return null;
    }
    public static bool Ist335(string ordner)
    {
        FileVersionInfo v = Spiel(ordner);
        // Matches file version 3.3.5 with any private part. A missing executable gives false.
        return v != null && v.FileMajorPart == 3 && v.FileMinorPart == 3 && v.FileBuildPart == 5;
    }
    public static string PandariaSuchen(string gemerkt, string ordner)
    {
        // Checks the saved folder first, then every sibling of the given folder. A null saved
        // entry simply fails the check.
        List<string> liste = new List<string> { gemerkt };
        try { liste.AddRange(Directory.GetDirectories(Path.GetDirectoryName(ordner))); }
        catch { }
        foreach (string o in liste)
        {
            FileVersionInfo v = Spiel(o);
            if (v != null && v.FileMajorPart == 5) return o;
        }
        return null;
    }
}
/// <summary>
/// One manifest entry. Groesse comes from the manifest and only weights the progress display.
/// </summary>
internal sealed class UpdateDatei
{
    public string Datei, Url, Sha256;
    public long Groesse;
}
internal static class Aktualisierung
{
    public static string Text(string adresse)
    {
        using (WebClient w = new WebClient { Encoding = Encoding.UTF8 })
            return w.DownloadString(adresse);
    }
    /// <summary>
    /// Expects a JSON array of objects with datei, sha256 and groesse, and a missing key throws.
    /// Disallowed entries are skipped and set the flag. An allowed file is listed when it is absent
    /// or its hash differs, so every call hashes every existing allowed file in full.
    /// </summary>
    public static List<UpdateDatei> Fehlend(string ordner, string website, out bool abgelehnt)
    {
        abgelehnt = false;
        List<UpdateDatei> liste = new List<UpdateDatei>();
        foreach (Dictionary<string, object> eintrag in new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(Text(website + "downloads/dateien.json")))
        {
            string datei = Convert.ToString(eintrag["datei"]), ziel = Path.Combine(ordner, datei);
            UpdateDatei u = new UpdateDatei { Datei = datei, Url = website + "downloads/" + datei,
                    Sha256 = Convert.ToString(eintrag["sha256"]).ToLowerInvariant(), Groesse = Convert.ToInt64(eintrag["groesse"]) };
            if (!Erlaubt(datei)) abgelehnt = true;
            else if (!File.Exists(ziel) || Pruefsumme(ziel) != u.Sha256) liste.Add(u);
        }
        return liste;
    }
    /// <summary>
    /// Reports progress before each file using the manifest sizes. With sizes 100 and 300, the
    /// calls are (0,400) and then (100,400). The final 100% is left to the caller.
    /// </summary>
    public static void Laden(string ordner, List<UpdateDatei> liste, Action<long, long, string> fortschritt)
    {
        long gesamt = 0, fertig = 0;
        foreach (UpdateDatei u in liste) gesamt += u.Groesse;
        foreach (UpdateDatei u in liste)
        {
            fortschritt(fertig, gesamt, u.Datei);
            fertig += u.Groesse;
            string ziel = Path.Combine(ordner, u.Datei), temp = ziel + ".neu";
            Directory.CreateDirectory(Path.GetDirectoryName(ziel));
            using (WebClient w = new WebClient())
                w.DownloadFile(u.Url, temp);
            // On a hash mismatch the temporary copy is deleted and the loop stops. Files replaced
            // earlier in the loop stay replaced.
            if (Pruefsumme(temp) != u.Sha256)
            {
                File.Delete(temp);
                throw new InvalidDataException("Pruefsumme falsch: " + u.Datei);
            }
            // File.Move fails if the target exists, so the old file is deleted first. Deleting an
            // absent file does not throw.
            File.Delete(ziel);
            File.Move(temp, ziel);
        }
    }
    /// <summary>
    /// Paths are normalised to lowercase with forward slashes. "Data/Patch-Y.MPQ" passes, while
    /// "Data/boese.exe" (.exe), "..\Data\x.mpq" (not under data/) and "wow.exe" fail.
    /// </summary>
    public static bool Erlaubt(string pfad)
    {
        string p = pfad.Replace('\\', '/').ToLowerInvariant();
        return p.StartsWith("data/") && !p.Contains("..") && !p.EndsWith(".exe");
    }
    public static string Pruefsumme(string datei)
    {
        using (FileStream f = File.OpenRead(datei))
            return BitConverter.ToString(SHA256.Create().ComputeHash(f)).Replace("-", "").ToLowerInvariant();
    }
}
/// <summary>
/// The window has three tabs: game start with progress, news text, and a polled chat.
/// </summary>
internal sealed class Fenster : Form
{
    private Einstellungen cfg;
    private string ordner, pandariaOrdner;
    private TabControl reiter = new TabControl { Dock = DockStyle.Fill };
    private TabPage newsSeite = new TabPage("News"), chatSeite = new TabPage("Chat");
    private ProgressBar balken = new ProgressBar { Bounds = new Rectangle(20, 70, 550, 20) };
    private Label status = new Label { Bounds = new Rectangle(20, 100, 550, 60) };
    private TextBox chat = Textfeld(""), eingabe = new TextBox { Dock = DockStyle.Bottom };
    private System.Windows.Forms.Timer uhr = new System.Windows.Forms.Timer { Interval = 3000 };
    /// <summary>
    /// Counts the chat lines shown so far and is sent as "seit", so each poll asks only for newer
    /// lines.
    /// </summary>
    private int gezeigt;

    public Fenster(string ordner, Einstellungen cfg)
    {
        this.ordner = ordner;
        this.cfg = cfg;
        Text = "IXVATOR Launcher";
        ClientSize = new Size(600, 400);
        status.Text = ordner;
        Button spielen = new Button { Text = "Spielen", Bounds = new Rectangle(20, 20, 120, 30) };
        Button pandaria = new Button { Text = "Pandaria", Bounds = new Rectangle(160, 20, 120, 30) };
        TabPage spiel = new TabPage("Spiel");
        spiel.Controls.AddRange(new Control[] { spielen, pandaria, balken, status });
        pandariaOrdner = SpielSuche.PandariaSuchen(cfg.PandariaOrdner, ordner);
        pandaria.Enabled = pandariaOrdner != null;
        // The Pandaria folder is saved only when one was found and it differs from the stored one.
        if (pandaria.Enabled && pandariaOrdner != cfg.PandariaOrdner) cfg.Merken("PandariaOrdner", pandariaOrdner);
        pandaria.Click += delegate(object o, EventArgs e) { Starten(pandariaOrdner); };
        // Spielen downloads files, so it runs on a background thread. IsBackground lets the
        // process end when the window closes.
        spielen.Click += delegate(object o, EventArgs e) { new Thread(Spielen) { IsBackground = true }.Start(); };

        string news;
        // Strips CR and then turns each LF into CRLF, so both LF and CRLF text shows as separate
        // lines in the TextBox. A failed download shows the exception message instead.
        try { news = Aktualisierung.Text(cfg.Website + "news.txt").Replace("\r", "").Replace("\n", "\r\n"); }
        catch (Exception ex) { news = ex.Message; }
        newsSeite.Controls.Add(Textfeld(news));
        chatSeite.Controls.AddRange(new Control[] { chat, eingabe });
        eingabe.KeyDown += delegate(object o, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter || eingabe.Text.Length == 0) return;
            // The message rides on the normal poll request, so sending also fetches any new lines.
            ChatHolen("&name=" + HttpUtility.UrlEncode(Environment.UserName) + "&text=" + HttpUtility.UrlEncode(eingabe.Text));
            eingabe.Text = "";
        };
        uhr.Tick += delegate(object o, EventArgs e) { ChatHolen(""); };
        // The first switch to the chat tab starts polling. Once the timer runs, later switches do
        // nothing.
        reiter.SelectedIndexChanged += delegate(object o, EventArgs e) { if (reiter.SelectedTab == chatSeite && !uhr.Enabled) ChatStart(); };
        reiter.TabPages.AddRange(new TabPage[] { spiel, newsSeite, chatSeite });
        Controls.Add(reiter);
    }
    private static TextBox Textfeld(string text)
    {
        return new TextBox { Text = text, Multiline = true, ReadOnly = true, Dock = DockStyle.Fill };
    }
    private static void Starten(string ordner)
    {
        Process.Start(new ProcessStartInfo(Path.Combine(ordner, "Wow.exe")) { WorkingDirectory = ordner, UseShellExecute = false });
    }
    private void Melden(long fertig, long gesamt, string text)
    {
        // Melden is called from the worker thread, so the update is posted to the UI thread. This
        // needs the window handle to exist.
        BeginInvoke((MethodInvoker)delegate
        {
            // Converts bytes to a percentage, for example 100 of 400 gives 25. A total of 0, as in
            // the error path, leaves the bar unchanged.
            if (gesamt > 0) balken.Value = (int)(fertig * 100 / gesamt);
            status.Text = text;
        });
    }
    private void Spielen()
    {
        try
        {
            if (!File.Exists(Path.Combine(ordner, "Wow.exe")))
            {
                string fund = SpielSuche.Gruendlich();
                // A failed search returns null, and Ist335(null) is false, so the user sees the
                // message.
                if (!SpielSuche.Ist335(fund)) throw new FileNotFoundException("Kein 3.3.5-Client gefunden.");
                // The assignment also updates the field, so later clicks use the found folder.
                cfg.Merken("SpielOrdner", ordner = fund);
            }
            bool abgelehnt;
            Aktualisierung.Laden(ordner, Aktualisierung.Fehlend(ordner, cfg.Website, out abgelehnt), Melden);
            Starten(ordner);
            // Passing (1,1) fills the bar to 100%.
            Melden(1, 1, abgelehnt ? "Nicht erlaubte Dateien uebersprungen" : "Spiel gestartet");
        }
        catch (Exception ex) { Melden(0, 0, ex.Message); }
    }
    private void ChatHolen(string senden)
    {
        try
        {
            // Splits the reply on LF and drops empty lines, which are therefore not counted.
            // Errors are ignored, and the next timer tick tries again.
            foreach (string zeile in Aktualisierung.Text(cfg.Website + "chat?seit=" + gezeigt + senden).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                chat.AppendText(zeile + "\r\n");
                gezeigt++;
            }
        }
        catch { }
    }
    public void ChatStart()
    {
        uhr.Start();
        // Selecting the tab raises SelectedIndexChanged, but the timer is already running, so
        // ChatStart does not run again.
        reiter.SelectedTab = chatSeite;
        ChatHolen("");
    }
    public void BildSpeichern(string datei, bool news)
    {
        if (news) reiter.SelectedTab = newsSeite;
        Show();
        // Processes pending messages so the window is painted before the screen is captured.
        Application.DoEvents();
        using (Bitmap bild = new Bitmap(Width, Height))
        {
            using (Graphics g = Graphics.FromImage(bild))
                g.CopyFromScreen(Location, Point.Empty, Size);
            bild.Save(datei, System.Drawing.Imaging.ImageFormat.Png);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Media;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Web;
using System.Web.Script.Serialization;

internal static class Programm
{
    [STAThread]
    private static void Main(string[] args)
    {
        Application.EnableVisualStyles();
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
        try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; }
        catch { }
        string ordner = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        Einstellungen cfg = Einstellungen.Laden(ordner);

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
        if (args.Length >= 2 && args[0] == "--update-test")
        {
            List<string> zeilen = new List<string>();
            try
            {
                bool x;
                List<UpdateDatei> liste = Aktualisierung.Fehlend(ordner, cfg.Website, out x);
                zeilen.Add("fehlend " + liste.Count);
                Aktualisierung.Laden(ordner, liste, delegate(long a, long b, string n) { });
                zeilen.Add("danach fehlend " + Aktualisierung.Fehlend(ordner, cfg.Website, out x).Count);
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

        if (args.Length == 0 && SelbstUpdate(cfg)) return;

        string gameOrdner = SpielSuche.Schnell(ordner, cfg.SpielOrdner) ?? ordner;
        if (gameOrdner != ordner && cfg.SpielOrdner != gameOrdner) cfg.Merken("SpielOrdner", gameOrdner);
        Fenster fenster = new Fenster(gameOrdner, cfg);
        if (Array.IndexOf(args, "--chat") >= 0) fenster.ChatStart();

        if (args.Length >= 2 && args[0] == "--bild")
        {
            fenster.BildSpeichern(args[1], args.Length >= 3 && args[2] == "news");
            return;
        }
        VerknuepfungAnlegen(cfg);
        Application.Run(fenster);
    }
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
                info = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(w.DownloadString(cfg.Website + "downloads/launcher/launcher.json?_=" + DateTime.Now.Ticks));
            }

            Version neu = new Version(Convert.ToString(info["version"]));
            Version alt = Assembly.GetExecutingAssembly().GetName().Version;
            if (neu <= alt) return false;
            string sha = Convert.ToString(info["sha256"]).ToLowerInvariant();
            if (cfg.SelbstUpdate == neu.ToString()) return false;

            cfg.Merken("SelbstUpdate", neu.ToString());
            string temp = datei + ".neu";
            HttpWebRequest anfrage = (HttpWebRequest)WebRequest.Create(cfg.Website + "downloads/" + Convert.ToString(info["datei"]) + "?v=" + neu);
            anfrage.UserAgent = "IXVATOR-Launcher";
            anfrage.Timeout = 30000;
            using (WebResponse antwort = anfrage.GetResponse())
            using (Stream quelle = antwort.GetResponseStream())
            using (FileStream ziel = File.Create(temp))
                quelle.CopyTo(ziel);
            if (Aktualisierung.Pruefsumme(temp) != sha)
            {
                File.Delete(temp);
                return false;
            }

            string cmd = Path.Combine(Path.GetTempPath(), "elsaza-update.cmd");
            File.WriteAllText(cmd,
                    "@echo off\r\n"
                    + "ping 127.0.0.1 -n 3 >nul\r\n"
                    + "move /y \"" + datei + "\" \"" + datei + ".alt\" >nul\r\n"
                    + "move /y \"" + temp + "\" \"" + datei + "\" >nul\r\n"
                    + "if not exist \"" + datei + "\" move /y \"" + datei + ".alt\" \"" + datei + "\" >nul\r\n"
                    + "start \"\" \"" + datei + "\"\r\n", Encoding.Default);
            Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + cmd + "\"") { CreateNoWindow = true, UseShellExecute = false, WorkingDirectory = ordner });
            return true;
        }
        catch { return false; }
    }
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
                Type t = Type.GetTypeFromProgID("WScript.Shell");
                object sh = Activator.CreateInstance(t);
                object o = t.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, sh, new object[] { lnk });
                Type k = o.GetType();
                k.InvokeMember("TargetPath", BindingFlags.SetProperty, null, o, new object[] { datei });
                k.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, o, new object[] { Path.GetDirectoryName(datei) });
                k.InvokeMember("IconLocation", BindingFlags.SetProperty, null, o, new object[] { datei + ",0" });
                k.InvokeMember("Description", BindingFlags.SetProperty, null, o, new object[] { "IXVATOR Launcher" });
                k.InvokeMember("Save", BindingFlags.InvokeMethod, null, o, null);
                Marshal.FinalReleaseComObject(o);
                Marshal.FinalReleaseComObject(sh);
            }
            cfg.Merken("Verknuepfung", "1");
        }
        catch { }
    }
}

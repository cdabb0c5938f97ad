// Runs the program as Program.Main does, against the PDA stand-in (stubs/pda.sh, MONO_IOMAP=all,
// LD_LIBRARY_PATH at stubs/bin) and the update server stand-in, which the tests start themselves.
// The message boxes are answered from a timer; each test puts the PDA's files back as it found them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AutoFrissito;
using Xunit;

public class FrissitoTests : IDisposable
{
    const string DateFile = "/Application/frissitesidatum.bin";
    const string Cab = "/Application/DalnolioOnlinePDAInstall.CAB";
    const string Shortcut = "/Windows/Desktop/OnlinePDAFrissito.lnk";
    const string InstallerLog = "/windows/wceload.log";
    const string TempCab = "/tmp/DalnolioOnlinePDAInstall.CAB";
    const int ServerDate = 1700000000;
    static readonly string Updates = Path.Combine(Path.GetTempPath(), "pdaupdate-tests");
    static readonly string Served = Path.Combine(Updates, "DalnolioOnlinePDAInstall.CAB");
    static readonly StringWriter ServerLog = new StringWriter();
    /// <summary>
    /// Each byte is i cast to byte, so the values wrap: 255, then 0 at i = 256. The 10000-byte
    /// length reappears in the expected installer log.
    /// </summary>
    static readonly byte[] CabBytes = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();

    /// <summary>
    /// Maps each path to its contents before the test, or null if it did not exist.
    /// </summary>
    readonly Dictionary<string, byte[]> saved = new Dictionary<string, byte[]>();
    /// <summary>
    /// Set from the first Frissito form seen, as its title plus its first control's text.
    /// </summary>
    string window;

    static FrissitoTests()
    {
        Directory.CreateDirectory(Updates);
        File.WriteAllBytes(Served, CabBytes);
        File.SetLastWriteTimeUtc(Served, DateTimeOffset.FromUnixTimeSeconds(ServerDate).UtcDateTime);
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
        free.Stop();
        Environment.SetEnvironmentVariable("PDAUPDATE_URL", "http://127.0.0.1:" + port + "/pdaupdate.php?");
        Console.SetOut(ServerLog);
        new Thread(() => PdaUpdate.Program.Main(new[] { port, Updates })) { IsBackground = true }.Start();
    }

    public FrissitoTests()
    {
        // Clearing here keeps ServerLog to the current test's requests.
        ServerLog.GetStringBuilder().Clear();
        foreach (string file in new[] { DateFile, Cab, Shortcut, InstallerLog, TempCab })
        {
            saved[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
            // File.Delete does not throw for a missing file, so every test starts with none of
            // these files.
            File.Delete(file);
        }
    }

    public void Dispose()
    {
        foreach (KeyValuePair<string, byte[]> file in saved)
        {
            // A null snapshot means the file was absent, so whatever the test created is removed.
            if (file.Value == null) File.Delete(file.Key); else File.WriteAllBytes(file.Key, file.Value);
        }
    }

    // Application.Run(new Frissito()) as Program.Main; every message box gets the answer given.
    List<string> Run(DialogResult answer = DialogResult.OK)
    {
        List<string> messages = new List<string>();
        // A Windows Forms timer ticks on the thread running Application.Run, so it can touch the
        // open forms.
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
        {
            timer.Tick += delegate
            {
                // Copied first, because answering a box closes it and changes OpenForms during the
                // loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is Frissito && window == null)
                        window = form.Text + " " + form.Controls[0].Text;
                    // Boxes whose DialogResult is already set were answered on an earlier tick.
                    // Skipping them records each box once.
                    if (form.GetType().Name != "MessageBoxForm" || form.DialogResult != DialogResult.None)
                        continue;
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    messages.Add((string)text.GetValue(form));
                    // Setting DialogResult closes the modal box and makes MessageBox.Show return
                    // this answer.
                    form.DialogResult = answer;
                }
            };
            timer.Start();
            Application.Run(new Frissito());
        }
        return messages;
    }

    [Fact]
    public void StartPutsTheShortcutOnTheDesktopAndOpensTheWindow()
    {
        File.WriteAllText(DateFile, ServerDate.ToString());
        Run();
        Assert.Equal("Frissités Ver.: 2020.07.01.14.00.APP3", window);
        Assert.Equal("44#\"Program Files\\PDAFrissito\\AutoFrissito.exe\"", File.ReadAllText(Shortcut));
    }

    [Fact]
    public void AnExistingShortcutIsNotWrittenAgain()
    {
        File.WriteAllText(Shortcut, "kept");
        File.WriteAllText(DateFile, ServerDate.ToString());
        Run();
        Assert.Equal("kept", File.ReadAllText(Shortcut));
    }

    [Fact]
    public void ServerGreetedWithTheMacAndAStoredDateNotOlderDownloadsNothing()
    {
        File.WriteAllText(DateFile, ServerDate.ToString());
        Assert.Equal(new[] { "Nincs frissités" }, Run());
        // Six colon-separated pairs of uppercase hex digits. The \s matches the newline that
        // Console.WriteLine adds after the query.
        Assert.Matches(new Regex("hello=([0-9A-F]{2}:){5}[0-9A-F]{2}\\s"), ServerLog.ToString());
        Assert.False(File.Exists(Cab));
        Assert.Equal(ServerDate.ToString(), File.ReadAllText(DateFile));
    }

    [Fact]
    public void NoCabOnTheServerIsReportedAndTheStoredDateKept()
    {
        File.WriteAllText(DateFile, "5");
        // Without the file, getFileDate gets an empty 200 answer, which is why the expected
        // message ends with an empty server text.
        File.Move(Served, Served + ".away");
        try
        {
            Assert.Equal(new[] { "A server nem elérhető, kérjük ellnőrizze a WIFI kapcsolatot. Server uzenet: " }, Run());
        }
        finally
        {
            File.Move(Served + ".away", Served);
        }
        Assert.Equal("5", File.ReadAllText(DateFile));
    }

    [Theory]
    [InlineData(DialogResult.No, "Nincs internet elérhetőség! Szeretnéd újra megprobálni?")]
    [InlineData(DialogResult.Yes, "Nincs internet elérhetőség! Szeretnéd újra megprobálni?|Hiba! Vagy nincs internet, kérem probálja meg újra")]
    public void UnansweredServerIsAskedAgainOnceThenTheWindowCloses(DialogResult answer, string messages)
    {
        FieldInfo url = typeof(Frissito).Assembly.GetType("AutoFrissito.RemoteCommunication")
            .GetField("baseURL", BindingFlags.NonPublic | BindingFlags.Static);
        object served = url.GetValue(null);
        // Nothing listens on port 1, so every request fails. The static field is restored in the
        // finally block because later tests share it.
        url.SetValue(null, "http://127.0.0.1:1/pdaupdate.php?");
        try
        {
            // Answering No ends after one question. Answering Yes retries once, and the second
            // failure gives the error message.
            Assert.Equal(messages, string.Join("|", Run(answer)));
        }
        finally
        {
            url.SetValue(null, served);
        }
        Assert.False(File.Exists(DateFile));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    public void NewerCabIsDownloadedInstalledAndItsDateStored(string stored)
    {
        // Both null (no date file) and an empty date file lead to a download.
        if (stored != null) File.WriteAllText(DateFile, stored);
        Assert.Equal(new[] { "Sikeres frissites" }, Run());
        Assert.Equal(CabBytes, File.ReadAllBytes(Cab));
        Assert.Equal(CabBytes, File.ReadAllBytes(TempCab));
        Assert.Equal("/noaskdest /noui /silent /tmp/DalnolioOnlinePDAInstall.CAB : /tmp/DalnolioOnlinePDAInstall.CAB 10000 bytes\n",
            File.ReadAllText(InstallerLog));
        Assert.Equal(ServerDate.ToString(), File.ReadAllText(DateFile));
    }

    [Fact]
    public void FailedInstallKeepsTheOldDate()
    {
        File.WriteAllText(DateFile, "5");
        // Without the installer the install fails, and the stored date must stay "5".
        File.Move("/windows/wceload.exe", "/windows/wceload.away");
        try
        {
            Assert.StartsWith("Hiba az új fájl írása közben", Run()[0]);
        }
        finally
        {
            File.Move("/windows/wceload.away", "/windows/wceload.exe");
        }
        Assert.Equal("5", File.ReadAllText(DateFile));
    }
}

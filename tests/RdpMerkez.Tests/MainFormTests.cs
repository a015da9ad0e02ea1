/*
 * UI tests that build MainForm in-process and reach its private fields through reflection. Each
 * test points the profile store at its own temp folder. The tests click buttons by their text, and
 * a timer answers any modal dialog a click opens. They then check the grid, the status text, the
 * connection preview and the tab-separated store file. The last test runs the built program as a
 * separate mono process in screenshot mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ObleRio.RdpMerkez;
using Xunit;

// Each test drives MainForm as Program creates it, with its profile store in a temp folder.
public class MainFormTests : IDisposable
{
    /// <summary>
    /// A fresh GUID per test instance keeps parallel or repeated runs from sharing a store.
    /// </summary>
    readonly string _dir=Path.Combine(Path.GetTempPath(),"rdpmerkez-"+Guid.NewGuid().ToString("N"));
    readonly List<Form> _forms=new List<Form>();
    string Store => Path.Combine(_dir,"profiles.dat");

    public MainFormTests() { Directory.CreateDirectory(_dir); }
    public void Dispose() { foreach(var f in _forms) f.Dispose(); Directory.Delete(_dir,true); }

    MainForm Open()
    {
        var f=new MainForm(); _forms.Add(f);
        // The store is redirected after the constructor but before Show, so the profiles loaded
        // when the form appears come from the temp file.
        Field(f,"_store").SetValue(f,Store);
        f.Show(); Application.DoEvents();
        return f;
    }
    /// <summary>
    /// Returns null for an unknown name, so a later GetValue or SetValue on it throws.
    /// </summary>
    static FieldInfo Field(object o,string name) => o.GetType().GetField(name,BindingFlags.NonPublic|BindingFlags.Instance);
    static T Get<T>(MainForm f,string name) => (T)Field(f,name).GetValue(f);
    static DataGridView Grid(MainForm f) => Get<DataGridView>(f,"_grid");
    static string Cmd(MainForm f) => Get<TextBox>(f,"_cmd").Text;
    /// <summary>
    /// Walks the whole control tree depth-first, so buttons nested in panels are found too.
    /// </summary>
    static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x=>new[]{x}.Concat(All(x)));
    /// <summary>
    /// Matches by suffix and takes the first hit, and throws if no button ends with the text.
    /// </summary>
    static void Click(Control root,string text) => All(root).OfType<Button>().First(b=>b.Text.EndsWith(text)).PerformClick();
    static void Select(MainForm f,int row) { var g=Grid(f); g.CurrentCell=g.Rows[row].Cells[0]; }
    static void Fill(MainForm f,string name,string server,string user,string pass,int port=3389,string screen="Tam ekran")
    {
        Get<TextBox>(f,"_name").Text=name; Get<TextBox>(f,"_server").Text=server; Get<TextBox>(f,"_user").Text=user;
        Get<TextBox>(f,"_pass").Text=pass; Get<NumericUpDown>(f,"_port").Value=port; Get<ComboBox>(f,"_screen").Text=screen;
    }
    /// <summary>
    /// Each store line is one profile split on tabs; index 6 holds the protected password.
    /// </summary>
    string[] Line(int i) => File.ReadAllLines(Store)[i].Split('\t');

    // Runs act; the modal window it opens is answered by clicking the named buttons, and its texts are returned
    // (Mono's MessageBox paints its message itself and keeps it in msgbox_text).
    static string Answer(Action act,params string[] buttons)
    {
        string seen=null;
        using(var t=new System.Windows.Forms.Timer{Interval=200})
        {
            t.Tick+=(s,e)=>{
                // The tick runs on the UI thread inside the dialog's own message loop, which is
                // why act() can block until the dialog closes.
                var box=Application.OpenForms.Cast<Form>().LastOrDefault(x=>x.Modal); if(box==null) return;
                // On platforms without that field, Field returns null, so ?. adds nothing to the
                // joined control texts.
                t.Stop(); seen=string.Join("\n",All(box).Select(c=>c.Text))+Field(box,"msgbox_text")?.GetValue(box);
                foreach(var b in buttons) Click(box,b);
            };
            t.Start(); act();
        }
        return seen;
    }

    [Fact]
    public void StartShowsTheBrandedWindowAndEmptyStoreStatus()
    {
        var f=Open();
        Assert.Equal("RDP Mərkəzi – ObleRio",f.Text);
        Assert.StartsWith("Profil yoxdur.",f.Status);
        Assert.Equal(new[]{"Ad","Server","Port","İstifadəçi","Ekran","Parol"},Grid(f).Columns.Cast<DataGridViewColumn>().Select(c=>c.HeaderText));
    }

    [Fact]
    public void SaveWritesSevenFieldsWithTheEncryptedPassword()
    {
        var f=Open(); Click(f,"Yeni"); Fill(f,"Ofis","srv","adm","s3cret"); Click(f,"Saxla");
        Assert.Equal("••••••",Grid(f).Rows[0].Cells[5].Value);
        Assert.Equal("Profil saxlanıldı: Ofis",f.Status);
        var line=Line(0);
        Assert.Equal(7,line.Length);
        Assert.DoesNotContain("s3cret",File.ReadAllText(Store));
        Assert.Equal("s3cret",Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(line[6]),null,DataProtectionScope.CurrentUser)));
    }

    [Fact]
    public void SaveRefusesMissingServerAndReportsAnUnwritableStore()
    {
        // An empty server is rejected before anything is written, so the store file is never
        // created.
        var f=Open(); Fill(f,"Ofis","","","");
        Assert.Contains("Ad və Server mütləqdir.",Answer(()=>Click(f,"Saxla"),"OK"));
        Assert.False(File.Exists(Store));
        // A plain file named "file" makes the store's directory path a file, so the next save
        // fails to write.
        File.WriteAllText(Path.Combine(_dir,"file"),"");
        Field(f,"_store").SetValue(f,Path.Combine(_dir,"file","profiles.dat"));
        Fill(f,"Ofis","srv","","");
        Assert.Contains("Profillər saxlanmadı",Answer(()=>Click(f,"Saxla"),"OK"));
        // The grid still shows the one profile even though writing it failed.
        Assert.Equal(1,Grid(f).Rows.Count);
    }

    [Fact]
    public void EditKeepsThePasswordAndARenameAddsAProfile()
    {
        var f=Open(); Fill(f,"Ofis","srv","adm","pw"); Click(f,"Saxla");
        var enc=Line(0)[6];
        // Selecting a row clears the password box, and saving with it empty keeps the stored
        // encrypted value unchanged.
        Select(f,0); Get<TextBox>(f,"_server").Text="srv2"; Click(f,"Saxla");
        Assert.Single(File.ReadAllLines(Store));
        Assert.Equal("srv2",Line(0)[1]); Assert.Equal(enc,Line(0)[6]);
        // A changed name is treated as a new profile, so the old one stays and a second line is
        // added.
        Select(f,0); Get<TextBox>(f,"_name").Text="Ofis 2"; Click(f,"Saxla");
        Assert.Equal(new[]{"Ofis","Ofis 2"},File.ReadAllLines(Store).Select(l=>l.Split('\t')[0]));
    }

    [Fact]
    public void DeleteAsksAndRemovesOnlyOnYes()
    {
        var f=Open(); Fill(f,"Ofis","srv","adm",""); Click(f,"Saxla");
        Select(f,0); Assert.Contains("\"Ofis\" profili silinsin?",Answer(()=>Click(f,"Sil"),"No"));
        Assert.Equal(1,Grid(f).Rows.Count);
        Select(f,0); Answer(()=>Click(f,"Sil"),"Yes");
        Assert.Equal(0,Grid(f).Rows.Count);
        Assert.Equal("",File.ReadAllText(Store));
    }

    [Fact]
    public void SelectingARowFillsTheEditorAndThePreview()
    {
        // Field order on each line is name, server, port, user, screen, note, encrypted password.
        File.WriteAllLines(Store,new[]{"A\ta.srv\t3389\tu\tTam ekran\t\t","B\tb.srv\t3390\tadm\tPəncərə\tqeyd\tx"});
        var f=Open(); Get<TextBox>(f,"_pass").Text="typed";
        Select(f,1);
        Assert.Equal("B",Get<TextBox>(f,"_name").Text); Assert.Equal("qeyd",Get<TextBox>(f,"_note").Text);
        Assert.Equal(3390,Get<NumericUpDown>(f,"_port").Value); Assert.Equal("",Get<TextBox>(f,"_pass").Text);
        Assert.Contains("mstsc /v:b.srv:3390",Cmd(f));
    }

    [Fact]
    public void ConnectionCommandFollowsPortUserAndScreen()
    {
        var f=Open();
        // Fills the editor, clicks the connect-preview button and returns the command text.
        string Connect(string server,int port,string user,string screen) { Fill(f,"x",server,user,"",port,screen); Click(f,"Qoşul (göstər)"); return Cmd(f); }
        var c=Connect("srv",3390,"adm","Tam ekran");
        Assert.Contains("cmdkey /generic:\"TERMSRV/srv:3390\" /user:\"adm\" /pass",c); Assert.Contains("mstsc /v:srv:3390 /f",c);
        Assert.StartsWith("Qoşulma əmri hazırdır",f.Status);
        // With port 3389 the port is left off, and with no user no cmdkey line appears; a
        // resolution choice becomes /w and /h.
        c=Connect("srv",3389,"","1920×1080");
        Assert.DoesNotContain("cmdkey",c); Assert.Contains("mstsc /v:srv /w:1920 /h:1080",c);
        Assert.Contains("mstsc /v:srv"+Environment.NewLine,Connect("srv",3389,"adm","Pəncərə"));
        // Without a server no command is produced at all.
        Assert.Equal("",Connect("",3389,"adm","Tam ekran"));
    }

    [Fact]
    public void ProfilesAreReadBackSkippingShortLinesAndBadPorts()
    {
        // The two-field line is skipped, and "abc" as a port falls back to 3389.
        File.WriteAllLines(Store,new[]{"A\ta.srv\t3390\tu\tTam ekran\t\t","qısa\tsətir","B\tb.srv\tabc\tu\tPəncərə\t\t"});
        var f=Open();
        Assert.Equal(2,Grid(f).Rows.Count); Assert.Equal(3389,Grid(f).Rows[1].Cells[2].Value);
        Click(f,"Yeni"); Assert.Equal("",Get<TextBox>(f,"_name").Text);
        Fill(f,"C","c.srv","","pw"); Click(f,"Saxla");
        // A second form on the same store reads back the saved profiles, in file order.
        var again=Open();
        Assert.Equal(new[]{"A","B","C"},Grid(again).Rows.Cast<DataGridViewRow>().Select(r=>r.Cells[0].Value));
        Assert.Equal("••••••",Grid(again).Rows[2].Cells[5].Value);
    }

    [Fact]
    public void SampleFillsTheGridInMemoryOnly()
    {
        File.WriteAllLines(Store,new[]{"A\ta.srv\t3389\tu\tTam ekran\t\t"});
        var f=Open(); Click(f,"Nümunə");
        Assert.Equal(5,Grid(f).Rows.Count);
        Assert.Equal("1C Əsas Server",Get<TextBox>(f,"_name").Text);
        Assert.Contains("mstsc /v:192.168.1.10 /f",Cmd(f));
        Assert.StartsWith("Nümunə: 5 server profili.",f.Status);
        Click(f,"Yeni"); Fill(f,"C","c.srv","",""); Click(f,"Saxla");
        // The five sample rows were never written: the store holds only the original A and the
        // newly saved C.
        Assert.Equal(new[]{"A","C"},File.ReadAllLines(Store).Select(l=>l.Split('\t')[0]));
    }

    [Fact]
    public void F1OpensAboutWhoseSiteButtonGoesToTheBrowser()
    {
        var url=Path.Combine(_dir,"url"); var rec=Path.Combine(_dir,"browser.sh");
        // The script writes its first argument into the url file, so the test can see what the
        // browser was asked to open.
        File.WriteAllText(rec,"echo \"$1\" > '"+url+"'\n");
        Environment.SetEnvironmentVariable("BROWSER","sh "+rec);
        // OnKeyDown is protected, so it is invoked through reflection to deliver F1 to the form.
        var f=Open(); var keyDown=typeof(Control).GetMethod("OnKeyDown",BindingFlags.NonPublic|BindingFlags.Instance);
        var about=Answer(()=>keyDown.Invoke(f,new object[]{new KeyEventArgs(Keys.F1)}),"saytına keç","Bağla");
        Assert.Contains("RDP Mərkəzi",about); Assert.Contains("Versiya ",about);
        // The browser runs as a separate process, so the test polls up to 100 × 100 ms for its
        // output.
        for(int i=0;i<100 && !File.Exists(url);i++) Thread.Sleep(100);
        Assert.Equal("https://oblerio.example",File.ReadAllText(url).Trim());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ScreenshotModeSavesAPngAndExits(bool about)
    {
        // The built program, beside its dwmapi stand-in, started as a user starts it.
        var exe=Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests","RdpMerkez.Tests"),Path.Combine("src","RdpMerkez")),"RdpMerkez.exe");
        var png=Path.Combine(_dir,"shot.png");
        // The screenshot path and, in the true case, --kyabout are passed in quotes so paths with
        // spaces survive.
        var psi=new ProcessStartInfo("mono","\""+exe+"\" \"--kyshot="+png+"\""+(about?" --kyabout":"")){UseShellExecute=false};
        // The child's XDG config directory is pointed at the temp folder.
        psi.EnvironmentVariables["XDG_CONFIG_HOME"]=_dir;
        using(var p=Process.Start(psi))
        {
            // The process is killed after 60 s so a hung run cannot outlive the test.
            bool exited=p.WaitForExit(60000); if(!exited) p.Kill();
            Assert.True(exited,"the program did not exit by itself");
            Assert.Equal(0,p.ExitCode);
        }
        // Width tells the two captures apart: 300–899 pixels for the about window, 900–4000 for
        // the main window.
        using(var img=Image.FromFile(png))
            if(about) Assert.InRange(img.Width,300,899); else Assert.InRange(img.Width,900,4000);
    }
}

/*
 * Keeps remote desktop connection profiles in a grid, edits them in a side panel, and writes them
 * as tab-separated lines under the user's roaming application-data folder. Passwords are encrypted
 * for the current Windows user with DPAPI before storage, and the grid shows only a masked marker.
 * Selecting a row fills the editor and rebuilds cmdkey and mstsc command text, which is displayed
 * and never run. A sample set can replace the list in memory, while _hidden and _sample keep real
 * profiles aside so that saves write them and skip the sample. PrepareShot loads that sample.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using ObleRio;

namespace ObleRio.RdpMerkez
{
    /// <summary>
    /// Screen holds one of the combo texts; an empty EncPass means no stored password.
    /// </summary>
    public class Profile
    {
        public string Name="", Server="", User="", Screen="Tam ekran", Note="";
        public int Port=3389;
        public string EncPass=""; // DPAPI ilə şifrələnmiş, base64
    }

    public class MainForm : KyForm
    {
        const string AboutText="RDP (uzaq masaüstü) profillərini bir yerdə saxlayır: server, istifadəçi, port, ekran və qeyd. Parol Windows DPAPI (ProtectedData, cari istifadəçi) ilə şifrələnib yalnız bu kompüterdə açılır — açıq saxlanmır.\n\nServerə qoşulmaq üçün hazır mstsc/cmdkey əmrini göstərir. Əmr avtomatik işə salınmır — siz onu özünüz icra edirsiniz.";
        readonly DataGridView _grid=new DataGridView();
        /// <summary>
        /// Column order matches the values Render adds per row and the widths array in the
        /// constructor.
        /// </summary>
        static readonly string[] Cols={"Ad","Server","Port","İstifadəçi","Ekran","Parol"};
        readonly TextBox _name=new TextBox(), _server=new TextBox(), _user=new TextBox(), _note=new TextBox();
        readonly TextBox _pass=new TextBox{UseSystemPasswordChar=true};
        readonly NumericUpDown _port=new NumericUpDown{Minimum=1,Maximum=65535,Value=3389,Width=80};
        readonly ComboBox _screen=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,Width=150};
        readonly TextBox _cmd=new TextBox{Multiline=true,ReadOnly=true,ScrollBars=ScrollBars.Vertical,Font=Ky.Mono,BackColor=Color.White};
        /// <summary>
        /// Grid row i shows _items[i], because Render adds rows in list order; selection, save and
        /// delete all look profiles up by row index.
        /// </summary>
        List<Profile> _items=new List<Profile>();
        // While the sample is shown the stored profiles wait in _hidden; the sample itself is never written.
        List<Profile> _hidden=new List<Profile>(), _sample=new List<Profile>();
        string _store=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "ObleRio","RdpMerkez","profiles.dat");

        public MainForm() : base("RDP Mərkəzi", "RDP profillərini saxla (parol DPAPI ilə), bir kliklə qoşul",
            AboutText)
        {
            // Toolbar
            var tb=new FlowLayoutPanel{Dock=DockStyle.Top,Height=44,WrapContents=false,Padding=new Padding(0,4,0,4)};
            tb.Controls.Add(Ky.Btn("＋  Yeni",false,(s,e)=>NewProfile()));
            tb.Controls.Add(Ky.Btn("💾  Saxla",true,(s,e)=>SaveCurrent()));
            tb.Controls.Add(Ky.Btn("🗑  Sil",false,(s,e)=>DeleteCurrent()));
            tb.Controls.Add(Ky.Btn("🖥  Qoşul (göstər)",false,(s,e)=>BuildConnect()));
            tb.Controls.Add(Ky.Btn("Nümunə",false,(s,e)=>LoadDemo()));

            // Grid
            Ky.StyleGrid(_grid);
            // The grid is display-only; all edits go through the side panel and SaveCurrent.
            _grid.Dock=DockStyle.Fill; _grid.ReadOnly=true; _grid.MultiSelect=false;
            foreach(var c in Cols) _grid.Columns.Add(c,c);
            var widths=new int[]{180,200,60,150,130,90};
            for(int i=0;i<widths.Length;i++) _grid.Columns[i].Width=widths[i];
            // The Server column takes whatever width the other columns leave.
            _grid.Columns[1].AutoSizeMode=DataGridViewAutoSizeColumnMode.Fill;
            _grid.SelectionChanged+=(s,e)=>ShowSelected();

            // BuildConnect splits sizes on the "×" character; the last item contains none and gets
            // no size switch.
            _screen.Items.AddRange(new object[]{"Tam ekran","1920×1080","1600×900","1366×768","1280×720","Pəncərə"});
            _screen.SelectedIndex=0;

            // Redaktə paneli + qoşulma əmri
            var right=new Panel{Dock=DockStyle.Right,Width=340,BackColor=Ky.Back,Padding=new Padding(10,0,0,0)};
            var form=new TableLayoutPanel{Dock=DockStyle.Top,ColumnCount=2,AutoSize=true,Height=240};
            form.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,90));
            form.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
            // In the two-column table, controls fill cells left to right, so each call puts a
            // label and its editor on one row.
            void Add(string lbl,Control c)
            {
                form.Controls.Add(new Label{Text=lbl,ForeColor=Ky.Gray,AutoSize=true,Margin=new Padding(0,7,6,0)});
                c.Margin=new Padding(0,4,0,4);
                if(c is TextBox) c.Width=220;
                form.Controls.Add(c);
            }
            Add("Ad:",_name);
            Add("Server:",_server);
            Add("Port:",_port);
            Add("İstifadəçi:",_user);
            Add("Parol:",_pass);
            Add("Ekran:",_screen);
            Add("Qeyd:",_note);
            var ch=new Label{Text="Qoşulma əmri (önizləmə):",ForeColor=Ky.Dark,Font=Ky.UiBold,Dock=DockStyle.Top,Height=22,Padding=new Padding(0,4,0,0)};
            _cmd.Dock=DockStyle.Fill;
            // _cmd is added first so it fills what remains after form and the caption dock to the
            // top.
            right.Controls.Add(_cmd); right.Controls.Add(ch); right.Controls.Add(form);

            Body.Controls.Add(_grid); Body.Controls.Add(right); Body.Controls.Add(tb);
            Load+=(s,e)=>{ LoadStore(); if(_items.Count==0 && !Ky.ShotMode) Status="Profil yoxdur. \"Yeni\" ilə əlavə edin, və ya \"Nümunə\" baxın."; };
        }

        void NewProfile()
        {
            // The selection goes first: its SelectionChanged would fill the editor from the current row again.
            _grid.ClearSelection();
            _name.Text=""; _server.Text=""; _user.Text=""; _pass.Text=""; _note.Text="";
            _port.Value=3389; _screen.SelectedIndex=0;
            _name.Focus();
        }

        /// <summary>
        /// The current profile is updated only if the edited name equals the selected row's name;
        /// otherwise a new profile is added, e.g. renaming "SQL Server" to "SQL 2" adds a second
        /// entry.
        /// </summary>
        void SaveCurrent()
        {
            if(_name.Text.Trim().Length==0 || _server.Text.Trim().Length==0)
            { Ky.Info(this,"Ad və Server mütləqdir."); return; }
            Profile p = (_grid.CurrentRow!=null && _grid.CurrentRow.Index<_items.Count && _name.Text.Trim()==_items[_grid.CurrentRow.Index].Name)
                ? _items[_grid.CurrentRow.Index] : null;
            if(p==null){ p=new Profile(); _items.Add(p); }
            p.Name=_name.Text.Trim(); p.Server=_server.Text.Trim(); p.User=_user.Text.Trim();
            p.Port=(int)_port.Value; p.Screen=_screen.Text; p.Note=_note.Text.Trim();
            // An empty password box keeps the stored password; ShowSelected always clears the box,
            // so resaving without retyping does not erase it.
            if(_pass.Text.Length>0) p.EncPass=Enc(_pass.Text);
            SaveStore(); Render(); Status="Profil saxlanıldı: "+p.Name;
        }

        void DeleteCurrent()
        {
            if(_grid.CurrentRow==null || _grid.CurrentRow.Index>=_items.Count) return;
            var p=_items[_grid.CurrentRow.Index];
            if(!Ky.ShotMode && MessageBox.Show(this,"\""+p.Name+"\" profili silinsin?","Təsdiq",MessageBoxButtons.YesNo,MessageBoxIcon.Question)!=DialogResult.Yes) return;
            // The editor is cleared afterwards so it does not keep showing the removed profile.
            _items.Remove(p); SaveStore(); Render(); NewProfile();
        }

        void ShowSelected()
        {
            if(_grid.CurrentRow==null || _grid.CurrentRow.Index>=_items.Count) return;
            var p=_items[_grid.CurrentRow.Index];
            _name.Text=p.Name; _server.Text=p.Server; _user.Text=p.User; _note.Text=p.Note;
            // Setting Value outside Minimum and Maximum throws, so the stored port is clamped
            // first; a stored 0 shows as 1.
            _port.Value=Math.Min(Math.Max(p.Port,1),65535); _screen.Text=p.Screen;
            // The decrypted password is never placed back in the editor.
            _pass.Text=""; // parol gizlidir
            BuildConnect();
        }

        void BuildConnect()
        {
            if(_server.Text.Trim().Length==0){ _cmd.Text=""; return; }
            // The port is appended only when it differs from 3389, e.g. server "srv" on 3390 gives
            // "srv:3390".
            string target=_server.Text.Trim()+(_port.Value!=3389?":"+_port.Value.ToString():"");
            var sb=new StringBuilder();
            sb.AppendLine(":: Parolu təhlükəsiz vermək üçün (əmr tarixçəsinə düşmür):");
            if(_user.Text.Trim().Length>0)
                sb.AppendLine("cmdkey /generic:\"TERMSRV/"+target+"\" /user:\""+_user.Text.Trim()+"\" /pass");
            // "Tam ekran" gives "/f", "1920×1080" gives "/w:1920 /h:1080", and any other text
            // gives no switch.
            string scr = _screen.Text=="Tam ekran" ? "/f" :
                _screen.Text.Contains("×") ? "/w:"+_screen.Text.Split(new char[]{'×'})[0]+" /h:"+_screen.Text.Split(new char[]{'×'})[1] : "";
            sb.AppendLine(":: Qoşulma:");
            sb.AppendLine("mstsc /v:"+target+(scr.Length>0?" "+scr:""));
            sb.AppendLine();
            sb.AppendLine(":: Qeyd: parol DPAPI ilə bu kompüterdə şifrələnib saxlanılır.");
            _cmd.Text=sb.ToString();
            Status="Qoşulma əmri hazırdır — kopyalayıb icra edin (avtomatik işə salınmır).";
        }

        void Render()
        {
            _grid.Rows.Clear();
            foreach(var p in _items)
                _grid.Rows.Add(p.Name,p.Server,p.Port,p.User,p.Screen, p.EncPass.Length>0?"••••••":"—");
        }

        // --- DPAPI şifrələmə (açıq mətn disk-də yoxdur) --------------------------
        static string Enc(string s)
        {
            // CurrentUser scope means only the same Windows user can decrypt the value; any
            // failure returns "", which Render shows as no password.
            try { return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(s),null,DataProtectionScope.CurrentUser)); }
            catch { return ""; }
        }
        static string Dec(string b64)
        {
            // Reverses Enc; bad base64 or a failed decryption returns "".
            try { return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(b64),null,DataProtectionScope.CurrentUser)); }
            catch { return ""; }
        }

        // --- sadə TSV persist: Ad \t Server \t Port \t User \t Screen \t Note \t EncPass
        void LoadStore()
        {
            // Lines with fewer than 7 fields are skipped, extra fields are ignored, and a
            // non-numeric port becomes 3389; a read error is swallowed, leaving the profiles
            // parsed before it.
            _items=new List<Profile>();
            try {
                if(File.Exists(_store)) {
                    foreach(var line in File.ReadAllLines(_store,Encoding.UTF8)) {
                        var f=line.Split(new char[]{'\t'});
                        if(f.Length<7) continue;
                        int p; _items.Add(new Profile{Name=f[0],Server=f[1],Port=int.TryParse(f[2],out p)?p:3389,
                            User=f[3],Screen=f[4],Note=f[5],EncPass=f[6]});
                    }
                }
            } catch {}
            Render();
        }
        void SaveStore()
        {
            try {
                // Creates any missing folders on the path and does nothing if they exist.
                Directory.CreateDirectory(Path.GetDirectoryName(_store));
                var sb=new StringBuilder();
                // Except compares by reference, since Profile does not override Equals; e.g. 2
                // stored profiles, the 5-profile sample and 1 profile added later write 2 + 1
                // lines.
                foreach(var p in _hidden.Concat(_items.Except(_sample)))
                    sb.AppendLine(string.Join("\t",new string[]{p.Name,p.Server,p.Port.ToString(),p.User,p.Screen,p.Note,p.EncPass}));
                // The whole file is rewritten from memory on every save.
                File.WriteAllText(_store,sb.ToString(),Encoding.UTF8);
            } catch(Exception ex) { Ky.Error(this,ex,"Profillər saxlanmadı"); }
        }

        void LoadDemo()
        {
            // The sample replaces the list in memory only; the stored profiles and those added since
            // are kept aside, so a later Save or Delete writes them and never the sample.
            _hidden.AddRange(_items.Except(_sample));
            _items=new List<Profile>{
                new Profile{Name="1C Əsas Server",Server="192.168.1.10",Port=3389,User="ADMIN\\1c-admin",Screen="Tam ekran",Note="Produktiv 1C klaster + SQL",EncPass="demo"},
                new Profile{Name="SQL Server",Server="srv-sql.ticaret.local",Port=3389,User="ADMIN\\dba",Screen="1920×1080",Note="MS SQL 2019",EncPass="demo"},
                new Profile{Name="Terminal Server 1",Server="192.168.1.25",Port=3390,User="TS\\mühasib",Screen="1600×900",Note="RDP istifadəçiləri (10 nəfər)",EncPass="demo"},
                new Profile{Name="Test Baza",Server="192.168.1.50",Port=3389,User="test",Screen="1366×768",Note="Yoxlama mühiti",EncPass=""},
                new Profile{Name="Yedək Server",Server="10.0.0.8",Port=3389,User="ADMIN\\backup",Screen="Pəncərə",Note="Yedəkləmə və arxiv",EncPass="demo"}
            };
            // The copy holds the same Profile references as _items, which is what lets SaveStore's
            // Except skip them.
            _sample=new List<Profile>(_items);
            Render();
            if(_grid.Rows.Count>0) _grid.Rows[0].Selected=true;
            _name.Text="1C Əsas Server"; _server.Text="192.168.1.10"; _user.Text="ADMIN\\1c-admin";
            _port.Value=3389; _screen.Text="Tam ekran"; _note.Text="Produktiv 1C klaster + SQL"; _pass.Text="";
            BuildConnect();
            Status="Nümunə: 5 server profili. Parol sütunu DPAPI ilə şifrəli saxlanılır (açıq göstərilmir).";
        }

        /// <summary>
        /// Stages the sample profiles before a screenshot, so no stored profiles appear in the
        /// capture.
        /// </summary>
        protected override void PrepareShot(){ LoadDemo(); }
    }
}

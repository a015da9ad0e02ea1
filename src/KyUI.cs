/*
 * Builds a shared window shell: a white header with logo, title, subtitle and a right-hand button
 * row, a two-colour stripe, a dark status bar with a link, and a padded Body panel that derived
 * windows fill. Subclasses add content to Body and header actions to HeaderButtons, and report
 * progress through Status. When started with a --kyshot= argument, the window waits after it is
 * shown and lets the subclass stage content through PrepareShotAsync. It can then open the about
 * dialog, copies the chosen window's screen area to a PNG and exits. ShowCentered records the form
 * it opens so that the capture targets that form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObleRio
{
    /// <summary>Bütün ObleRio dəzgah tətbiqləri üçün əsas pəncərə (brend + standart başlıq).</summary>
    public class KyForm : Form
    {
        protected readonly Panel Body;
        protected readonly FlowLayoutPanel HeaderButtons;
        private readonly Label _status;
        private readonly string _title, _subtitle, _aboutText;
        /// <summary>
        /// Window captured in screenshot mode instead of this one; ShowCentered sets it, and null
        /// means the main window is captured.
        /// </summary>
        protected Form ShotTarget;

        public KyForm(string title, string subtitle, string aboutText)
        {
            _title=title; _subtitle=subtitle; _aboutText=aboutText;
            Text=title+" – ObleRio"; Icon=Ky.AppIcon; Font=Ky.UiFont; BackColor=Ky.Back;
            AutoScaleMode=AutoScaleMode.Dpi;
            StartPosition=FormStartPosition.CenterScreen; MinimumSize=new Size(900,600); Size=new Size(1200,780);

            // Brend başlığı: loqo + ad + alt başlıq, sağda "ObleRio haqqında"
            var hdr=new Panel{Dock=DockStyle.Top,Height=68,BackColor=Color.White};
            var logo=new PictureBox{Image=Ky.Mark, SizeMode=PictureBoxSizeMode.Zoom, Size=new Size(48,48),
                Location=new Point(14,10), Cursor=Cursors.Hand};
            logo.Click+=(s,e)=>ShowAbout();
            var t1=new Label{Text=title,Font=Ky.TitleFont,ForeColor=Ky.Dark,AutoSize=true,Location=new Point(70,9)};
            var t2=new Label{Text=subtitle,Font=Ky.SubFont,ForeColor=Ky.Gray,AutoSize=true,Location=new Point(72,40)};
            // AutoSize with GrowAndShrink keeps the right-docked panel only as wide as its
            // buttons, and the top padding of 18 lowers them inside the 68-pixel header.
            HeaderButtons=new FlowLayoutPanel{Dock=DockStyle.Right,AutoSize=true,AutoSizeMode=AutoSizeMode.GrowAndShrink,
                WrapContents=false,Padding=new Padding(0,18,12,0),BackColor=Color.White};
            HeaderButtons.Controls.Add(Ky.Btn("ObleRio haqqında",false,(s,e)=>ShowAbout()));
            hdr.Controls.AddRange(new Control[]{HeaderButtons,logo,t1,t2});

            // Qırmızı + sarı xətt
            var stripe=new Panel{Dock=DockStyle.Top,Height=4};
            // The red part takes 62% of the width by integer division, e.g. width 1000 gives 620
            // red and 380 yellow pixels.
            stripe.Paint+=(s,e)=>{ int w=stripe.Width*62/100;
                using(var b=new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(b,0,0,w,4);
                using(var b=new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(b,w,0,stripe.Width-w,4); };
            // The split depends on the width, so a resize must repaint the whole stripe, not only
            // the newly exposed area.
            stripe.Resize+=(s,e)=>stripe.Invalidate();

            // Status çubuğu
            var bar=new Panel{Dock=DockStyle.Bottom,Height=28,BackColor=Ky.Dark};
            _status=new Label{Dock=DockStyle.Fill,ForeColor=Color.White,TextAlign=ContentAlignment.MiddleLeft,Padding=new Padding(10,0,0,0),Text="Hazırdır"};
            var site=new LinkLabel{Dock=DockStyle.Right,AutoSize=true,TextAlign=ContentAlignment.MiddleRight,Padding=new Padding(0,6,10,0),
                Text="ObleRio · 1C proqramlaşdırma və təhsil mərkəzi · oblerio.example",
                LinkColor=Ky.Yellow,ActiveLinkColor=Color.White,LinkBehavior=LinkBehavior.HoverUnderline};
            // Only the trailing site name is clickable: the link starts at the text length minus
            // the name length and covers the rest.
            site.LinkArea=new LinkArea(site.Text.Length-"oblerio.example".Length,"oblerio.example".Length);
            site.LinkClicked+=(s,e)=>Ky.OpenUrl("https://oblerio.example");
            bar.Controls.Add(_status); bar.Controls.Add(site);

            Body=new Panel{Dock=DockStyle.Fill, Padding=new Padding(12), BackColor=Ky.Back};
            // WinForms docks from the last-added control backwards, so bar takes the bottom, the
            // header takes the top before the stripe, which lands just under it, and Body, added
            // first, fills what remains.
            Controls.Add(Body); Controls.Add(stripe); Controls.Add(hdr); Controls.Add(bar);

            // KeyPreview lets the form see KeyDown before the focused child, so F1 works from any
            // control; Handled keeps the key from reaching that control.
            KeyPreview=true;
            KeyDown+=(s,e)=>{ if(e.KeyCode==Keys.F1){ShowAbout(); e.Handled=true;} };

            // Avtomatik ekran görüntüsü — '--kyshot="yol"'
            string shot=System.Linq.Enumerable.FirstOrDefault(Environment.GetCommandLineArgs(),a=>a.StartsWith("--kyshot="));
            if(shot!=null)
            {
                bool about=System.Linq.Enumerable.Contains(Environment.GetCommandLineArgs(),"--kyabout");
                // The delays give the window time to lay out and paint; a failure in
                // PrepareShotAsync is swallowed so the capture still runs.
                Shown+=async(s,e)=>
                {
                    await System.Threading.Tasks.Task.Delay(1500);
                    try { await PrepareShotAsync(); } catch { }
                    await System.Threading.Tasks.Task.Delay(1500);
                    Form target=ShotTarget??this;
                    if(about)
                    {
                        // Shown modeless rather than with ShowDialog, so the handler continues and
                        // the dialog itself becomes the capture target.
                        var dlg=new KyAbout(_title,_subtitle,_aboutText){StartPosition=FormStartPosition.CenterParent};
                        dlg.Show(this); target=dlg;
                        await System.Threading.Tasks.Task.Delay(800);
                    }
                    // CopyFromScreen reads whatever pixels are on screen, so the target is raised,
                    // activated and painted first; any window covering it would appear in the
                    // image.
                    target.TopMost=true; target.Activate(); target.Refresh();
                    await System.Threading.Tasks.Task.Delay(600);
                    var rc=target.Bounds;
                    RECT rr;
                    // Extended frame bounds give the visible frame without the invisible resize
                    // borders that Bounds includes; a non-zero result leaves Bounds in use.
                    if(DwmGetWindowAttribute(target.Handle,9/*EXTENDED_FRAME_BOUNDS*/,out rr,System.Runtime.InteropServices.Marshal.SizeOf(typeof(RECT)))==0)
                        rc=Rectangle.FromLTRB(rr.L,rr.T,rr.R,rr.B);
                    using(var bmp=new Bitmap(rc.Width,rc.Height))
                    {
                        using(var g=Graphics.FromImage(bmp)) g.CopyFromScreen(rc.Location,Point.Empty,rc.Size);
                        bmp.Save(shot.Substring(9),System.Drawing.Imaging.ImageFormat.Png);
                    }
                    // The process ends after the PNG is written, so screenshot mode never leaves a
                    // window open.
                    Application.Exit();
                };
            }
        }

        /// <summary>
        /// Synchronous hook for staging content before a capture; the default PrepareShotAsync
        /// calls it, so a subclass overrides whichever form suits it.
        /// </summary>
        protected virtual void PrepareShot()
        {
        }
        protected virtual System.Threading.Tasks.Task PrepareShotAsync()
        {
            PrepareShot();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Manual start position keeps Show from moving the form after the location is set; e.g.
        /// main Left 100, Width 1200 and child width 400 give x = 100 + 400 = 500.
        /// </summary>
        protected void ShowCentered(Form f)
        {
            f.StartPosition=FormStartPosition.Manual;
            f.Show(this);
            f.Location=new Point(Left+(Width-f.Width)/2, Top+(Height-f.Height)/2);
            ShotTarget=f;
        }

        /// <summary>
        /// Refresh repaints the label at once, so a status set during a long step on the UI thread
        /// shows before control returns to the message loop.
        /// </summary>
        public string Status { get{return _status.Text;} set{_status.Text=value;_status.Refresh();} }

        public void ShowAbout()
        {
            // Modal; the using block disposes the dialog once it closes.
            using(var dlg=new KyAbout(_title,_subtitle,_aboutText)) dlg.ShowDialog(this);
        }

        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd,int attr,out RECT rect,int size);
        /// <summary>
        /// Fields follow the native left, top, right, bottom order, which the struct's default
        /// sequential layout keeps for marshalling.
        /// </summary>
        private struct RECT { public int L,T,R,B; }
    }

    /// <summary>"ObleRio haqqında" – loqo, ad, versiya və sayt əlaqəsi.</summary>
    public class KyAbout : Form
    {
        /// <summary>
        /// The dialog sizes itself to its content through the auto-sizing form and tables, so no
        /// fixed size is set.
        /// </summary>
        public KyAbout(string app,string subtitle,string aboutApp)
        {
            Text="ObleRio haqqında"; Icon=Ky.AppIcon; Font=Ky.UiFont;
            BackColor=Color.White;
            FormBorderStyle=FormBorderStyle.FixedDialog;
            MaximizeBox=false; MinimizeBox=false; ShowInTaskbar=false;
            StartPosition=FormStartPosition.CenterParent;
            AutoScaleMode=AutoScaleMode.Dpi;
            AutoSize=true; AutoSizeMode=AutoSizeMode.GrowAndShrink;
            Padding=new Padding(20);

            var table=new TableLayoutPanel{ColumnCount=1,AutoSize=true,AutoSizeMode=AutoSizeMode.GrowAndShrink,Location=new Point(20,20)};
            var head=new TableLayoutPanel{ColumnCount=2,AutoSize=true,AutoSizeMode=AutoSizeMode.GrowAndShrink,Margin=new Padding(0)};
            var logo=new PictureBox{Image=Ky.Logo,SizeMode=PictureBoxSizeMode.Zoom,Size=new Size(200,200),Margin=new Padding(0,0,16,0)};
            var txt=new FlowLayoutPanel{FlowDirection=FlowDirection.TopDown,AutoSize=true,AutoSizeMode=AutoSizeMode.GrowAndShrink,WrapContents=false,Margin=new Padding(0)};
            // AutoSize with MaximumSize of width w and height 0 makes a label wrap at w pixels and
            // grow downward as needed.
            Label L(string t,Font f,Color c,int w,Padding m) { return new Label{Text=t,Font=f,ForeColor=c,AutoSize=true,MaximumSize=new Size(w,0),Margin=m}; }
            txt.Controls.Add(L(app,Ky.TitleFont,Ky.Dark,424,new Padding(0,4,0,2)));
            txt.Controls.Add(L("Versiya "+Ky.Version+" · pulsuz tətbiq",Ky.SubFont,Ky.Gray,424,new Padding(2,0,0,10)));
            txt.Controls.Add(L(aboutApp,Ky.UiFont,Ky.Dark,424,new Padding(2,0,0,0)));
            head.Controls.Add(logo,0,0); head.Controls.Add(txt,1,0);
            table.Controls.Add(head);
            var sep=new Panel{Size=new Size(640,3),Margin=new Padding(0,14,0,10)};
            // Same 62% red/yellow split as the main window's stripe, at a fixed 640-pixel width.
            sep.Paint+=(s,e)=>{ using(var b=new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(b,0,0,sep.Width*62/100,3);
                using(var b=new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(b,sep.Width*62/100,0,sep.Width,3); };
            table.Controls.Add(sep);
            table.Controls.Add(L("ObleRio – 1C proqramlaşdırma və təhsil mərkəzi", Ky.UiBold, Ky.Red, 640, new Padding(0,0,0,6)));
            table.Controls.Add(L("ObleRio Bakıda fəaliyyət göstərən komandadır: 1C proqramlaşdırma, sistem inteqrasiyası, n8n əsaslı biznes avtomatlaşdırması və 1C təlimləri (fərdi və korporativ kurslar) üzrə xidmət göstərir.",Ky.UiFont,Ky.Dark,640,new Padding(0,0,0,8)));
            table.Controls.Add(L("oblerio.example saytında pulsuz 1C emalları, onlayn alətlər (əmək haqqı, kredit, ƏDV kalkulyatorları, QR Studio), 1C xətaları kataloqu, kurs proqramı və məqalələr var. Bu tətbiq ObleRio tərəfindən pulsuz paylanır.",Ky.UiFont,Ky.Dark,640,new Padding(0,0,0,8)));
            table.Controls.Add(L("Sayt: oblerio.example   ·   Telefon: +994 00 555 00 00",Ky.UiFont,Ky.Gray,640,new Padding(0,0,0,12)));
            // RightToLeft flow puts the first-added close button at the right edge, with the site
            // button to its left.
            var btns=new FlowLayoutPanel{FlowDirection=FlowDirection.RightToLeft,Size=new Size(640,40),Margin=new Padding(0)};
            var ok=Ky.Btn("Bağla",false,(s,e)=>Close());
            var web=Ky.Btn("oblerio.example saytına keç",true,(s,e)=>Ky.OpenUrl("https://oblerio.example"));
            btns.Controls.Add(ok); btns.Controls.Add(web);
            table.Controls.Add(btns);
            // Both Enter and Esc close the dialog.
            AcceptButton=ok; CancelButton=ok;
            Controls.Add(table);
        }
    }
}

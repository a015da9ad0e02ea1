/*
 * Holds the shared look of the ObleRio tools and a few WinForms helpers. Colors, fonts, images,
 * the icon, the version text and the screenshot flag are static readonly fields, set once when the
 * class is first used. The methods apply those values to buttons and grids, open a URL and show
 * message boxes. Static initializers run in textual order, so anything that reads another field
 * must come after it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObleRio
{
    /// <summary>ObleRio tətbiqlərinin ortaq brend köməkçiləri: rənglər, şriftlər, düymələr, mesajlar.</summary>
    public static class Ky
    {
        public static readonly Color Back=Color.FromArgb(245,246,248), Dark=Color.FromArgb(33,37,41), Gray=Color.FromArgb(108,117,125),
            Red=Color.FromArgb(200,16,46), Yellow=Color.FromArgb(255,196,0);
        /// <summary>
        /// UiBold is built from UiFont, which works only because UiFont is declared before it on
        /// the same statement.
        /// </summary>
        public static readonly Font UiFont=new Font("Segoe UI",9.75f), UiBold=new Font(UiFont,FontStyle.Bold),
            TitleFont=new Font("Segoe UI",16f,FontStyle.Bold), SubFont=new Font("Segoe UI",9.75f,FontStyle.Italic),
            Mono=new Font(FontFamily.GenericMonospace,9.75f);
        // The brand art is not part of the sources: plain placeholders stand in for the logo and icon.
        public static readonly Image Mark=Placeholder(48), Logo=Placeholder(200);
        public static readonly Icon AppIcon=SystemIcons.Application;
        public static readonly string Version=typeof(Ky).Assembly.GetName().Version.ToString(2);
        /// <summary>
        /// The first element of GetCommandLineArgs is the program path; only the prefix is tested
        /// here, and any path after '=' is left for other code to read.
        /// </summary>
        public static readonly bool ShotMode=Environment.GetCommandLineArgs().Any(a=>a.StartsWith("--kyshot="));

        /// <summary>
        /// Red is read here, and it is already set because its declaration precedes Mark and Logo.
        /// The Graphics is disposed, but the bitmap goes to the caller.
        /// </summary>
        static Image Placeholder(int n)
        {
            var bmp=new Bitmap(n,n);
            using(var g=Graphics.FromImage(bmp)) g.Clear(Red);
            return bmp;
        }

        /// <summary>
        /// A primary button is red with white text and a red border. Any other button is white with
        /// dark text and a gray border.
        /// </summary>
        public static Button Btn(string text,bool primary,EventHandler click)
        {
            var b=new Button{Text=text,AutoSize=true,FlatStyle=FlatStyle.Flat,Margin=new Padding(4,0,4,0),Padding=new Padding(8,2,8,2),
                BackColor=primary?Red:Color.White,ForeColor=primary?Color.White:Dark,Cursor=Cursors.Hand};
            b.FlatAppearance.BorderColor=primary?Red:Gray;
            b.Click+=click;
            return b;
        }

        /// <summary>
        /// Only row selection and the row add/delete permissions change; cell editing is left as it
        /// is.
        /// </summary>
        public static void StyleGrid(DataGridView g)
        {
            g.SelectionMode=DataGridViewSelectionMode.FullRowSelect; g.AllowUserToAddRows=false; g.AllowUserToDeleteRows=false;
            g.RowHeadersVisible=false; g.BackgroundColor=Color.White; g.BorderStyle=BorderStyle.None;
            g.DefaultCellStyle.BackColor=Color.White; g.DefaultCellStyle.ForeColor=Dark;
        }

        public static void OpenUrl(string url)
        {
            // Mono's shell-execute cannot open a URL, so there the desktop's xdg-open gets it.
            if(Type.GetType("Mono.Runtime")!=null) Process.Start(new ProcessStartInfo("xdg-open",url){UseShellExecute=false});
            else Process.Start(url);
        }

        public static void Info(IWin32Window owner,string text)
        { MessageBox.Show(owner,text,"ObleRio",MessageBoxButtons.OK,MessageBoxIcon.Information); }

        /// <summary>
        /// ex.Message is read directly, so ex must not be null; the message goes below a blank line
        /// after the caller's text.
        /// </summary>
        public static void Error(IWin32Window owner,Exception ex,string text)
        { MessageBox.Show(owner,text+"\n\n"+ex.Message,"ObleRio",MessageBoxButtons.OK,MessageBoxIcon.Error); }
    }
}

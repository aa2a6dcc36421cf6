/*
 * Builds the version tab: a title, a version string taken from a default-constructed Version, and
 * a notice, plus two buttons that share one click handler and one hover handler. The handlers tell
 * the buttons apart by comparing the sender with the array entries, so the array order matters.
 * The second button opens the analyzer window and is visible only in debug mode.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using Patagames.Ocr;

namespace Quidic
{
    class TabPageVersion : TabPage_base
    {
        private Label[]     labelObj;
        private Button[]    buttonObj;

        public TabPageVersion(TabControl tabControl)
            : base("バージョン情報", tabControl) 
        {
            Version versionObj = new Version();


            labelObj = new Label[3];
            for(int i=0; i<labelObj.Length; i++){
                labelObj[i]         = new Label();
                labelObj[i].Parent  = this;
                labelObj[i].AutoSize = true;
            }

            // Font sizes scale from the page's FontHeight: the title is four times that height,
            // the version line twice, and the notice 1.2 times.
            Font    font0    = new Font("Times New Roman", FontHeight * 4.0f);
            labelObj[0].Font = font0;
            labelObj[0].Text = "Quidic";
            labelObj[0].Location = new Point(70,40);

            Font font1 = new Font("Times New Roman", FontHeight * 2.0f);
            labelObj[1].Font = font1;
            // "D2" pads the minor number to two digits, so the default 0 and 2 show as "ver.
            // 0.02".
            labelObj[1].Text = "ver. " + versionObj.MajorVer.ToString() + "." + versionObj.MinorVer.ToString("D2");
            labelObj[1].Location = new Point(120, 120);

            Font font2       = new Font("Times New Roman", FontHeight * 1.2f);
            labelObj[2].Font = font2;
            labelObj[2].Text = "(c) 2017  Sample Works";
            labelObj[2].Location = new Point(120, 180);

            buttonObj = new Button[2];
            for (int i = 0; i < buttonObj.Length; i++) {
                buttonObj[i]        = new Button();
                buttonObj[i].Parent = this;
                buttonObj[i].Click += TabPageVersion_Click;
                buttonObj[i].MouseMove += TabPageVersion_MouseMove;
            }
            buttonObj[0].Text   = "公式Webを開く...(&W)";
            buttonObj[0].Bounds = new Rectangle(110, 270, 150, 30);
            buttonObj[1].Text   = "デバッグウィンドウ...(&D)";
            buttonObj[1].Bounds = new Rectangle(110, 310, 150, 30);

            // UI creates the analyzer form only in debug mode, so this button is offered only when
            // that form exists.
            if (!tabControl.QuidicObj.Debug) {
                buttonObj[1].Visible = false;
            }
        }

        private void TabPageVersion_MouseMove(object sender, MouseEventArgs e)
        {
            // Hover help goes into the first label of the settings form. Only the web button sets
            // it, so hovering over the debug button leaves the existing text in place.
            Label label = tabControlObj.ConfigFormObj.LabelObj[0];
            
            if (sender == buttonObj[0]) {
                label.Text = "公式 Web を開きます。公式 Web では最新バージョンのダウンロードやマニュアルの閲覧ができます。";
            }

        }

        private void TabPageVersion_Click(object sender, EventArgs e)
        {
            if (sender == buttonObj[0]) {
                System.Diagnostics.Process.Start("http://www.sampleworks.example/");
            }

            if (sender == buttonObj[1]) {
                tabControlObj.QuidicObj.UIObj.AnalyzerFormObj.Show();
            }
        }
    }
}

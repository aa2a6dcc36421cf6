/*
 * Builds the string-processing settings page: five check boxes toggle text options in AppConfig,
 * with a live preview. The preview shows a fixed sample string and the result of passing it
 * through AnalyzerObj.TextProcess. SetControl loads the boxes from the config. Every box change
 * stores its option and recomputes the preview label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quidic
{
    class TabPageString : TabPage_base
    {
        /// <summary>
        /// The sample contains an uppercase letter, double quotes, an exclamation mark, a question
        /// mark, a period and spaces. These are the characters the options on the boxes refer to.
        /// </summary>
        public const string sampleStr= "\"Special!?\" is.";
        
        private CheckBox[] checkBoxObj;
        private Label[] labelObj;

        /// <summary>
        /// 「文字列処理」タブページのコンストラクタ
        /// </summary>
        /// <param name="tabControl">親の TabControl</param>
        public TabPageString(TabControl tabControl) : base("文字列処理", tabControl)
        {
            // Index order matters: 0 to 4 map to TexLargeToSmall, TexRemovePC, TexDoubleQuote,
            // TexExpress and TexOnlyCenter in both SetControl and the change handler.
            checkBoxObj = new CheckBox[5];
            for (int i = 0; i < checkBoxObj.Length; i++)
            {
                checkBoxObj[i] = new CheckBox();
                checkBoxObj[i].CheckedChanged += TabPageString_CheckedChanged;
                checkBoxObj[i].MouseMove += TabPageString_MouseMove;
            }
            checkBoxObj[0].Text = "大文字を小文字に変換する";
            checkBoxObj[0].Parent = this;
            checkBoxObj[0].Bounds = new Rectangle(10, 10, 200, 20);
            checkBoxObj[1].Text = "．(ピリオド) と ，(コンマ) を除去する";
            checkBoxObj[1].Parent = this;
            checkBoxObj[1].Bounds = new Rectangle(10, 30, 200, 20);
            checkBoxObj[2].Text = "”(ダブル・クォーテーション) を除去する";
            checkBoxObj[2].Parent = this;
            checkBoxObj[2].Bounds = new Rectangle(10, 50, 200, 20);
            checkBoxObj[3].Text = "！(感嘆符) と ？(疑問符) を除去する";
            checkBoxObj[3].Parent = this;
            checkBoxObj[3].Bounds = new Rectangle(10, 70, 200, 20);
            checkBoxObj[4].Text = "中心以外の単語を除去する";
            checkBoxObj[4].Parent = this;
            checkBoxObj[4].Bounds = new Rectangle(10, 90, 200, 20);

            // Labels 0 and 1 are gray captions. Labels 2 and 3 show the sample before and after
            // processing.
            labelObj = new Label[4];
            for(int i = 0; i < labelObj.Length; i++)
            {
                labelObj[i] = new Label();
                labelObj[i].Parent = this;
            }

            //フォントの調整
            Font labelFont = new Font(Font.FontFamily, FontHeight * 1.4f);
            Font labelFontString = new Font("Times New Roman", FontHeight * 2f);

            labelObj[0].Text = "処理前：";
            labelObj[0].Bounds = new Rectangle(10, 150, 100,30);
            labelObj[0].Font = labelFont;
            labelObj[0].ForeColor = Color.Gray;
            labelObj[1].Text = "処理後：";
            labelObj[1].Bounds = new Rectangle(10, 250, 100, 30);
            labelObj[1].Font = labelFont;
            labelObj[1].ForeColor = Color.Gray;

            labelObj[2].Text = sampleStr;
            labelObj[2].Bounds = new Rectangle(20, 180, 200, 40);
            labelObj[2].Font = labelFontString;
            // The preview is computed once here, so it is shown even when SetControl changes no
            // box and fires no event.
            labelObj[3].Text = tabControlObj.QuidicObj.AnalyzerObj.TextProcess(sampleStr);
            labelObj[3].Bounds = new Rectangle(20, 280, 200, 40);
            labelObj[3].Font = labelFontString;


            SetControl();
        }

        /// <summary>
        /// コントロールにマウスが通過したときに起動する処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabPageString_MouseMove(object sender, MouseEventArgs e)
        {
            // Hovering a box shows its longer explanation in the config form's help label.
            var labelHelp = tabControlObj.ConfigFormObj.LabelObj[0];
            if (sender == checkBoxObj[0]) labelHelp.Text = "すべての大文字を小文字に変換します。";
            if (sender == checkBoxObj[1]) labelHelp.Text = "．(ピリオド) と ，(コンマ) を除去します。";
            if (sender == checkBoxObj[2]) labelHelp.Text = "”(ダブル・クォーテーション) を除去します。";
            if (sender == checkBoxObj[3]) labelHelp.Text = "！(感嘆符) と ？(疑問符) を除去します。";
            if (sender == checkBoxObj[4]) labelHelp.Text = "スペースで区切られた複数の単語が検出されてしまった際に、一番中心部分の単語以外の文字を除去します。";
        }

        /// <summary>
        /// AppConfig の内容をフォームへ反映する
        /// </summary>
        public void SetControl()
        {
            var appConfig = tabControlObj.QuidicObj.ConfigFileManagerObj.AppConfigObj;

            // Each assignment that changes a box's state fires TabPageString_CheckedChanged. That
            // handler stores the same value and refreshes the preview.
            checkBoxObj[0].Checked = appConfig.TexLargeToSmall;
            checkBoxObj[1].Checked = appConfig.TexRemovePC;
            checkBoxObj[2].Checked = appConfig.TexDoubleQuote;
            checkBoxObj[3].Checked = appConfig.TexExpress;
            checkBoxObj[4].Checked = appConfig.TexOnlyCenter;
        }

        /// <summary>
        /// チェックボックスの状態が変更されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabPageString_CheckedChanged(object sender, EventArgs e)
        {
            AppConfig appConfig = tabControlObj.QuidicObj.ConfigFileManagerObj.AppConfigObj;
            if (sender == checkBoxObj[0])
                appConfig.TexLargeToSmall = checkBoxObj[0].Checked;
            if (sender == checkBoxObj[1])
                appConfig.TexRemovePC = checkBoxObj[1].Checked;
            if (sender == checkBoxObj[2])
                appConfig.TexDoubleQuote = checkBoxObj[2].Checked;
            if (sender == checkBoxObj[3])
                appConfig.TexExpress = checkBoxObj[3].Checked;
            if (sender == checkBoxObj[4])
                appConfig.TexOnlyCenter = checkBoxObj[4].Checked;

            // The preview is recomputed after every box change, using the same sample string as
            // the before-label.
            labelObj[3].Text = tabControlObj.QuidicObj.AnalyzerObj.TextProcess(sampleStr);
        }
    }
}

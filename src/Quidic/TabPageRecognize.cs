/*
 * Builds the recognition settings page, where three radio buttons choose the recognition size
 * stored in AppConfig.RecognizeSize. SetControl checks the button matching the stored value. That
 * check fires TabPageRecognize_CheckedChanged, which writes the corresponding value back. Hovering
 * a button shows its hint in the config form's help label.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Quidic
{
    class TabPageRecognize : TabPage_base
    {
        private GroupBox[] groupBoxObj;
        /// <summary>
        /// Index 0 selects small, 1 normal and 2 large, matching both SetControl and the change
        /// handler.
        /// </summary>
        private RadioButton[] radioButtonObj;

        /// <summary>
        /// 「画像認識」タブページのコンストラクタ
        /// </summary>
        /// <param name="tabControl">親の TabControl</param>
        public TabPageRecognize(TabControl tabControl) : base("認識設定", tabControl)
        {
            //GroupBox
            groupBoxObj = new GroupBox[1];
            for (int i = 0; i < groupBoxObj.Length; i++)
            {
                groupBoxObj[i] = new GroupBox();
                groupBoxObj[i].Parent = this;
            }
            groupBoxObj[0].Text = "認識サイズ";
            // The box is 110 high, which fits buttons at y 20, 50 and 80; the last ends at y 100,
            // since each is 20 high.
            groupBoxObj[0].Bounds = new Rectangle(10, 10, 160, 110);

            //raioButton の作成
            radioButtonObj = new RadioButton[3];
            for (int i = 0; i < radioButtonObj.Length; i++)
            {
                radioButtonObj[i] = new RadioButton();
                radioButtonObj[i].CheckedChanged += TabPageRecognize_CheckedChanged;
                radioButtonObj[i].MouseMove += TabPageRecognize_MouseMove;
            }
            // Sharing one group box parent makes the three buttons mutually exclusive.
            radioButtonObj[0].Parent = groupBoxObj[0];
            radioButtonObj[0].Text = "小（200x100）";
            radioButtonObj[0].Bounds = new Rectangle(20, 20, 130, 20);
            radioButtonObj[1].Parent = groupBoxObj[0];
            radioButtonObj[1].Text = "標準（400x200）";
            radioButtonObj[1].Bounds = new Rectangle(20, 50, 130, 20);
            radioButtonObj[2].Parent = groupBoxObj[0];
            radioButtonObj[2].Text = "大（800x400）";
            radioButtonObj[2].Bounds = new Rectangle(20, 80, 130, 20);

            //初期値を設定
            SetControl();
        }

        /// <summary>
        /// 「認識設定」でマウスが動いた時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabPageRecognize_MouseMove(object sender, MouseEventArgs e)
        {
            //右部Labelの参照
            var labelHelp = tabControlObj.ConfigFormObj.LabelObj[0];

            if (sender == radioButtonObj[0]) labelHelp.Text = "大きい文字を読み取らない場合などに選択します。";
            if (sender == radioButtonObj[1]) labelHelp.Text = "標準的な環境で選択します。";
            if (sender == radioButtonObj[2]) labelHelp.Text = "高解像度や高 DPI 環境で、標準サイズではうまく読み取れない場合などに選択します。";
        }

        /// <summary>
        /// AppConfig の内容をフォームへ反映する
        /// </summary>
        public void SetControl()
        {
            var appConfig = tabControlObj.QuidicObj.ConfigFileManagerObj.AppConfigObj;

            // A value outside the three cases leaves every button unchecked.
            switch (appConfig.RecognizeSize)
            {
                case AppConfig.eRecognizeSize.small:
                    radioButtonObj[0].Checked = true;
                    break;
                case AppConfig.eRecognizeSize.normal:
                    radioButtonObj[1].Checked = true;
                    break;
                case AppConfig.eRecognizeSize.large:
                    radioButtonObj[2].Checked = true;
                    break;
            }
        }

        /// <summary>
        /// 「認識サイズ」が変更された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabPageRecognize_CheckedChanged(object sender, EventArgs e)
        {
            // This maps the sender to a size and stores it immediately; there is no separate apply
            // step on this page.
            var appConfig = tabControlObj.QuidicObj.ConfigFileManagerObj.AppConfigObj;
            if (sender == radioButtonObj[0])
            {
                appConfig.RecognizeSize = AppConfig.eRecognizeSize.small;
            }
            if (sender == radioButtonObj[1])
            {
                appConfig.RecognizeSize = AppConfig.eRecognizeSize.normal;
            }
            if (sender == radioButtonObj[2])
            {
                appConfig.RecognizeSize = AppConfig.eRecognizeSize.large;
            }
        }
    }
}

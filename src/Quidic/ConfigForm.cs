/*
 * Builds the settings window: a tab control on the left with the command, string, recognition and
 * version pages, and one shared explanation label on the right. Only the command page is kept in a
 * field, and it is the page the keyboard watcher reaches through TabPageCommandObj. The window
 * reopens at the saved bounds unless the configuration was newly created. Closing it exits the
 * whole application.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Quidic
{
    /// <summary>
    /// 設定画面。左にタブ、右に説明用のラベルを置く
    /// </summary>
    class ConfigForm : Form
    {
        private TabControl tabControlObj;
        private TabPageCommand tabPageCommandObj;
        private Label[] labelObj;

        public TabControl TabControlObj { get { return tabControlObj; } set { tabControlObj = value; } }
        public TabPageCommand TabPageCommandObj { get { return tabPageCommandObj; } set { tabPageCommandObj = value; } }
        public Label[] LabelObj { get { return labelObj; } set { labelObj = value; } }

        public ConfigForm(Quidic quidicObj)
        {
            Text = "Quidic 設定";
            ClientSize = new Size(700, 480);

            //説明用のラベル（各ページのマウスオーバーで書き換えられる）
            labelObj = new Label[1];
            for (int i = 0; i < labelObj.Length; i++)
            {
                labelObj[i] = new Label();
                labelObj[i].Parent = this;
            }
            labelObj[0].Bounds = new Rectangle(500, 35, 190, 435);
            labelObj[0].BorderStyle = BorderStyle.Fixed3D;

            //タブの作成
            tabControlObj = new TabControl(quidicObj, this);
            tabControlObj.Parent = this;
            tabControlObj.Bounds = new Rectangle(10, 10, 480, 460);
            tabPageCommandObj = new TabPageCommand(tabControlObj);
            new TabPageString(tabControlObj);
            new TabPageRecognize(tabControlObj);
            new TabPageVersion(tabControlObj);

            //前回終了時の位置を復元する
            AppConfig appConfig = quidicObj.ConfigFileManagerObj.AppConfigObj;
            if (!appConfig.NewCreated)
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = appConfig.RectConfigForm;
            }

            // ほかに常駐を終えるウィンドウはないので、設定画面を閉じたらプログラムを終了する
            FormClosed += (sender, e) => Application.Exit();
        }
    }
}

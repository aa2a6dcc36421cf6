/*
 * Borderless, topmost, semi-transparent window that is moved over a rectangle and shown there to
 * mark it, without taking focus. Its colour and opacity are read from the loaded configuration
 * when the window is created.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Quidic
{
    /// <summary>
    /// 認識する単語を囲んで示す半透明のウィンドウ
    /// </summary>
    class MarkerForm : Form
    {
        public MarkerForm(Quidic quidicObj)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            ShowInTaskbar = false;

            // AppConfig のセッターは後からの変更だけを反映するので、読み込んだ設定をここで反映する
            AppConfig appConfig = quidicObj.ConfigFileManagerObj.AppConfigObj;
            BackColor = appConfig.MarkerColor;
            Opacity = appConfig.MarkerAlpha;
        }

        // 表示してもフォーカスを奪わない
        protected override bool ShowWithoutActivation { get { return true; } }

        public void ShowMarker(Rectangle rect)
        {
            Bounds = rect;
            Show();
        }
    }
}

/*
 * Builds a fixed-size debug window with one picture box and one text box below it, and fills in
 * neither, leaving both to callers through its properties. Zoom scales an image of any size to fit
 * the 400 by 200 box while keeping its aspect ratio.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Quidic
{
    /// <summary>
    /// デバッグ用の解析ウィンドウ（白黒化したキャプチャと認識結果）
    /// </summary>
    class AnalyzeForm : Form
    {
        private PictureBox pictureBoxObj;
        private dorvevia.TextBox[] textBoxObj;

        public PictureBox PictureBoxObj { get { return pictureBoxObj; } set { pictureBoxObj = value; } }
        public dorvevia.TextBox[] TextBoxObj { get { return textBoxObj; } set { textBoxObj = value; } }

        public AnalyzeForm()
        {
            Text = "Quidic 解析";
            ClientSize = new Size(420, 250);

            pictureBoxObj = new PictureBox();
            pictureBoxObj.Parent = this;
            pictureBoxObj.Bounds = new Rectangle(10, 10, 400, 200);
            pictureBoxObj.SizeMode = PictureBoxSizeMode.Zoom;

            // The text boxes sit in an array of one, so adding a box means growing the array and
            // giving the new element its bounds after the loop.
            textBoxObj = new dorvevia.TextBox[1];
            for (int i = 0; i < textBoxObj.Length; i++)
            {
                textBoxObj[i] = new dorvevia.TextBox();
                textBoxObj[i].Parent = this;
            }
            textBoxObj[0].Bounds = new Rectangle(10, 220, 400, 20);
        }
    }
}

/*
 * Borderless, topmost popup showing an editable copy of the recognized word and one button for
 * each command marked ShowPopup. SetCommandButton must be called to build the buttons and size the
 * form, and again whenever the command list changes. ShowPopup fills in the word, remembers the
 * mouse position and places the form. A button click runs its command with the text as edited and
 * the remembered position, then hides the popup; Escape or losing focus also hides it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quidic
{
    /// <summary>
    /// 認識した単語と、コマンドを呼び出すボタンを表示するポップアップ
    /// </summary>
    class PopupForm : Form
    {
        private Quidic quidicObj;
        private dorvevia.TextBox[] textBoxObj;
        private Button[] buttonObj;
        private Command[] commandObj; // buttonObj[i] が実行するコマンド
        private int mouseX;
        private int mouseY;

        public dorvevia.TextBox[] TextBoxObj { get { return textBoxObj; } set { textBoxObj = value; } }
        public Button[] ButtonObj { get { return buttonObj; } set { buttonObj = value; } }

        public PopupForm(Quidic quidicObj)
        {
            this.quidicObj = quidicObj;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            ShowInTaskbar = false;
            KeyPreview = true;
            KeyDown += PopupForm_KeyDown;
            Deactivate += (sender, e) => Hide();

            //認識した単語（利用者が修正できる）
            textBoxObj = new dorvevia.TextBox[1];
            for (int i = 0; i < textBoxObj.Length; i++)
            {
                textBoxObj[i] = new dorvevia.TextBox();
                textBoxObj[i].Parent = this;
            }
            textBoxObj[0].Bounds = new Rectangle(5, 5, 150, 20);

            buttonObj = new Button[0];
            commandObj = new Command[0];
        }

        /// <summary>
        /// 単語の矩形の下、マウスの X 座標にポップアップを表示する
        /// </summary>
        public void ShowPopup(string message, int mouseX, int mouseY, Rectangle rect)
        {
            this.mouseX = mouseX;
            this.mouseY = mouseY;
            textBoxObj[0].Text = message;

            //画面からはみ出さないようにする
            Rectangle screen = Screen.FromPoint(new Point(mouseX, mouseY)).WorkingArea;
            Location = new Point(
                dorvevia.numerical.Clamp(mouseX, screen.Left, screen.Right - Width),
                dorvevia.numerical.Clamp(rect.Bottom, screen.Top, screen.Bottom - Height));
            Show();
            Activate();
        }

        /// <summary>
        /// ポップアップ内に表示するコマンドのボタンを作り直す
        /// </summary>
        public void SetCommandButton()
        {
            // Disposing the old buttons also removes them from the form's controls before the new
            // array replaces them.
            foreach (var button in buttonObj)
            {
                button.Dispose();
            }
            commandObj = quidicObj.ConfigFileManagerObj.AppConfigObj.ListCommandObj.FindAll(c => c.ShowPopup).ToArray();
            buttonObj = new Button[commandObj.Length];
            for (int i = 0; i < buttonObj.Length; i++)
            {
                buttonObj[i] = new Button();
                buttonObj[i].Parent = this;
                buttonObj[i].Text = commandObj[i].Name;
                // The buttons stack 25 px apart below the text box. The client height of 33 + 25 ×
                // n leaves room for all of them, so with two commands it is 83.
                buttonObj[i].Bounds = new Rectangle(5, 30 + 25 * i, 150, 23);
                buttonObj[i].Click += PopupForm_Click;
            }
            ClientSize = new Size(160, 33 + 25 * buttonObj.Length);
        }

        private void PopupForm_Click(object sender, EventArgs e)
        {
            int i = Array.IndexOf(buttonObj, sender);
            commandObj[i].Execute(textBoxObj[0].Text, mouseX, mouseY);
            Hide();
        }

        private void PopupForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Hide();
            }
        }
    }
}

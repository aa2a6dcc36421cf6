/*
 * Builds the settings page for editing the list of commands stored in the shared AppConfig. A
 * read-only grid shows one row per command, and the controls below it edit whichever row is
 * selected. Grid row indexes are used directly as indexes into ListCommandObj. Selecting a row
 * runs SetUnderControll, which copies that command into the text boxes, check box and radio
 * buttons. Their change handlers write straight back into the Command and call SetDataGridView to
 * redraw the rows while keeping the selection. Reordering, adding, deleting, renaming or toggling
 * popup display also asks the popup form to rebuild its command buttons.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace Quidic
{
    /// <summary>
    /// The inherited tabControlObj is the only route used here to reach the AppConfig, the popup
    /// form and the help label.
    /// </summary>
    class TabPageCommand : TabPage_base
    {
        /// <summary>
        /// SetDataGridView adds rows in list order, so row N always shows ListCommandObj[N].
        /// </summary>
        private DataGridView dgv;
        /// <summary>
        /// Index 0 moves up, 1 moves down, 2 adds, 3 deletes, 4 browses for an executable inside
        /// the group box, and 5 clears the shortcut. TabPageCommand_Click tells them apart by
        /// comparing sender.
        /// </summary>
        private Button[] buttonObj;
        private Label[] labelObj;
        /// <summary>
        /// Index 0 is the name, 1 is the read-only shortcut display, 2 is the URL, 3 is the
        /// executable path and 4 is the command-line arguments.
        /// </summary>
        private TextBox[] textBoxObj;
        private GroupBox[] groupBoxObj;
        /// <summary>
        /// SetUnderControll indexes this array with (int)CommandType and its switch maps OpenWeb,
        /// RunExe and SendMemorictionary to 0, 1 and 2. The array order must therefore follow the
        /// enum's values.
        /// </summary>
        private RadioButton[] radioButtonObj;
        private CheckBox[] checkBoxObj;

        public DataGridView DGV { get => dgv; set => dgv = value; }
        public TextBox[] TextBoxObj { get => textBoxObj; set => textBoxObj = value; }

        /// <summary>
        /// 「コマンド」タブページのコンストラクタ
        /// </summary>
        /// <param name="tabControl">親の TabControl</param>
        public TabPageCommand(TabControl tabControl) : base("コマンド", tabControl)
        {
            //データグリッドビューの作成
            dgv = new DataGridView();
            dgv.Parent = this;
            dgv.Location = new Point(10, 10);
            dgv.Size = new Size(350, 125);
            // The grid only displays; all editing goes through the controls below it.
            dgv.ReadOnly = true;
            // Full-row selection with MultiSelect off leaves at most one selected row. This lets
            // SelectedCells[0].RowIndex identify the command.
            dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // Without this, the grid's blank new-row line would be a row with no matching Command.
            // Selecting it would make GetCommandFromDGV index past the end of the list.
            dgv.AllowUserToAddRows = false;
            dgv.SelectionChanged += Dgv_SelectionChanged;
            dgv.MultiSelect = false;
            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgv.RowHeadersVisible = false;
            dgv.Font = Font;

            // The grid shares the page's MouseMove handler so hovering it shows a hint.
            dgv.MouseMove += TabPageCommand_MouseMove;

            // The column order must match the cell array built in SetDataGridView: name, shortcut
            // text, popup mark and action type name.
            DataGridViewTextBoxColumn[] dataGridViewTextBoxColumn = new DataGridViewTextBoxColumn[4];
            for (int i = 0; i < dataGridViewTextBoxColumn.Length; i++)
            {
                dataGridViewTextBoxColumn[i] = new DataGridViewTextBoxColumn();
            }
            dataGridViewTextBoxColumn[0].HeaderText = "名前";
            dataGridViewTextBoxColumn[1].HeaderText = "ショートカットキー";
            dataGridViewTextBoxColumn[2].HeaderText = "ボタン表示";
            dataGridViewTextBoxColumn[3].HeaderText = "動作";
            for (int i = 0; i < dataGridViewTextBoxColumn.Length; i++)
            {
                dgv.Columns.Add(dataGridViewTextBoxColumn[i]);
            }

            //GroupBox
            groupBoxObj = new GroupBox[1];
            for (int i = 0; i < groupBoxObj.Length; i++)
            {
                groupBoxObj[i] = new GroupBox();
                groupBoxObj[i].Parent = this;
            }
            groupBoxObj[0].Text = "コマンド実行時の挙動";
            groupBoxObj[0].Location = new Point(10, 220);
            groupBoxObj[0].Size = new Size(450, 200);

            //Button の作成
            buttonObj = new Button[6];
            for (int i = 0; i < buttonObj.Length; i++)
            {
                buttonObj[i] = new Button();
                buttonObj[i].Parent = this;
                buttonObj[i].Click += TabPageCommand_Click;
                buttonObj[i].MouseMove += TabPageCommand_MouseMove;
            }
            buttonObj[0].Text = "▲(&U)";
            buttonObj[0].Location = new Point(380, 10);
            buttonObj[0].Size = new Size(80, 25);
            buttonObj[1].Text = "▼(&D)";
            buttonObj[1].Location = new Point(380, 40);
            buttonObj[1].Size = new Size(80, 25);
            buttonObj[2].Text = "追加(&A)";
            buttonObj[2].Location = new Point(380, 80);
            buttonObj[2].Size = new Size(80, 25);
            buttonObj[3].Text = "削除(&D)";
            buttonObj[3].Location = new Point(380, 110);
            buttonObj[3].Size = new Size(80, 25);


            // This button is moved into the group box, so its location is relative to the box.
            // Text box 3 spans x 140 to 420 there, so the button at x 420 sits right after it.
            buttonObj[4].Text = "...";
            buttonObj[4].Location = new Point(420, 105);
            buttonObj[4].Size = new Size(20, 20);
            buttonObj[4].Parent = groupBoxObj[0];

            buttonObj[5].Text = "クリア(&C)";
            buttonObj[5].Location = new Point(290, 185);
            buttonObj[5].Size = new Size(60, 20);
            // The shortcut box starts at x 110 and is 180 wide, ending at 290, which is where this
            // clear button begins.
            buttonObj[5].Parent = this;

            //Label の作成
            labelObj = new Label[5];
            for (int i = 0; i < labelObj.Length; i++)
            {
                labelObj[i] = new Label();
            }
            labelObj[0].Text = "名前 ：";
            labelObj[0].Location = new Point(10, 160);
            labelObj[0].Size = new Size(40, 20);
            labelObj[0].Parent = this;
            labelObj[1].Text = "ショートカットキー ：";
            labelObj[1].Location = new Point(10, 190);
            labelObj[1].Size = new Size(100, 20);
            labelObj[1].Parent = this;
            labelObj[2].Text = "URL ：";
            labelObj[2].Location = new Point(30, 53);
            labelObj[2].Size = new Size(40, 20);
            labelObj[2].Parent = groupBoxObj[0];
            labelObj[3].Text = "実行ファイルのパス ：";
            labelObj[3].Location = new Point(30, 108);
            labelObj[3].Size = new Size(110, 20);
            labelObj[3].Parent = groupBoxObj[0];
            labelObj[4].Text = "コマンドライン引数 ：";
            labelObj[4].Location = new Point(30, 133);
            labelObj[4].Size = new Size(100, 20);
            labelObj[4].Parent = groupBoxObj[0];

            //raioButton の作成
            radioButtonObj = new RadioButton[3];
            for (int i = 0; i < radioButtonObj.Length; i++)
            {
                radioButtonObj[i] = new RadioButton();
                radioButtonObj[i].Parent = groupBoxObj[0];
                radioButtonObj[i].Size = new Size(200, 20);
                radioButtonObj[i].CheckedChanged += TabPageCommand_CheckedChanged;
                radioButtonObj[i].MouseMove += TabPageCommand_MouseMove;
            }
            radioButtonObj[0].Text = "Web ページを開く";
            radioButtonObj[0].Location = new Point(15, 25);
            radioButtonObj[1].Text = "プログラムを実行する";
            radioButtonObj[1].Location = new Point(15, 80);
            radioButtonObj[2].Text = "Memorictionary に送る";
            radioButtonObj[2].Location = new Point(15, 160);

            //TextBox の作成
            textBoxObj = new TextBox[5];
            // All five boxes share one TextChanged handler. That includes the read-only shortcut
            // box, whose text is changed only in code.
            for (int i = 0; i < textBoxObj.Length; i++)
            {
                textBoxObj[i] = new TextBox();
                textBoxObj[i].TextChanged += TabPageCommand_TextChanged;
                textBoxObj[i].MouseMove += TabPageCommand_MouseMove;
            }
            textBoxObj[0].Location = new Point(55, 155);
            textBoxObj[0].Size = new Size(120, 20);
            textBoxObj[0].Parent = this;
            textBoxObj[1].Location = new Point(110, 185);
            textBoxObj[1].Size = new Size(180, 20);
            textBoxObj[1].Parent = this;
            textBoxObj[1].ReadOnly = true;
            // A white background keeps the read-only box from looking greyed out like a disabled
            // one.
            textBoxObj[1].BackColor = Color.White;
            textBoxObj[2].Location = new Point(70, 50);
            textBoxObj[2].Size = new Size(340, 20);
            textBoxObj[2].Parent = groupBoxObj[0];
            textBoxObj[3].Location = new Point(140, 105);
            textBoxObj[3].Size = new Size(280, 20);
            textBoxObj[3].Parent = groupBoxObj[0];
            textBoxObj[4].Location = new Point(140, 130);
            textBoxObj[4].Size = new Size(280, 20);
            textBoxObj[4].Parent = groupBoxObj[0];

            //チェックボックスの作成
            checkBoxObj = new CheckBox[1];
            for(int i=0;i<checkBoxObj.Length;i++)
            {
                checkBoxObj[i] = new CheckBox();
                checkBoxObj[i].CheckedChanged += TabPageCommand_CheckBoxCheckedChanged;
                checkBoxObj[i].MouseMove += TabPageCommand_MouseMove;
            }
            checkBoxObj[0].Parent = this;
            checkBoxObj[0].Location = new Point(220, 155);
            checkBoxObj[0].Size = new Size(200, 20);
            checkBoxObj[0].Text = "ポップアップ内にボタンを表示する";

            //初期値を設定
            SetControlFromConfig();
        }

        /// <summary>
        /// マウスオーバー時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabPageCommand_MouseMove(object sender, MouseEventArgs e)
        {
            // One handler serves every control hooked to MouseMove. It compares sender with each
            // control and writes the matching hint into the config form's first label.
            var labelHelp = tabControlObj.ConfigFormObj.LabelObj[0];
            if (sender == dgv) labelHelp.Text = "現在設定されているコマンドの一覧が表示されています。";
            if (sender == buttonObj[0]) labelHelp.Text = "現在選択されているコマンドを一つ上に移動します。";
            if (sender == buttonObj[1]) labelHelp.Text = "現在選択されているコマンドを一つ下に移動します。";
            if (sender == buttonObj[2]) labelHelp.Text = "新しいコマンドを追加します。";
            if (sender == buttonObj[3]) labelHelp.Text = "現在選択されているコマンドを削除します。";
            if (sender == textBoxObj[0]) labelHelp.Text = "コマンドの名称を設定します。";
            if (sender == checkBoxObj[0]) labelHelp.Text = "このコマンドを呼び出せるボタンを、ポップアップ内に表示します。";
            if (sender == textBoxObj[1]) labelHelp.Text = "コマンドにショートカットキーを設定します。";
            if (sender == buttonObj[5]) labelHelp.Text = "割り当てられているショートカットキーを削除します。";
            if (sender == radioButtonObj[0]) labelHelp.Text = "OS の既定の Web ブラウザで任意の URL のページを開きます。";
            if (sender == radioButtonObj[1]) labelHelp.Text = "任意のプログラムを実行します。";
            if (sender == radioButtonObj[2]) labelHelp.Text = "読み取ったキーワードを起動中の Memorictionary に送ります。 Memorictionary 側でも受信設定をする必要があります。";
            if (sender == textBoxObj[2]) labelHelp.Text = "Web ブラウザで開く URL を設定します。 <word> は環境変数で、読み取られたキーワードに置き換えられます。";
            if (sender == textBoxObj[3]) labelHelp.Text = "実行するプログラムのフルパスを指定します。";
            if (sender == buttonObj[4]) labelHelp.Text = "実行するプログラムを選択するダイアログを表示します。";
            if (sender == textBoxObj[4]) labelHelp.Text = "プログラム実行時のコマンドライン引数を設定します。 <word> や <mouseX> などの環境変数を使うことができます。";
        }

        /// <summary>
        /// チェックボックスが変更されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabPageCommand_CheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // This fetches the command of the selected row. The check box is only enabled by
            // SetUnderControll when such a command exists.
            Command commandObj = GetCommandFromDGV();
            if(sender== checkBoxObj[0])
            {
                commandObj.ShowPopup = checkBoxObj[0].Checked;
                // Rebuilding the grid updates the "●" in the button column for this row, and the
                // popup shows or drops this command's button.
                SetDataGridView();
                tabControlObj.QuidicObj.UIObj.PopupFormObj.SetCommandButton();
            }

        }

        /// <summary>
        /// Assigns the combination to the selected row's command. The grid and the shortcut box
        /// show it only after the next SetDataGridView or SetUnderControll.
        /// </summary>
        public void SetShortCutKey(KeyCombination keyCombinationObj)
        {
            GetCommandFromDGV().KeyCombination = keyCombinationObj;
        }

        /// <summary>
        /// テキストが変更されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabPageCommand_TextChanged(object sender, EventArgs e)
        {
            // This is null when no row is selected. For example, with an empty list,
            // SetUnderControll blanks all five boxes, each blanking fires this handler, and it
            // returns here.
            var commandData = GetCommandFromDGV();
            if (commandData == null) return;
            if (sender == textBoxObj[0])
            {
                commandData.Name = textBoxObj[0].Text;
                // A changed name asks the popup form to rebuild its command buttons.
                tabControlObj.QuidicObj.UIObj.PopupFormObj.SetCommandButton();
            }
            if (sender == textBoxObj[2]) commandData.URL = textBoxObj[2].Text;
            if (sender == textBoxObj[3]) commandData.ExePath = textBoxObj[3].Text;
            if (sender == textBoxObj[4]) commandData.ExeCommand = textBoxObj[4].Text;
            // Redraws the whole grid on every keystroke. SetDataGridView detaches SelectionChanged
            // while rebuilding, so SetUnderControll does not rerun and overwrite the box being
            // typed in.
            SetDataGridView();
        }

        /// <summary>
        /// 現在選択しているオブジェクトが変更されたときに呼ばれる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Dgv_SelectionChanged(object sender, EventArgs e)
        {
            // Every selection change reloads the lower controls from the newly selected command,
            // or disables them when nothing is selected.
            SetUnderControll(GetCommandFromDGV());
        }

        /// <summary>
        /// AppConfig の内容をフォームへ反映する
        /// </summary>
        public void SetControlFromConfig()
        {
            // DataGridView の中身を削除＆再表示
            SetDataGridView();

            // SetDataGridView suppresses SelectionChanged during its rebuild, so the lower
            // controls are filled explicitly here.
            var commandObj = GetCommandFromDGV();
            SetUnderControll(commandObj);
        }

        /// <summary>
        /// DataGridView を appConfig.listCommand と同期する
        /// </summary>
        private void SetDataGridView()
        {
            AppConfig appConfig = tabControlObj.QuidicObj.ConfigFileManagerObj.AppConfigObj;

            //現在選択している行を記録
            int currentNum = -1;
            // currentNum stays -1 when nothing was selected, and the restore step below is then
            // skipped.
            if (dgv.SelectedRows.Count > 0)
            {
                currentNum = dgv.SelectedRows[0].Index;
            }

            //DataGridView の初期化
            dgv.SelectionChanged -= Dgv_SelectionChanged;
            dgv.Rows.Clear();

            //DataGridView を作る
            foreach (var commandObj in appConfig.ListCommandObj)
            {
                //チェックがついているかを文字列にする
                var strShow = "";
                // The mark is shown in the button-display column for commands with ShowPopup set,
                // and left empty otherwise.
                if (commandObj.ShowPopup) strShow = "●";

                DataGridViewRow r = new DataGridViewRow();
                r.CreateCells(dgv, new object[] { commandObj.Name, commandObj.KeyCombination.GetString(), strShow, Command.GeteCommandTypeName(commandObj.CommandType) });
                dgv.Rows.Add(r);
            }

            //行の選択を戻す（CurrentCell で選ぶ。Mono では Selected = true だと前の行も選択されたまま残る）
            if (currentNum >= 0)
            {
                // If the old index still exists it is reselected. Otherwise the last row is
                // chosen: after deleting row 2 of 3, currentNum is 2 and RowCount is 2, so row 1
                // is selected. With no rows, nothing is selected.
                if (currentNum < dgv.RowCount)
                {
                    dgv.CurrentCell = dgv.Rows[currentNum].Cells[0];
                }
                else if (dgv.RowCount > 0)
                {
                    dgv.CurrentCell = dgv.Rows[dgv.RowCount - 1].Cells[0];
                }

            }
            // The handler is reattached only after the selection is restored, so restoring it does
            // not reload the lower controls.
            dgv.SelectionChanged += Dgv_SelectionChanged;

        }


        /// <summary>
        /// データグリッドビューから Command を引っ張ってくる
        /// </summary>
        /// <returns></returns>
        private Command GetCommandFromDGV()
        {
            var appConfig = tabControlObj.QuidicObj.ConfigFileManagerObj.AppConfigObj;
            if (dgv.SelectedCells.Count > 0)
            {
                // The row index is used directly as the list index, which relies on the grid being
                // built from the list in order.
                return appConfig.ListCommandObj[dgv.SelectedCells[0].RowIndex];
            }
            return null;
        }

        /// <summary>
        /// 下部のコントロールに commandData の内容を反映する
        /// </summary>
        /// <param name="commandObj"></param>
        private void SetUnderControll(Command commandObj)
        {
            if (commandObj != null)
            {
                textBoxObj[0].Enabled = true;
                // Setting Text fires TabPageCommand_TextChanged when the value differs. That
                // handler writes the same value back and redraws the grid.
                textBoxObj[0].Text = commandObj.Name;
                textBoxObj[1].Enabled = true;
                textBoxObj[1].Text = commandObj.KeyCombination.GetString();
                checkBoxObj[0].Enabled = true;
                // A change in Checked fires TabPageCommand_CheckBoxCheckedChanged, which stores
                // the same value and rebuilds the grid and popup buttons.
                checkBoxObj[0].Checked = commandObj.ShowPopup;
                // Checking a radio button fires TabPageCommand_CheckedChanged, which enables the
                // matching boxes and writes the same type back. A button that is already checked
                // fires nothing, so it is unchecked first.
                radioButtonObj[(int)commandObj.CommandType].Checked = false;
                switch (commandObj.CommandType)
                {
                    case Command.eCommandType.OpenWeb:
                        radioButtonObj[0].Checked = true;
                        break;
                    case Command.eCommandType.RunExe:
                        radioButtonObj[1].Checked = true;
                        break;
                    case Command.eCommandType.SendMemorictionary:
                        radioButtonObj[2].Checked = true;
                        break;
                }
                // These are filled after the radio buttons, whose handler only switches which
                // boxes are enabled and leaves their text untouched.
                textBoxObj[2].Text = commandObj.URL;
                textBoxObj[3].Text = commandObj.ExePath;
                textBoxObj[4].Text = commandObj.ExeCommand;
            }
            else
            {
                // With no command, all five boxes are disabled and emptied and the check box is
                // disabled. The radio buttons and the browse button keep their current state.
                for (int i = 0; i < textBoxObj.Length; i++)
                {
                    textBoxObj[i].Enabled = false;
                    textBoxObj[i].Text = "";
                }

                checkBoxObj[0].Enabled = false;
            }
        }

        /// <summary>
        /// ラジオボタンの状態が変更された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabPageCommand_CheckedChanged(object sender, EventArgs e)
        {
            // The enable/disable switching below runs even with no selected command; only the
            // write to the command needs one.
            var commandData = GetCommandFromDGV();

            //周辺のテキストボックスの編集可否を切り替える
            if (sender == radioButtonObj[0])
            {
                // Opening a web page uses only the URL box, so the path box, arguments box and
                // browse button are disabled.
                textBoxObj[2].Enabled = true;
                textBoxObj[3].Enabled = false;
                textBoxObj[4].Enabled = false;
                buttonObj[4].Enabled = false;
                if (commandData != null)
                {
                    commandData.CommandType = Command.eCommandType.OpenWeb;
                    // Redraws so the action column shows the new type's name.
                    SetDataGridView();
                }
            }
            else if (sender == radioButtonObj[1])
            {
                // Running a program uses the path and arguments boxes and the browse button, but
                // not the URL box.
                textBoxObj[2].Enabled = false;
                textBoxObj[3].Enabled = true;
                textBoxObj[4].Enabled = true;
                buttonObj[4].Enabled = true;
                if (commandData != null)
                {
                    commandData.CommandType = Command.eCommandType.RunExe;
                    SetDataGridView();
                }
            }
            else if (sender == radioButtonObj[2])
            {
                // Sending to Memorictionary uses none of the boxes in the group, so all of them
                // and the browse button are disabled.
                textBoxObj[2].Enabled = false;
                textBoxObj[3].Enabled = false;
                textBoxObj[4].Enabled = false;
                buttonObj[4].Enabled = false;
                if (commandData != null)
                {
                    commandData.CommandType = Command.eCommandType.SendMemorictionary;
                    SetDataGridView();
                }
            }



        }

        /// <summary>
        /// ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabPageCommand_Click(object sender, EventArgs e)
        {
            // Each branch checks which button raised the click; only the matching branch does
            // anything.
            var appConfig = tabControlObj.QuidicObj.ConfigFileManagerObj.AppConfigObj;
            if (sender == buttonObj[0])
            {
                if (dgv.SelectedCells.Count > 0)
                {
                    int currentNumber = dgv.SelectedCells[0].RowIndex;
                    // Row 0 cannot move up.
                    if (currentNumber > 0)
                    {
                        //つくりは余計だけど、可読性のため設定
                        //とりあえず代入して、入れ替える
                        var tmp = appConfig.ListCommandObj[currentNumber];
                        // Swaps entries N and N-1 in the list, then moves the current cell to N-1
                        // before the rebuild. SetDataGridView then restores the selection there,
                        // so the moved command stays selected. For example, moving row 2 up swaps
                        // entries 2 and 1 and leaves row 1 selected.
                        appConfig.ListCommandObj[currentNumber] = appConfig.ListCommandObj[currentNumber - 1];
                        appConfig.ListCommandObj[currentNumber - 1] = tmp;
                        dgv.CurrentCell = dgv.Rows[currentNumber - 1].Cells[0];

                        SetControlFromConfig();
                        // Button order in the popup follows list order, so it is rebuilt after the
                        // swap.
                        tabControlObj.QuidicObj.UIObj.PopupFormObj.SetCommandButton();
                    }
                }
            }

            if (sender == buttonObj[1])
            {
                if (dgv.SelectedCells.Count > 0)
                {
                    int currentNumber = dgv.SelectedCells[0].RowIndex;
                    // The last row, at Rows.Count - 1, cannot move down.
                    if (currentNumber < dgv.Rows.Count - 1)
                    {
                        //つくりは余計だけど、可読性のため設定
                        //とりあえず代入して、入れ替える
                        var tmp = appConfig.ListCommandObj[currentNumber];
                        // This mirrors the up branch with N+1, keeping the moved command selected
                        // at its new position.
                        appConfig.ListCommandObj[currentNumber] = appConfig.ListCommandObj[currentNumber + 1];
                        appConfig.ListCommandObj[currentNumber + 1] = tmp;
                        dgv.CurrentCell = dgv.Rows[currentNumber + 1].Cells[0];

                        SetControlFromConfig();
                        tabControlObj.QuidicObj.UIObj.PopupFormObj.SetCommandButton();
                    }
                }
            }

            if (sender == buttonObj[2])
            {
                //追加
                appConfig.ListCommandObj.Add(new Command(tabControlObj.QuidicObj));

                //中身を更新
                SetControlFromConfig();

                //末尾を選択する
                dgv.CurrentCell = dgv.Rows[dgv.Rows.Count - 1].Cells[0];

                tabControlObj.QuidicObj.UIObj.PopupFormObj.SetCommandButton();

            }
            if (sender == buttonObj[3])
            {
                //削除
                if (dgv.SelectedCells.Count > 0)
                {
                    // Removes the selected command. The rebuild below then selects the same index,
                    // or the new last row if the removed one was last. With nothing selected, only
                    // the refresh happens.
                    appConfig.ListCommandObj.RemoveAt(dgv.SelectedCells[0].RowIndex);
                }

                //中身を更新
                SetControlFromConfig();

                tabControlObj.QuidicObj.UIObj.PopupFormObj.SetCommandButton();
            }

            if (sender == buttonObj[4])
            {
                //exeファイル選択ダイアログ
                OpenFileDialog ofd = new OpenFileDialog();
                // FilterIndex is 1-based, so the dialog opens with the .exe filter active.
                ofd.Filter = "実行ファイル(*.exe)|*.exe|すべてのファイル(*.*)|*.*";
                ofd.FilterIndex = 1;
                ofd.Title = "実行ファイルの選択";
                ofd.RestoreDirectory = true;
                ofd.CheckFileExists = true;
                ofd.CheckPathExists = true;

                //ダイアログを表示する
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // Writing the box fires TabPageCommand_TextChanged, which stores the path as
                    // ExePath and redraws the grid.
                    textBoxObj[3].Text = ofd.FileName;
                }
                ofd.Dispose();
            }

            // This requires a selected row, because the key list is looked up by the selected
            // row's index.
            if (sender == buttonObj[5] && dgv.SelectedCells.Count > 0)
            {
                //リストを一括クリア
                appConfig.ListCommandObj[dgv.SelectedCells[0].RowIndex].KeyCombination.listKey.Clear();
                // Setting the box text fires TabPageCommand_TextChanged, which redraws the grid so
                // its shortcut column also shows the cleared combination.
                textBoxObj[1].Text = appConfig.ListCommandObj[dgv.SelectedCells[0].RowIndex].KeyCombination.GetString();
            }

        }

    }
}

/*
 * Works on the settings window of the shared running program, mostly by setting its controls
 * directly on the UI thread. Private control arrays are reached by reflection and indexed by
 * position. Protected handlers are invoked to stand in for mouse and key events, and real key
 * presses are sent through xdotool only where focus matters. Each case checks that an edit reaches
 * AppConfig, the command grid and the popup buttons together, and puts back what it changed so
 * that later tests in the "program" collection see the starting state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Quidic.Tests
{
    [Collection("program")]
    public class SettingsTests
    {
        private readonly ProgramFixture program;

        public SettingsTests(ProgramFixture program)
        {
            this.program = program;
        }

        private TabPage Page(int index)
        {
            // Tab index 0 is commands, 1 string processing, 2 recognition and 3 the version page,
            // matching the tab order checked in ProgramTests.
            return program.ConfigFormObj.TabControlObj.TabPages[index];
        }

        [Fact]
        public void CommandsTabEditsTheCommandList()
        {
            program.Run(() =>
            {
                var page = program.ConfigFormObj.TabPageCommandObj;
                var buttons = Helper.Field<Button[]>(page, "buttonObj");
                var radios = Helper.Field<RadioButton[]>(page, "radioButtonObj");
                var list = program.AppConfigObj.ListCommandObj;
                var popup = program.QuidicObj.UIObj.PopupFormObj;
                // The count before adding is also the index the new row will get.
                int last = list.Count;

                // Button 2 adds a command. It becomes the selected row and starts as an OpenWeb
                // command.
                buttons[2].PerformClick();
                Assert.Equal(last + 1, list.Count);
                Assert.Equal(last, page.DGV.SelectedRows[0].Index);
                Assert.Equal(Command.eCommandType.OpenWeb, list[last].CommandType);

                page.TextBoxObj[0].Text = "echo";
                radios[1].Checked = true;
                page.TextBoxObj[3].Text = "/bin/echo";
                page.TextBoxObj[4].Text = "<word>";
                Helper.Field<CheckBox[]>(page, "checkBoxObj")[0].Checked = true;
                var command = list[last];
                // Grid columns are name, shortcut (empty), the checkbox's mark, and the type's
                // label.
                Assert.Equal(new object[] { "echo", "", "●", "プログラムを実行する" }, page.DGV.Rows[last].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
                Assert.Equal(Command.eCommandType.RunExe, command.CommandType);
                Assert.Equal("/bin/echo", command.ExePath);
                Assert.Equal("<word>", command.ExeCommand);
                // Choosing the program type enables the program-path box and disables box 2, which
                // was enabled for the web type at start.
                Assert.True(page.TextBoxObj[3].Enabled);
                Assert.False(page.TextBoxObj[2].Enabled);
                Assert.Equal("echo", popup.ButtonObj.Last().Text);

                // Button 0 moves the selected command up one place, taking the selection and its
                // popup button with it. Button 1 moves it back down.
                buttons[0].PerformClick();
                Assert.Same(command, list[last - 1]);
                Assert.Equal(last - 1, page.DGV.SelectedRows[0].Index);
                Assert.Equal("echo", popup.ButtonObj[popup.ButtonObj.Length - 2].Text);
                buttons[1].PerformClick();
                Assert.Same(command, list[last]);

                page.SetShortCutKey(new KeyCombination(new List<Keys> { Keys.LControlKey, Keys.Q }));
                // Button 5 clears the shortcut set just before, in both the command and the box.
                buttons[5].PerformClick();
                Assert.Empty(command.KeyCombination.listKey);
                Assert.Equal("", page.TextBoxObj[1].Text);

                // Button 3 deletes the command. The selection falls to the row above, and the
                // popup loses its button.
                buttons[3].PerformClick();
                Assert.Equal(last, list.Count);
                Assert.Equal(last - 1, page.DGV.SelectedRows[0].Index);
                Assert.DoesNotContain("echo", popup.ButtonObj.Select(b => b.Text));
                page.DGV.CurrentCell = page.DGV.Rows[0].Cells[0];

                // With no row selected the boxes are disabled; a row of the type still checked enables them again.
                page.DGV.ClearSelection();
                Assert.False(page.TextBoxObj[2].Enabled);
                page.DGV.Rows[0].Selected = true;
                Assert.True(page.TextBoxObj[2].Enabled);
            });
        }

        [Fact]
        public void ShortcutBoxRecordsTheKeysPressed()
        {
            var page = program.ConfigFormObj.TabPageCommandObj;
            var google = program.AppConfigObj.ListCommandObj[1];
            program.Run(() =>
            {
                // Row 1 is the second default command, Google (see ProgramTests).
                page.DGV.CurrentCell = page.DGV.Rows[1].Cells[0];
                // The form is activated and the box focused so that the real key presses sent next
                // reach it.
                program.ConfigFormObj.Activate();
                page.TextBoxObj[1].Focus();
            });
            try
            {
                Assert.True(Helper.WaitFor(() => program.Run(() => page.TextBoxObj[1].Focused)));
                Helper.PressKeys("ctrl", "q");
                // WaitFor keeps polling while the box is empty, then returns its text.
                Assert.Equal("LControlKey + Q", Helper.WaitFor(() => program.Run(() => page.TextBoxObj[1].Text == "" ? null : page.TextBoxObj[1].Text)));
                Assert.Equal("LControlKey + Q", google.KeyCombination.GetString());
                Assert.Equal("LControlKey + Q", program.Run(() => page.DGV.Rows[1].Cells[1].Value));
                // The Ctrl+Q press was taken as a shortcut to record, not acted on as a command.
                Assert.False(program.Run(() => program.QuidicObj.UIObj.PopupFormObj.Visible));

                // With the pointer on the box, as after a click, Alt+R reaches the form too: it is recorded, and no access key deletes the command.
                int count = program.AppConfigObj.ListCommandObj.Count;
                // The pointer point is 5 pixels inside the box, in screen coordinates.
                var box = program.Run(() => page.TextBoxObj[1].PointToScreen(new System.Drawing.Point(5, 5)));
                Helper.Xdotool($"mousemove {box.X} {box.Y}");
                Helper.PressKeys("alt", "r");
                Assert.True(Helper.WaitFor(() => program.Run(() => page.TextBoxObj[1].Text == "LMenu + R")));
                // An unchanged count shows that Alt+R did not trigger the delete button.
                Assert.Equal(count, program.AppConfigObj.ListCommandObj.Count);
                Assert.Equal("LMenu + R", google.KeyCombination.GetString());
                Assert.Equal("LMenu + R", program.Run(() => page.DGV.Rows[1].Cells[1].Value));
            }
            finally
            {
                program.Run(() =>
                {
                    // Button 5 clears Google's shortcut, and the grid gets focus back on row 0, so
                    // later tests see no recorded keys.
                    Helper.Field<Button[]>(page, "buttonObj")[5].PerformClick();
                    page.DGV.Focus();
                    page.DGV.CurrentCell = page.DGV.Rows[0].Cells[0];
                });
            }
        }

        [Fact]
        public void TextRulesTabShowsEachRuleInThePreview()
        {
            program.Run(() =>
            {
                var checks = Helper.Field<CheckBox[]>(Page(1), "checkBoxObj");
                var preview = Helper.Field<Label[]>(Page(1), "labelObj")[3];
                // The checkbox states are saved before clearing, so the shared config can be put
                // back at the end.
                var saved = checks.Select(c => c.Checked).ToArray();
                foreach (var check in checks)
                {
                    check.Checked = false;
                }
                Assert.Equal(TabPageString.sampleStr, preview.Text);
                var expected = new[] { "\"special!?\" is.", "\"special!?\" is", "special!? is", "special is", "special" };
                // The rules add up: turning on checks 0 to 4 in turn strips the sample further
                // each time, ending with the single center word.
                for (int i = 0; i < checks.Length; i++)
                {
                    checks[i].Checked = true;
                    Assert.Equal(expected[i], preview.Text);
                }
                // The last checkbox is the one tied to AppConfig.TexOnlyCenter.
                Assert.True(program.AppConfigObj.TexOnlyCenter);
                for (int i = 0; i < checks.Length; i++)
                {
                    // Restoring the checkboxes also restores TexOnlyCenter through the same
                    // binding.
                    checks[i].Checked = saved[i];
                }
            });
        }

        [Fact]
        public void OnlyCenterRuleKeepsTheMiddleWord()
        {
            program.Run(() =>
            {
                var config = program.AppConfigObj;
                config.TexOnlyCenter = true;
                try
                {
                    // With three words the middle one is kept. A trailing space still leaves the
                    // single word intact.
                    Assert.Equal("two", program.QuidicObj.AnalyzerObj.TextProcess("one two three"));
                    Assert.Equal("word", program.QuidicObj.AnalyzerObj.TextProcess("word "));
                }
                finally
                {
                    config.TexOnlyCenter = false;
                }
            });
        }

        [Fact]
        public void RecognitionSizeTabResizesTheAnalyzer()
        {
            program.Run(() =>
            {
                var radios = Helper.Field<RadioButton[]>(Page(2), "radioButtonObj");
                // Radio 0 (small) gives a 200×50 capture and radio 1 gives 400×100. Ending on
                // radio 1 leaves the normal size that the program starts with.
                radios[0].Checked = true;
                Assert.Equal(AppConfig.eRecognizeSize.small, program.AppConfigObj.RecognizeSize);
                Assert.Equal(new[] { 200, 50 }, new[] { program.QuidicObj.AnalyzerObj.Width, program.QuidicObj.AnalyzerObj.Height });
                radios[1].Checked = true;
                Assert.Equal(new[] { 400, 100 }, new[] { program.QuidicObj.AnalyzerObj.Width, program.QuidicObj.AnalyzerObj.Height });
            });
        }

        [Fact]
        public void VersionTabShowsTheVersionAndHidesTheDebugButton()
        {
            program.Run(() =>
            {
                Assert.Equal("ver. 0.02", Helper.Field<Label[]>(Page(3), "labelObj")[1].Text);
                // Button 1 is the debug button; it is hidden in this build.
                Assert.False(Helper.Field<Button[]>(Page(3), "buttonObj")[1].Visible);
            });
        }

        [Fact]
        public void HoverWritesHelpForEachPage()
        {
            // OnMouseMove is protected, so it is invoked by reflection to raise each control's
            // MouseMove handlers without moving the real pointer.
            var onMouseMove = typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
            var controls = new Control[]
            {
                program.ConfigFormObj.TabPageCommandObj.DGV,
                Helper.Field<CheckBox[]>(Page(1), "checkBoxObj")[4],
                Helper.Field<RadioButton[]>(Page(2), "radioButtonObj")[2],
                Helper.Field<Button[]>(Page(3), "buttonObj")[0],
            };
            var expected = new[] { "コマンドの一覧", "中心部分の単語", "高解像度", "公式 Web" };
            program.Run(() =>
            {
                for (int i = 0; i < controls.Length; i++)
                {
                    onMouseMove.Invoke(controls[i], new object[] { new MouseEventArgs(MouseButtons.None, 0, 1, 1, 0) });
                    // The help label at the bottom of the form must take on a text that contains
                    // each page's expected fragment.
                    Assert.Contains(expected[i], program.ConfigFormObj.LabelObj[0].Text);
                }
            });
        }

        [Fact]
        public void TextBoxSelectsAllWithControlA()
        {
            // Controls are made on the program's own thread, as Mono keeps one UI thread.
            program.Run(() =>
            {
                var box = new dorvevia.TextBox { Text = "some word" };
                var onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                // A plain A key leaves nothing selected.
                onKeyDown.Invoke(box, new object[] { new KeyEventArgs(Keys.A) });
                Assert.Equal(0, box.SelectionLength);
                onKeyDown.Invoke(box, new object[] { new KeyEventArgs(Keys.Control | Keys.A) });
                // Control+A selects the whole text, 9 characters for "some word".
                Assert.Equal(box.Text.Length, box.SelectionLength);
            });
        }
    }
}

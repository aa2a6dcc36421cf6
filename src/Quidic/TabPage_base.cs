/*
 * Base settings page: its constructor adds the page to the given tab control under the given
 * heading and keeps the control for subclasses.
 */
using System.Windows.Forms;

namespace Quidic
{
    /// <summary>
    /// 設定画面のタブページの基底クラス
    /// </summary>
    class TabPage_base : TabPage
    {
        protected TabControl tabControlObj;

        /// <param name="text">タブの見出し</param>
        /// <param name="tabControl">親の TabControl</param>
        public TabPage_base(string text, TabControl tabControl) : base(text)
        {
            tabControlObj = tabControl;
            tabControl.TabPages.Add(this);
        }
    }
}

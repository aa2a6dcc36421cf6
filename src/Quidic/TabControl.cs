/*
 * Settings tab control that carries the Quidic object and the settings form, so that pages given
 * this control can reach both.
 */
namespace Quidic
{
    /// <summary>
    /// 設定画面のタブコントロール。各タブページはここから Quidic と設定フォームを参照する
    /// </summary>
    class TabControl : System.Windows.Forms.TabControl
    {
        private Quidic quidicObj;
        private ConfigForm configFormObj;

        public Quidic QuidicObj { get { return quidicObj; } set { quidicObj = value; } }
        public ConfigForm ConfigFormObj { get { return configFormObj; } set { configFormObj = value; } }

        public TabControl(Quidic quidicObj, ConfigForm configFormObj)
        {
            this.quidicObj = quidicObj;
            this.configFormObj = configFormObj;
        }
    }
}

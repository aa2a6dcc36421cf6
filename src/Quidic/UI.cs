/*
 * Creates and holds the application's windows: the settings form, the analyzer form in debug mode,
 * the popup and the marker. The constructor registers itself on the Quidic object first and then
 * builds the forms. It shows the settings form only when the app config asks for it, and sets up
 * the popup's command buttons last.
 */
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using Patagames.Ocr;

namespace Quidic
{
    class UI
    {
        private Quidic          quidicObj;
        private ConfigForm      configFormObj;
        private AnalyzeForm     analyzerFormObj;
        private PopupForm       popupFormObj;
        private MarkerForm      markerFormObj;

        public ConfigForm ConfigFormObj
        {
            get{ return configFormObj; }
            set{ configFormObj = value; }
        }

        public AnalyzeForm AnalyzerFormObj
        {
            get { return analyzerFormObj; }
            set { analyzerFormObj = value; }
        }

        public PopupForm PopupFormObj
        {
            get{ return popupFormObj; }
            set{ popupFormObj = value; }
        }

        public MarkerForm MarkerFormObj
        {
            get { return markerFormObj; }
            set { markerFormObj = value; }
        }

        public UI(Quidic quidicObj)
        {
            this.quidicObj = quidicObj;
            // The pages reach the popup through UIObj while the settings window is first shown below.
            quidicObj.UIObj = this;

            configFormObj   = new ConfigForm(quidicObj);

            // Outside debug mode analyzerFormObj stays null, so callers of AnalyzerFormObj rely on
            // the same Debug flag, as the version tab's hidden button does.
            if(quidicObj.Debug){
                analyzerFormObj = new AnalyzeForm();
                analyzerFormObj.Show();
            }
            
            popupFormObj    = new PopupForm(quidicObj);
            markerFormObj   = new MarkerForm(quidicObj);

            if(quidicObj.ConfigFileManagerObj.AppConfigObj.ConfigFormShow){
                configFormObj.Show();
            }
            // This runs after every form exists and after the settings form may already have been
            // shown.
            popupFormObj.SetCommandButton();
        }

    }
}

using PRISATROBase;
using ScintillaNET;
using System.Windows.Forms;

namespace ExtLua
{
    /// <summary>
    /// Editor of one global script: the source of a LuaSrcrip node, whose Descript holds it as
    /// Base64 of the compressed text.
    /// </summary>
    public class CUiLua : CBaseUI
    {
        private CCfgBase mcfgScript = null;
        private Scintilla mscEditor = new Scintilla();
        private TextBox mtbResult = new TextBox();

        public CUiLua(CCfgBase cfg)
        {
            mcfgScript = cfg;
            mscEditor.Dock = DockStyle.Fill;
            mscEditor.Text = CConvent.fnDecompress(CConvent.fnFromBase64(cfg.Descript));
            mtbResult.Dock = DockStyle.Bottom;
            mtbResult.Multiline = true;
            mtbResult.ReadOnly = true;
            mtbResult.Height = 60;
            ToolStrip tsTool = new ToolStrip();
            tsTool.Items.Add("保存", null, (s, e) => fnSave());
            tsTool.Items.Add("检查", null, (s, e) => fnCheck());
            Controls.Add(mscEditor);
            Controls.Add(mtbResult);
            Controls.Add(tsTool);
        }

        public void fnSave()
        {
            mcfgScript.Descript = CConvent.fnToBase64(CConvent.fnCompress(mscEditor.Text));
        }

        /// <summary>
        /// Loads the source into a new interpreter and shows the error, or that the check passed.
        /// </summary>
        public string fnCheck()
        {
            CExcuteLUA lua = new CExcuteLUA();
            string sError = lua.fnCheckScript(mscEditor.Text);
            lua.fnRelease();
            mtbResult.Text = (sError == "") ? "检查通过" : sError;
            return sError;
        }
    }
}

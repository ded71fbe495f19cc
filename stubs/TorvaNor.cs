// Stand-in for the host maker's tree-list control (TorvaNor): a grid with one row a node of a
// CCfgBase tree, its value and description, and the node's right-click menu.
using PRISATROBase;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TorvaNor
{
    public interface ITreeListCellClick
    {
        void fnTreeListCellClick(CDataGridCell cell, DataGridViewCellMouseEventArgs e);
    }

    /// <summary>
    /// A cell of one node; mpParent is the cell of the parent node.
    /// </summary>
    public class CDataGridCell : DataGridViewTextBoxCell
    {
        public CCfgBase mpCurCfg = null;
        public CDataGridCell mpParent = null;
    }

    public class CTreeList : DataGridView, IBase
    {
        private CCfgBase mcfgRoot = null;
        private CCfgBase mcfgCopy = null;
        private ITreeListCellClick mCellClick = null;
        private HashSet<CCfgBase> mlCollapsed = new HashSet<CCfgBase>();
        public IBase miParent { get; set; }

        public CTreeList()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            Columns.Add("Value", "名称");
            Columns.Add("Descript", "描述");
            Columns[1].ReadOnly = true;
            CellMouseClick += fnOnCellMouseClick;
            CellBeginEdit += (s, e) => e.Cancel = fnGetCell(e.RowIndex, 0).mpCurCfg.mEditType != ELEditType.Editor_Name;
            CellEndEdit += (s, e) => fnGetCell(e.RowIndex, 0).mpCurCfg.Value = (string)Rows[e.RowIndex].Cells[0].Value ?? "";
        }

        public object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            return null;
        }
        public object fnUploadMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            return miParent?.fnUploadMessage(strMsg, obj1, obj2, ob3);
        }
        public void fnSetCellClicked(ITreeListCellClick click)
        {
            mCellClick = click;
        }
        public void fnSetCfg(CCfgBase cfg)
        {
            mcfgRoot = cfg;
            fnRefresh();
        }
        public void fnResizeHeader()
        {
            Columns[0].Width = ClientSize.Width / 2;
            Columns[1].Width = ClientSize.Width - Columns[0].Width;
        }

        private CDataGridCell fnGetCell(int iRow, int iCol)
        {
            return (CDataGridCell)Rows[iRow].Cells[iCol];
        }
        private void fnRefresh()
        {
            Rows.Clear();
            if (mcfgRoot != null)
            {
                fnAddRow(mcfgRoot, null, 0);
            }
        }
        private void fnAddRow(CCfgBase cfg, CDataGridCell parent, int iDepth)
        {
            DataGridViewRow row = new DataGridViewRow();
            CDataGridCell cell = new CDataGridCell { mpCurCfg = cfg, mpParent = parent, Value = cfg.Value == "" ? cfg.Name : cfg.Value };
            cell.Style.Padding = new Padding(iDepth * 12, 0, 0, 0);
            row.Cells.Add(cell);
            row.Cells.Add(new CDataGridCell { mpCurCfg = cfg, mpParent = parent, Value = cfg.Descript });
            Rows.Add(row);
            if (!mlCollapsed.Contains(cfg))
            {
                foreach (CCfgBase sub in cfg.SubNodes)
                {
                    fnAddRow(sub, cell, iDepth + 1);
                }
            }
        }

        private void fnOnCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }
            CDataGridCell cell = fnGetCell(e.RowIndex, e.ColumnIndex);
            if (e.Button == MouseButtons.Right)
            {
                ContextMenuStrip menu = new ContextMenuStrip();
                foreach (string sItem in cell.mpCurCfg.RClickMenu)
                {
                    menu.Items.Add(sItem, null, (s, a) => fnMenuClick(cell, sItem));
                }
                menu.Show(Cursor.Position);
            }
            else if (mCellClick != null)
            {
                mCellClick.fnTreeListCellClick(cell, e);
            }
        }

        /// <summary>
        /// Carries out one item of a node's right-click menu.
        /// </summary>
        public void fnMenuClick(CDataGridCell cell, string sItem)
        {
            CCfgBase cfg = cell.mpCurCfg;
            CCfgBase parent = cell.mpParent?.mpCurCfg;
            if (sItem.StartsWith("新建"))
            {
                fnAddCopy(cfg, fnUploadMessage("RClickNew", cfg) as CCfgBase);
            }
            else if (sItem.StartsWith("删除"))
            {
                parent?.SubNodes.Remove(cfg);
            }
            else if (sItem.StartsWith("展开"))
            {
                mlCollapsed.Remove(cfg);
            }
            else if (sItem.StartsWith("收缩"))
            {
                mlCollapsed.Add(cfg);
            }
            else if (sItem.StartsWith("拷贝"))
            {
                mcfgCopy = new CCfgBase(cfg);
            }
            else if (sItem.StartsWith("插入"))
            {
                if (mcfgCopy != null && parent != null)
                {
                    parent.SubNodes.Insert(parent.SubNodes.IndexOf(cfg) + 1, new CCfgBase(mcfgCopy));
                }
            }
            else
            {
                fnAddCopy(cfg, fnUploadMessage("RClickNewItems", cfg, sItem) as CCfgBase);
            }
            fnRefresh();
        }
        private void fnAddCopy(CCfgBase cfg, CCfgBase template)
        {
            if (template != null)
            {
                cfg.fnAddNode(new CCfgBase(template));
            }
        }
    }
}

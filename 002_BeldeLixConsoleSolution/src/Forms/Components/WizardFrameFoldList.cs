using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using BeldeLix.Console.Resources;

namespace BeldeLix.Console.Solution.Forms.Components
{
    /// <summary>
    /// The folders of a solution, from its FOLDERS.xml, in a list.
    /// </summary>
    public class WizardFrameFoldList : WizardFrameBase
    {
        private ListView lvFolders;
        private ImageList imgFolders;
        private XmlDocument _xmlFolders;

        /// <summary>
        /// Empty list; SetConfig gives it its config.
        /// </summary>
        public WizardFrameFoldList()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lvFolders = new System.Windows.Forms.ListView();
            this.imgFolders = new System.Windows.Forms.ImageList();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // panel1
            //
            this.panel1.Controls.Add(this.lvFolders);
            //
            // lvFolders
            //
            for (int i = 0; i < 7; i++)
            {
                this.lvFolders.Columns.Add(string.Empty, 100);
            }
            this.lvFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvFolders.FullRowSelect = true;
            this.lvFolders.HideSelection = false;
            this.lvFolders.MultiSelect = false;
            this.lvFolders.Name = "lvFolders";
            this.lvFolders.SmallImageList = this.imgFolders;
            this.lvFolders.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvFolders.TabIndex = 0;
            this.lvFolders.View = System.Windows.Forms.View.Details;
            //
            // WizardFrameFoldList
            //
            this.Name = "WizardFrameFoldList";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Shows the folders of pxmlFolders (null when it could not be read): image 0 for a folder, 1 for a folder with an origin.
        /// </summary>
        public void LoadFolderList(XmlDocument pxmlFolders)
        {
            _xmlFolders = pxmlFolders;
            if (imgFolders.Images.Count == 0)
            {
                imgFolders.Images.Add((Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "folder16.ico", _cfgConfig));
                imgFolders.Images.Add((Icon)ResourceHelper.GetResource(ResourceTypes.ICON, "folderorigin16.ico", _cfgConfig));
            }
            lvFolders.BeginUpdate();
            lvFolders.Items.Clear();
            _solutionCtrl.LoadFoldersListInListView(pxmlFolders, lvFolders, _cfgConfig);
            lvFolders.EndUpdate();
        }

        /// <summary>
        /// Name of the selected folder, upper-cased when pbUpperCase; null when no folder is selected.
        /// </summary>
        public string GetSelectedFolder(bool pbUpperCase)
        {
            if (lvFolders.SelectedItems.Count == 0 || lvFolders.SelectedItems[0].SubItems.Count < 2)
            {
                return null;
            }
            string strFolder = lvFolders.SelectedItems[0].Text;
            return pbUpperCase ? strFolder.ToUpper() : strFolder;
        }

        /// <summary>
        /// History folder of the selected folder (the folder whose origin it is); null when it has none.
        /// </summary>
        public string SelectedFolderHisto
        {
            get
            {
                string strFolder = GetSelectedFolder(false);
                if (strFolder == null || _xmlFolders == null)
                {
                    return null;
                }
                XmlNode nodeHisto = _xmlFolders.SelectSingleNode("/INFOFOLDERS/ACTUAL/FOLDER[ORIGINE='" + strFolder + "']");
                return nodeHisto?.Attributes["ID"]?.InnerText;
            }
        }
    }
}

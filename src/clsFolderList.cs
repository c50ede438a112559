/*
 * Wraps a single TreeNode so that the form's FolderList can hold one entry for each folder.
 */
using System.Windows.Forms;

namespace EMLtoMSGConverter
{
    public class clsFolderList
    {
        private TreeNode treeNode;

        public TreeNode TreeNode
        {
            get
            {
                return this.treeNode;
            }
            set
            {
                this.treeNode = value;
            }
        }
    }
}

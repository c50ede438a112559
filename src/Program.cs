/*
 * Starts the converter's form on the folder named by the first command-line argument, or on the
 * current directory when there is none. CreateForm names the tree's root node with the full path
 * and each child node with its folder name only. AddFolder then walks the folders recursively,
 * depth first, so FolderList holds one entry for each folder, with every parent ahead of its
 * subfolders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace EMLtoMSGConverter
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms controls and dialogs need a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(CreateForm(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory()));
        }

        /// <summary>
        /// Builds the checked folder tree of sourceFolder, each node's FullPath its real path, and
        /// hands it to a new form with the source folder first in FolderList.
        /// </summary>
        internal static ExportOSTtoPSTData CreateForm(string sourceFolder)
        {
            TreeView treeView = new TreeView();
            treeView.PathSeparator = Path.DirectorySeparatorChar.ToString();
            List<clsFolderList> folderList = new List<clsFolderList>();
            string fullPath = Path.GetFullPath(sourceFolder);
            AddFolder(folderList, treeView.Nodes.Add(fullPath), fullPath);
            ExportOSTtoPSTData form = new ExportOSTtoPSTData();
            form.treeView = treeView;
            form.FolderList = folderList;
            return form;
        }

        private static void AddFolder(List<clsFolderList> folderList, TreeNode node, string folder)
        {
            node.Checked = true;
            clsFolderList entry = new clsFolderList();
            entry.TreeNode = node;
            folderList.Add(entry);
            // Directory.GetDirectories throws for a folder that cannot be read, and that exception
            // leaves CreateForm, so no form is built.
            foreach (string subfolder in Directory.GetDirectories(folder))
            {
                AddFolder(folderList, node.Nodes.Add(Path.GetFileName(subfolder)), subfolder);
            }
        }
    }
}

using System.Collections.ObjectModel;

namespace File_System_Explorer.ViewModels
{
    /// <summary>
    /// A node of a tree view: an artifact or a helper item, with the nodes of its children.
    /// </summary>
    public class TreeNode
    {
        private readonly ObservableCollection<TreeNode> _children = new ObservableCollection<TreeNode>();

        public TreeNode(string name, object item, bool isExpanded)
        {
            Name = name;
            Item = item;
            IsExpanded = isExpanded;
        }

        public string Name { get; private set; }

        public object Item { get; private set; }

        public bool IsExpanded { get; set; }

        public ObservableCollection<TreeNode> Children
        {
            get { return _children; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using File_System_Explorer.Core;
using File_System_Explorer.Dialogs;
using File_System_Explorer.Models;

namespace File_System_Explorer.ViewModels
{
    /// <summary>
    /// The artifact tree and the helper panel's tree, built from the exploration as the engine
    /// fills it, and the choice of a data provider.
    /// </summary>
    public class EngineViewModel : ViewModelBase
    {
        private readonly Exploration _exploration;
        private readonly TreeSelection _treeSelection = new TreeSelection();
        private readonly ObservableCollection<TreeNode> _artifactTree = new ObservableCollection<TreeNode>();
        private readonly ObservableCollection<TreeNode> _helperTree = new ObservableCollection<TreeNode>();
        private readonly Dictionary<object, TreeNode> _artifactNodes = new Dictionary<object, TreeNode>();
        private readonly Dictionary<object, TreeNode> _helperNodes = new Dictionary<object, TreeNode>();

        public EngineViewModel(Exploration exploration)
        {
            _exploration = exploration;
            _exploration.Artifacts.CollectionChanged += (sender, e) =>
                Follow(e, _artifactTree, _artifactNodes, item => ((IArtifact)item).Parent,
                    item => ((IArtifact)item).Name, item => ((IArtifact)item).Expanded);
            _exploration.HelperItems.CollectionChanged += (sender, e) =>
                Follow(e, _helperTree, _helperNodes, item => ((HelperItem)item).Parent,
                    item => ((HelperItem)item).Name, item => ((HelperItem)item).Expanded);
        }

        public Engine Engine { get; set; }

        public Exploration Exploration
        {
            get { return _exploration; }
        }

        public ObservableCollection<TreeNode> ArtifactTree
        {
            get { return _artifactTree; }
        }

        public ObservableCollection<TreeNode> HelperTree
        {
            get { return _helperTree; }
        }

        public void AddArtifact(IArtifact child, IArtifact parent)
        {
            child.Parent = parent;
            _exploration.NewArtifact(child);
        }

        /// <summary>
        /// A selected artifact is enumerated the first time, and shown after that.
        /// </summary>
        public IArtifact SelectedArtifact
        {
            get { return _treeSelection.SelectedArtifact; }
            set
            {
                _treeSelection.SelectedArtifact = value;
                if (value == null)
                    return;
                if (!value.Enumerated)
                    Engine.Enumerate(value);
                else
                    Engine.Display(value);
            }
        }

        /// <summary>
        /// Asks for a data provider and hands a chosen one to the engine.
        /// </summary>
        public void ChooseDataProvider()
        {
            DataProviderDialog dialog = new DataProviderDialog(Engine.GetDataProviderList());
            dialog.ShowDialog();
            if (dialog.Canceled || dialog.SelectedProvider == null)
                return;

            Engine.ActiveDataProvider = dialog.SelectedProvider;
            Engine.DataProviderOnline = true;
            Engine.ProcessNewProvider();
        }

        /// <summary>
        /// Keeps a tree of nodes in step with a flat collection whose items name their parents.
        /// A child added before its parent waits at the top until the parent comes.
        /// </summary>
        private static void Follow(NotifyCollectionChangedEventArgs e, ObservableCollection<TreeNode> tree,
            Dictionary<object, TreeNode> nodes, Func<object, object> parentOf, Func<object, string> nameOf,
            Func<object, bool> expandedOf)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                tree.Clear();
                nodes.Clear();
                return;
            }
            if (e.NewItems == null)
                return;

            foreach (object item in e.NewItems)
            {
                TreeNode node = new TreeNode(nameOf(item), item, expandedOf(item));
                TreeNode parentNode;
                object parent = parentOf(item);
                if (parent != null && nodes.TryGetValue(parent, out parentNode))
                    parentNode.Children.Add(node);
                else
                    tree.Add(node);
                nodes[item] = node;

                foreach (TreeNode orphan in tree.Where(n => parentOf(n.Item) == item).ToList())
                {
                    tree.Remove(orphan);
                    node.Children.Add(orphan);
                }
            }
        }
    }
}

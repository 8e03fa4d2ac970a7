using System.Windows;
using System.Windows.Controls;
using File_System_Explorer.Models;
using File_System_Explorer.ViewModels;

namespace File_System_Explorer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ViewModelLocator _locator;

        public MainWindow()
        {
            InitializeComponent();
            // The cast needs DataContext already set, which InitializeComponent does from the
            // XAML, so this must follow it.
            _locator = (ViewModelLocator)DataContext;

            // the hex panel selects the characters of the highlighted bytes
            HexViewModel hex = (HexViewModel)_locator.hexViewModel;
            hex.PropertyChanged += (sender, e) =>
            {
                // Only a change of the selected item moves the text selection, so start and length
                // are read once the view model has worked them out for that item.
                if (e.PropertyName == "SelectedHelperItem")
                    hexPanel.Select(hex.HighlightTextStart, hex.HighlightTextLength);
            };
        }

        private void DataProvider_Click(object sender, RoutedEventArgs e)
        {
            ((EngineViewModel)_locator.engineViewModel).ChooseDataProvider();
        }

        private void ArtifactTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeNode node = e.NewValue as TreeNode;
            // A cleared selection or a node that is not a TreeNode leaves the selected artifact as
            // it was.
            if (node != null)
                ((EngineViewModel)_locator.engineViewModel).SelectedArtifact = (IArtifact)node.Item;
        }

        private void HelperTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Unlike the artifact tree, a cleared selection here clears the helper item and so its
            // highlight.
            TreeNode node = e.NewValue as TreeNode;
            ((HexViewModel)_locator.hexViewModel).SelectedHelperItem = (node == null) ? null : (HelperItem)node.Item;
        }

        /// <summary>
        /// Keeps the newest trace line in view as messages are appended.
        /// </summary>
        private void DebugTrace_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((TextBox)sender).ScrollToEnd();
        }
    }
}

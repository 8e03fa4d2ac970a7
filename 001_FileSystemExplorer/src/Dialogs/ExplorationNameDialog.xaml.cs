/*
 * Modal dialog that asks for an exploration name. The constructor copies the caller's list of
 * existing names, and each text change compares the typed name against that copy, showing a
 * warning label and icon on an exact match. OK asks for confirmation when that icon is visible,
 * then records the name and clears canceled. Callers read explorationName, canceled and
 * overwriteExisting after the window closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System;

namespace File_System_Explorer.Dialogs
{
    /// <summary>
    /// Interaction logic for ExplorationNameDialog.xaml
    /// </summary>
    public partial class ExplorationNameDialog : Window
    {
        /// <summary>
        /// A private copy, so later changes to the caller's list do not affect the duplicate check.
        /// </summary>
        private List<String> _existingExplorations = new List<String>();
        
        public String explorationName { get; set; }

        public ExplorationNameDialog(List<String> existingExplorations )
        {
            InitializeComponent();
            ExplorationName.Focus();

            warningLabel.Visibility = Visibility.Hidden;
            statusIcon.Visibility = Visibility.Hidden;

            overwriteExisting = false;

            // closing the window with the title bar button cancels; only OK clears this
            canceled = true;

            foreach ( var e in existingExplorations )
            {
                _existingExplorations.Add( e );
            }

        }

        // ============================

        public Boolean canceled { get; set; }

        public Boolean overwriteExisting { get; set; }

        // ============================

        private void BtnOk_Click( object sender, RoutedEventArgs e )
        {
            // The icon is visible only while the text matches an existing name, so it doubles as
            // the duplicate flag. Answering No keeps the dialog open with canceled still true.
            if ( statusIcon.Visibility == Visibility.Visible )
            {
                var result = MessageBox.Show( "Overwrite Existing Exploration", 
                    "Confirm Overwrite", 
                    MessageBoxButton.YesNo, 
                    MessageBoxImage.Exclamation );

                if ( result == MessageBoxResult.No )
                    return;

                if ( result == MessageBoxResult.Yes )
                    overwriteExisting = true;
            }

            canceled = false;
            explorationName = ExplorationName.Text;
            Close();
        }

        // ============================

        private void BtnCancel_Click( object sender, RoutedEventArgs e )
        {
            canceled = true;
            Close();
        }

        // ============================

        private void ExplorationName_TextChanged( object sender, TextChangedEventArgs e )
        {
            explorationName = ExplorationName.Text;

            warningLabel.Visibility = Visibility.Hidden;
            statusIcon.Visibility = Visibility.Hidden;

            // Matching is exact and case-sensitive: with an existing name "Disk One", typing "disk
            // one" shows no warning.
            foreach ( var v in _existingExplorations )
            {
                if ( explorationName == v )
                {
                    warningLabel.Visibility = Visibility.Visible;
                    statusIcon.Visibility = Visibility.Visible;
                    break;
                }
            }
        }
    }
}

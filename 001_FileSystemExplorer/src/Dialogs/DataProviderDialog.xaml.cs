using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace File_System_Explorer.Dialogs
{
    /// <summary>
    /// Interaction logic for DataProviderDialog.xaml
    /// </summary>
    public partial class DataProviderDialog : Window
    {
        /// <summary>
        /// Callers read this after the dialog closes. It is true until OK or a double-click on a
        /// provider, so closing the window with the title bar button cancels.
        /// </summary>
        public Boolean Canceled { get; set; }

        public String TitleText
        {
            get { return TitleTextBox.Text; }
            set { TitleTextBox.Text = value; }
        }

        public DataProviderDialog( List<string> providers )
        {
            InitializeComponent();
            Canceled = true;

            // Text will show above the path and below the title
            TitleText = "Select Your New Data Provider";

            foreach ( var provider in providers )
            {
                dataProviders.Items.Add( provider );                
            }            
        }


        /// <summary>
        /// Executes when Ok button is hit.
        /// </summary>
        private void BtnOk_Click( object sender, RoutedEventArgs e )
        {
            // OK closes the dialog even when nothing is selected, so SelectedProvider may be null.
            Canceled = false;
            Close();
        }

        //=================================

        /// <summary>
        /// Executes when cancel button is hit.
        /// </summary>
        private void BtnCancel_Click( object sender, RoutedEventArgs e )
        {
            Canceled = true;
            Close();
        }


        private void dataProviders_MouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            // A double-click on an empty area does not close the dialog, because no item is
            // selected.
            if ( dataProviders.SelectedItem != null )
            {
                Canceled = false;
                Close();
            }
        }

        public String SelectedProvider
        {
            get
            {
                if(dataProviders.SelectedItem == null )
                    return null;

                // Providers are added as strings, so ToString returns the original name.
                return dataProviders.SelectedItem.ToString();
            }
            // The setter ignores its value; the selection only changes through the list.
            set{}
        }
    }
}

/*
 * Hosts a components data grid whose data context is a new ComponentsViewModel, created only after
 * InitializeComponent has loaded the XAML. When the selected cells change, the selected row is
 * passed to the view model if it is a ComponentModel; an empty or other selection is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using Shared.Components;

namespace SharedUI.Views
{
    public partial class ComponentsView : System.Windows.Controls.UserControl
    {
        #region Properties

        public ComponentsViewModel ComponentsViewModel { get; set; }

        #endregion

        #region Constructor and Destructor

        public ComponentsView()
        {
            InitializeComponent();

            ComponentsViewModel = new();
            DataContext = ComponentsViewModel;
        }

        #endregion

        #region Event Handlers
        private void ComponentsDataGrid_SelectedCellsChanged(
            object? sender,
            SelectedCellsChangedEventArgs e)
        {
            if (ComponentsDataGrid.SelectedItem is ComponentModel selectedModel)
            {
                ComponentsViewModel.SetSelectedComponent(selectedModel);
            }
        }
        #endregion
    }
}

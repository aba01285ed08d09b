/*
 * Modal dialog that edits a copy of a component's header, rectangle and service container name;
 * callers read Result only after ShowDialog returns true.
 */
using LANROTEC.ControlLibrary;
using System.Collections.Generic;
using System.Windows;

namespace MultiLayout.MainEdit
{
    /// <summary>
    /// WdGraphConfig.xaml 的交互逻辑
    /// </summary>
    public partial class WdGraphConfig : WindowBigClose
    {
        public GraphComponentEditResult Result;
        public WdGraphConfig()
        {
            InitializeComponent();
        }

        public void Init(MeGraphComponent component, List<string> serviceNames)
        {
            // Result is a fresh copy bound as DataContext, so cancelling leaves the component
            // untouched.
            this.Result = new GraphComponentEditResult();
            Result.Header = component.Type.Header;
            Result.Rect = component.Rect;
            Result.ServiceContainerName = component.ServiceContainerName;
            this.DataContext = Result;
            this.cbServiceNames.ItemsSource = serviceNames;
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            this.DialogResult = true;
        }
    }
}

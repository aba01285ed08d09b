/*
 * Dialog for stored heat files. Init keeps the feedback service and fills the list from it. Load
 * applies the selected file and closes the dialog. Delete removes the file after confirmation and
 * refreshes the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LANROTEC.ControlLibrary;
using LANROTEC.ZALBETO.IService;

namespace LANROTEC.ZALBETO.UI.Client
{
    /// <summary>
    /// 加热量文件: 列出, 加载到预加热量, 删除
    /// </summary>
    public partial class WdLoadHeatsFile : WindowBigClose
    {
        IFeedbackHeatService feedback;

        public WdLoadHeatsFile()
        {
            InitializeComponent();
        }

        public void Init(IFeedbackHeatService feedback)
        {
            this.feedback = feedback;
            UpdateList();
        }

        void UpdateList()
        {
            // The list arrives through the callback. A result that is not a List<string> sets
            // ItemsSource to null, which shows an empty list.
            feedback.GetHeatsFileList((asyncContext, retData) => listbox_files.ItemsSource = retData as List<string>, null);
        }

        private void button_load_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection, the button does nothing.
            if (!(listbox_files.SelectedItem is string name))
                return;
            feedback.LoadHeatsFile(name);
            Window_Tip.Show("加载成功", name, TimeSpan.FromSeconds(2));
            // Closing right away means the list is not refreshed after a load.
            Close();
        }

        private void button_del_Click(object sender, RoutedEventArgs e)
        {
            if (!(listbox_files.SelectedItem is string name))
                return;
            // Deletes only after the user confirms, then asks the service for the list again.
            if (MyMessageBox.Show("删除 " + name + "?") != true)
                return;
            feedback.DelHeatsFile(name);
            UpdateList();
        }
    }
}

/*
 * Keeps named copies of the working layout folder. Each copy is a subfolder of
 * default/layout.default, and the list shows only those that contain graphcustom.json. Saving
 * copies the files of layout into a copy folder; loading copies them back into layout and restarts
 * the application; deleting removes the copy folder. All paths are relative, so they resolve
 * against the process's current directory.
 */
using LANROTEC.ControlLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace MultiLayout.MainEdit
{
    /// <summary>
    /// WdLoadFile.xaml 的交互逻辑
    /// </summary>
    public partial class WdLoadFile : WindowBigClose
    {
        /// <summary>
        /// Folder names shown in listview_profile; the save and delete handlers keep it in step
        /// with the disk.
        /// </summary>
        ObservableCollection<string> mList = new ObservableCollection<string>();

        public WdLoadFile()
        {
            InitializeComponent();
            Init();
        }

        public void Init()
        {
            listview_profile.ItemsSource = mList;

            var path = System.IO.Path.Combine("default", "layout.default");
            DirectoryInfo directory = new DirectoryInfo(path);
            // With no copy root, the list stays empty.
            if (!directory.Exists)
                return;
            var directorys = directory.GetDirectories();
            foreach (var dir in directorys)
            {
                var file = System.IO.Path.Combine(dir.FullName, "graphcustom.json");
                if(File.Exists(file))
                {
                    mList.Add(dir.Name);
                }
            }
        }
        private void button_read_Click(object sender, RoutedEventArgs e)
        {
            if (listview_profile.SelectedItem == null)
                return;
            // The copied layout takes effect only after a restart, so the user confirms before
            // anything is copied.
            var result = MyMessageBox.Show("需要重启，才能生效");
            if (result != true)
                return;

            var fileName = listview_profile.SelectedItem as string;
            var path = System.IO.Path.Combine("default", "layout.default", fileName);

            var directory = new DirectoryInfo(path);
            var files = directory.GetFiles();
            foreach (var file in files)
            {
                var sourceFileName = file.FullName;
                var destFileName = System.IO.Path.Combine("layout", file.Name);

                // Same-named files in layout are overwritten; files in layout that the copy lacks
                // are kept.
                System.IO.File.Copy(sourceFileName, destFileName, true);
            }
            // Restart launches a new instance first, then Shutdown ends this one.
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }
        private void button_del_Click(object sender, RoutedEventArgs e)
        {
            if (listview_profile.SelectedItem == null)
                return;
            var fileName = listview_profile.SelectedItem as string;

            var result = MyMessageBox.Show("将要删除 " + fileName + " ,是否确定？");
            if (result != true)
                return;
            var path = System.IO.Path.Combine("default", "layout.default", fileName);
            // The recursive delete removes the folder with everything in it.
            System.IO.Directory.Delete(path, true);

            mList.Remove(fileName);
            Window_Tip.Show("删除成功", fileName, TimeSpan.FromSeconds(2));
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            var wd = new WdSaveFile();
            if (listview_profile.SelectedItem != null)
                wd.FileName = listview_profile.SelectedItem as string;
            wd.Owner = COMMON.GetWindow(this);
            if (wd.ShowDialog() != true)
                return;
            // The existing-name check uses the list, which holds only folders that contain
            // graphcustom.json.
            if (mList.Contains(wd.FileName))
            {
                var result = MyMessageBox.Show("布局文件已经存在,是否覆盖？");
                if (result != true)
                    return;
            }

            var fileName = wd.FileName;
            var path = System.IO.Path.Combine("default", "layout.default", fileName);

            var sourcePath = "layout";
            if (!Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);
            DirectoryInfo directory = new DirectoryInfo(sourcePath);
            // Only top-level files of layout are copied; subfolders are not.
            var files = directory.GetFiles();
            foreach (var file in files)
            {
                var sourceFileName = file.FullName;
                var destFileName = System.IO.Path.Combine(path, file.Name);

                System.IO.File.Copy(sourceFileName, destFileName, true);
            }
            // A name that already existed is not added twice.
            if (!mList.Contains(wd.FileName))
                mList.Add(wd.FileName);
            Window_Tip.Show("保存成功", wd.FileName, TimeSpan.FromSeconds(2));
        }
    }
}

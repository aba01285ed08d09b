/*
 * View model for the initial-parameter page, covering the database retention months and the
 * database file path. Init binds both values by name to an IInitParamService, and SelectDbPath
 * lets the user pick a database file. ApplyCmd writes both values back to the service after a
 * password check. Init must run before ApplyCmd, because Apply uses the stored service.
 */
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.UI;
using LANROTEC.ControlLibrary;
using GalaSoft.MvvmLight.Command;
using Misc;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    public class PgInitParamVm : INotifyPropertyChanged
    {
        public Int32 DBKeepMonth { get; set; }  // 数据库保存月份

        public String DbPath { get; set; }

        public RelayCommand ApplyCmd { get; }
        public RelayCommand SelectDbPathCmd { get; }

        public PgInitParamVm()
        {
            ApplyCmd = new RelayCommand(Apply, false);
            SelectDbPathCmd = new RelayCommand(SelectDbPath, false);
        }
        IInitParamService initParamService;

        public void Init(IInitParamService initParamService)
        {
            this.initParamService = initParamService;
            Misc.BindingOperations.SetBinding(initParamService, nameof(DBKeepMonth), this, nameof(DBKeepMonth));
            Misc.BindingOperations.SetBinding(initParamService, nameof(DbPath), this, nameof(DbPath));
        }

        private void Apply()
        {
            if (!WdPassword.Authorize("InitParam"))
                return;
            // Both values are copied before Apply so that the service applies what the page
            // currently shows.
            initParamService.DBKeepMonth = DBKeepMonth;
            initParamService.DbPath = DbPath;

            initParamService.Apply();

            Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2));
        }

        private void SelectDbPath()
        {
            System.Windows.Forms.FileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "sqlite3文件|*.sqlite3|所有文件|*.*";
            ofd.Title = "打开音乐文件";

            // A rooted path opens the dialog in that file's folder, while a relative, empty or
            // null path falls back to the working directory, which is the base for relative paths
            // stored below.
            if (Path.IsPathRooted(DbPath))
                ofd.InitialDirectory = Path.GetDirectoryName(DbPath);
            else
                ofd.InitialDirectory = Environment.CurrentDirectory;

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Lowercasing both strings makes the prefix test case-insensitive. For example,
                // with working directory C:\App and selection c:\app\data\db.sqlite3, DbPath
                // becomes data\db.sqlite3, because the +1 drops the separator after the directory.
                string root_k = Environment.CurrentDirectory.ToLower();
                string k = ofd.FileName.ToLower();
                if (k.StartsWith(root_k))
                {
                    DbPath = ofd.FileName.Substring(Environment.CurrentDirectory.Length + 1);
                }
                else
                {
                    DbPath = ofd.FileName;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

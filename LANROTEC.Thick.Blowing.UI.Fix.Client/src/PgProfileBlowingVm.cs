/*
 * View model for a page that lists, loads, checks, saves and deletes named blowing profiles
 * through IBlowingFixProfileService. Init must run before any command, because every command uses
 * the service or list box stored there. Init fills Param from the service and asks for the profile
 * names asynchronously, then selects the name that matches Param.PName. Read and Del take the
 * profile name from the list box selection. Apply checks Param before sending it to the service.
 * The helper and legend dialogs work directly on the same Param object.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using PropertyChanged;
using GalaSoft.MvvmLight.Command;
using FObjBase;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using LANROTEC.Thick.Base.UI;
using Misc;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    public class PgProfileBlowingVm: INotifyPropertyChanged
    {
        private IBlowingFixProfileService profileService;

        /// <summary>
        /// Names shown in the profile list. Init's GetList callback fills it, Apply adds new names
        /// to it, and Del removes names from it.
        /// </summary>
        public ObservableCollection<string> ProfileList { get; } = new ObservableCollection<string>();
        /// <summary>
        /// Created once and never replaced. Init and Read write into this instance instead of
        /// swapping it, so anything bound to Param stays attached.
        /// </summary>
        public BlowingFixProfileParam Param { get; } = new BlowingFixProfileParam();
        /// <summary>
        /// Supplies the selected profile name for Read and Del, and the owner window for the
        /// dialogs.
        /// </summary>
        private ListBox listview_profile;
    
        public PgProfileBlowingVm()
        {
            ReadCmd = new RelayCommand(Read);
            ApplyCmd = new RelayCommand(Apply);
            DelCmd = new RelayCommand(Del);
            AhelperCmd = new RelayCommand(Ahelper);
            LegendCmd = new RelayCommand(Legend);
        }

        public void Init(IBlowingFixProfileService profileService, ListBox listview_profile)
        {
            this.profileService = profileService;
            this.listview_profile = listview_profile;
            // Param is filled before the list arrives, so the name matched in the callback is the
            // one taken from the service's current parameters.
            this.Param.Copy(this.profileService.Param);
            this.profileService.GetList((AsyncState, retData) =>
            {
                // The callback result is cast to List<string>; any other type throws here.
                List<string> list = (List<string>)retData;
                this.ProfileList.Clear();
                for (int i = 0; i < list.Count(); i++)
                    this.ProfileList.Add(list[i]);
                // A selection is made only if the name is in the list. For example, PName "A" with
                // names {"A","B"} selects "A"; if the name is absent, the selection is left as it
                // was.
                if (this.ProfileList.Contains(this.Param.PName))
                {
                    this.listview_profile.SelectedItem = this.ProfileList.First(s => s == this.Param.PName);
                }
            }, null);
            this.profileService.Param.PropertyChanged += this.Param_PropertyChanged;
        }

        private void Param_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
          
        }

        private void Read()
        {
            // With nothing selected, Read does nothing.
            if (this.listview_profile.SelectedItem != null)
            {
                var profileName = listview_profile.SelectedItem as string;
                this.profileService.Read(profileName, (AsyncState, retData) =>
                {
                    BlowingFixProfileParam param = (BlowingFixProfileParam)retData;
                    // Copies the loaded values onto the existing Param, so bound controls see the
                    // change.
                    Misc.PropertiesManager.CopyTo(param, this.Param);
                }, null);

            }
        }

        private void Apply()
        {
            // Only MM_Fixed checks film width and probe position. Every other mode goes straight
            // to the target and tolerance checks.
            switch (this.Param.MMode)
            {
                case MeasureMode.MM_Fixed:
                    {
                        if (this.Param.FilmWidth < 500)
                        {
                            Window_WarningTip.Show("参数出错", "膜宽<500mm 异常");
                            return;
                        }
                        // For example, FilmWidth 1200 allows FilmPosH up to 400, and 401 is
                        // rejected.
                        if (this.Param.FilmPosH > this.Param.FilmWidth/3)
                        {
                            Window_WarningTip.Show("参数出错", $"探头位置>(膜宽/3) 异常");
                            return;
                        }
                        if (this.Param.FilmPosH < 0)
                        {
                            Window_WarningTip.Show("参数出错", "探头位置<0 异常");
                            return;
                        }
                    }
                    break;
            
            }
            // Checks run in order: width, position, target, tolerance. The first failure shows a
            // warning, and nothing reaches the service.
            if (Param.Target <= 0)
            {
                Window_WarningTip.Show("参数出错", "目标值<=0 异常");
            }
            else if (Param.TolerancePercent <= 0)
            {
                Window_WarningTip.Show("参数出错", "公差 % <=0 异常");
            }
            else
            {
                this.profileService.Apply(this.Param);
                // A name is added only if it is new, so re-applying an existing profile leaves the
                // list without duplicates.
                if (!this.ProfileList.Contains(this.Param.PName))
                {
                    this.ProfileList.Add(this.Param.PName);
                }
                Window_Tip.Show("应用 & 保存成功", this.Param.PName, TimeSpan.FromSeconds(2));
            }
        }

        private void Del()
        {
            // With nothing selected, Del does nothing. Otherwise the profile is removed from the
            // service first, then from the list.
            if (this.listview_profile.SelectedItem != null)
            {
                var profileName = listview_profile.SelectedItem as string;
                this.profileService.Del(profileName);
                this.ProfileList.Remove(profileName);
                Window_Tip.Show("删除成功", profileName, TimeSpan.FromSeconds(2));
            }

        }

        private void Ahelper()
        {
            WdAHelper wd = new WdAHelper();
            // The dialog starts from the current K.
            wd.Init(this.Param.K);
            wd.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow((System.Windows.UIElement)this.listview_profile);
            // K changes only when the dialog returns true; cancelling keeps the old value.
            if (wd.ShowDialog() == true)
            {
                this.Param.K = wd.A;
            }
        }

        // Tip: 去除编译警告
#pragma warning disable CS0067
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore CS0067

        public RelayCommand ReadCmd { get; }
        public RelayCommand ApplyCmd { get; }
        public RelayCommand DelCmd { get; }
        public RelayCommand AhelperCmd { get; }
        public RelayCommand LegendCmd { get; }

        private void Legend()
        {
            WdProfileLegend wd = new WdProfileLegend();
            // The legend window binds straight to Param, so it shows the values as currently
            // edited, including any not yet applied.
            wd.DataContext = this.Param;
            wd.Owner = LANROTEC.ControlLibrary.COMMON.GetWindow((System.Windows.UIElement)this.listview_profile);
            wd.ShowDialog();
        }
    }

}

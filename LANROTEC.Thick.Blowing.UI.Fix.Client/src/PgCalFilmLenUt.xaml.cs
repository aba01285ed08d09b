/*
 * Declares the state a film-length calculation page binds to: a message, flags for downloading,
 * data readiness, calculating and whether a download is allowed, and minute values for the data's
 * maximum, minimum and best.
 */
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base;
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using GalaSoft.MvvmLight.Command;
using Misc;
using MultiLayout;
using System.Windows;
using System.Windows.Controls;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// 计算虚长界面的ViewModel
    /// </summary>
    public class CalFilmLenUt:System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Msg { get; set; }
        public bool IsDownloading { get; set; }
        public bool IsDataReady { get; set; }
        public bool IsCaling { get; set; }
        public bool IsCanDownload { get; set; }
        public int DataMaxMinute { get; set; }
        public int DataMinMinute { get; set; }
        public int DataBestMinute { get; set; }
    }
}

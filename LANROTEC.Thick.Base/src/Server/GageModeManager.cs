/*
 * Keeps track of the added gauge modes through their PropertyChanged events. When one reports
 * IsRunning, any previously running mode is stopped and State copies its GMState. When the running
 * mode stops, the first added mode is started as a fallback.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// 组管理4种测量模式，监听状态 
    /// </summary>
    public class GageModeManager : INotifyPropertyChanged
    {
        public CTRL_STATE State
        {get { return state; }set{if(state==value)return ;state = value;PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));}}

        /// <summary>
        /// Stays FIX until some mode starts running.
        /// </summary>
        CTRL_STATE state = CTRL_STATE.FIX;
        List<IGageMode> GMs = new List<IGageMode>();

        public GageModeManager()
        {
        }

        IGageMode GMofRunning = null;
        public void AddGM(IGageMode gm)
        {
            GMs.Add(gm);
            gm.PropertyChanged += gm_PropertyChanged;
        }
        void gm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var gm = sender as IGageMode;
            if (e.PropertyName == "IsRunning")
            {
                if (gm.IsRunning)
                {
                    if (GMofRunning != null)
                    {
                        // GMofRunning is switched before old.Stop(), so if Stop raises IsRunning
                        // false, the handler sees old as not the running mode and does not start
                        // the first mode.
                        var old = GMofRunning;
                        GMofRunning = gm;
                        old.Stop();
                    }
                    else
                        GMofRunning = gm;
                    State = gm.GMState;
                }
                else
                {
                    if (gm == GMofRunning)
                    {
                        GMofRunning = null;
                        // The list cannot be empty here, since only added modes are subscribed.
                        GMs[0].Start();

                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

}

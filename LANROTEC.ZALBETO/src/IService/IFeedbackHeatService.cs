/*
 * Declares a heat feedback service that notifies property changes. It has settable auto mode,
 * delay and step, and read-only channel, bolt, PLC-connection and timing status. Named heats files
 * can be saved, listed, deleted and loaded, and undo and redo operations report their state.
 */
using FObjBase;
using FObjBase.Reflect;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTEC.ZALBETO.IService
{
    public interface IFeedbackHeatService : INotifyPropertyChanged
    {
        bool IsAuto { get; set; }

        int Delay { get; set; }

        int Step { get; set; }

        int ChannelCnt { get; }

        int BoltCnt { get; }

        string HeatsProductName { get; }

        bool IsConnectedWithPLC { get; }

        DateTime LastChangedTime { get; }

        void Apply();

        void SaveHeats(string productname);

        /// <summary>
        /// The file list comes back through the callback, not through a return value.
        /// </summary>
        [Call(typeof(List<string>))]
        void GetHeatsFileList(AsyncCBHandler asyncDelegate, object asyncContext);

        void DelHeatsFile(string productname);

        void LoadHeatsFile(string productname);

        int UndoIdx { get; }

        bool IsInUndo { get; }

        DateTime UndoTime { get; }

        void Undo();

        void Redo();
    }
}

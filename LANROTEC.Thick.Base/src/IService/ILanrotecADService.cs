/*
 * Settings and requests for the AD service reached at the EP endpoint. Configuration setters sit
 * with Apply and UpdateParam. Access-info reads, access writes and grid reads for a DIRECTION are
 * asynchronous, each finishing through an AsyncCBHandler that is given a state object.
 */
using BriveNia;
using System.ComponentModel;
using System.Net;
using LANROTEC.Thick.Base.Common;
using FObjBase;
using Misc;

namespace LANROTEC.Thick.Base.IService
{
    public interface ILanrotecADService : INotifyPropertyChanged
    {
        bool HasCRC { get; set; }

        IPEndPoint EP { get; set; }

        int PosOfGrid { get; set; }

        int PosLen { get; }

        MOTORTYPE MotorType { get; set; }

        /// <summary>
        /// Ratio01 and Ratio02 are unsigned 16-bit, limiting them to 0 through 65535.
        /// </summary>
        ushort Ratio01 { get; set; }

        ushort Ratio02 { get; set; }

        /// <summary>
        /// PosOffset is a signed 16-bit value, limiting it to -32768 through 32767.
        /// </summary>
        short PosOffset { get; set; }

        uint JogVelocity { get; set; }

        int GridSmooth { get; set; }

        bool IsCalSpeed { get; set; }

        void Apply();

        void GetAccessInfo(AsyncCBHandler AsyncDelegate, object AsyncState);

        void SetAccess(byte[] access, AsyncCBHandler AsyncDelegate, object AsyncState);

        void GetGrid(DIRECTION direction, AsyncCBHandler AsyncDelegate, object AsyncState);

        void UpdateParam();
    }
}

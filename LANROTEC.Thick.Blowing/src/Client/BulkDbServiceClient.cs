/*
 * Client-side implementation of IBulkDbService. Each interface method is forwarded by name to the
 * inherited Call. Each interface property is kept in a local field whose setter raises
 * NotifyPropertyChanged only when the value really changes. The interface exposes these properties
 * as read-only, but here they have public setters, so listeners only hear of updates that go
 * through a setter. TempFrameChanged is raised only through Trigger_TempFrameChanged.
 */
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using FObjBase.Reflect;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.Thick.Blowing.Client
{
    public class BulkDbServiceClient : Reflect_SeviceClient, IBulkDbService
    {
        /// <summary>
        /// Returns IBulkDbService as the contract type that the base class asks for through this
        /// override.
        /// </summary>
        protected override Type InterfaceType => typeof(IBulkDbService);
        #region INotifyPropertyChanged///////////////////

        long _LastScanDataId;
        public long LastScanDataId
        {
            get { return _LastScanDataId; }
            set
            {
                // Equal values return early, so assigning the same id twice raises no
                // PropertyChanged event.
                if (_LastScanDataId == value)
                    return;
                _LastScanDataId = value;
                NotifyPropertyChanged(nameof(LastScanDataId));
            }
        }

        long _LastProfileId;
        public long LastProfileId
        {
            get { return _LastProfileId; }
            set
            {
                if (_LastProfileId == value)
                    return;
                _LastProfileId = value;
                NotifyPropertyChanged(nameof(LastProfileId));
            }
        }

        DateTime _LastTimestamp;
        public DateTime LastTimestamp
        {
            get { return _LastTimestamp; }
            set
            {
                // DateTime equality compares ticks only, so two timestamps with the same ticks but
                // a different Kind count as equal and raise nothing.
                if (_LastTimestamp == value)
                    return;
                _LastTimestamp = value;
                NotifyPropertyChanged(nameof(LastTimestamp));
            }
        }

        DateTime _StartTime;
        public DateTime StartTime
        {
            get { return _StartTime; }
            set
            {
                if (_StartTime == value)
                    return;
                _StartTime = value;
                NotifyPropertyChanged(nameof(StartTime));
            }
        }

        DateTime _EndTime;
        public DateTime EndTime
        {
            get { return _EndTime; }
            set
            {
                if (_EndTime == value)
                    return;
                _EndTime = value;
                NotifyPropertyChanged(nameof(EndTime));
            }
        }
        bool _IsFinished;
        public bool IsFinished
        {
            get { return _IsFinished; }
            set
            {
                if (_IsFinished == value)
                    return;
                _IsFinished = value;
                NotifyPropertyChanged(nameof(IsFinished));
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Declared as a plain EventHandler to match the interface, so subscribers receive
        /// EventArgs and must cast to BulkDbTempFrameChangedEventArgs.
        /// </summary>
        public event EventHandler TempFrameChanged;
        public void Trigger_TempFrameChanged(BulkDbTempFrameChangedEventArgs e)
        {
            // With no subscribers, the null-conditional call does nothing. Handlers run on the
            // calling thread, and an exception from one stops the rest.
            TempFrameChanged?.Invoke(this, e);
        }
        #endregion
        #region methods start from here
        /// <summary>
        /// Passes only the service id to the base constructor; the other overload also passes a
        /// connection name.
        /// </summary>
        public BulkDbServiceClient(uint serviceId)
            : base(serviceId)
        {
        }

        public BulkDbServiceClient(uint serviceId, string connName)
            : base(serviceId, connName)
        {
        }

        /// <summary>
        /// Gets the temporary frame.
        /// </summary>
        /// <param name="asyncDelegate">The asynchronous delegate.</param>
        /// <param name="asyncContext">The asynchronous context.</param>
        public void GetTempFrame(AsyncCBHandler asyncDelegate, object asyncContext)
        {
            // There are no arguments to send, so null stands in for the argument object; the reply
            // arrives through asyncDelegate together with asyncContext.
            Call(nameof(GetTempFrame), null, asyncDelegate, asyncContext);
        }
        /// <summary>
        /// Gets the profile.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="asyncDelegate">The asynchronous delegate.</param>
        /// <param name="asyncContext">The asynchronous context.</param>
        public void GetProfile(Pack_GetProfileRequest request, AsyncCBHandler asyncDelegate, object asyncContext)
        {
            // The anonymous object carries a single member named request, the same as the
            // interface method's parameter name.
            Call(nameof(GetProfile), new { request }, asyncDelegate, asyncContext);
        }
        /// <summary>
        /// Gets the frame.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="asyncDelegate">The asynchronous delegate.</param>
        /// <param name="asyncContext">The asynchronous context.</param>
        public void GetFrame(Pack_GetFrameRequest request, AsyncCBHandler asyncDelegate, object asyncContext)
        {
            Call(nameof(GetFrame), new { request }, asyncDelegate, asyncContext);
        }
        /// <summary>
        /// Gets the trend.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="asyncDelegate">The asynchronous delegate.</param>
        /// <param name="asyncContext">The asynchronous context.</param>
        public void GetTrend(Pack_GetTrendRequest request, AsyncCBHandler asyncDelegate, object asyncContext)
        {
            Call(nameof(GetTrend), new { request }, asyncDelegate, asyncContext);
        }
        /// <summary>
        /// Finishes this instance.
        /// </summary>
        public void Finish()
        {
            // Uses the Call overload that takes only the method name, so no callback is given and
            // nothing comes back to the caller.
            Call(nameof(Finish));
        }
        #endregion
    }
}

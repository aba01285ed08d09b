/*
 * Exposes a film position detection service to object-system clients: reads and writes of its
 * parameters and state, calls that reset, start or stop it, and pushes when it changes. Memory 0
 * carries the parameters and memory 1 the state, each as a JSON packet that AutoMapper fills from
 * the service's properties. SetValue on memory 0 writes incoming JSON directly onto the service.
 * Property changes on the service are sorted by name into these two groups. Each group's push
 * re-reads its packet through GetValue and sends it under the same member number. The FilmPosAt01
 * event is forwarded as JSON straight away, without going through the poll module.
 */
using AutoMapper;
using LANROTEC.Thick.Base.IService;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.FILMPOS_OBJ_INTERFACE;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class FilmPositionDetect_OBJProxy : FObj
    {
        #region 内部变量

        /// <summary>
        /// Mark numbers passed with each deferred push, so the parameter and state pushes are
        /// scheduled under separate keys.
        /// </summary>
        private const int MARKNO_PUSH_PARAMS = 1;
        private const int MARKNO_PUSH_STATE = 2;

        #endregion

        #region 外部接口
        private IFilmPositionDetectService filmPositionDetectService;
        public FilmPositionDetect_OBJProxy(int objsys_idx, uint id, IFilmPositionDetectService filmPositionDetectService)
            : base(objsys_idx)
        {
            this.ID = id;
            this.filmPositionDetectService = filmPositionDetectService;
            this.filmPositionDetectService.PropertyChanged += FilmPositionDetectService_PropertyChanged;
            // Forwards the event args serialized as JSON under the interface's push id, rather
            // than through GetValue.
            this.filmPositionDetectService.FilmPosAt01Event += (s, e) =>
                CurrObjSys.PushObjInfoEx(this, PUSH_FilmPosAt01Event, JsonConvert.SerializeObject(e).StringToBytes());
        }

        #endregion

        #region 实现

        /// <summary>
        /// Static, so all instances share it; AutoMapper copies the service's properties onto the
        /// same-named members of each packet type.
        /// </summary>
        static AutoMapper.Mapper Mapper { get; } = new Mapper(new MapperConfiguration(c =>
        {
            c.CreateMap<IFilmPositionDetectService, Pack_Params>();
            c.CreateMap<IFilmPositionDetectService, Pack_State>();
        }));

        /// <summary>
        /// These names must match the service's property names exactly; a change to a property that
        /// is in neither array pushes nothing.
        /// </summary>
        private string[] propertyNames_params = new string[]{ "FilmVThreshold", "FilmVSrc", "Encoder2_mmpp", "MmOfR", "VDistanceWithHeader", "VSensorOffset", };
        private string[] propertyNames_state = new string[] { "FilmVelocity", "FilmPosition", "IsRunning", "VDistanceWithHeaderInUsed", "VSensorOffsetInUsed", "HasReset", };
        void FilmPositionDetectService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The parameter list is checked first, so a name placed in both arrays would trigger
            // only the parameter push.
            if (propertyNames_params.Contains(e.PropertyName))
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] data;
                    // Reuses GetValue, so the pushed bytes are the same packet a client gets when
                    // it reads memory 0.
                    GetValue(null, 0, 0, out data);
                    CurrObjSys.PushObjInfoEx(this, 0, data);
                }, this, MARKNO_PUSH_PARAMS);
            }
            else if (propertyNames_state.Contains(e.PropertyName))
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] data;
                    // Same pattern for the state group: read memory 1 and push it under member 1.
                    GetValue(null, 0, 1, out data);
                    CurrObjSys.PushObjInfoEx(this, 1, data);
                }, this, MARKNO_PUSH_STATE);
            }
        }

        public override void GetValue(IFConn from, uint srcid, ushort memid, out byte[] infodata)
        {
            // Any memid other than 0 or 1 leaves infodata null.
            infodata = null;

            switch (memid)
            {
                case 0:
                    {
                        var pack = Mapper.Map<Pack_Params>(filmPositionDetectService);

                        string json = JsonConvert.SerializeObject(pack);
                        infodata = json.StringToBytes();
                    }
                    break;
                case 1:
                    {
                        var pack = Mapper.Map<Pack_State>(filmPositionDetectService);

                        string json = JsonConvert.SerializeObject(pack);
                        infodata = json.StringToBytes();
                    }
                    break;
            }
        }

        public override void SetValue(IFConn from, uint srcid, ushort memid, byte[] infodata)
        {
            switch (memid)
            {
                case 0:
                    {
                        string json = infodata.BytesToString();
                        // Newtonsoft writes each JSON member onto the matching property of the
                        // live service; properties absent from the JSON keep their current values.
                        JsonConvert.PopulateObject(json, filmPositionDetectService);
                    }
                    break;
            }
        }

        /// <summary>
        /// Function ids map to service commands; ids outside 0 to 5 are ignored.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case 0:
                    {
                        string json = infodata.BytesToString();
                        // The payload for functions 0 and 3 is a bare JSON number; for example,
                        // the text 12.5 passes 12.5 to the service.
                        var film_pos_0 = JsonConvert.DeserializeObject<double>(json);

                        filmPositionDetectService.Reset(film_pos_0);
                    }
                    break;
                case 1:
                    // Parameterless overload, unlike function 0, which supplies the starting
                    // position.
                    filmPositionDetectService.Reset();
                    break;
                case 2:
                    filmPositionDetectService.ClearResetState();
                    break;
                case 3:
                    {
                        string json = infodata.BytesToString();
                        var pos = JsonConvert.DeserializeObject<double>(json);

                        filmPositionDetectService.SetFilmPosAt01(pos);
                    }
                    break;
                case 4:
                    this.filmPositionDetectService.Stop();
                    break;
                case 5:
                    this.filmPositionDetectService.Start();
                    break;
            }
        }
     
        #endregion
    }
}

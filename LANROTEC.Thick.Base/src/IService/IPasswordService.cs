/*
 * Holds the UI-level and password lists, each replaced as a whole list through its setter, with
 * Apply alongside.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IPasswordService : INotifyPropertyChanged
    {
        List<UiLvCell> UiLvs { get; set; }

        List<PasswordCell> PWs { get; set; }

        void Apply();
    }
}

/*
 * Delegates for AD-to-thickness conversion, grid end events and sample changes. AD2ThickHandler
 * returns int and is marked Obsolete, while AD2ThkHandler returns double.
 */
using System;
using BriveNia;

namespace LANROTEC.Thick.Base.Server
{
    [Obsolete("准备 被 AD2ThkHandler 替代")]
    public delegate int AD2ThickHandler(int ad);

    public delegate double AD2ThkHandler(int ad);

    public delegate void EndEventHandler(object obj, MiniGridEventArgs e);

    public delegate void SampleChangedEventHandler(GSample gsample);
}

/*
 * Lets a component with properties report which property names are synchronised and which are not.
 */
using System.ComponentModel;
namespace LANROTEC.OBJComponents.IService
{
    /// <summary>
    /// 这是一个很特殊的接口，所有带有Property定义的组建都需要实现该接口<br/>
    /// 静态情况下只在Client端使用<br/>
    /// 动态情况下，在Server端实现，Clien端负责运营
    /// </summary>
    public interface IPropertyOpt : INotifyPropertyChanged
    {
        string[] GetSyncPropNames();
        string[] GetNoSyncPropNames();
    }
}

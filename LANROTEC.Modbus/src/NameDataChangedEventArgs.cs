using System;

namespace LANROTEC.Modbus
{
    /// <summary>
    /// Carries the instance and property name of a named value that changed.
    /// </summary>
    public class NameDataChangedEventArgs : EventArgs
    {
        private object owner;
        private string propertyName;
        public NameDataChangedEventArgs(object owner, string propertyName)
        {
            this.owner = owner;
            this.propertyName = propertyName;
        }

        /// <summary>
        /// 인자가 발생한 속성이 속한 인스턴스를 가져옵니다.
        /// </summary>
        public object Owener
        {
            get { return this.owner; }
        }
        /// <summary>
        /// 인자가 발생한 속성의 이름을 가져옵니다.
        /// </summary>
        public string PropertyName
        {
            get { return this.propertyName; }
        }
    }

}

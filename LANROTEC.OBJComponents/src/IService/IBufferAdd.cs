/*
 * Extends the buffer contract with writing: records are added one at a time or in batches.
 */
using System.Collections.Generic;
using LANROTEC.OBJComponents.Common;
namespace LANROTEC.OBJComponents.IService
{
    /// <typeparam name="T"></typeparam>
    public interface IBufferAdd<T> : IBuffer<T>
    {
        /// <param name="t">Add为完全独立</param>
        void Add(T t);//不推荐
        void AddRange(IEnumerable<T> t);
    }
}

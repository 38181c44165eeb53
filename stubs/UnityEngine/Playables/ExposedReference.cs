// Stand-in for UnityEngine's ExposedReference<T> and IExposedPropertyTable (no resolver: the default value).
namespace UnityEngine
{
    /// <summary>A graph's resolver; the stand-in's graphs have none.</summary>
    public interface IExposedPropertyTable
    {
    }

    public struct ExposedReference<T> where T : Object
    {
        public Object defaultValue;

        /// <summary>With no resolver to look the name up in, the default value.</summary>
        public T Resolve(IExposedPropertyTable resolver)
        {
            return defaultValue as T;
        }
    }
}

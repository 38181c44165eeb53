// Stand-in for UnityEngine's ExposedReference<T> and IExposedPropertyTable (names resolved by the graph's resolver).
namespace UnityEngine
{
    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(string id, out bool idValid);
    }

    public struct ExposedReference<T> where T : Object
    {
        public string exposedName;
        public Object defaultValue;

        /// <summary>The resolver's value for exposedName when it has one, else defaultValue.</summary>
        public T Resolve(IExposedPropertyTable resolver)
        {
            bool valid = false;
            Object value = resolver == null ? null : resolver.GetReferenceValue(exposedName, out valid);
            return (valid ? value : defaultValue) as T;
        }
    }
}

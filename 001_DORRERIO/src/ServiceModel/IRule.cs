/*
 * Describes a rule over T with clearable conditions, a validity check, initialization and an Apply
 * step returning T.
 */
namespace DORRERIO.ServiceModel
{
    public interface IRule<T>
    {
        void ClearConditions();
        void Initialize(T obj);
        bool IsValid();
        T Apply(T obj);
    }
}

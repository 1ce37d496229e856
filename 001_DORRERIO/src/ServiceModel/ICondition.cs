/*
 * Declares one check, IsSatisfied, reporting whether a condition currently holds.
 */
namespace DORRERIO.ServiceModel
{
    public interface ICondition
    {
        bool IsSatisfied();
    }
}

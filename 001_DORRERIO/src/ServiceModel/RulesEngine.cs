using System.Collections.Generic;

namespace DORRERIO.ServiceModel
{
    /// <summary>
    /// Apply rules on existing object instance
    /// </summary>
    public static class RulesEngine
    {
        /// <summary>
        /// Apply all rules
        /// </summary>
        /// <typeparam name="T">Generic type</typeparam>
        /// <param name="obj">Initial object</param>
        /// <param name="rules">Rule object list</param>
        /// <returns>Processed object</returns>
        public static T ApplyRules<T>(this T obj, List<IRule<T>> rules) where T : class
        {
            // Every rule runs, with no early exit. Because Apply only clears IsValid, the order of
            // the rules does not change the outcome.
            foreach (IRule<T> rule in rules)
            {
                ApplyRule(obj, rule);
            }

            return obj;
        }

        /// <summary>
        /// Apply single rules
        /// </summary>
        /// <typeparam name="T">Generic type</typeparam>
        /// <param name="obj">Initial object</param>
        /// <param name="rule">Rule object</param>
        /// <returns>Processed object</returns>
        public static T ApplyRule<T>(this T obj, IRule<T> rule) where T : class
        {
            // Clearing first stops conditions from an earlier object still being counted against
            // this one.
            rule.ClearConditions();
            rule.Initialize(obj);

            // Apply runs only when at least one condition fails.
            if (rule.IsValid() == false) rule.Apply(obj);

            return obj;
        }
    }
}

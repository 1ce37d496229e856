using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DORRERIO.ServiceModel
{
    /// <summary>
    /// Greater Than field validation for NumericField
    /// </summary>
    public class GreaterThan : ICondition
    {
        /// <summary>
        /// Satisfied only when actual is strictly greater: with a threshold of 0, an actual of 0
        /// fails and 1 passes.
        /// </summary>
        private readonly long _actual;
        private readonly long _threshold;

        /// <summary>
        /// Create new GreaterThan condition object
        /// </summary>
        /// <param name="threshold">Minimum value. Value must less than actual supplied</param>
        /// <param name="actual">Actual value to evaluate</param>
        public GreaterThan(long threshold, long actual)
        {
            _threshold = threshold;
            _actual = actual;
        }

        /// <summary>
        /// Checking condition if actual value is greater than threshold
        /// </summary>
        /// <returns></returns>
        public bool IsSatisfied()
        {
            return _actual > _threshold;
        }
    }

    /// <summary>
    /// Not empty field validation for AlphaNumeric
    /// </summary>
    public class NotEmpty : ICondition
    {
        /// <summary>
        /// Null and "" fail. Whitespace-only text passes.
        /// </summary>
        private readonly string _actual;

        /// <summary>
        /// Create new NotEmpty condition object
        /// </summary>
        /// <param name="actual">Actual value to evaluate</param>
        public NotEmpty(string actual)
        {
            _actual = actual;
        }

        /// <summary>
        /// Checking condition if actual value is not empty or null
        /// </summary>
        /// <returns></returns>
        public bool IsSatisfied()
        {
            return string.IsNullOrEmpty(_actual) == false;
        }
    }

    /// <summary>
    /// Financial request rules for amount field
    /// </summary>
    public class RuleAmount : IRule<Request>
    {
        /// <summary>
        /// Condition object list
        /// </summary>
        public IList<ICondition> Conditions { get; set; }

        /// <summary>
        /// Create new rule object
        /// </summary>
        public RuleAmount()
        {
            // Conditions accumulate across Initialize calls. Clear them before each evaluation, as
            // RulesEngine does.
            Conditions = new List<ICondition>();
        }

        /// <summary>
        /// Remove all condition objects
        /// </summary>
        public void ClearConditions()
        {
            Conditions.Clear();
        }

        /// <summary>
        /// Evaluate all conditions
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // With no conditions, All returns true and the rule counts as valid.
            return Conditions.All(x => x.IsSatisfied());
        }

        /// <summary>
        /// Initialize condition objects
        /// </summary>
        /// <param name="obj">Object to evaluate</param>
        public void Initialize(Request obj)
        {
            // Found by property name. The property must exist and hold a long, otherwise GetValue
            // or the unboxing cast throws.
            PropertyInfo p = obj.GetType().GetProperty("Amount");
            // The Amount setter already rejects values below 1, so this fails only for an amount
            // that was never assigned (default 0).
            Conditions.Add(new GreaterThan(0, (long)p.GetValue(obj)));
        }

        /// <summary>
        /// If some conditions are not satisfied, then need to FAIL field
        /// </summary>
        /// <param name="obj">Object to evaluate</param>
        public Request Apply(Request obj)
        {
            // Apply only ever clears IsValid. Nothing in the rules sets it back to true.
            obj.IsValid = false;

            return obj;
        }
    }

    /// <summary>
    /// Financial request rules for receipt number field
    /// </summary>
    public class RuleReceiptNo : IRule<Request>
    {
        /// <summary>
        /// Condition object list
        /// </summary>
        public IList<ICondition> Conditions { get; set; }

        /// <summary>
        /// Create new rule object
        /// </summary>
        public RuleReceiptNo()
        {
            Conditions = new List<ICondition>();
        }

        /// <summary>
        /// Remove all condition objects
        /// </summary>
        public void ClearConditions()
        {
            Conditions.Clear();
        }

        /// <summary>
        /// Evaluate all conditions
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return Conditions.All(x => x.IsSatisfied());
        }

        /// <summary>
        /// Initialize condition objects
        /// </summary>
        /// <param name="obj">Object to evaluate</param>
        public void Initialize(Request obj)
        {
            PropertyInfo p = obj.GetType().GetProperty("ReceiptNumber");
            // The setter stores null as "0" and throws on "", so this fails only when
            // ReceiptNumber was never assigned.
            Conditions.Add(new NotEmpty((string)p.GetValue(obj)));
        }

        /// <summary>
        /// If some conditions are not satisfied, then need to FAIL field
        /// </summary>
        /// <param name="obj">Object to evaluate</param>
        public Request Apply(Request obj)
        {
            obj.IsValid = false;

            return obj;
        }
    }

    /// <summary>
    /// Financial request rules for authorization ID field
    /// </summary>
    public class RuleAuthId : IRule<Request>
    {
        /// <summary>
        /// Condition object list
        /// </summary>
        public IList<ICondition> Conditions { get; set; }

        /// <summary>
        /// Create new rule object
        /// </summary>
        public RuleAuthId()
        {
            Conditions = new List<ICondition>();
        }

        /// <summary>
        /// Remove all condition objects
        /// </summary>
        public void ClearConditions()
        {
            Conditions.Clear();
        }

        /// <summary>
        /// Evaluate all conditions
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            return Conditions.All(x => x.IsSatisfied());
        }

        /// <summary>
        /// Initialize condition objects
        /// </summary>
        /// <param name="obj">Object to evaluate</param>
        public void Initialize(Request obj)
        {
            PropertyInfo p = obj.GetType().GetProperty("AuthId");
            // The setter stores null as "0" but accepts "", so this fails for "" or an AuthId that
            // was never assigned.
            Conditions.Add(new NotEmpty((string)p.GetValue(obj)));
        }

        /// <summary>
        /// If some conditions are not satisfied, then need to FAIL field
        /// </summary>
        /// <param name="obj">Object to evaluate</param>
        public Request Apply(Request obj)
        {
            obj.IsValid = false;

            return obj;
        }
    }
}

// Stand-ins for the scale and the cash drawer (devices), listed by PosExplorer.
using System;
using System.Globalization;
using System.Threading;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// The weight placed on it is the environment variable STANDIN_SCALE_WEIGHT (kg). With nothing
    /// placed there is no stable weight: ReadWeight waits its timeout, then throws.
    /// </summary>
    class StandInScale : Scale
    {
        public const string Name = "StandInScale", WeightVariable = "STANDIN_SCALE_WEIGHT";

        public override decimal ReadWeight(int timeout)
        {
            CheckEnabled();
            string weight = Environment.GetEnvironmentVariable(WeightVariable);
            if (string.IsNullOrEmpty(weight))
            {
                Thread.Sleep(timeout);
                throw new TimeoutException("No stable weight within " + timeout + " ms");
            }
            return decimal.Parse(weight, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Opening the drawer is reported on standard error.
    /// </summary>
    class StandInCashDrawer : CashDrawer
    {
        public const string Name = "StandInCashDrawer";

        public override void OpenDrawer()
        {
            CheckEnabled();
            Console.Error.WriteLine(Name + ": drawer opened");
        }
    }
}

/*
 * Starts a service with no terminal link, checks that it serves its WSDL, then stops it and checks
 * that the log records the stop.
 */
using System.Net;
using Xunit;

namespace Enterprise.Tests
{
    public class ServiceStartTests
    {
        [Fact]
        public void ServiceStartsAnswersWsdlAndLogsItsStop()
        {
            using (var run = new ServiceRun())
            {
                Assert.Contains("wsdl:definitions", new WebClient().DownloadString(run.Address + "?wsdl"));

                run.Stop();

                Assert.Contains("Service stopped.", run.LogText());
            }
        }
    }
}

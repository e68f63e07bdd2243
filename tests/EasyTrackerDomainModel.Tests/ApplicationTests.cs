/*
 * Checks two application-wide services: the employee and store repositories that RepositoryHelper
 * keeps in the shared Application state, and mail sent through EasyTrackerSMTPClient. Application,
 * Reload and Fixture come from TrackerTest. The repository test shows that a cached list is fixed
 * until Reload rebuilds it. The mail test reads the fixture's mail file once sending is done.
 */
using System.IO;
using System.Net;
using System.Net.Mail;
using EasyTrackerDomainModel.DataAccessLayer.Service;
using Xunit;

namespace EasyTrackerDomainModel.Tests
{
    public class ApplicationTests : TrackerTest
    {
        public ApplicationTests(TrackerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void RepositoriesAreCachedInApplicationState()
        {
            RepositoryHelper.LoadEmployees(Application);
            RepositoryHelper.LoadStores(Application);
            var employees = RepositoryHelper.FetchEmployee(Application);
            var stores = RepositoryHelper.FetchStore(Application);
            var user = new User("新", "员工", "n@example.com", "1", Unique("user"));
            // Insert writes to the database, but the list cached by LoadEmployees above is not
            // refreshed, so the new user appears in FetchAll only after Reload rebuilds the cache.
            employees.Insert(user);

            Assert.Same(employees, RepositoryHelper.FetchEmployee(Application));
            Assert.Same(stores, RepositoryHelper.FetchStore(Application));
            Assert.DoesNotContain(employees.FetchAll(), u => u.UserId == user.UserId);
            Reload();
            Assert.Contains(RepositoryHelper.FetchEmployee(Application).FetchAll(), u => u.UserId == user.UserId);
        }

        [Fact]
        public void MailGoesOutWithTheTemplatesSubjectAndMessage()
        {
            // The SMTP stand-in's certificate is made for the run: trusting it is the caller's part.
            ServicePointManager.ServerCertificateValidationCallback = delegate { return true; };
            var template = new EmailTemplate { Subject = "Weekly report", Message = "Three stores visited." };

            using (var client = new EasyTrackerSMTPClient())
            {
                client.Send(new MailMessage("tracker@localhost", "manager@example.com", template.Subject, template.Message));
            }

            // The file is read only after the using block has disposed the client; the assertions
            // look for header lines and body text in its raw content.
            string received = File.ReadAllText(Fixture.MailFile);
            Assert.Contains("Subject: Weekly report", received);
            Assert.Contains("Three stores visited.", received);
            Assert.Contains("To: manager@example.com", received);
        }
    }
}

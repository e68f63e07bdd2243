/*
 * Launches two external server processes, waits until each prints a line containing "listening",
 * then makes the test run look like a hosted web application so the repositories can be cached in
 * an HttpContext's application state. xUnit shares one fixture across every class in the "tracker"
 * collection and disposes it after them. Test helpers insert users and stores, then reload the
 * cached repositories so later reads see the new rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Web;
using EasyTrackerDomainModel.DataAccessLayer.Service;
using Xunit;

namespace EasyTrackerDomainModel.Tests
{
    /// <summary>
    /// Starts the SQL Server and SMTP stand-ins on a fresh database and sets up what a web
    /// application's start does: an HttpContext whose application state holds the repositories.
    /// </summary>
    public class TrackerFixture : IDisposable
    {
        Process _sqlServer;
        Process _smtp;

        public HttpContext Context { get; private set; }
        public string MailFile { get; private set; }

        public TrackerFixture()
        {
            string output = AppDomain.CurrentDomain.BaseDirectory;
            string root = output;
            // Climbs parent folders from the output folder until one holds a stubs folder;
            // trimming a trailing slash first makes "/a/b/bin/" become "/a/b/bin" and then "/a/b",
            // rather than only losing the slash.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            MailFile = Path.Combine(output, "mail.txt");
            // Starting from an empty mail file means it holds only messages sent during this run;
            // File.Delete does nothing when the file is absent.
            File.Delete(MailFile);
            try
            {
                _sqlServer = Start("mono", string.Format("\"{0}\" --port 14333 --schema \"{1}\"", Path.Combine(output, "SqlServer.exe"), Path.Combine(output, "Database", "tracker.sql")));
                _smtp = Start("/usr/bin/python3", string.Format("\"{0}\" --port 2526 --user tracker --password secret --out \"{1}\"", Path.Combine(root, "stubs", "Smtp", "smtp_server.py"), MailFile));
            }
            catch
            {
                // A constructor that throws leaves no fixture for the caller to dispose, so a
                // process that already started is killed here before rethrowing.
                Dispose();
                throw;
            }

            // Host the tests as a web application, as mod_mono does: Mono's System.Web then reads
            // the configuration (role manager included) from Web.config in the application folder.
            var domain = AppDomain.CurrentDomain;
            File.Copy(domain.SetupInformation.ConfigurationFile, Path.Combine(output, "Web.config"), true);
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            domain.SetData(".appPath", output);
            domain.SetData(".appVPath", "/");
            // A root request with an empty path and a response writing to TextWriter.Null give a
            // context with application state but no real client.
            Context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            HttpContext.Current = Context;
            RepositoryHelper.LoadEmployees(Context.Application);
            RepositoryHelper.LoadStores(Context.Application);
        }

        static Process Start(string program, string arguments)
        {
            // Standard output is redirected so the loop below can watch for the ready line.
            var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string line;
            do
            {
                line = process.StandardOutput.ReadLine();
                // A null line means the output ended, so the process exited before it reported
                // that it was listening.
                if (line == null)
                {
                    throw new InvalidOperationException(program + " " + arguments + " stopped before it listened");
                }
            }
            while (!line.Contains("listening"));
            // Keeps draining output in the background so the child process never blocks on a full
            // pipe.
            process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            return process;
        }

        public void Dispose()
        {
            foreach (var process in new[] { _sqlServer, _smtp })
            {
                // Either field can still be null when startup failed partway.
                if (process != null)
                {
                    process.Kill();
                }
            }
        }
    }

    [CollectionDefinition("tracker")]
    public class TrackerCollection : ICollectionFixture<TrackerFixture>
    {
    }

    /// <summary>
    /// Base of the tests that run against the stand-ins, as a request of the web application.
    /// </summary>
    [Collection("tracker")]
    public abstract class TrackerTest
    {
        protected readonly TrackerFixture Fixture;

        protected TrackerTest(TrackerFixture fixture)
        {
            Fixture = fixture;
            // Code under test reads HttpContext.Current, so each test instance points it back at
            // the shared context.
            HttpContext.Current = fixture.Context;
        }

        protected HttpApplicationState Application
        {
            get { return Fixture.Context.Application; }
        }

        /// <summary>
        /// Reloads the cached repositories, as the application does after its data changes.
        /// </summary>
        protected void Reload()
        {
            RepositoryHelper.LoadEmployees(Application);
            RepositoryHelper.LoadStores(Application);
        }

        protected static string Unique(string prefix)
        {
            // For example, "user" becomes "user" plus the first 8 hex digits of a new GUID, such
            // as "user3f2a9c1b", which keeps names and emails distinct between tests.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        protected User NewUser(string lastName = "王", string firstName = "小明")
        {
            var user = new User(firstName, lastName, Unique("mail") + "@example.com", "13800000000", Unique("user"));
            new UserRepository().Insert(user);
            // Without a reload, the cached repositories would not include the new user.
            Reload();
            return user;
        }

        protected Store NewStore(string name = null, int managerId = 0)
        {
            var store = new Store(name ?? Unique("店"), new Address("地址", "朝阳路1号", "2层", "朝阳区", "北京", "北京"), new Coordinate(39.9042m, 116.4074m), "010-1234");
            store.ManagerId = managerId;
            // The store is inserted through the cached repository, then every cache is reloaded so
            // it picks up the new row.
            RepositoryHelper.FetchStore(Application).Insert(store);
            Reload();
            return store;
        }
    }
}
